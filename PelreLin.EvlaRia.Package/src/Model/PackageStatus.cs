/*
 * Lists the states a package can be in, from None, the default zero value, through downloading and
 * installing to Installed.
 */
using System.IO.Compression;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Package.Model
{
    public enum PackageStatus
    {
        None,
        Downloading,
        Downloaded,
        Installing,
        Installed
    }    
}
