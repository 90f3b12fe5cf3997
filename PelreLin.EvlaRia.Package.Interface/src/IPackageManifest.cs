/*
 * Declares the parsed manifest of a package and one interface for each of its sections: identity,
 * metadata, prerequisites and dependencies, localized strings, licenses, release notes, install
 * info and plug-ins. Every section is an IXmlElement parsed from its own element. IPackageManifest
 * has its own TryParse over the whole element but is not an IXmlElement, so it has no Xml or
 * IsEmpty. Prerequisites and dependencies are sequences of IPackageRef, which IPackageCollection
 * resolves to packages.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PelreLin.EvlaRia.Package.Interface
{
    /// <summary>
    /// The parsed Manifest.xml of a package.
    /// </summary>
    public interface IPackageManifest
    {
        string PackageDefVer { get; }
        IPackageIdentity Identity { get; }
        IPackageMetadata Metadata { get; }
        IPackagePrerequisites Prerequisites { get; }
        IPackageDependencies Dependencies { get; }
        IPackageStrings PackageStrings { get; }
        IPackageLicenses Licenses { get; }
        IPackageReleaseNotes ReleaseNotes { get; }
        IPackageInstallInfo InstallInfo { get; }
        IPackagePlugins Plugins { get; }

        bool TryParse(XElement element);
    }

    public interface IPackageIdentity : IXmlElement
    {
        /// <summary>
        /// This is a Guid, while EvlaRiaConsts keeps the hub's own id as a string compared ignoring
        /// case, so comparing the two means formatting or parsing one side.
        /// </summary>
        Guid CategoryId { get; }
        string Platform { get; }
        string Arch { get; }
        /// <summary>
        /// This is a full System.Version, unlike the string Version of IPackageRef, which may be
        /// only a prefix such as "1.2".
        /// </summary>
        Version Version { get; }

        string GetPackageId();
    }

    /// <summary>
    /// Package metadata; values starting with "$" are keys into the package strings.
    /// </summary>
    public interface IPackageMetadata : IXmlElement
    {
        string PackageName { get; }
        string ProductImage { get; }
        string ComponentImage { get; }
        string Type { get; }
        string DefaultLang { get; }
        /// <summary>
        /// When true, DownloadTaskFactory gives the package a ShellDownloadTask, and it checks this
        /// before testing whether the package is a product patch.
        /// </summary>
        bool UseShell { get; }
        bool MultiVersion { get; }
        bool SupportDownload { get; }
        bool IsRequireAdmin { get; }
        string DisplayVersion { get; }
        VersionStatus VersionStatus { get; }
        string Name { get; }
        string Description { get; }

        string GetNameByCulture(string cultureName);
        string GetDescriptionByCulture(string cultureName);
        string GetVersionInfoByCulture(string cultureName);
    }

    public interface IPackagePrerequisites : IXmlElement, IEnumerable<IPackageRef>
    {
    }

    public interface IPackageDependencies : IXmlElement, IEnumerable<IPackageRef>
    {
    }

    /// <summary>
    /// The localized strings of a package, by name and culture.
    /// </summary>
    public interface IPackageStrings : IXmlElement
    {
        string DefaultCultureName { get; set; }

        string GetString(string name, string cultureName);
        IList<string> SupportCultureNames();
    }

    public interface IPackageStringItem
    {
        string Name { get; }
        string Value { get; }
        string CultureName { get; }
    }

    public interface IPackageLicenses : IXmlElement, IEnumerable<IPackageLicense>
    {
        IList<IPackageLicense> Licenses { get; }
    }

    public interface IPackageLicense : IXmlElement
    {
        string Name { get; }

        string GetDisplayName(string cultureName);
        string GetPath(string cultureName);
    }

    public interface IPackageReleaseNotes : IXmlElement
    {
        string FileName { get; }

        string GetReleaseNote(string cultureName);
    }

    public interface IPackagePlugins : IXmlElement, IEnumerable<IPackagePlugin>
    {
    }

    public interface IPackagePlugin : IXmlElement
    {
        string FileName { get; }
    }

    public interface ILocalizationItem
    {
        string CultureId { get; }
        string Description { get; }
        string ReleaseNote { get; }
    }

    /// <summary>
    /// It adds no members to IXmlElement.
    /// </summary>
    public interface IPackageLocalization : IXmlElement
    {
    }
}
