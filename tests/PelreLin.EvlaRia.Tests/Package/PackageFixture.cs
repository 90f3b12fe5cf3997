/*
 * Supplies the manifest text and package archives that the package tests load. Manifest fills one
 * template that holds every section the loader reads, leaving id, version, type, dependencies and
 * detections to the caller. Ref writes one dependency element, and Zip writes name and text pairs
 * into a fresh archive under Root. Package combines Zip and Manifest into a RaldaFen. Each archive
 * gets a Guid name, so tests never share a file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Tests.Package
{
    /// <summary>
    /// Builds small manifests and package zips in the test machine's temporary folder (TestEntry
    /// also points Mono's registry there).
    /// </summary>
    static class PackageFixture
    {
        /// <summary>
        /// Created when the class is first used; CreateDirectory returns the existing folder if it
        /// is already there, so repeated runs reuse it.
        /// </summary>
        public static readonly string Root = Directory.CreateDirectory(Path.Combine(TestEntry.MachineFolder, "Packages")).FullName;

        /// <summary>
        /// Everything except the five parameters is fixed so the loader tests can check exact
        /// values; DisplayVersion stays 1.2.3 whatever version is passed.
        /// </summary>
        public static string Manifest(Guid id, string version = "1.2.3", string type = "Component", string dependencies = "", string detections = "")
        {
            return $@"<Manifest PackageDefVer=""1.0.3"">
  <Strings>
    <Culture Name=""en-US""><String Name=""Name"">Sample</String><String Name=""Eula"">Licence</String><String Name=""Notes"">notes_en.pdf</String></Culture>
    <Culture Name=""de-DE""><String Name=""Name"">Beispiel</String><String Name=""Eula"">Lizenz</String><String Name=""Notes"">notes_de.pdf</String></Culture>
  </Strings>
  <Identity><ComponentId>{id}</ComponentId><Platform>Windows</Platform><Arch>x64</Arch><Version>{version}</Version></Identity>
  <Metadata><Name>$Name</Name><Vendor>Example</Vendor><Type>{type}</Type><DefaultLang>en-US</DefaultLang><DisplayVersion>1.2.3</DisplayVersion>
    <RequireAdmin>true</RequireAdmin><VersionStatus>beta</VersionStatus><UseShell>false</UseShell></Metadata>
  <Prerequisites><Package ComponentId=""0b3f6c1d-8e2a-4f57-9c3b-7a1e5d2f4c60"" Platform=""Windows"" Arch=""Any"" Version=""4.8"" Visible=""false"" /></Prerequisites>
  <Dependencies>{dependencies}</Dependencies>
  <LicenseAgreements><LicenseAgreement Name=""EULA"" Path=""Licenses/eula.rtf"">$Eula</LicenseAgreement></LicenseAgreements>
  <ReleaseNotes>$Notes</ReleaseNotes>
  <InstallInfo>
    <Detections>{detections}</Detections>
    <InstallFile><FileName>Sample.msi</FileName><CommandLine>/qb</CommandLine><InstallPath IsReadonly=""true"">C:\Sample</InstallPath><IgnoredReturnCode>3010,1641</IgnoredReturnCode></InstallFile>
    <RequiredDiskSpace><Location Location=""C:\"" Size=""100"" ActualSize=""60"" /><Location Location=""D:\"" Size=""50"" /></RequiredDiskSpace>
    <Application><ProcessName>Sample</ProcessName></Application>
    <UpgradeCode>F0E1D2C3-B4A5-4697-8877-665544332211</UpgradeCode>
    <ProductCode>A1B2C3D4-E5F6-4711-8899-AABBCCDDEEFF</ProductCode>
    <Startup Argument=""--first"">Sample.exe</Startup>
    <InstallWay>Shell</InstallWay>
  </InstallInfo>
  <Plugins><Plugin>Sample.Plugin.dll</Plugin></Plugins>
</Manifest>";
        }

        /// <summary>
        /// A null installType is written as an empty InstallType attribute, since interpolation
        /// turns null into empty text.
        /// </summary>
        public static string Ref(Guid id, string version, string installType)
        {
            return $@"<Package ComponentId=""{id}"" Platform=""Windows"" Arch=""x64"" Version=""{version}"" InstallType=""{installType}"" />";
        }

        /// <summary>
        /// Writes a zip holding the given entries (name, text), the first usually "Manifest.xml".
        /// </summary>
        public static FileInfo Zip(params string[] nameAndText)
        {
            var file = new FileInfo(Path.Combine(Root, Guid.NewGuid().ToString("N") + ".zip"));
            using (var stream = file.Create())
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                // Walks the array in steps of two, taking each even index as an entry name and the
                // next as its text, so the arguments must come in pairs.
                for (int i = 0; i < nameAndText.Length; i += 2)
                {
                    // Disposing the writer closes the entry stream, and in Create mode a
                    // ZipArchive needs an entry closed before the next one is written.
                    using (var writer = new StreamWriter(archive.CreateEntry(nameAndText[i]).Open(), Encoding.UTF8))
                    {
                        writer.Write(nameAndText[i + 1]);
                    }
                }
            }

            // Refresh reloads the FileInfo's cached attributes, so the returned object shows the
            // finished file.
            file.Refresh();
            return file;
        }

        /// <summary>
        /// The manifest is always stored under the entry name Manifest.xml, which RaldaFen reads.
        /// </summary>
        public static RaldaFen Package(string manifestXml)
        {
            return new RaldaFen(Zip("Manifest.xml", manifestXml));
        }
    }
}
