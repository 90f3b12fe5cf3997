namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Windows Installer exit codes that installers return; compared with a process exit code as int.
    /// </summary>
    public enum InstallExitCode
    {
        ERROR_SUCCESS = 0,
        ERROR_INSTALL_FAILURE = 1603,
        ERROR_SUCCESS_REBOOT_INITIATED = 1641,
        ERROR_SUCCESS_REBOOT_REQUIRED = 3010
    }
}
