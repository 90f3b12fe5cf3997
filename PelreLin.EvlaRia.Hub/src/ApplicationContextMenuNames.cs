/*
 * Defines fixed string names for application menu actions, one static read-only field per action,
 * including install, launch, download, cancel and open folder.
 */
namespace PelreLin.EvlaRia.Hub
{
    public static class ApplicationContextMenuNames
    {
        public static readonly string InstallMenu = "Install";
        public static readonly string LaunchMenu = "Launch";
        public static readonly string DownloadMenu = "Download";
        /// <summary>
        /// The combined download-and-install action has its own name, separate from the Download
        /// and Install values.
        /// </summary>
        public static readonly string DownloadAndInstallMenu = "DownloadAndInstall";
        public static readonly string CancelMenu = "Cancel";
        public static readonly string OpenFolderMenu = "OpenFolder";
        public static readonly string ViewReleaseInfoMenu = "ViewReleaseInfo";
    }
}
