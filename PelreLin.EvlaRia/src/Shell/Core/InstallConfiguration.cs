using System;
using System.Collections.Generic;
using System.Linq;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// What the user chose for this run: the packages, culture, install path and download folder.
	/// </summary>
	public class InstallConfiguration : IInstallConfiguration
	{
		private string installPath;

		public IList<IInstallPackage> PackagesToInstall { get; private set; } = new List<IInstallPackage>();

		public string CultureName { get; set; }

		public string InstallPath
		{
			get => installPath;
			set
			{
				if (!string.Equals(installPath, value, StringComparison.Ordinal))
				{
					installPath = value;
					InstallPathChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public IDictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

		public bool IsSavingDownloads { get; set; }

		public string SavingDownloadsDirectory { get; set; }

		public event EventHandler<PackagesChangedEventArgs> PackagesToInstallChanged;

		public event EventHandler<EventArgs> InstallPathChanged;

		/// <summary>
		/// Replaces the list; the event lists the packages that left it in Old and the ones that
		/// came in New.
		/// </summary>
		public void SetPackagesToInstall(IList<IInstallPackage> packages)
		{
			IList<IInstallPackage> old = PackagesToInstall;
			PackagesToInstall = packages ?? new List<IInstallPackage>();

			var args = new PackagesChangedEventArgs();
			foreach (IInstallPackage package in old.Except(PackagesToInstall))
			{
				args.Old.Add(package);
			}

			foreach (IInstallPackage package in PackagesToInstall.Except(old))
			{
				args.New.Add(package);
			}

			PackagesToInstallChanged?.Invoke(this, args);
		}
	}

	public class InstallConfiguration2 : InstallConfiguration, IInstallConfiguration2
	{
		public InstallRebootMode RebootMode { get; set; }

		public bool IsKeepEarlierProductVersion { get; set; }
	}
}
