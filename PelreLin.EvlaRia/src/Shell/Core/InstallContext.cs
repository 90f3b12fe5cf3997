/*
 * Holds the shared state of one shell install run: the product package, the command-line
 * arguments, the package cache, the configuration, the selected components, the errors and the
 * completion and cancel events that tasks and views raise. Each level of the class chain adds
 * members. The constructor derives the starting install path from the product manifest.
 * InstallContext2 and the classes below it replace Configuration with an InstallConfiguration2 and
 * compute that path again. InstallContext2 can also take the path from the package this product
 * patches, once ShellInstallType says the patch target is not installed.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text.RegularExpressions;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Utility.Win32;

namespace PelreLin.EvlaRia.Shell.Core
{
	public class InstallContext : IInstallContext
	{
		protected readonly IServiceProvider serviceProvider;

		/// <summary>
		/// The collections are created before InitializeConfiguration runs, because that call goes
		/// through the virtual GetInitInstallPath and the configuration must already exist.
		/// </summary>
		public InstallContext(IServiceProvider sp, IPackage productPackage, Dictionary<string, string> arguments)
		{
			this.serviceProvider = sp;
			ProductPackage = productPackage;
			Errors = new List<string>();
			PackageCache = new PackageRepository();
			Configuration = new InstallConfiguration();
			InstallImage = new InstallImage();
			SelectedComponents = new List<IPackage>();
			this.DependencyDownloadFiles = new List<string>();

			Arguments = arguments;

			InitializeConfiguration();
		}

		public InstallMode InstallMode { get; set; }

		public bool IsCompleted { get; set; }

		public bool IsOfflineInstall { get; set; }

		public bool IsRestartInstall { get; set; }

		public bool IsStandalone
		{
			// True when the owner argument is missing or is only whitespace.
			get => string.IsNullOrWhiteSpace(GetArgument(ShellArguments.OwnerKey, string.Empty));
		}

		public bool IsRequireAdmin
		{
			get
			{
				bool packageRequireAdmin = this.ProductPackage.Manifest.Metadata.IsRequireAdmin;
				var currentIdentity = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				bool isCurrentAdmin = currentIdentity.IsInRole(WindowsBuiltInRole.Administrator);
				// True only when the package asks for admin rights and the current Windows
				// identity is not in the Administrators role, so elevation is still needed.
				return packageRequireAdmin && !isCurrentAdmin;
			}
		}

		public bool UseShell
		{
			get
			{
				bool? useShell = this.ProductPackage.Manifest?.Metadata?.UseShell;
				// A missing manifest, metadata or UseShell value counts as true. Only an explicit
				// false turns the shell off.
				return !useShell.HasValue || useShell.Value;
			}

		}

		public string UserToken { get; set; }

		public string ServerRegion { get; set; }

		public InstallState InstallState { get; set; }

		public IResult Result { get; set; }

		public IInstallConfiguration Configuration { get; protected set; }

		public IPackage ProductPackage { get; }

		public IPackage UpgradeFromProductPackage { get; set; }

		public IPackageRepository PackageCache { get; }

		public IList<string> Errors { get; }

		public IList<IPackage> SelectedComponents { get; }

		public IInstallImage InstallImage { get; }

		public Dictionary<string, string> Arguments { get; }

		public IList<string> DependencyDownloadFiles { get; set; }


		public event EventHandler<EventArgs> InstallCompleted;
		public void OnInstallCompleted()
		{
			InstallCompleted?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler<EventArgs> UninstallCompleted;
		public void OnUninstallCompleted()
		{
			UninstallCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Looks the key up with the comparer of the dictionary the caller passed in. The default
		/// is returned only when the key is absent, so a key that is present with an empty value
		/// returns that empty value.
		/// </summary>
		public string GetArgument(string key, string defaultValue)
		{
			if (this.Arguments.TryGetValue(key, out string value))
			{
				return value;
			}
			return defaultValue;
		}

		protected void InitializeConfiguration()
		{
			Configuration.InstallPath = GetInitInstallPath();
		}

		public virtual string GetInitInstallPath()
		{
			string installPath = this.ProductPackage.Manifest?.InstallInfo?.InstallFile?.InstallPath;
			if (string.IsNullOrWhiteSpace(installPath))
			{
				return string.Empty;
			}

			// The greedy pattern matches from the first '%' to the last one. For example,
			// "%ProgramFiles%/App" becomes the resolved folder plus "\App" when SystemPath
			// resolves the token. An unresolved token stays in the path as it is.
			Match match = Regex.Match(installPath, @"%.*%");
			if (match.Success
				&& SystemPath.TryGetSpecialFolder(match.Value, out string specialFolderPath))
			{
				installPath = installPath.Replace(match.Value, specialFolderPath);
			}

			return installPath.Replace("/", "\\");
		}
	}

	public class InstallContext2 : InstallContext, IInstallContext2
	{
		public bool IsSilentInstallMode { get; set; }

		public bool IsAllDependencyDownloadFilesExist { get; set; }

		public ShellInstallType ShellInstallType { get; set; }

		public event EventHandler<EventArgs> InstallCanceled;

		public InstallContext2(IServiceProvider sp, IPackage productPackage, Dictionary<string, string> arguments) : base(sp, productPackage, arguments)
		{
			// The base constructor has already run InitializeConfiguration against a plain
			// InstallConfiguration, with ShellInstallType still at its default. Here the
			// configuration is replaced and the path is computed again. The patch fallback below
			// only applies after CheckShellInstallType sets UpdateRequirePatch and asks for the
			// path again.
			Configuration = new InstallConfiguration2();
			InitializeConfiguration();
		}

		public void OnInstallCanceled()
		{
			InstallCanceled?.Invoke(this, EventArgs.Empty);
		}

		public override string GetInitInstallPath()
		{
			string installPath = this.ProductPackage.Manifest?.InstallInfo?.InstallFile?.InstallPath;
			if (string.IsNullOrWhiteSpace(installPath))
			{
				// Only an update whose patch target is not installed looks elsewhere for a path.
				// In every other case a blank manifest path gives an empty string.
				if (this.ShellInstallType != ShellInstallType.UpdateRequirePatch)
				{
					return string.Empty;
				}

				installPath = GetInstallPathFromProductPkg();
			}

			Match match = Regex.Match(installPath, @"%.*%");
			if (match.Success
				&& SystemPath.TryGetSpecialFolder(match.Value, out string specialFolderPath))
			{
				installPath = installPath?.Replace(match.Value, specialFolderPath);
			}

			return installPath?.Replace("/", "\\");
		}

		/// <summary>
		/// Resolves the package collection from the service provider and returns the install path
		/// of the package this product patches. It returns an empty string when there is no such
		/// package or its path is blank.
		/// </summary>
		private string GetInstallPathFromProductPkg()
		{
			IPackageCollection packageProvider = serviceProvider.GetService(typeof(IPackageCollection)) as IPackageCollection;
			IPackage patchedPackage = this.ProductPackage.GetPatchFor(packageProvider);
			if (patchedPackage == null || string.IsNullOrWhiteSpace(patchedPackage.Manifest?.InstallInfo?.InstallFile?.InstallPath))
			{
				return string.Empty;
			}
			return patchedPackage.Manifest?.InstallInfo?.InstallFile?.InstallPath;
		}
	}

	public class InstallContext3 : InstallContext2, IInstallContext3
	{
		public bool CanModify { get; set; }

		public event EventHandler<EventArgs> ModifyCompleted;

		public event EventHandler<InstallModeChangedEventArgs> InstallModeChanged;

		public InstallContext3(IServiceProvider sp, IPackage productPackage, Dictionary<string, string> arguments) : base(sp, productPackage, arguments)
		{
			Configuration = new InstallConfiguration2();
			InitializeConfiguration();
		}

		public void OnModifyCompleted()
		{
			ModifyCompleted?.Invoke(this, EventArgs.Empty);
		}

		public void OnInstallModeChanged(InstallMode installMode)
		{
			// The mode is stored before the event is raised, so handlers that read InstallMode see
			// the new value.
			this.InstallMode = installMode;
			InstallModeChanged?.Invoke(this, new InstallModeChangedEventArgs(installMode));
		}
	}

	public class InstallContext4 : InstallContext3, IInstallContext4
	{
		public InstallContext4(IServiceProvider sp, IPackage productPackage, Dictionary<string, string> arguments) : base(sp, productPackage, arguments)
		{
			Configuration = new InstallConfiguration2();
			InitializeConfiguration();
		}

		public VersionStatus VersionStatus { get; set; }
	}
}
