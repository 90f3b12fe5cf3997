/*
 * Holds the hub's user settings: culture, download location, disk-space alerts, automatic updates,
 * tray and startup behaviour, beta display, server region, proxy, display limits and browser
 * choice. SaveSettings and ResetSettings act on the whole set. Events announce changes to the
 * culture, validity, download location and display counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IHubSettings
    {
        event EventHandler<EventArgs> CultureChanged;
        event EventHandler<EventArgs> SettingsValidChanged;

        event EventHandler<EventArgs> DownloadLocationChanged;
        event EventHandler<EventArgs> ProductDisplayNumChanged;

        IList<CultureInfo> SupportedCultures { get; }
        CultureInfo SelectedCulture { get; set; }
        /// <summary>
        /// Callers report validity through this method, because the interface has no property for
        /// it.
        /// </summary>
        void UpdateSettingsValidValue(bool isValid);

        string DownloadLocation { get; set; }
        /// <summary>
        /// The initial culture is read-only and kept apart from the selectable SelectedCulture.
        /// </summary>
        CultureInfo InitialCurrentCulture { get; }
        bool IsAlertSpaceNotEnough { get; set; }
        int MinSpaceRequirement { get; set; }
        bool IsAutoUpdate { get; set; }
        /// <summary>
        /// This setting is an integer index rather than a frequency value, so its meaning depends
        /// on the order of the choices it selects from.
        /// </summary>
        int AutoUpdateFrequencyIndex { get; set; }
        DateTime LastProductsUpdatedDatetime { get; set; }
        bool IsSystemTray { get; set; }
        bool IsRunAutoAtStartup { get; set; }
        bool IsGuideShowNotifications { get; set; }
        bool IsBetaVersionShow { get; set; }
        int ServerRegionIndex { get; set; }
        string ServerProxy { get; set; }
        /// <summary>
        /// These two limits are integers that cap how many major versions and patch releases are
        /// displayed.
        /// </summary>
        int MajorVersionMaxDisplayNum { get; set; }
        int PatchReleaseMaxDisplayNum { get; set; }
        bool UseEmbeddedBrowser { get; set; }
        bool IsUpgradeReminder { get; set; }

        void ResetSettings();

        void SaveSettings();

        int GetServerRegion();
    }
}
