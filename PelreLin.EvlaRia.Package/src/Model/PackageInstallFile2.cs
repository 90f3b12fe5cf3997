/*
 * Extends the install file entry with a list of return codes to ignore, read from a single
 * comma-separated IgnoredReturnCode element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageInstallFile2 : PackageInstallFile, IPackageInstallFile2
    {
        public IList<int> IgnoredReturnCodes { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element))
            {
                return false;
            }

            // The list is created only after the base parse succeeds, so it stays null when that
            // parse fails.
            IgnoredReturnCodes = new List<int>();
            string ignoredReturnCodesValue = element.Element("IgnoredReturnCode")?.Value;
            if (!string.IsNullOrWhiteSpace(ignoredReturnCodesValue))
            {
                try
                {
                    // For "3010,1641" the list becomes [3010, 1641]. An empty or non-numeric
                    // piece, as in "1,,2", throws, is logged, and makes TryParse return false
                    // while keeping the codes parsed before it.
                    foreach(var ignoredReturnCodeValue in ignoredReturnCodesValue.Split(','))
                    {
                        IgnoredReturnCodes.Add(int.Parse(ignoredReturnCodeValue));
                    }
                }
                catch (Exception ex)
                {
                    LogService.Error(ex);
                    return false;
                }
            }

            return true;
        }
    }
}
