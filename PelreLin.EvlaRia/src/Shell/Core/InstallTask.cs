/*
 * Base for installation steps. The constructor pulls the shared context, the install environment,
 * the plugin manager, the shell settings and the installation manager from the service provider
 * once, so derived tasks use these fields directly. It also provides a check for whether a file is
 * a package archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Base class of installation tasks.
	/// </summary>
	public abstract class InstallTask
	{
		protected readonly IServiceProvider serviceProvider;
		protected InstallContext3 context;
		protected IInstallEnvironment installEnv;
		protected IPluginManager pluginManager;
		protected IShellSettings shellSettings;
		protected InstallationManager installationManager;

		protected InstallTask(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException(nameof(serviceProvider));
			}
			this.serviceProvider = serviceProvider;
			// The `as` casts give null for any service that is missing or of another type. The
			// context must be an InstallContext3 or a class derived from it.
			context = serviceProvider.GetService(typeof(IInstallContext)) as InstallContext3;
			installEnv = serviceProvider.GetService(typeof(IInstallEnvironment)) as IInstallEnvironment;
			pluginManager = serviceProvider.GetService(typeof(IPluginManager)) as IPluginManager;
			shellSettings = serviceProvider.GetService(typeof(IShellSettings)) as IShellSettings;
			installationManager = serviceProvider.GetService(typeof(InstallationManager)) as InstallationManager;
		}

		public abstract Task<ActionResult> RunAsync();

		/// <summary>
		/// IsPackageFile.
		/// </summary>
		protected bool IsPackageFile(FileInfo file)
		{
			if (file == null || !file.Exists)
			{
				return false;
			}

			// The comparison is ordinal, so ".ZIP" is not treated as a package.
			if (!string.Equals(file.Extension, ".zip", StringComparison.Ordinal))
			{
				return false;
			}

			try
			{
				using (FileStream fs = file.OpenRead())
				{
					using (ZipArchive zip = new ZipArchive(fs))
					{
						ZipArchiveEntry entry = zip.GetEntry("Manifest.xml");
						// A package must contain a non-empty "Manifest.xml" entry at the archive
						// root. Only InvalidDataException is caught, so other I/O errors reach the
						// caller.
						if (entry != null && entry.Length > 0)
						{
							return true;
						}
					}
				}
			}
			catch (InvalidDataException)
			{
				// Not a valid archive, so not a package.
			}
			return false;
		}
	}
}
