using System;
using System.Runtime.InteropServices;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Win32 calls of the Hub.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Brings the window to the front; false when Windows refuses.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
