using System;

namespace PelreLin.EvlaRia.Package.Interface
{
    /// <summary>
    /// Release status of a package version; parsed from the manifest ignoring case and stored as int.
    /// </summary>
    public enum VersionStatus
    {
        Normal,
        Latest,
        Beta,
        Deprecated
    }

    /// <summary>
    /// The Type attribute of a Detection element; names must equal the manifest strings (parsed case-sensitively).
    /// </summary>
    public enum DetectionType
    {
        None,
        Custom,
        MSI,
        RegistryExistence,
        RegistryValue,
        MSIAndRegistryValue,
        RegistryUninstallString,
        UpgradeCodeVersion,
        MsiProductCode,
        MsiComponent,
        SoftwareCodeDetection
    }

    /// <summary>
    /// How the installed version is compared with the expected one; flags combine, e.g. "Equal, Greater" means at least.
    /// GreaterThan and LessThan are the same values as Greater and Less.
    /// </summary>
    [Flags]
    public enum DetectionComparisons
    {
        Undefined = 0,
        Equal = 1,
        Greater = 2,
        Less = 4,
        GreaterThan = Greater,
        LessThan = Less
    }

    /// <summary>
    /// Metadata/Type values of a manifest that the programs test for, compared as strings.
    /// </summary>
    public enum PackageType
    {
        Product,
        Package,
        PatchBundle
    }
}
