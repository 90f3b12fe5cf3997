/*
 * Treats an MSI product as installed when Windows Installer reports it as advertised or installed.
 * If a version is configured, the product's VersionString property must also meet the configured
 * comparison through the base Compare.
 */
using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Package.Detector
{
    /// <summary>
    /// Msi检测器
    /// </summary>
    public class MsiInstallDetector : InstallDetector
    {
        /// <summary>
        /// Product code of the product.
        /// </summary>
        private readonly string productCode;

        /// <summary>
        /// Version of the product.
        /// </summary>
        private readonly string detectionVersion;

        /// <summary>
        /// Comparison to use to compare the installed version of the product.
        /// </summary>
        private readonly DetectionComparisons comparison;

        /// <summary>
        /// A null detection leaves the code, the version and the comparison at their defaults.
        /// </summary>
        public MsiInstallDetector(IPackageDetection detection) : base(detection)
        {
            if (detection != null)
            {
                productCode = detection.Value;
                detectionVersion = detection.Version;
                comparison = detection.Comparison;
            }
        }

        public override bool Detect()
        {
            var msiState = MsiInterop.MsiQueryProductState($"{{{productCode}}}");
            if (msiState != MsiInstallState.Advertised && msiState != MsiInstallState.Installed) return false;
            // With no expected version, the product state alone decides, so any installed version
            // passes.
            if (string.IsNullOrWhiteSpace(detectionVersion))
                return true;
            return IsExpectedVersion();
        }

        private bool IsExpectedVersion()
        {
            string productVersion = WindowsInstaller.GetProductInfo($"{{{productCode}}}", "VersionString");
            // Both strings go to the Version constructor unchanged and are not coerced, so a value
            // that is not a dotted version throws here.
            var installVersion = new Version(productVersion);
            var expectedVersion = new Version(detectionVersion);

            return Compare(comparison, installVersion, expectedVersion);
        }

    }
}
