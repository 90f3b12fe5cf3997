/*
 * Fixed string keys used as the Name of context menu items, such as the uninstall and modify
 * entries that the installed-item view model builds.
 */
namespace PelreLin.EvlaRia.Hub
{
    public static class UpdateContextMenuNames
    {
        public static readonly string UpdateMenu = "Update";
        public static readonly string UninstallMenu = "Uninstall";
        public static readonly string ModifyMenu = "Modify";
        public static readonly string DownloadMenu = "Download";
        public static readonly string CancelMenu = "Cancel";
        public static readonly string OpenFolderMenu = "OpenFolder";
        public static readonly string ViewReleaseInfoMenu = "ViewReleaseInfo";

    }

    
}
