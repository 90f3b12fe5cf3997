/*
 * Treats an MSI product as installed when Windows Installer reports it as advertised or installed
 * and its DisplayVersion under the machine Uninstall key meets the configured comparison. Detect
 * first checks the product state. IsExpectedVersion then reads the registry through
 * GetProductDisplayVersion and passes both versions, after Coerce, to the shared Compare in the
 * base class.
 */
using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;
using Microsoft.Win32;
using PelreLin.EvlaRia.Utility.Win32;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Package.Detector
{
    /// <summary>
    /// DisplayVersion的Msi检测器
    /// </summary>
    public class MsiAndRegistryDetector : InstallDetector
    {
        /// <summary>
        /// 产品类别（唯一码）
        /// </summary>
        private readonly string productCode;

        /// <summary>
        /// 版本
        /// </summary>
        private readonly string displayVersion;

        /// <summary>
        /// 比较类型
        /// </summary>
        private readonly DetectionComparisons comparison;

        /// <summary>
        /// 注册表：DisplayVersion
        /// </summary>
        private readonly string DISPLAYVERSION_VALUENAME = "DisplayVersion";

        /// <summary>
        /// 注册表中的卸载信息路径
        /// </summary>
        private readonly string HKLM_UNINSTALL = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public MsiAndRegistryDetector(IPackageDetection detection) : base(detection)
        {
            if (detection != null)
            {
                productCode = detection.Value;
                displayVersion = detection.Version;
                comparison = detection.Comparison;
            }
        }

        public override bool Detect()
        {
            // The configured code is wrapped in braces here, so Value must hold it without them.
            var msiState = MsiInterop.MsiQueryProductState($"{{{productCode}}}");
            if (msiState != MsiInstallState.Advertised && msiState != MsiInstallState.Installed) return false;
            // Unlike MsiInstallDetector, a blank expected version makes detection fail rather than
            // succeed.
            if (string.IsNullOrWhiteSpace(displayVersion)) return false;

            return IsExpectedVersion();
        }

        private bool IsExpectedVersion()
        {
            string productDisplayVersion = GetProductDisplayVersion(productCode);
            // A missing registry value counts as not installed. A value that is present but not a
            // dotted version makes the Version constructor throw.
            if (string.IsNullOrWhiteSpace(productDisplayVersion)) return false;
            var installVersion = new Version(productDisplayVersion);
            var expectedVersion = new Version(displayVersion);

            return Compare(comparison, installVersion.Coerce(), expectedVersion.Coerce());
        }
        
        /// <summary>
        /// 从注册表一览中找到版本号
        /// </summary>
        /// <param name="code">产品的唯一Id</param>
        /// <returns>DisplayVersion</returns>
        private string GetProductDisplayVersion(string code)
        {
            string productDisplayVersion = string.Empty;
            var hklmUninstallProductKey = $"{HKLM_UNINSTALL}{{{code}}}";
            //hklmUninstallProductKey:注册表中的$NodeName、DISPLAYVERSION_VALUENAME：$ValueName、null:defaultValue
            object registryDisplayVersion = Registry.GetValue(hklmUninstallProductKey, DISPLAYVERSION_VALUENAME, null);
            try
            {
                // A second lookup through RegistryHelper happens only when the first finds nothing
                // on a 64-bit system. Failures in that path are caught and give an empty string.
                if (registryDisplayVersion == null && Environment.Is64BitOperatingSystem)
                {
                    // For this key the hive part is HKEY_LOCAL_MACHINE, and the Replace leaves
                    // SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{code} as the subkey.
                    var hiveString = hklmUninstallProductKey.Split('\\')[0];
                    var key = hklmUninstallProductKey.Replace(hiveString + @"\", "");
                    RegistryHive registryHive = RegistryHelper.GetRegistryHive(hiveString);
                    registryDisplayVersion = RegistryHelper.GetRegistry64Value(key, DISPLAYVERSION_VALUENAME, registryHive);
                    productDisplayVersion = registryDisplayVersion?.ToString();
                }
                else if (registryDisplayVersion != null)
                {
                    productDisplayVersion = registryDisplayVersion.ToString();
                }
            }
            catch
            {
                productDisplayVersion = string.Empty;
            }

            return productDisplayVersion;
        }
    }
}
