/*
 * Single-file download whose component is the package's patch component, resolved through
 * PackageProvider.
 */
using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Hub
{
    public class SinglePatchDownloadTask : SingleDownloadTask
    {
        public SinglePatchDownloadTask(IPackage package, IServiceProvider sp) : base(package, sp)
        {
        }

        protected override IPackage GetDownloadComponentPackage()
        {
            return this.Package.GetPatchComponent(this.PackageProvider);
        }
    }
}
