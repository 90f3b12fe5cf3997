using System;
using System.IO;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Loads the product and its references from disk: Data\&lt;package id&gt;.zip of an offline
	/// image, else the package storage folder where the Hub keeps the manifests it has.
	/// </summary>
	public class OfflineInstallInitTask : InstallInitTask
	{
		public OfflineInstallInitTask(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

		protected override async Task<ActionResult> FetchPackagesAsync()
		{
			return await AddPackageAsync(context.ProductPackage, true);
		}

		protected override async Task<ActionResult> FetchPackageAsync(IPackageRef packageRef, bool checkInstallationExistence)
		{
			// A package already loaded through another reference is not loaded again.
			if (context.PackageCache.GetPackage(packageRef) != null)
			{
				return ActionResult.SuccessResult;
			}

			string packageId = packageRef.GetPackageId();
			var file = new FileInfo(Path.Combine(InstallPathHelper.GetPackageDataDir(), packageId + ".zip"));
			if (!file.Exists)
			{
				file = new FileInfo(InstallationUtility.GetPackagePath(packageId));
			}

			if (!file.Exists)
			{
				return ActionResult.FromError(CannotLoadInstallationInfoMsg);
			}

			return await AddPackageAsync(new RaldaFen(file), checkInstallationExistence);
		}
	}
}
