/*
 * Checks that values saved through the fixture's shared HubSettings come back in a fresh instance.
 * It also checks that culture and display-limit changes each raise their event exactly once, even
 * with repeated sets and saves. The finally block detaches the handlers and puts back the values
 * that other Hub tests rely on, then saves again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using PelreLin.EvlaRia.Hub;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    /// <summary>
    /// Shares the Hub fixture and runs serially with the other Hub tests, because these settings
    /// are the ones the registered services use.
    /// </summary>
    [Collection("Hub")]
    public class HubSettingsTests
    {
        private readonly HubFixture hub;

        public HubSettingsTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// Every setting the settings window saves is there after a reload; a new culture and new display limits
        /// are raised once, not again by a later save (ServerProxy is left alone: it redirects the web requests of the whole process).
        /// </summary>
        [Fact]
        public void Settings_are_saved_and_reloaded()
        {
            var settings = hub.Settings;
            int cultureChanged = 0, displayChanged = 0;
            EventHandler<EventArgs> onCulture = (s, e) => cultureChanged++, onDisplay = (s, e) => displayChanged++;
            settings.CultureChanged += onCulture;
            settings.ProductDisplayNumChanged += onDisplay;
            // Saved so that the finally block restores the thread culture, whatever the culture
            // setting changed.
            var threadCulture = Thread.CurrentThread.CurrentCulture;
            // A leading "/" on an absolute path gives "//", which the path validation accepts as a
            // share path naming the same folder.
            var folder = "/" + Path.Combine(TestEntry.MachineFolder, "Other Downloads");
            var checkedDate = new DateTime(2026, 1, 2, 3, 4, 5);
            try
            {
                settings.SelectedCulture = CultureInfo.GetCultureInfo("zh-Hans");
                // The same culture is set twice; only one CultureChanged is expected.
                settings.SelectedCulture = CultureInfo.GetCultureInfo("zh-Hans");
                settings.DownloadLocation = folder;
                settings.IsAlertSpaceNotEnough = false;
                settings.MinSpaceRequirement = 9;
                settings.IsAutoUpdate = false;
                settings.AutoUpdateFrequencyIndex = 3;
                settings.LastProductsUpdatedDatetime = checkedDate;
                settings.IsSystemTray = true;
                settings.IsRunAutoAtStartup = true;
                settings.IsGuideShowNotifications = false;
                settings.IsBetaVersionShow = true;
                settings.ServerRegionIndex = 2;
                // Both display limits change and settings are saved twice, yet only one
                // ProductDisplayNumChanged is expected.
                settings.MajorVersionMaxDisplayNum = 5;
                settings.PatchReleaseMaxDisplayNum = 6;
                settings.UseEmbeddedBrowser = true;
                settings.IsUpgradeReminder = false;
                settings.SaveSettings();
                settings.SaveSettings();
                settings.ReloadSettings();

                // A new instance over an empty provider has to read every value back from storage
                // rather than from the shared object.
                var reloaded = new HubSettings(new ServiceProvider());
                Assert.Equal("zh-Hans", reloaded.SelectedCulture.Name);
                Assert.Equal(folder, reloaded.DownloadLocation);
                Assert.False(reloaded.IsAlertSpaceNotEnough);
                Assert.Equal(9, reloaded.MinSpaceRequirement);
                Assert.False(reloaded.IsAutoUpdate);
                Assert.Equal(3, reloaded.AutoUpdateFrequencyIndex);
                Assert.Equal(checkedDate, reloaded.LastProductsUpdatedDatetime);
                Assert.True(reloaded.IsSystemTray);
                Assert.True(reloaded.IsRunAutoAtStartup);
                Assert.False(reloaded.IsGuideShowNotifications);
                Assert.True(reloaded.IsBetaVersionShow);
                // ServerRegionIndex is read back through GetServerRegion.
                Assert.Equal(2, reloaded.GetServerRegion());
                Assert.Equal(5, reloaded.MajorVersionMaxDisplayNum);
                Assert.Equal(6, reloaded.PatchReleaseMaxDisplayNum);
                Assert.True(reloaded.UseEmbeddedBrowser);
                Assert.False(reloaded.IsUpgradeReminder);
                Assert.Equal(1, cultureChanged);
                Assert.Equal(1, displayChanged);
            }
            finally
            {
                // Handlers come off first, so the restoring sets below do not count; then the
                // culture, download folder, display limits and other changed values are reset and
                // saved.
                settings.CultureChanged -= onCulture;
                settings.ProductDisplayNumChanged -= onDisplay;
                settings.SelectedCulture = CultureInfo.GetCultureInfo("en");
                settings.DownloadLocation = hub.DownloadLocation;
                settings.IsRunAutoAtStartup = false;
                settings.IsBetaVersionShow = false;
                settings.ServerRegionIndex = 0;
                settings.MajorVersionMaxDisplayNum = 3;
                settings.PatchReleaseMaxDisplayNum = 3;
                settings.IsAutoUpdate = true;
                settings.SaveSettings();
                Thread.CurrentThread.CurrentCulture = threadCulture;
            }
        }
    }
}
