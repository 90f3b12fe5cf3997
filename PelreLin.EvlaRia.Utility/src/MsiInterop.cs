using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Windows Installer functions of msi.dll.
    /// </summary>
    public static class MsiInterop
    {
        /// <summary>
        /// Masks the message type (an <see cref="MsiInstallMessage"/>) out of the messageType an
        /// <see cref="MsiInstallUIHandler"/> receives.
        /// </summary>
        public const uint MessageTypeMask = 0xFF000000;

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiQueryProductStateW")]
        public static extern MsiInstallState MsiQueryProductState(string product);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiConfigureProductExW")]
        public static extern MsiError MsiConfigureProductEx(string product, MsiInstallLevel installLevel, MsiInstallState installState, string commandLine);

        /// <summary>
        /// Sets the internal UI level and returns the previous one.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern MsiInstallUILevel MsiSetInternalUI(MsiInstallUILevel uiLevel, ref IntPtr window);

        /// <summary>
        /// Sets the handler for the messages in the filter and returns the previous handler.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetExternalUIW")]
        public static extern MsiInstallUIHandler MsiSetExternalUI(MsiInstallUIHandler handler, MsiInstallLogModes messageFilter, IntPtr context);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfoW")]
        internal static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuffer, ref int valueLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiEnumRelatedProductsW")]
        internal static extern int MsiEnumRelatedProducts(string upgradeCode, int reserved, int productIndex, StringBuilder productBuffer);
    }
}
