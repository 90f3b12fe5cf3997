/*
 * Brings an installation to a ready state. It fetches the product's dependency and prerequisite
 * packages recursively into the package cache and the temp directory. It then rejects downgrades,
 * registers the plugin assemblies from the extracted archives, classifies the install as base,
 * patch or update, and chooses the install mode. Derived tasks supply how each package reference
 * is fetched, and they can add checks for full-patch files and for the environment. The steps in
 * RunAsync depend on the cache that the fetch phase fills, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Win32;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Base task that initializes an installation.
	/// </summary>
	public abstract class InstallInitTask : InstallTask
	{
		protected string CannotLoadInstallationInfoMsg
		{
			get => Resources.MainViewMsgCannotLoadInstallation;
		}

		protected InstallInitTask(IServiceProvider serviceProvider) : base(serviceProvider)
		{

		}

		protected abstract Task<ActionResult> FetchPackageAsync(IPackageRef packageRef, bool checkInstallationExistence);
		protected virtual async Task<ActionResult> FetchPackagesAsync()
		{
			// A null product package or manifest reaches FetchPackageReferencesAsync as null,
			// which throws ArgumentNullException.
			return await FetchPackageReferencesAsync(context?.ProductPackage?.Manifest, true);
		}

		public override async Task<ActionResult> RunAsync()
		{
			ActionResult fetchResult = await FetchPackagesAsync();
			if (!fetchResult.Success)
			{
				return fetchResult;
			}

            // This runs before CheckInstallationStatus has chosen a mode. It therefore applies to
            // every mode except Install, including None when nothing was preset.
            if (context.InstallMode != InstallMode.Install && IsInstallingProductDowngrade(context.ProductPackage))
            {
                var productName = context.ProductPackage.GetPackageNameWithCulture(shellSettings.SelectedCulture.Name);
                return ActionResult.FromError(Resources.ApplicationInfomationCaption,
                    string.Format(Resources.ApplicationDowngradeWarningMsg, productName));
            }

            // LoadPlugins needs every package to be cached and extracted by the fetch phase. The
            // two checks after it read the same cache, and CheckShellInstallType must run before a
            // blank install path can be filled from the patch target.
            LoadPlugins();
            CheckShellInstallType();
            CheckInstallationStatus();
			InitPackageStorageFolder();
			ActionResult checkResult = CheckFullPatchInstallationFiles();
            if (!checkResult.Success)
            {
                return checkResult;
            }

			return CheckInstallationEnvironment();
		}

        /// <summary>
		/// The full patch installation package contains all the installation files, which are in the package storage folder.
        /// If the installation files were deleted, the installation will fail.
        /// </summary>
		protected virtual ActionResult CheckFullPatchInstallationFiles()
        {
            return ActionResult.SuccessResult;
        }

		protected async Task<ActionResult> FetchPackageReferencesAsync(IPackageManifest manifest, bool checkInstallationExistence)
		{
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			// A patch bundle with no dependencies has nothing to install, so it fails here instead
			// of passing as an empty success.
			if (manifest.Metadata.Type == PackageType.PatchBundle.ToString()
				&& !manifest.Dependencies.Any())
			{
				return ActionResult.FromError(Resources.MainViewMsgCannotLoadInstallation);
			}

			// Dependencies are fetched before prerequisites, and each reference is fetched in
			// turn. The first failing result stops the walk and is returned unchanged.
			foreach (IPackageRef dependency in manifest.Dependencies)
			{
				ActionResult result = await FetchPackageAsync(dependency, checkInstallationExistence);
				if (!result.Success)
				{
					return result;
				}
			}

			foreach (IPackageRef prerequisite in manifest.Prerequisites)
			{
				ActionResult result = await FetchPackageAsync(prerequisite, checkInstallationExistence);
				if (!result.Success)
				{
					return result;
				}
			}
			return ActionResult.SuccessResult;
		}

		/// <summary>
		/// Puts a fetched package into the package cache, extracts it into the temp directory
		/// (where LoadPlugins and the views read its files) and fetches its own references.
		/// </summary>
		protected async Task<ActionResult> AddPackageAsync(IPackage package, bool checkInstallationExistence)
		{
			// The package is cached and extracted before its own references are fetched. Nested
			// packages are therefore added depth-first, each parent ahead of its children.
			context.PackageCache.AddPackage(package);
			package.ExtractArchiveTo(installEnv.GetTempDirectory().FullName);
			return await FetchPackageReferencesAsync(package.Manifest, checkInstallationExistence);
		}

		protected void InitPackageStorageFolder()
		{
			DirectoryInfo storageFolder = new DirectoryInfo(InstallationUtility.PackageStorageFolder);
			if (!storageFolder.Exists)
			{
				storageFolder.Create();
			}
		}

		/// <summary>
		/// LoadPlugins.
		/// </summary>
		protected void LoadPlugins()
		{
			DirectoryInfo tempFolder = installEnv.GetTempDirectory();
			foreach (IPackage package in context.PackageCache.GetPackages())
			{
				// Each cached package is read from the copy of its archive in the temp directory,
				// and each assembly it yields is registered together with its owning package.
				string archivePath = Path.Combine(tempFolder.FullName, package.ArchiveFile.Name);
				IList<Assembly> assemblies = package.GetPlugins(archivePath);
				foreach (Assembly assembly in assemblies)
				{
					pluginManager.AddPluginFile(new PluginFile(package, assembly));
				}
			}
		}

		protected virtual ActionResult CheckInstallationEnvironment()
		{
			return ActionResult.SuccessResult;
		}

		/// <summary>
		/// CheckInstallationStatus.
		/// </summary>
		protected virtual bool CheckInstallationStatus()
		{
			// A mode that was preset is kept. Every path through this method returns true.
			if (context.InstallMode != InstallMode.None)
			{
				return true;
			}
            context.InstallMode = InstallMode.Install;

			if (IsEvlaRiaUpgrade(context.ProductPackage))
			{
				context.InstallMode = InstallMode.Upgrade;
				return true;
			}

			// The "Compact" install type is not the default "Shell" install type.
			foreach (IPackageRef dependency in context.ProductPackage.Manifest.Dependencies)
			{
				// A dependency of type "Compact" that is not yet installed switches the whole run
				// to CompactInstall. The first such dependency decides the mode.
				if (string.Equals(dependency.InstallType, "Compact", StringComparison.OrdinalIgnoreCase)
					&& !dependency.IsInstalled(context.PackageCache))
				{
					context.InstallMode = InstallMode.CompactInstall;
					return true;
				}
			}
			return true;
		}

		protected bool HasDetection(IPackageRef packageRef)
		{
			IPackage package = context.PackageCache.GetPackage(packageRef);
			return package.HasDetection();
		}

		/// <summary>
		/// Reports whether any of the given packages, or any of their dependencies at any depth,
		/// directly depends on a component with the same ComponentId as packageRef. A null list
		/// gives false.
		/// </summary>
		protected bool IsDependedOnCompactPackages(IPackageRef packageRef, IEnumerable<IPackageRef> packages)
		{
			if (packages == null)
			{
				return false;
			}

			foreach (IPackageRef package in packages)
			{
				IPackage currPackage = context.PackageCache.GetPackage(package);
				if (currPackage.Manifest.Dependencies.Any(p => p.ComponentId.Equals(packageRef.ComponentId)))
				{
					return true;
				}

				if (IsDependedOnCompactPackages(packageRef, currPackage.Manifest.Dependencies))
				{
					return true;
				}
			}
			return false;
		}

        private bool IsInstallingProductDowngrade(IPackage package)
        {
            Version newVersion = package.Manifest.Identity.Version;

            // The first dependency of the product counts as its core component. Its upgrade code
            // finds the installed related product.
            IPackage coreComponent = context.PackageCache.GetPackage(package.Manifest.Dependencies.FirstOrDefault());
            string oldProductCode = WindowsInstaller.GetRelatedProducts(coreComponent.Manifest.InstallInfo.UpgradeCode)
                .FirstOrDefault();
            if (string.IsNullOrEmpty(oldProductCode))
            {
                return false;
            }

            // The braces are removed for the registry lookup only. If the registry has no display
            // version, Windows Installer is asked with the code still in braces.
            var productCode = oldProductCode.TrimStart('{').TrimEnd('}');
            string oldProductVersion = RegistryHelper.GetProductDisplayVersionByRegistry(productCode);
            if(string.IsNullOrWhiteSpace(oldProductVersion))
            {
                oldProductVersion =
                    WindowsInstaller.GetProductInfo(oldProductCode, "VersionString");
            }

            if (Version.TryParse(oldProductVersion, out Version oldVersion))
            {
                // For example, installed 2.1.0 against new 2.0.0 gives true. Equal versions, or a
                // version that cannot be parsed, give false.
                return oldVersion > newVersion;
            }

            return false;
        }

        private bool IsEvlaRiaUpgrade(IPackage package)
		{
			Guid categoryId = package.Manifest.Identity.CategoryId;
			Version newVersion = package.Manifest.Identity.Version;

            // EvlaRia perform upgrade.
            if (string.Equals(categoryId.ToString(), EvlaRiaConsts.EvlaRiaCategoryId, StringComparison.OrdinalIgnoreCase))
			{
				IPackage coreComponent = package.GetCoreComponent(context.PackageCache);
				string oldProductCode = WindowsInstaller.GetRelatedProducts(coreComponent.Manifest.InstallInfo.UpgradeCode).FirstOrDefault();
				if (string.IsNullOrEmpty(oldProductCode))
				{
					return false;
				}

				// A missing or unparsable installed version counts as no upgrade.
				if (Version.TryParse(WindowsInstaller.GetProductInfo(oldProductCode, "VersionString"), out Version oldProductVersion)
					&& newVersion > oldProductVersion)
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// A package that is not a product patch is FromBase. A patch whose target product is
        /// installed is FromPatch. Any other patch is UpdateRequirePatch.
        /// </summary>
        private void CheckShellInstallType()
        {
            bool isProductPatch = context.ProductPackage.IsProductPatch(context.PackageCache);
            if (!isProductPatch)
            {
                context.ShellInstallType = ShellInstallType.FromBase;
                return;
            }

            IPackage patchFor = context.ProductPackage.GetPatchFor(context.PackageCache);
            if (patchFor.IsProductInstalled(context.PackageCache))
            {
                context.ShellInstallType = ShellInstallType.FromPatch;
            }
            else
            {
                context.ShellInstallType = ShellInstallType.UpdateRequirePatch;
            }

            // The constructor computed the path while ShellInstallType was still at its default.
            // Asking again now lets InstallContext2 fall back to the patch target's install path.
            if (string.IsNullOrWhiteSpace(context.Configuration.InstallPath)
                && context.ShellInstallType == ShellInstallType.UpdateRequirePatch)
            {
                context.Configuration.InstallPath = context.GetInitInstallPath();
            }
        }
	}
}
