using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The result of installing or uninstalling one package, or of the whole run: success, the
    /// message to show and the installer's exit code.
    /// </summary>
    public class InstallResult : InstallActionResult
    {
    }

    /// <summary>
    /// A result that is not a failure but needs the user's attention, e.g. a stale uninstall entry
    /// that was removed.
    /// </summary>
    public class InstallWarningResult : InstallResult
    {
        public bool IsWarning { get; set; }
    }
}
