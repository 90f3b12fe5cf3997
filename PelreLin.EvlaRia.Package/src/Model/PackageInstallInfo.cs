/*
 * Gathers what is needed to install a package: detection rules, the install file, disk space
 * needs, the target application, upgrade and product codes, and optional startup and install-way
 * entries. Each section is parsed from its own named element, and the sections' TryParse results
 * are ignored, so one bad section does not fail the whole. The four sections made in the
 * constructor are never null. Startup and InstallWay stay null unless their elements exist.
 */
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageInstallInfo : XmlElement, IPackageInstallInfo
    {
        public PackageInstallInfo()
        {
            Detections = new PackageDetections();
            // Because the object is a PackageInstallFile2, InstallFile.TryParse also reads the
            // ignored return codes.
            InstallFile = new PackageInstallFile2();
            RequiredDiskSpace = new PackageRequiredDiskSpace2();
            PackageApplication = new PackageApplication();
        }

        public string UpgradeCode { get; private set; }
        public string ProductCode { get; private set; }

        public IPackageDetections Detections { get; }
        public IPackageInstallFile InstallFile { get; }
        public IPackageRequiredDiskSpace RequiredDiskSpace { get; }
        public IPackageApplication PackageApplication { get; }
        public IPackageInstallStartup Startup { get; private set; }
        public IPackageInstallWay InstallWay { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            Detections.TryParse(element.Element("Detections"));
            InstallFile.TryParse(element.Element("InstallFile"));
            RequiredDiskSpace.TryParse(element.Element("RequiredDiskSpace"));
            PackageApplication.TryParse(element.Element("Application"));

            UpgradeCode = element.Element("UpgradeCode")?.Value;
            ProductCode = element.Element("ProductCode")?.Value;

            // A null Startup or InstallWay tells callers that the manifest had no such element.
            var xStartup = element.Element("Startup");
            if (xStartup != null)
            {
                Startup = new PackageInstallStartup();
                Startup.TryParse(xStartup);
            }

            var xInstallWay = element.Element("InstallWay");
            if (xInstallWay != null)
            {
                InstallWay = new PackageInstallWay();
                InstallWay.TryParse(xInstallWay);
            }

            return true;
        }
    }
}
