/*
 * Single-file download whose component is the package's core component, resolved through
 * PackageProvider; only that component's install file is fetched.
 */
using System;

using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;

namespace PelreLin.EvlaRia.Hub
{
    public class SingleProductDownloadTask : SingleDownloadTask
    {
        public SingleProductDownloadTask(IPackage package, IServiceProvider sp) : base(package, sp)
        {
        }

        protected override IPackage GetDownloadComponentPackage()
        {
            return this.Package.GetCoreComponent(this.PackageProvider);
        }
    }
}
