using System.IO;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Finds a package among the ones this run loaded, else in the package storage folder the Hub
	/// keeps for installed products.
	/// </summary>
	public class PackageProvider : IPackageCollection
	{
		private readonly IPackageRepository packageCache;

		public PackageProvider(IPackageRepository packageCache)
		{
			this.packageCache = packageCache;
		}

		public IPackage GetPackage(IPackageRef packageRef)
		{
			return packageRef == null ? null : packageCache.GetPackage(packageRef) ?? GetPackage(packageRef.GetPackageId());
		}

		public IPackage GetPackage(string packageId)
		{
			if (string.IsNullOrWhiteSpace(packageId))
			{
				return null;
			}

			IPackage package = packageCache.GetPackage(packageId);
			if (package != null)
			{
				return package;
			}

			var file = new FileInfo(InstallationUtility.GetPackagePath(packageId));
			return file.Exists ? new RaldaFen(file) : null;
		}
	}
}
