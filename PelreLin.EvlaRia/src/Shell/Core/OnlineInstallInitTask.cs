using System;
using System.IO;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Loads the product's references from the package storage folder, downloading the manifests
	/// it lacks from the install server (-ServerUrl).
	/// </summary>
	public class OnlineInstallInitTask : InstallInitTask
	{
		public OnlineInstallInitTask(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

		protected override async Task<ActionResult> FetchPackagesAsync()
		{
			return await AddPackageAsync(context.ProductPackage, true);
		}

		protected override async Task<ActionResult> FetchPackageAsync(IPackageRef packageRef, bool checkInstallationExistence)
		{
			if (context.PackageCache.GetPackage(packageRef) != null)
			{
				return ActionResult.SuccessResult;
			}

			string packageId = packageRef.GetPackageId();
			Directory.CreateDirectory(InstallationUtility.PackageStorageFolder);
			var webService = serviceProvider.GetService(typeof(WebService)) as WebService;
			// An existing manifest is used as it is; DownloadManifest only fetches a missing one.
			DownloadFileResult result = await webService.DownloadManifest(packageId, InstallationUtility.GetPackagePath(packageId), context.GenerateRequestOptions());
			if (!result.Success)
			{
				LogService.Error("OnlineInstallInitTask.FetchPackageAsync", packageId + ": " + result.Message);
				return ActionResult.FromError(Resources.FailureMsgDownloadManifest);
			}

			return await AddPackageAsync(new RaldaFen(result.DownloadFile), checkInstallationExistence);
		}
	}
}
