using System;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Applies an .msp patch with msiexec /p. A patch is not removed on its own.
    /// </summary>
    public class MspInstallExecutor : MsiInstallExecutor
    {
        public MspInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        protected override string InstallOption => "/p";

        public override IResult Uninstall(string arguments)
        {
            throw new NotSupportedException();
        }
    }
}
