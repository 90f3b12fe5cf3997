using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// What Setup.exe does before it shows anything: reads its command line, loads the product
	/// from Data\Product.zip, registers the services and runs the init task and the plug-ins'
	/// OnInit. It uses no WPF type, so a silent run (/quiet) needs no window.
	/// </summary>
	internal class ShellStartup
	{
		/// <summary>
		/// The exit code the Hub reads as "the user cancelled".
		/// </summary>
		public const int CancelExitCode = 15608;

		private readonly ShellServiceProvider services;

		public ShellStartup(ShellServiceProvider services)
		{
			this.services = services;
		}

		public InstallContext4 Context { get; private set; }

		/// <summary>
		/// "-Key=Value" is split at the first '=' only, so a URL keeps its own; the key keeps its
		/// dash and quotes around the value are dropped. A switch without '=' (/quiet, /?, /help)
		/// is a flag and maps to an empty value. A repeated switch keeps its last value.
		/// </summary>
		public static Dictionary<string, string> ParseArguments(IEnumerable<string> args)
		{
			var arguments = new Dictionary<string, string>();
			foreach (string arg in args ?? Enumerable.Empty<string>())
			{
				string[] pair = arg.Split(new[] { '=' }, 2);
				arguments[pair[0]] = pair.Length > 1 ? pair[1].Trim('"') : string.Empty;
			}

			return arguments;
		}

		public static bool IsHelp(Dictionary<string, string> arguments)
		{
			return arguments.ContainsKey(ShellArguments.HelpInfo) || arguments.ContainsKey(ShellArguments.HelpInfoEx);
		}

		/// <summary>
		/// The code Setup.exe exits with: the installer's exit code, or 1603 for a failure that has
		/// none.
		/// </summary>
		public static int GetExitCode(IResult result)
		{
			int exitCode = (result as InstallActionResult)?.ExitCode ?? 0;
			if (result == null || result.Success || exitCode != 0)
			{
				return exitCode;
			}

			return (int)InstallExitCode.ERROR_INSTALL_FAILURE;
		}

		/// <summary>
		/// Creates the context from Data\Product.zip and the switches, then registers the services
		/// in the order their constructors read them: the settings read the context.
		/// </summary>
		public IResult Initialize(Dictionary<string, string> arguments)
		{
			var productFile = new FileInfo(Path.Combine(InstallPathHelper.GetPackageDataDir(), "Product.zip"));
			if (!productFile.Exists)
			{
				return ActionResult.FromError(Resources.ApplicationLoadErrorMsgCaption, Resources.AppExceptionNotFindProductPackage);
			}

			Context = new InstallContext4(services, new RaldaFen(productFile), arguments);
			ApplyArguments(Context);

			string serverUrl = Context.GetArgument(ShellArguments.ServerUrlKey, string.Empty);
			services.AddService(Context);
			services.AddService<IInstallEnvironment>(new InstallEnvironment());
			services.AddService<IPluginManager>(new PluginManager(services));
			services.AddService<IPackageCollection>(new PackageProvider(Context.PackageCache));
			services.AddService<InstallationManager>(new InstallationManager2());
			services.AddService<WebService>(new AzureService(serverUrl));

			var settings = new ShellSettings(services);
			if (!string.IsNullOrWhiteSpace(serverUrl))
			{
				settings.RemoteServerUrl = serverUrl;
			}

			services.AddService<IShellSettings>(settings);
			return ActionResult.SuccessResult;
		}

		/// <summary>
		/// Loads the packages (offline from disk, online from the server), then runs the plug-ins'
		/// OnInit; the first failure is returned.
		/// </summary>
		public async Task<IResult> RunAsync()
		{
			InstallInitTask initTask = Context.IsOfflineInstall
				? (InstallInitTask)new OfflineInstallInitTask(services)
				: new OnlineInstallInitTask(services);
			IResult result = await initTask.RunAsync();
			if (!result.Success)
			{
				return result;
			}

			return ((PluginManager)services.GetService<IPluginManager>()).OnInit();
		}

		/// <summary>
		/// An install (any mode but Uninstall and Modify, whose pages choose) takes every component
		/// of the product, prerequisites first, each after the ones it depends on.
		/// </summary>
		public void SelectProductComponents()
		{
			if (Context.InstallMode == InstallMode.Uninstall || Context.InstallMode == InstallMode.Modify)
			{
				return;
			}

			var analyzer = new InstallPackageAnalyzer(Context.ProductPackage, Context.PackageCache);
			analyzer.Analyze();
			List<IPackage> packages = Context.ProductPackage.Manifest.Prerequisites
				.Select(r => Context.PackageCache.GetPackage(r))
				.Where(p => p != null)
				.Concat(analyzer.GetAllComponents().Where(p => !p.IsProduct && !p.IsExternal))
				.ToList();
			foreach (IPackage package in packages)
			{
				Context.SelectedComponents.Add(package);
			}

			((InstallConfiguration)Context.Configuration).SetPackagesToInstall(
				packages.Select(p => (IInstallPackage)new InstallPackage2(p) { Action = InstallAction.Install }).ToList());
		}

		/// <summary>
		/// A run without a window (/quiet) does what the pages would: an uninstall removes what the
		/// preview lists (nothing when the preview finds the product uninstalled already), any other
		/// mode installs the product's components. The view model runs from its constructor.
		/// </summary>
		public object RunSilently()
		{
			if (Context.InstallMode == InstallMode.Uninstall)
			{
				new PreviewViewModel();
				return Context.Configuration.PackagesToInstall.Count == 0 ? null : new UninstallingViewModel();
			}

			SelectProductComponents();
			return Context.IsOfflineInstall ? (object)new OfflineInstallingViewModel() : new OnlineInstallingViewModel();
		}

		/// <summary>
		/// Sets what the switches say; the Hub's offline image sends no -Action (the init task then
		/// resolves the mode) and no -OnlineMode (offline).
		/// </summary>
		private static void ApplyArguments(InstallContext4 context)
		{
			string Get(string key) => context.GetArgument(key, string.Empty);

			Enum.TryParse(Get(ShellArguments.ActionKey), true, out InstallMode installMode);
			context.InstallMode = installMode;
			context.IsOfflineInstall = !string.Equals(Get(ShellArguments.OnlineModeKey), ShellArguments.OnlineModeOnline, StringComparison.OrdinalIgnoreCase);
			context.IsSilentInstallMode = context.Arguments.ContainsKey(ShellArguments.SilentMode);
			context.UserToken = context.GetArgument(ShellArguments.TokenKey, null);
			context.ServerRegion = context.GetArgument(ShellArguments.RegionKey, null);
			if (Enum.TryParse(Get(ShellArguments.VersionStatus), true, out VersionStatus versionStatus))
			{
				context.VersionStatus = versionStatus;
			}

			context.Configuration.CultureName = context.GetArgument(ShellArguments.CultureKey, null);
			string downloadPath = Get(ShellArguments.DefaultDownloadPathKey);
			context.Configuration.IsSavingDownloads = !string.IsNullOrWhiteSpace(downloadPath);
			context.Configuration.SavingDownloadsDirectory = downloadPath;
			Enum.TryParse(Get(ShellArguments.RebootModeKey), true, out InstallRebootMode rebootMode);
			((IInstallConfiguration2)context.Configuration).RebootMode = rebootMode;

			string upgradeFrom = Get(ShellArguments.UpgradeFromKey);
			if (!string.IsNullOrWhiteSpace(upgradeFrom))
			{
				var file = new FileInfo(Path.Combine(InstallPathHelper.GetPackageDataDir(), "UpgradeFromProduct.zip"));
				if (!file.Exists)
				{
					file = new FileInfo(InstallationUtility.GetPackagePath(upgradeFrom));
				}

				context.UpgradeFromProductPackage = file.Exists ? new RaldaFen(file) : null;
			}
		}
	}
}
