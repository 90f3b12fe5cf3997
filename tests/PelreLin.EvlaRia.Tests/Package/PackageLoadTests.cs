/*
 * Checks that a package archive and its manifest load into the model. RaldaFen reads the
 * Manifest.xml entry and derives a 32-character package id, and PackageManifestLoader fills every
 * manifest section from PackageFixture's template. Localized strings fall back by culture, and
 * extraction refuses entries that would leave the target folder. Most tests use one fixed
 * component id, so expected ids can be computed with PackageIdGenerator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Package
{
    public class PackageLoadTests
    {
        static readonly Guid Id = new Guid("6f1c2a5e-3b7d-4c9e-a1f0-2d4b6e8f0a11");

        [Fact]
        public void RaldaFen_reads_the_manifest_entry_of_its_zip()
        {
            var package = PackageFixture.Package(PackageFixture.Manifest(Id, type: "Product"));

            Assert.True(package.IsProduct);
            Assert.Equal("1.0.3", package.GetPackageDefVer());
            Assert.Equal("Sample", package.GetPackageName());
            // The expected id is built from the component id, platform, arch and version 1.2.3, so
            // any change to how the id is derived shows here.
            Assert.Equal(PackageIdGenerator.Generate(Id, "Windows", "x64", new Version(1, 2, 3)), package.GetPackageId());
            Assert.Equal(32, package.GetPackageId().Length);
        }

        [Fact]
        public void Loader_reads_every_part_of_the_manifest()
        {
            var deps = PackageFixture.Ref(Guid.NewGuid(), "1.2", "Compact") + PackageFixture.Ref(Guid.NewGuid(), "2.0", "Optional");
            var detections = @"<Detection Type=""RegistryValue"" Comparison=""Equal, Greater"" Path=""HKEY_LOCAL_MACHINE\SOFTWARE\X"" Name=""Version"" Value=""1.2"" />"
                + @"<Detection Type=""MsiProductCode"" Value=""A1B2"" />";
            var m = new PackageManifestLoader().Load(PackageFixture.Manifest(Id, "1.2.3.4", "Component", deps, detections));

            Assert.Equal("1.0.3", m.PackageDefVer);
            Assert.Equal(Id, m.Identity.CategoryId);
            Assert.Equal("x64", m.Identity.Arch);
            Assert.Equal(new Version(1, 2, 3, 4), m.Identity.Version);
            // Generate gets "windows" and "X64" while the manifest says Windows and x64; the ids
            // still match, so the letter case of platform and arch does not change the id.
            Assert.Equal(PackageIdGenerator.Generate(Id, "windows", "X64", new Version(1, 2, 3, 4)), m.Identity.GetPackageId());

            var meta = m.Metadata;
            // Metadata holds "$Name", which resolves to the en-US string "Sample".
            Assert.Equal(("Sample", "Component", "en-US", "1.2.3"), (meta.Name, meta.Type, meta.DefaultLang, meta.DisplayVersion));
            // MultiVersion and SupportDownload are absent from the template, so false and true are
            // their defaults; UseShell and RequireAdmin come from the template.
            Assert.Equal((false, false, true, true), (meta.UseShell, meta.MultiVersion, meta.SupportDownload, meta.IsRequireAdmin));
            // The lower-case "beta" in the template maps to VersionStatus.Beta.
            Assert.Equal(VersionStatus.Beta, meta.VersionStatus);
            Assert.Equal(new[] { "en-US", "de-DE" }, m.PackageStrings.SupportCultureNames());

            var prerequisite = m.Prerequisites.Single();
            Assert.Equal(("Any", "4.8", false), (prerequisite.Arch, prerequisite.Version, prerequisite.Visible));
            Assert.Equal(new[] { "Compact", "Optional" }, m.Dependencies.Select(d => d.InstallType));

            var licence = m.Licenses.Single();
            // For de-DE the display name resolves "$Eula" to "Lizenz", while the path comes from
            // the single Path attribute.
            Assert.Equal(("EULA", "Lizenz", "Licenses/eula.rtf"), (licence.Name, licence.GetDisplayName("de-DE"), licence.GetPath("de-DE")));
            Assert.Equal("notes_de.pdf", m.ReleaseNotes.GetReleaseNote("de-DE"));
            Assert.Equal("Sample.Plugin.dll", m.Plugins.Single().FileName);

            var info = m.InstallInfo;
            Assert.Equal("F0E1D2C3-B4A5-4697-8877-665544332211", info.UpgradeCode);
            Assert.Equal("A1B2C3D4-E5F6-4711-8899-AABBCCDDEEFF", info.ProductCode);
            Assert.Equal(("Sample.msi", "/qb", @"C:\Sample", true), (info.InstallFile.FileName, info.InstallFile.CommandLine, info.InstallFile.InstallPath, info.InstallFile.IsInstallPathReadonly));
            // IgnoredReturnCodes is reached through IPackageInstallFile2; the text "3010,1641"
            // becomes the two numbers, in order.
            Assert.Equal(new[] { 3010, 1641 }, ((IPackageInstallFile2)info.InstallFile).IgnoredReturnCodes);
            Assert.Equal(("Sample.exe", "--first"), (info.Startup.FileName, info.Startup.Argument));
            Assert.Equal("Shell", info.InstallWay.Value);
            Assert.Equal("Sample", info.PackageApplication.ProcessName);
            // The total size adds both locations, 100 + 50 = 150; the actual total of 110 takes
            // C's ActualSize of 60 plus D's Size of 50, since D gives no ActualSize.
            Assert.Equal(150, info.RequiredDiskSpace.GetTotalSize());
            Assert.Equal(110, ((IPackageRequiredDiskSpace2)info.RequiredDiskSpace).GetTotalActualSize());

            Assert.Equal(new[] { DetectionType.RegistryValue, DetectionType.MsiProductCode }, info.Detections.Select(d => d.Type).ToArray());
            // The attribute text "Equal, Greater" parses to the flags Equal | GreaterThan.
            Assert.Equal(DetectionComparisons.Equal | DetectionComparisons.GreaterThan, info.Detections.First().Comparison);
        }

        [Fact]
        public void Identity_without_arch_serves_as_a_set_key()
        {
            // Removing the Arch element leaves Arch null; the identity must still hash and equal
            // itself to serve as a HashSet key.
            var m = new PackageManifestLoader().Load(PackageFixture.Manifest(Id).Replace("<Arch>x64</Arch>", ""));

            Assert.Null(m.Identity.Arch);
            Assert.Contains(m.Identity, new HashSet<IPackageIdentity> { m.Identity });
        }

        /// <summary>
        /// GetFile extracts a root entry beside the archive under the name's subfolder.
        /// </summary>
        [Fact]
        public void GetFile_extracts_into_a_new_subfolder()
        {
            var package = new RaldaFen(PackageFixture.Zip("Manifest.xml", PackageFixture.Manifest(Id), "Sample.msi", "x"));

            // A fresh Guid folder in the requested name keeps each run's extracted Sample.msi
            // apart from the others.
            var file = package.GetFile(Guid.NewGuid().ToString("N") + "/Sample.msi");

            Assert.Equal("x", File.ReadAllText(file.FullName));
        }

        /// <summary>
        /// "$" values resolve through the package strings; a requested culture maps to the nearest
        /// supported one (CultureConvertor), else to Metadata/DefaultLang.
        /// </summary>
        [Theory]
        [InlineData("de-DE", "Beispiel")]
        [InlineData("de", "Beispiel")]
        [InlineData("de-AT", "Beispiel")]
        [InlineData("fr-FR", "Sample")]
        [InlineData(null, "Sample")]
        public void Localized_strings_fall_back_by_culture(string culture, string expected)
        {
            var m = new PackageManifestLoader().Load(PackageFixture.Manifest(Id));

            // "de" and "de-AT" land on de-DE as the nearest supported culture; "fr-FR" and null
            // have none, so they use DefaultLang en-US and give "Sample".
            Assert.Equal(expected, m.Metadata.GetNameByCulture(culture));
        }

        /// <summary>
        /// ExtractArchiveTo refuses an archive with an entry that would land outside its folder.
        /// </summary>
        [Theory]
        [InlineData("Files/readme.txt", true)]
        [InlineData(@"Files\..\..\evil.txt", false)]
        [InlineData("/tmp/evil.txt", false)]
        [InlineData(@"C:\evil.txt", false)]
        public void Extraction_rejects_entries_leaving_the_folder(string entryName, bool accepted)
        {
            var package = new RaldaFen(PackageFixture.Zip("Manifest.xml", PackageFixture.Manifest(Id), entryName, "x"));
            // The target sits below a fresh Guid folder, so the check below can search that folder
            // and find only what this extraction wrote.
            var target = Path.Combine(PackageFixture.Root, Guid.NewGuid().ToString("N"), "cache");

            if (accepted)
            {
                package.ExtractArchiveTo(target);
                // An accepted entry lands inside the target under a folder named after the archive
                // file, keeping its relative path.
                Assert.True(File.Exists(Path.Combine(target, package.ArchiveFile.Name, entryName)));
            }
            else
            {
                // The rejected names climb out through "..", or are rooted in Unix or Windows
                // form; each makes ExtractArchiveTo throw InvalidDataException.
                Assert.Throws<InvalidDataException>(() => package.ExtractArchiveTo(target));
                // No file may remain anywhere under the Guid folder, so after a refusal not even
                // Manifest.xml is left on disk.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target), "*", SearchOption.AllDirectories));
            }
        }
    }
}
