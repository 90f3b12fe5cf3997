/*
 * Tests how detections decide whether a package is installed. A product reference counts as
 * installed only once its Compact dependency is detected, and registry value detections handle
 * text and numbers. The registry, file-version and MSI comparisons give the same answer for each
 * Comparison, and each Detection Type maps to its own detector class. Each test writes under a
 * fresh Guid key below KeyRoot, so no test sees another test's values.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Package
{
    public class DetectionTests
    {
        const string Uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        static readonly string KeyRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\EvlaRiaTests\";

        /// <summary>
        /// Builds a RegistryValue detection that reads the Version value under key and compares it
        /// with value; the default "Equal, Greater" accepts an installed value equal to or above
        /// the expected one.
        /// </summary>
        static string RegistryValueDetection(string key, string value, string comparison = "Equal, Greater")
        {
            return $@"<Detection Type=""RegistryValue"" Comparison=""{comparison}"" Path=""{key}"" Name=""Version"" Value=""{value}"" />";
        }

        [Fact]
        public void Product_counts_as_installed_when_its_compact_components_are_detected()
        {
            // The core is the product's Compact dependency and the option is its Optional one.
            Guid coreId = Guid.NewGuid(), optionId = Guid.NewGuid(), productId = Guid.NewGuid();
            string coreKey = KeyRoot + coreId, optionCode = Guid.NewGuid().ToString().ToUpperInvariant();
            var core = PackageFixture.Package(PackageFixture.Manifest(coreId, "1.2.3", detections: RegistryValueDetection(coreKey, "1.2")));
            // The option has two detections: the core's key existing, and an uninstall entry for
            // optionCode.
            var option = PackageFixture.Package(PackageFixture.Manifest(optionId, "2.0.1",
                detections: $@"<Detection Type=""RegistryExistence"" Path=""{coreKey}"" /><Detection Type=""RegistryUninstallString"" Value=""{optionCode}"" />"));
            var deps = PackageFixture.Ref(coreId, "1.2", "Compact") + PackageFixture.Ref(optionId, "2.0", "Optional");
            var product = PackageFixture.Package(PackageFixture.Manifest(productId, "1.2.3", "Product", deps));
            var repository = new PackageRepository();
            foreach (var p in new IPackage[] { core, option, product }) repository.AddPackage(p);
            var productRef = new PackageReference();
            productRef.TryParse(XElement.Parse(PackageFixture.Ref(productId, "1.2", null)));

            Assert.False(core.IsPackageInstalled());
            Assert.False(option.IsPackageInstalled());

            // The uninstall entry is the braced optionCode under the Windows Uninstall key; any
            // UninstallString there satisfies the RegistryUninstallString detection.
            Registry.SetValue(Uninstall + "{" + optionCode + "}", "UninstallString", "msiexec /x");
            // The option counts as installed while coreKey does not exist yet, so one matching
            // detection out of its two is enough.
            Assert.True(option.IsPackageInstalled());
            // The product reference stays not installed because its Compact dependency, the core,
            // is still undetected.
            Assert.False(productRef.IsInstalled(repository));

            // 1.3.0 meets the core's expected "1.2" under Equal, Greater, so the core, and with it
            // the product, now count as installed.
            Registry.SetValue(coreKey, "Version", "1.3.0");
            Assert.True(core.IsPackageInstalled());
            Assert.True(productRef.IsInstalled(repository));
            Assert.True(product.IsProductInstalled(repository));
        }

        [Fact]
        public void Registry_existence_detection_installs_only_when_its_key_exists()
        {
            string key = KeyRoot + Guid.NewGuid();
            var package = PackageFixture.Package(PackageFixture.Manifest(Guid.NewGuid(), detections: $@"<Detection Type=""RegistryExistence"" Path=""{key}"" />"));

            // The key is fresh and does not exist yet; writing any value below creates it.
            Assert.False(package.IsPackageInstalled());
            Registry.SetValue(key, "Any", "1");
            Assert.True(package.IsPackageInstalled());
        }

        /// <summary>
        /// The rows show the outcomes. "beta" against "BETA" is detected, and text against a number
        /// is not. "15" beats "2" as numbers, whereas text order would put "15" below "2".
        /// </summary>
        [Theory]
        [InlineData("beta", "BETA", true)]
        [InlineData("beta", "2", false)]
        [InlineData("15", "2", true)]
        public void Registry_value_detection_compares_text_and_numbers(string installed, string expected, bool detected)
        {
            string key = KeyRoot + Guid.NewGuid();
            Registry.SetValue(key, "Version", installed);

            Assert.Equal(detected, Parse(RegistryValueDetection(key, expected)).Detect());
        }

        /// <summary>
        /// The same Comparison gives the same answer in the registry, file-version and MSI
        /// detectors; the installed version is 1.0.0.0 in each (the test build's file version).
        /// </summary>
        [Theory]
        [InlineData("Equal", "1.0.0.0", true)]
        [InlineData("Equal", "1.0.0.1", false)]
        [InlineData("Equal, Greater", "1.0.0.0", true)]
        [InlineData("Equal, Greater", "0.9.0.0", true)]
        [InlineData("Equal, GreaterThan", "1.1.0.0", false)]
        [InlineData("Greater", "1.0.0.0", false)]
        [InlineData("LessThan", "1.1.0.0", true)]
        [InlineData("Equal, Less", "0.9.0.0", false)]
        public void Comparisons_agree_across_detectors(string comparison, string expected, bool detected)
        {
            string key = KeyRoot + Guid.NewGuid();
            Registry.SetValue(key, "Version", "1.0.0.0");
            string file = Path.Combine(PackageFixture.Root, Guid.NewGuid().ToString("N") + ".dll");
            // Copying the assembly to a fresh Guid-named file gives the Custom detection a path of
            // its own for each row.
            File.Copy(typeof(RaldaFen).Assembly.Location, file);

            Assert.Equal(detected, Parse(RegistryValueDetection(key, expected, comparison)).Detect());
            Assert.Equal(detected, Parse($@"<Detection Type=""Custom"" Comparison=""{comparison}"" Path=""{file}"" Value=""{expected}"" />").Detect());
            Assert.Equal(detected, new MsiComparison().Compare(comparison, new Version(1, 0, 0, 0), new Version(expected)));
        }

        [Theory]
        [InlineData("Custom", "FileVersionDetector")]
        [InlineData("MSI", "MsiInstallDetector")]
        [InlineData("MSIAndRegistryValue", "MsiAndRegistryDetector")]
        [InlineData("RegistryExistence", "RegistryExistenceDetector")]
        [InlineData("RegistryValue", "RegistryValueDetector")]
        [InlineData("RegistryUninstallString", "RegistryUninstallStringDetector")]
        [InlineData("UpgradeCodeVersion", "UpgradeCodeVersionDetector")]
        [InlineData("MsiProductCode", "DefaultDetector")]
        public void Detection_type_picks_its_detector(string type, string detector)
        {
            // Only the detector's class name is compared; the MsiProductCode row shows that this
            // type gets DefaultDetector.
            Assert.Equal(detector, Parse($@"<Detection Type=""{type}"" Value=""1.0"" />").GetDetector().GetType().Name);
        }

        /// <summary>
        /// Wraps one Detection element in a PackageDetection through TryParse, for the tests to
        /// call Detect or GetDetector on.
        /// </summary>
        static IPackageDetection Parse(string xml)
        {
            var detection = new PackageDetection();
            detection.TryParse(XElement.Parse(xml));
            return detection;
        }

        /// <summary>
        /// Reaches InstallDetector.Compare, which the MSI detectors use after msi.dll reports the
        /// product (no msi.dll here).
        /// </summary>
        class MsiComparison : InstallDetector
        {
            public MsiComparison() : base(null) { }

            /// <summary>
            /// Detect is overridden with a constant false so the class can be built, and only its
            /// protected Compare is used.
            /// </summary>
            public override bool Detect() => false;

            public bool Compare(string comparison, Version installed, Version expected)
            {
                // Enum.Parse turns a comma list such as "Equal, Greater" into the combined flags
                // value.
                return Compare((DetectionComparisons)Enum.Parse(typeof(DetectionComparisons), comparison), installed, expected);
            }
        }
    }
}
