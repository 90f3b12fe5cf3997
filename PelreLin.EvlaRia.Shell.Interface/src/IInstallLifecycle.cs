namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Marks a plug-in that takes part in the install lifecycle (IInitInstall,
    /// IBeforePackageInstall, IAfterPackageInstall, IExitInstall).
    /// </summary>
    public interface IInstallLifecycle
    {
    }
}
