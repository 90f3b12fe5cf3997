/*
 * Holds the shell's UI culture and remote server address and raises change events when they
 * change. Changing the culture also switches the culture of both resource sets. The starting
 * culture comes from the install configuration when the context is registered first, otherwise
 * from the thread's UI culture. The chosen culture is then written back to the configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell.Core
{
	internal class ShellSettings : IShellSettings
	{
		private CultureInfo selectedCulture;
		private string remoteServerUrl;
		public bool IsInstallCompleteReminderEnabled { get; set; }
		public IList<CultureInfo> SupportedCultures { get; }
		public CultureInfo SelectedCulture
		{
			get
			{
				return this.selectedCulture;
			}
			set
			{
				// Cultures are compared by name, so assigning an equal culture does not reset the
				// resources and raises no event.
				if (!string.Equals(value?.Name, this.selectedCulture?.Name, StringComparison.Ordinal))
				{
					this.selectedCulture = value;
					SetResourcesCultureInfo(this.selectedCulture);
					CultureChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		public string RemoteServerUrl
		{
			get
			{
				return this.remoteServerUrl;
			}
			set
			{
				if (!string.Equals(this.RemoteServerUrl, value, StringComparison.Ordinal))
				{
					this.remoteServerUrl = value;
					RemoteServerUrlChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler<EventArgs> CultureChanged;
		public event EventHandler<EventArgs> RemoteServerUrlChanged;

		public ShellSettings(ShellServiceProvider serviceProvider)
		{
			IInstallContext installContext = serviceProvider.GetService<IInstallContext>();

			this.SupportedCultures = new List<CultureInfo>
			{
				CultureInfo.GetCultureInfo("en"),
				CultureInfo.GetCultureInfo("zh-Hans"),
				CultureInfo.GetCultureInfo("zh-Hant")
			};

			// When the configuration has no culture name, the thread UI culture is used instead.
			// The name that is finally chosen, after any fallback, is written back to the
			// configuration.
			this.SelectedCulture = this.GetCurrentCultureInfo(installContext?.Configuration?.CultureName);
			if (installContext?.Configuration != null)
			{
				installContext.Configuration.CultureName = this.SelectedCulture.Name;
			}

			this.RemoteServerUrl = "https://localhost:44359";
			this.IsInstallCompleteReminderEnabled = true;
		}

		private CultureInfo GetCurrentCultureInfo(string cultureName)
		{
			CultureInfo currentNeutralCulture;
			if (string.IsNullOrWhiteSpace(cultureName))
			{
				// Chinese UI cultures go two levels up the parent chain and all others go one
				// level, for example en-US to en.
				currentNeutralCulture =
					Thread.CurrentThread.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ?
						Thread.CurrentThread.CurrentUICulture.Parent.Parent : Thread.CurrentThread.CurrentUICulture.Parent;
			}
			else
			{
				// A name that .NET does not recognize throws CultureNotFoundException here.
				currentNeutralCulture = new CultureInfo(cultureName);
			}

			// Any culture outside the three supported ones falls back to the first entry, "en".
			return this.SupportedCultures.FirstOrDefault(c => c.Name == currentNeutralCulture.Name) ?? this.SupportedCultures.First();
		}

		private void SetResourcesCultureInfo(CultureInfo culture)
		{
			Resources.Culture = culture;
			global::WPF.Extension.Library.Resources.Culture = culture;
		}
	}
}
