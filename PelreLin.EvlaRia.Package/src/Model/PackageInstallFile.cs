/*
 * Reads the installer file entry: file name, command lines, executable name, builder, install path
 * and two flags. Text children map straight to strings and stay null when absent, and the flags
 * default to false when absent. InstallPath has a public setter, so callers can replace the parsed
 * path.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageInstallFile : XmlElement, IPackageInstallFile
    {
        public string FileName { get; private set; }
        public string CommandLine { get; private set; }
        public string SilentCommandLine { get; private set; }
        public string ExecuteFileName { get; private set; }
        public string InstallPath { get; set; }
        public bool IsInstallPathReadonly { get; private set; }
        public string Builder { get; private set; }
        public bool OutputExeInstallLog { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            FileName = element.Element("FileName")?.Value;
            CommandLine = element.Element("CommandLine")?.Value;
            SilentCommandLine = element.Element("SilentCommandLine")?.Value;
            ExecuteFileName = element.Element("ExecuteFileName")?.Value;
            Builder = element.Element("Builder")?.Value;

            XElement installPath = element.Element("InstallPath");
            InstallPath = installPath?.Value;
            // IsReadonly is an attribute on InstallPath, so it can be true only when InstallPath
            // exists.
            XAttribute isInstallPathReadonly = installPath?.Attribute("IsReadonly");
            // bool.Parse accepts only "true" or "false" in any case, so a value such as "1" throws
            // FormatException out of TryParse.
            IsInstallPathReadonly = isInstallPathReadonly != null && bool.Parse(isInstallPathReadonly.Value);

            XElement outputExeInstallLog = element.Element("OutputExeInstallLog");
            OutputExeInstallLog = outputExeInstallLog != null && bool.Parse(outputExeInstallLog.Value);

            return true;
        }
    }
}
