/*
 * Chooses the executor for a package. For installs it chooses by the install file's extension, and
 * for executables it chooses further by the manifest's UseShell flag and its builder. For
 * uninstalls it chooses by the first detection's type. Every executor receives the same service
 * provider given to the constructor.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;
using System;
using System.Linq;
using System.IO;
using DetectionType = PelreLin.EvlaRia.Package.Interface.DetectionType;

namespace PelreLin.EvlaRia.Shell
{
    public class ExecutorFactory
    {
        readonly IServiceProvider serviceProvider;

        public ExecutorFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public InstallExecutor CreateExecutor(IInstallPackage installPackage)
        {
            if (installPackage == null)
            {
                throw new ArgumentNullException(nameof(installPackage));
            }

            // The first overload always uses the manifest's install file name; the two-argument
            // overload lets a caller choose by another file name.
            var fileName = installPackage.Package.Manifest.InstallInfo.InstallFile.FileName;
            return CreateExecutor(installPackage, fileName);
        }

        public InstallExecutor CreateUninstallExecutor(IInstallPackage installPackage)
        {
            if (installPackage == null)
            {
                throw new ArgumentNullException(nameof(installPackage));
            }

            // Only the first detection decides. A SoftwareCodeDetection (the key the uninstall
            // string executor reads) uninstalls by uninstall string; anything else, including no
            // detections, goes through MSI.
            var detection = installPackage.Package.Manifest.InstallInfo.Detections.FirstOrDefault();
            switch (detection?.Type)
            {
                case DetectionType.SoftwareCodeDetection:
                    return new UninstallStringExecutor(installPackage, serviceProvider);
                default:
                    return new MsiUninstallExecutor(installPackage, serviceProvider);
            }
        }

        public InstallExecutor CreateExecutor(IInstallPackage installPackage, string fileName)
        {
            InstallExecutor executor = null;
            // The comparison ignores case, so "Setup.Exe" maps to ".EXE".
            var extension = Path.GetExtension(fileName).ToUpperInvariant();

            switch (extension)
            {
                case ".MSI":
                    executor = new MsiInstallExecutor(installPackage, serviceProvider);
                    break;
                case ".MSP":
                    executor = new MspInstallExecutor(installPackage, serviceProvider);
                    break;
                case ".EXE":
                    executor = CreateExeInstallExecutor(installPackage, serviceProvider);
                    break;
                case ".ZIP":
                    executor = new ZipInstallExecutor(installPackage, serviceProvider);
                    break;
            }
            // An extension outside the four cases leaves executor null, and null is what the
            // caller receives.
            return executor;
        }

        private ExeInstallExecutor CreateExeInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider)
        {
            // A null package, service provider or manifest yields null rather than an exception.
            if (package == null || serviceProvider == null)
            {
                return null;
            }

            var manifest = package.Package?.Manifest;
            if (manifest == null)
            {
                return null;
            }

            // Without UseShell the native executor runs the normal command line and verifies the
            // result through detection.
            var useShell = manifest.Metadata.UseShell;
            if (!useShell)
            {
                return new ExeNativeInstallExecutor(package, serviceProvider);
            }

            // Inside the shell, a "Delta" builder gets the executor that parses XML progress from
            // stdout, and every other builder runs silently.
            var installerBuilder = manifest.InstallInfo?.InstallFile.Builder;
            if (string.Equals(installerBuilder, "Delta", StringComparison.OrdinalIgnoreCase))
            {
                return new ExeComponentInstallExecutor(package, serviceProvider);
            }

            return new ExeSilentInstallExecutor(package, serviceProvider);
        }
    }
}
