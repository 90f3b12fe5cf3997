/*
 * Declares the install section of a package manifest as interfaces, one per part, each also an
 * IXmlElement, so it keeps its source element, parses itself through TryParse and reports IsEmpty.
 * IPackageInstallInfo gathers the parts. The interfaces ending in 2 extend a base interface with
 * extra members, so code that holds the base type can reach those members only through a type
 * test.
 */
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Package.Interface
{
    /// <summary>
    /// The install settings of a package: detections, installer file, disk space, application and startup.
    /// </summary>
    public interface IPackageInstallInfo : IXmlElement
    {
        string UpgradeCode { get; }
        string ProductCode { get; }
        IPackageDetections Detections { get; }
        IPackageInstallFile InstallFile { get; }
        IPackageRequiredDiskSpace RequiredDiskSpace { get; }
        IPackageApplication PackageApplication { get; }
        IPackageInstallStartup Startup { get; }
        IPackageInstallWay InstallWay { get; }
    }

    public interface IPackageInstallFile : IXmlElement
    {
        string FileName { get; }
        string CommandLine { get; }
        string SilentCommandLine { get; }
        string ExecuteFileName { get; }
        /// <summary>
        /// InstallPath is the only member here with a setter, and the interface itself does not
        /// enforce IsInstallPathReadonly.
        /// </summary>
        string InstallPath { get; set; }
        bool IsInstallPathReadonly { get; }
        string Builder { get; }
    }

    /// <summary>
    /// Adds the installer exit codes that count as success.
    /// </summary>
    public interface IPackageInstallFile2 : IPackageInstallFile
    {
        IList<int> IgnoredReturnCodes { get; }
    }

    public interface IPackageInstallStartup : IXmlElement
    {
        string FileName { get; }
        string Argument { get; }
    }

    public interface IPackageInstallWay : IXmlElement
    {
        string Value { get; }
    }

    public interface IPackageRequiredDiskSpace : IXmlElement
    {
        long GetTotalSize();
    }

    public interface IPackageRequiredDiskSpace2 : IPackageRequiredDiskSpace
    {
        /// <summary>
        /// Adds an actual total beside GetTotalSize, and IPackageRequiredLocationInfo2 adds the
        /// matching ActualSize for each location.
        /// </summary>
        long GetTotalActualSize();
    }

    public interface IPackageRequiredLocationInfo : IXmlElement
    {
        string Location { get; }
        long Size { get; }
    }

    public interface IPackageRequiredLocationInfo2 : IPackageRequiredLocationInfo
    {
        long ActualSize { get; }
    }

    public interface IPackageApplication : IXmlElement
    {
        string ProcessName { get; }
    }

    /// <summary>
    /// One rule that tells whether the package is installed.
    /// </summary>
    public interface IPackageDetection : IXmlElement
    {
        DetectionType Type { get; }
        /// <summary>
        /// This is a combination of DetectionComparisons flags, so Equal | Greater (1 + 2 = 3)
        /// accepts the expected Version or any higher one.
        /// </summary>
        DetectionComparisons Comparison { get; }
        string Path { get; }
        string Name { get; }
        string Value { get; }
        string Version { get; }
    }

    /// <summary>
    /// The rules can be enumerated directly or read as the Detections list.
    /// </summary>
    public interface IPackageDetections : IXmlElement, IEnumerable<IPackageDetection>
    {
        IList<IPackageDetection> Detections { get; }
    }
}
