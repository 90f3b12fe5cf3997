/*
 * Builds a PackageManifest from XML text or from a stream by loading an XDocument and passing its
 * root to PackageManifest.TryParse.
 */
using System;
using System.IO;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageManifestLoader : XmlFileLoader<IPackageManifest>
    {
        public override IPackageManifest Load(string xml)
        {
            var document = XDocument.Parse(xml);
            return LoadDocument(document);
        }

        public override IPackageManifest Load(Stream stream)
        {
            var document = XDocument.Load(stream);
            return LoadDocument(document);
        }

        private IPackageManifest LoadDocument(XDocument document)
        {
            if (document == null)
            {
                return null;
            }

            // The version check runs before any parsing, so a bad root fails before a manifest
            // object is built.
            var xManifest = document.Root;
            // Throws when the attribute is missing or not a valid version.
            Version.Parse(xManifest.Attribute("PackageDefVer").Value);
            var packageManifest = new PackageManifest();
            // The parse result is discarded, so the manifest is returned even when a section could
            // not be read.
            packageManifest.TryParse(xManifest);

            return packageManifest;
        }
    }
}
