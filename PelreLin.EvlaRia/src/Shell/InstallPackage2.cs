/*
 * Wraps one package for the running pages. Action is set when the plan is built. State,
 * ErrorMessage and ExitCode change as the run proceeds, and each setter notifies bound views so
 * they update.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// A package of this run with what is done to it and how it went; the views bind its state.
    /// </summary>
    public class InstallPackage2 : WPF.Extension.Library.Presentation.ViewModelBase, IInstallPackage2
    {
        private PackageInstallState state;
        private string errorMessage;
        private int exitCode;

        public InstallPackage2(IPackage package)
        {
            Package = package;
        }

        public IPackage Package { get; }

        public bool IsCritical => Package.IsCritical;

        /// <summary>
        /// Read from the package on every get, in the current UI culture, so it follows a language
        /// change.
        /// </summary>
        public string Name => Package.GetPackageNameWithCulture(ShellExtensions.UICultureName);

        public InstallAction Action { get; set; }

        public PackageInstallState State
        {
            get => state;
            set
            {
                state = value;
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged(nameof(State));
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public int ExitCode
        {
            get => exitCode;
            set
            {
                exitCode = value;
                OnPropertyChanged(nameof(ExitCode));
            }
        }
    }
}
