namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Removes the packages the preview arranged; an uninstall needs no install files.
    /// </summary>
    public class UninstallingViewModel : BaseInstallingViewModel
    {
        public UninstallingViewModel()
        {
            RunInstallTask();
        }

        public override bool IsOnlineInstall => false;
    }
}
