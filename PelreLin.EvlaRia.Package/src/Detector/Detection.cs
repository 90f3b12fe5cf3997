/*
 * Decides whether a package counts as installed from an IPackageDetection description. GetDetector
 * picks a detector by the description's Type, each detector copies the fields it needs in its
 * constructor, and Detect gives the answer. The registry detectors read the default view first
 * and, on a 64-bit OS, retry in the 64-bit view. The value detectors compare what they find with a
 * target using the Comparison flags Equal, Greater and Less, and any one matching flag is enough.
 * The upgrade-code detector asks Windows Installer for the installed version instead of reading
 * the registry.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Win32;
using Microsoft.Win32;

namespace PelreLin.EvlaRia.Package.Detector
{
    public static class PackageDetectionExtensions
    {
        /// <summary>
        /// Builds a new detector on every call and runs it once; a null detection goes on to
        /// GetDetector, which throws.
        /// </summary>
        public static bool Detect(this IPackageDetection detection)
        {
            return detection.GetDetector().Detect();
        }
        
        /// <summary>
        /// Custom yields a file-version detector, and any Type not listed falls to DefaultDetector
        /// rather than throwing; only a null detection throws.
        /// </summary>
        public static InstallDetector GetDetector(this IPackageDetection detection)
        {
            if (detection == null)
            {
                throw new ArgumentNullException("detection");
            }
            
            switch (detection.Type)
            {
                case DetectionType.Custom:
                    return new FileVersionDetector(detection);
                    
                case DetectionType.MSI:
                    return new MsiInstallDetector(detection);
                    
                case DetectionType.RegistryExistence:
                    return new RegistryExistenceDetector(detection);
                    
                case DetectionType.RegistryValue:
                    return new RegistryValueDetector(detection);
                    
                case DetectionType.MSIAndRegistryValue:
                    return new MsiAndRegistryDetector(detection);
                
                case DetectionType.RegistryUninstallString:
                    return new RegistryUninstallStringDetector(detection);

                case DetectionType.UpgradeCodeVersion:
                    return new UpgradeCodeVersionDetector(detection);

                default:
                    return new DefaultDetector(detection);
            }
            
        }
    }
    
    public class RegistryExistenceDetector : InstallDetector
    {
        /// <summary>
        /// Full key path whose first segment names the hive, such as
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Vendor.
        /// </summary>
        private readonly string path;
        public RegistryExistenceDetector(IPackageDetection detection)
            : base(detection)
        {
            if (detection != null)
                this.path = detection.Path;
        }
        
        /// <summary>
        /// Reports whether the key the path names exists, in the default view or, on a 64-bit OS,
        /// in the 64-bit view.
        /// </summary>
        public override bool Detect()
        {
            // For HKEY_LOCAL_MACHINE\SOFTWARE\Vendor the hive name is HKEY_LOCAL_MACHINE and the
            // subkey is SOFTWARE\Vendor; RegistryHelper maps the name to a hive.
            var parentKey = path.Split('\\')[0];
            var subKey = path.Replace(parentKey + "\\", "");
            var registryHive = RegistryHelper.GetRegistryHive(parentKey);
            // The 64-bit view is added only on a 64-bit OS, where the default view of a 32-bit
            // process is redirected.
            var views = Environment.Is64BitOperatingSystem
                ? new[] { RegistryView.Default, RegistryView.Registry64 }
                : new[] { RegistryView.Default };
            foreach (var view in views)
            {
                // Both keys are disposed on each pass, also when the loop returns early.
                using (var baseKey = RegistryKey.OpenBaseKey(registryHive, view))
                using (var key = baseKey.OpenSubKey(subKey))
                {
                    if (key != null)
                        return true;
                }
            }

            return false;
        }
    }

    public class RegistryUninstallStringDetector : InstallDetector
    {
        /// <summary>
        /// Taken from the detection's Value without braces; HasUninstallString adds them.
        /// </summary>
        private readonly string productCode;
        /// <summary>
        /// The value looked up is UninstallString: its presence alone counts as installed.
        /// </summary>
        private readonly string UNINSTALLSTRING_VALUENAME = "UninstallString";
        /// <summary>
        /// Ends with a backslash so the braced product code is appended directly as the subkey.
        /// </summary>
        private readonly string HKLM_UNINSTALL = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

        public RegistryUninstallStringDetector(IPackageDetection detection)
            : base(detection)
        {
            if (detection != null)
                this.productCode = detection.Value;
        }

        public override bool Detect()
        {
            return HasUninstallString(productCode);
        }

        /// <summary>
        /// Code ABC becomes ...\Uninstall\{ABC}; a null or empty code counts as not installed
        /// without reading the registry.
        /// </summary>
        private bool HasUninstallString(string code)
        {
            if (string.IsNullOrEmpty(code))
                return false;

            var key = HKLM_UNINSTALL + "{" + code + "}";

            try
            {
                // Registry.GetValue returns null here both when the key is missing and when the
                // value is, so either case goes on to the 64-bit view.
                if (Registry.GetValue(key, UNINSTALLSTRING_VALUENAME, null) != null)
                {
                    return true;
                }
                else if (Environment.Is64BitOperatingSystem)
                {

                    var parentKey = key.Split('\\')[0];
                    var subKey = key.Replace(parentKey + "\\", "");
                    var registryHive = RegistryHelper.GetRegistryHive(parentKey);
                    // The 64-bit retry splits hive and subkey the same way as
                    // RegistryExistenceDetector.
                    return RegistryHelper.GetRegistry64Value(subKey, UNINSTALLSTRING_VALUENAME, registryHive) != null;
                }
            }
            catch
            {
                // Any registry error, such as denied access, counts as not installed.
                return false;
            }


            return false;
        }
    }

    public class RegistryValueDetector : InstallDetector
    {
        /// <summary>
        /// Full path including the hive name; value is the target that the read value is compared
        /// against.
        /// </summary>
        private readonly string key;
        private readonly string name;
        private readonly string value;
        
        public RegistryValueDetector(IPackageDetection detection)
            : base(detection)
        {
            if (detection != null)
            {
                this.key = detection.Path;
                this.name = detection.Name;
                this.value = detection.Value;
            }
        }
        
        /// <summary>
        /// Returns the value from the default view, or from the 64-bit view when the default lookup
        /// gives null on a 64-bit OS; a failure in that fallback is logged and leaves null.
        /// </summary>
        private static object GetRegistryValue(string key, string name)
        {
            var registryValue = Registry.GetValue(key, name, null);
            try
            {
                if (registryValue == null)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        var parentKey = key.Split('\\')[0];
                        var subKey = key.Replace(parentKey + "\\", "");
                        var registryHive = RegistryHelper.GetRegistryHive(parentKey);
                        registryValue = RegistryHelper.GetRegistry64Value(subKey, name, registryHive);
                    }
                }
            }
            catch(Exception ex)
            {
                LogService.Debug("GetRegistryValue", ex.ToString());
            }
            
            return registryValue;
        }
        
        public override bool Detect()
        {
            // A missing value means not installed, whatever the Comparison.
            var registryValue = GetRegistryValue(key, name);
            if (registryValue == null)
                return false;

            var currentVersion = registryValue.ToString();
            Version cv;
            Version tv;
            // Both sides must parse as Version to be compared as versions; Version.TryParse needs
            // two to four parts, so 5 against 10 falls to the string overload, where 5 < 10 meets
            // only Less.
            if (Version.TryParse(currentVersion, out cv))
            {
                if (Version.TryParse(this.value, out tv))
                {
                    LogService.Debug("Detect", string.Format("currentVersion:{0},targetVertion:{1}", cv, tv));
                    return Compare(cv, tv);
                }
            }
            
            LogService.Debug("Detect", ("cur:" +currentVersion + ",value:" + this.value));
            return Compare(currentVersion, this.value);
        }
        
        /// <summary>
        /// Flags combine: with Greater|Equal, installed 2.1 against target 2.0 gives v &gt; 0 and
        /// returns true, while 1.9 returns false.
        /// </summary>
        private bool Compare(Version currentVersion, Version targetVersion)
        {
            var v = currentVersion.CompareTo(targetVersion);
            if (v == 0 && detection.Comparison.HasFlag(DetectionComparisons.Equal))
            {
                return true;
            }
            else if (v > 0 && detection.Comparison.HasFlag(DetectionComparisons.Greater))
            {
                return true;
            }
            else if (v < 0 && detection.Comparison.HasFlag(DetectionComparisons.Less))
            {
                return true;
            }

            return false;
        }
        
        private bool Compare(string current,string target)
        {
            // Exactly Equal compares text only, so 1.50 against 1.5 is false here, while
            // Equal|Greater parses both to 1.5 and matches.
            if(detection.Comparison == DetectionComparisons.Equal)
            {
                return string.Equals(current, target, StringComparison.OrdinalIgnoreCase);
            }

            // Numbers parse with the invariant culture ("1.5" whatever the locale); text that is
            // no number can meet only the Equal flag, compared as text.
            var ci = CultureInfo.InvariantCulture;
            double cv, tv;
            // AllowThousands lets 1,000 parse as 1000.
            if (!double.TryParse(current, NumberStyles.Float | NumberStyles.AllowThousands, ci.NumberFormat, out cv)
                || !double.TryParse(target, NumberStyles.Float | NumberStyles.AllowThousands, ci.NumberFormat, out tv))
            {
                return detection.Comparison.HasFlag(DetectionComparisons.Equal) && string.Equals(current, target, StringComparison.OrdinalIgnoreCase);
            }

            var v = cv.CompareTo(tv);

            if (v == 0 && detection.Comparison.HasFlag(DetectionComparisons.Equal))
            {
                return true;
            }
            else if (v > 0 && detection.Comparison.HasFlag(DetectionComparisons.Greater))
            {
                return true;
            }
            else if (v < 0 && detection.Comparison.HasFlag(DetectionComparisons.Less))
            {
                return true;
            }

            return false;
        }
    }

    public class UpgradeCodeVersionDetector : InstallDetector
    {
        /// <summary>
        /// Filled from Value, while the target version comes from Version, unlike
        /// RegistryValueDetector, which compares against Value.
        /// </summary>
        private readonly string upgradeCode;
        private readonly string detectionVersion;
        private readonly DetectionComparisons comparison;

        public UpgradeCodeVersionDetector(IPackageDetection detection)
            : base(detection)
        {
            if (detection != null)
            {
                this.upgradeCode = detection.Value;
                this.detectionVersion = detection.Version;
                this.comparison = detection.Comparison;
            }
        }

        public override bool Detect()
        {
            // A null result, meaning no installed product for the upgrade code, reports not
            // installed.
            var installedVersion = WindowsInstaller.GetInstalledProductVersionByUpgradeCode(upgradeCode);
            if (installedVersion == null)
                return false;

            Version targetVersion;
            // An unparsable target version also reports not installed rather than throwing.
            if (!Version.TryParse(detectionVersion, out targetVersion))
                return false;

            // Installed 2.1.0 against target 2.0 is decided by Minor 1 > 0, so v > 0 and the
            // Greater flag decides.
            var v = installedVersion.CompareTo(targetVersion);
            if (v == 0 && comparison.HasFlag(DetectionComparisons.Equal))
            {
                return true;
            }
            else if (v > 0 && comparison.HasFlag(DetectionComparisons.Greater))
            {
                return true;
            }
            else if (v < 0 && comparison.HasFlag(DetectionComparisons.Less))
            {
                return true;
            }

            return false;
        }
    }

}
