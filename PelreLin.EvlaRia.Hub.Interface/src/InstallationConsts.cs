namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// File extensions identifying the two supported installer package kinds.
    /// </summary>
    public static class InstallationConsts
    {
        /// <summary>
        /// Includes the leading dot, so compare against full extensions.
        /// </summary>
        public static readonly string ExeInstallation = ".exe";
        public static readonly string MsiInstallation = ".msi";
        /// <summary>
        /// The offline image file the shell writes beside a downloaded Setup.exe (ShellConsts.InstallImageName).
        /// </summary>
        public static readonly string InstallImageName = "InstallImage.dimg";
    }
}
