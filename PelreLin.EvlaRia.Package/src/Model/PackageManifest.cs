/*
 * Models a whole package manifest and parses it from the root element into identity, metadata,
 * prerequisites, dependencies, licenses, release notes, install info and plugins. One
 * PackageStrings instance is created first and passed to metadata, licenses and release notes, so
 * their localized lookups share it. TryParse reads Strings before the other sections and ignores
 * each section's own result. Only after Metadata is parsed does it copy DefaultLang into the
 * strings table as the default culture.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageManifest : IPackageManifest
    {
        public PackageManifest()
        {
            Identity = new PackageIdentity();
            PackageStrings = new PackageStrings();
            Metadata = new PackageMetadata(PackageStrings);
            Prerequisites = new PackagePrerequisites();
            Dependencies = new PackageDependencies();
            Licenses = new PackageLicenses(PackageStrings);
            ReleaseNotes = new PackageReleaseNotes(PackageStrings);
            InstallInfo = new PackageInstallInfo();
            Plugins = new PackagePlugins();
        }

        public string PackageDefVer { get; private set; }
        public IPackageIdentity Identity { get; }
        public IPackageMetadata Metadata { get; }
        public IPackagePrerequisites Prerequisites { get; }
        public IPackageDependencies Dependencies { get; }
        public IPackageStrings PackageStrings { get; }
        public IPackageLicenses Licenses { get; }
        public IPackageReleaseNotes ReleaseNotes { get; }
        public IPackageInstallInfo InstallInfo { get; }
        public IPackagePlugins Plugins { get; }

        public virtual bool TryParse(XElement element)
        {
            if (element == null)
            {
                return false;
            }

            // A missing PackageDefVer attribute throws NullReferenceException here instead of
            // returning false.
            PackageDefVer = element.Attribute("PackageDefVer").Value;
            PackageStrings.TryParse(element.Element("Strings"));
            Identity.TryParse(element.Element("Identity"));
            Metadata.TryParse(element.Element("Metadata"));
            Prerequisites.TryParse(element.Element("Prerequisites"));
            Dependencies.TryParse(element.Element("Dependencies"));
            Licenses.TryParse(element.Element("LicenseAgreements"));
            ReleaseNotes.TryParse(element.Element("ReleaseNotes"));
            InstallInfo.TryParse(element.Element("InstallInfo"));
            Plugins.TryParse(element.Element("Plugins"));

            this.PackageStrings.DefaultCultureName = this.Metadata.DefaultLang;
            return true;
        }

        public string PackageFileName
        {
            get
            {
                // Example: Platform "win", Arch "x64" and Version 1.2.0 give
                // "<guid>-win-x64-1.2.0", with the Guid in its default hyphenated form. Null parts
                // become empty text.
                return $"{Identity.CategoryId}-{Identity.Platform}-{Identity.Arch}-{Identity.Version}";
            }
        }
    }
}
