/*
 * Describes a target application by process name and optional file version, read from child
 * elements, and checks whether such a process is running. TryParse must run before
 * FindApplicationProcess, which returns false while ProcessName is empty. With no version set, any
 * process of that name counts. Otherwise a process matches only when its main module's version
 * passes VersionExtension.IsCompatibleWith.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageApplication : XmlElement, IPackageApplication
    {
        public string ProcessName { get; private set; }
        public string ProcessFileVersion { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            // Missing child elements leave these null instead of failing the parse.
            ProcessName = element.Element("ProcessName")?.Value;
            ProcessFileVersion = element.Element("ProcessFileVersion")?.Value;
            return true;
        }

        public bool FindApplicationProcess()
        {
            if (string.IsNullOrEmpty(ProcessName))
            {
                return false;
            }

            var targetProcess = Process.GetProcessesByName(ProcessName);
            // A blank version means the name alone decides, so one running instance is enough.
            if (string.IsNullOrWhiteSpace(ProcessFileVersion))
            {
                return targetProcess.Any();
            }

            foreach (var process in targetProcess)
            {
                // MainModule throws for processes of another bitness or with higher rights;
                // those are skipped and the others still checked.
                FileVersionInfo versionInfo;
                try
                {
                    versionInfo = process?.MainModule?.FileVersionInfo;
                }
                catch (Win32Exception)
                {
                    continue;
                }

                // A process with no readable version info is skipped, not treated as a match.
                if (versionInfo != null)
                {
                    if (VersionExtension.IsCompatibleWith(versionInfo, ProcessFileVersion))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
