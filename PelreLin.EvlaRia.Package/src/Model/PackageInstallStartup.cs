/*
 * Reads a startup entry whose element text is the file name and whose Argument attribute supplies
 * the arguments. It returns true even when the base check fails, which leaves both values null.
 * Read errors are logged and rethrown.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageInstallStartup : XmlElement, IPackageInstallStartup
    {
        public string FileName { get; private set; }
        public string Argument { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element))
            {
                return true;
            }

            try
            {
                FileName = element?.Value;
                Argument = element?.Attribute("Argument")?.Value;

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("PackageInstallStartup.TryParse", ex.Message);
                throw;
            }
        }
    }
}
