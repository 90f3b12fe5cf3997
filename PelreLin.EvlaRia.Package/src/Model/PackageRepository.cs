using System;
using System.Collections.Generic;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Implements package collection for manager previous installed package and deployed package.
    /// </summary>
    public class PackageRepository:IPackageRepository
    {
        /// <summary>
        /// Identity equality is the uniqueness key: AddPackage never stores two packages with equal
        /// identities.
        /// </summary>
        private readonly IList<IPackage> packages;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageRepository"/> class.
        /// </summary>
        public PackageRepository()
        {
            packages = new List<IPackage>();
        }

        /// <summary>
        /// 添加的package集合信息
        /// </summary>
        /// <param name="package"></param>
        public void AddPackage(IPackage package)
        {
            // A duplicate identity is ignored silently, so the first package added wins; a null
            // package throws ArgumentNullException.
            if (!ContainsPackage(package))//是否已经添加
            packages.Add(package);
        }
        
        /// <summary>
        /// Gets all installed packages.
        /// </summary>
        /// <returns>A package collection.</returns>
        public IList<IPackage> GetPackages()
        {
            // Returns the live list, so changes made by the caller affect the repository.
            return packages;
        }

        /// <summary>
        /// Returns the highest compatible version that matches component, platform and
        /// architecture, or null when nothing matches.
        /// </summary>
        public IPackage GetPackage(IPackageRef packageRef)
        {
            if(packageRef==null)
            {
                return null;
            }
            //按照版本降序，用于更新时只安装高版本的
            IPackage package = packages.OrderByDescending(p => p.Manifest.Identity.Version)
                .FirstOrDefault(p =>
                {
                    var packageIdentity = p.Manifest.Identity;
                    if (packageIdentity == null) return false;

                    // A reference Arch of "Any" matches every package architecture; the check is
                    // case-insensitive, while Platform must match exactly, including case.
                    bool architectureIsMatching = string.Equals(packageIdentity.Arch, packageRef.Arch, StringComparison.OrdinalIgnoreCase)
                                                  || string.Equals(packageRef.Arch, "Any", StringComparison.OrdinalIgnoreCase);
                    return packageIdentity.CategoryId == packageRef.ComponentId
                           && packageIdentity.Platform == packageRef.Platform
                           && architectureIsMatching
                           && packageIdentity.Version.IsCompatibleWith(packageRef.Version);
                });

            // The reference says whether the package it names is critical or external; a reference
            // without the attribute leaves what an earlier one said.
            if (package != null && packageRef is PackageReference reference)
            {
                package.IsCritical = reference.Critical ?? package.IsCritical;
                package.IsExternal = reference.External ?? package.IsExternal;
            }

            return package;
        }

        public IPackage GetPackage(IPackageIdentity identity)
        {
            if (identity == null) return null;
            // Throws NullReferenceException if a stored package has a null identity, unlike the
            // reference lookup, which skips such packages.
            return packages.FirstOrDefault(p => p.Manifest.Identity.Equals(identity));
        }

        public IPackage GetPackage(string packageId)
        {
            return packages.FirstOrDefault(i =>
                string.Equals(packageId, i.GetPackageId(), StringComparison.OrdinalIgnoreCase));
        }

        public void RemovePackage(IPackage package)
        {
            // The remove uses the list's own equality, so an instance with an equal identity that
            // is not the stored object may not be removed.
            if (ContainsPackage(package))
                packages.Remove(package);
        }
        /// <summary>
        /// 是否包含该package
        /// </summary>
        /// <param name="package">Package to be added.</param>
        private bool ContainsPackage(IPackage package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));
            //集合中是否存在与参数标识相同的元素
            return packages.Any(p => p.Manifest.Identity.Equals(package.Manifest.Identity));
        }
    }
}
