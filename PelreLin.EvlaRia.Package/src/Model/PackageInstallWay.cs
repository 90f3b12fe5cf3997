/*
 * Reads the install-way element's text into Value. A failed base check still returns true and
 * leaves Value null. Any read error is logged and rethrown.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageInstallWay : XmlElement, IPackageInstallWay
    {
        public string Value { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element))
            {
                return true;
            }

            try
            {
                Value = element?.Value;

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("PackageInstallWay.TryParse", ex.Message);
                throw;
            }
        }
    }
}
