using System;
using System.Runtime.InteropServices;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Receives Windows Installer messages; returns 0 (not handled), IDOK or IDCANCEL.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    public delegate int MsiInstallUIHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

    /// <summary>
    /// Win32 error codes returned by msi.dll.
    /// </summary>
    public enum MsiError
    {
        SUCCESS = 0,
        E_RETURN_FILENOTFOUND = 2
    }

    /// <summary>
    /// INSTALLSTATE values.
    /// </summary>
    public enum MsiInstallState
    {
        Advertised = 1,
        Absent = 2,
        /// <summary>
        /// INSTALLSTATE_DEFAULT: the product is installed.
        /// </summary>
        Installed = 5
    }

    /// <summary>
    /// INSTALLLOGMODE flags: one bit per message type.
    /// </summary>
    [Flags]
    public enum MsiInstallLogModes
    {
        None = 0,
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        Progress = 1 << 10,
        CommonData = 1 << 11
    }

    /// <summary>
    /// INSTALLUILEVEL values.
    /// </summary>
    public enum MsiInstallUILevel
    {
        Default = 1
    }

    /// <summary>
    /// INSTALLLEVEL values.
    /// </summary>
    public enum MsiInstallLevel
    {
        Default = 0
    }

    /// <summary>
    /// INSTALLMESSAGE types, held in the high byte of a message type.
    /// </summary>
    public enum MsiInstallMessage
    {
        ACTIONDATA = 0x09000000,
        PROGRESS = 0x0A000000
    }
}
