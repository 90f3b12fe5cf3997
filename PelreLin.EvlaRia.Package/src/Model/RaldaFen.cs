/*
 * A package backed by a zip file on disk. Its manifest is parsed lazily from the "Manifest.xml"
 * entry on first access and cached for the object's lifetime. The type flags, compatibility check,
 * id and plugin loading all read that cached manifest. Plugins are expected to be already
 * extracted into a "Plugins" folder under the directory that `GetPlugins` is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class RaldaFen : IPackage
    {
        private readonly FileInfo archiveFile;

        private IPackageManifest manifest;

        /// <summary>
        /// Both a null argument and a file that doesn't exist are reported as
        /// `ArgumentNullException`.
        /// </summary>
        public RaldaFen(FileInfo archiveFile)
        {
            if (archiveFile == null || !archiveFile.Exists)
            {
                throw new ArgumentNullException(nameof(archiveFile));
            }

            this.archiveFile = archiveFile;
        }

        public FileInfo ArchiveFile
        {
            get
            {
                return this.archiveFile;
            }
        }

        public bool IsCompatibleWith(IPackageRef packageRef)
        {
            if (packageRef == null)
            {
                return false;
            }

            if (
                this.Manifest.Identity.CategoryId == packageRef.ComponentId
                && this.Manifest.Identity.Platform == packageRef.Platform
                && (this.Manifest.Identity.Arch == packageRef.Arch || packageRef.Arch == "Any")
                && this.Manifest.Identity.Version.IsCompatibleWith(packageRef.Version))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first read opens the archive, and later reads return the cached instance. A read
        /// that throws leaves the field null, so the next access tries again.
        /// </summary>
        public IPackageManifest Manifest
        {
            get
            {
                if (this.manifest == null)
                {
                    this.manifest = this.ReadManifest();
                }

                return this.manifest;
            }
        }

        public bool IsPatch
        {
            get
            {
                // The type flags compare case-sensitively, so a manifest type of "patch" makes all
                // three false.
                return this.Manifest.Metadata.Type == "Patch";
            }
        }

        public bool IsComponent
        {
            get
            {
                return this.Manifest.Metadata.Type == "Component";
            }
        }

        public bool IsProduct
        {
            get
            {
                return this.Manifest.Metadata.Type == "Product";
            }
        }

        public bool IsCritical { get; set; }

        public bool IsVisible { get; set; }

        public bool IsExternal { get; set; }

        /// <summary>
        /// A missing "Manifest.xml" entry makes `GetEntry` return null, and calling `Open` on it
        /// throws. The exception propagates to the `Manifest` caller after the file stream is
        /// closed.
        /// </summary>
        private IPackageManifest ReadManifest()
        {
            Stream fileStream = null;
            try
            {
                fileStream = File.OpenRead(this.archiveFile.FullName);

                var zip = new ZipArchive(fileStream);

                using (var manifestStream = zip.GetEntry("Manifest.xml").Open())
                {
                    var manifestLoader = new PackageManifestLoader();
                    this.manifest = manifestLoader.Load(manifestStream);

                    return this.manifest;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        public IList<Assembly> GetPlugins(string directory)
        {
            List<Assembly> assemblies = new List<Assembly>();

            if (this.Manifest.Plugins == null || !this.Manifest.Plugins.Any())
            {
                return assemblies;
            }

            foreach (var p in this.Manifest.Plugins)
            {
                string relativeFilePath = "Plugins/" + p.FileName;
                // Names that resolve outside the Plugins folder (rooted, or with "..") are
                // rejected to keep plugin loading inside it.
                string pluginFolder = Path.GetFullPath(Path.Combine(directory, "Plugins")) + Path.DirectorySeparatorChar;
                string filePath = Path.GetFullPath(Path.Combine(directory, relativeFilePath));
                if (!filePath.StartsWith(pluginFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException();
                }

                // A declared plugin that isn't on disk is skipped without error. A name that
                // escapes the folder, by contrast, throws `InvalidDataException` and aborts the
                // whole load.
                if (File.Exists(filePath))
                {
                    Assembly assembly = Assembly.LoadFile(filePath);
                    assemblies.Add(assembly);
                }
            }

            return assemblies;
        }

        public string GetPackageDefVer()
        {
            return this.Manifest.PackageDefVer;
        }

        public string GetPackageId()
        {
            return this.Manifest.Identity.GetPackageId();
        }

        public string GetPackageName()
        {
            return this.Manifest.Metadata.Name;
        }
    }
}
