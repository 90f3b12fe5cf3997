/*
 * Finds package files in a local storage folder by package id and wraps each one that exists in a
 * package object. It also keeps a single shared registry of service objects keyed by type. Lookups
 * by product identity or package reference first build a package id from the id, platform, arch
 * and version, then reuse the id lookup. That lookup maps the id to a file path and returns null
 * when no file exists there.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using System;
using System.IO;
using System.Linq;

namespace PelreLin.EvlaRia.Hub
{
    class PackageProvider : IPackageProvider, IPackageCollection
    {
        public PackageProvider()
        {
            // Creates the storage folder up front, because later lookups only test whether files
            // exist and never create it.
            Initialize();
        }

        public bool IsPackageExisted(string packageId)
        {
            // Unlike GetPackage, this does not check for a blank id before building the path.
            return GetPackageFile(packageId).Exists;
        }

        public IPackage GetPackage(string packageId)
        {
            if (string.IsNullOrWhiteSpace(packageId))
            {
                return null;
            }

            var file = GetPackageFile(packageId);
            if (!file.Exists)
            {
                return null;
            }

            return new RaldaFen(file);
        }

        public IPackage GetPackage(IProductIdentity identity)
        {
            if (null == identity)
            {
                return null;
            }

            // new Version throws on a null or badly formed version string such as "abc", so only a
            // null identity turns into a null result here.
            var packageId = PackageIdGenerator.Generate(identity.CategoryId, identity.Platform, identity.Arch, new Version(identity.Version));
            if (string.IsNullOrWhiteSpace(packageId))
            {
                return null;
            }

            return GetPackage(packageId);
        }

        public IPackage GetPackage(IPackageRef packageRef)
        {
            if (null == packageRef)
            {
                return null;
            }

            // The package id is built the same way as for an identity, but from the component id
            // instead of the category id.
            var packageId = PackageIdGenerator.Generate(packageRef.ComponentId, packageRef.Platform, packageRef.Arch, new Version(packageRef.Version));
            if (string.IsNullOrWhiteSpace(packageId))
            {
                return null;
            }

            return GetPackage(packageId);
        }

        public FileInfo GetPackageFile(string packageId)
        {
            var packageFilePath = InstallationUtility.GetPackagePath(packageId);
            return new FileInfo(packageFilePath);
        }

        private void Initialize()
        {
            var folder = new DirectoryInfo(InstallationUtility.PackageStorageFolder);
            if (!folder.Exists)
            {
                folder.Create();
            }
        }
    }

    public class ServiceProvider : IServiceProvider
    {
        static ServiceProvider instance;

        /// <summary>
        /// Creates the shared instance the first time it is read.
        /// </summary>
        public static ServiceProvider Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new ServiceProvider();
                }

                return instance;
            }
        }

        public void AddService<T>(T service) where T : class
        {
            var type = typeof(T);
            // The key is the generic type argument, not the service's runtime type, so adding a
            // second service under the same T throws.
            if (this.services.ContainsKey(type))
                throw new Exception("Service already existed.");

            this.services.Add(type, service);
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }

        public object GetService(Type serviceType)
        {
            if (this.services.ContainsKey(serviceType))
                return this.services[serviceType];

            // If there is no exact match, this returns the first key that is the requested type's
            // subtype. For example, asking for an interface returns a service registered under a
            // class that implements it.
            var key = this.services.Keys.FirstOrDefault(i => serviceType.IsAssignableFrom(i));
            if (null != key)
                return this.services[key];

            // Can not found
            return null;
        }

        readonly System.Collections.Generic.Dictionary<Type, object> services = new System.Collections.Generic.Dictionary<Type, object>();
    }
}
