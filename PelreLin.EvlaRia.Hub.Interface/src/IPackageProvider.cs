using PelreLin.EvlaRia.Package.Interface;
using System.IO;

namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// A corresponding logic layer which loads resource(i.e. installer file) from remote or local file system
    /// </summary>
    public interface IPackageProvider : IPackageCollection
    {
        /// <summary>
        /// Checks and loads installer files by package id from the package collection.
        /// </summary>
        bool IsPackageExisted(string packageId);

        FileInfo GetPackageFile(string packageId);

        IPackage GetPackage(IProductIdentity identity);
    }
}
