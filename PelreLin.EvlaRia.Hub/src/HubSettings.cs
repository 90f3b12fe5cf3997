/*
 * Wraps the application's Settings.Default store for the Hub and keeps in-memory copies of the
 * culture, download location and server region. It raises change events and applies side effects:
 * resource culture, the process-wide default web proxy, and the run-at-startup entry kept by
 * WindowsOperation. The constructor upgrades settings from an earlier version before reading them,
 * then fills in defaults. Setters change Settings.Default only in memory. SaveSettings writes to
 * disk and then announces display-count or beta changes, while ReloadSettings and ResetSettings
 * re-sync the cached fields.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WPF.Extension.Library;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Properties;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Handlers can only be attached after the constructor returns, so they never see the
    /// CultureChanged or DownloadLocationChanged raised while defaults are filled in.
    /// </summary>
    public class HubSettings : IHubSettings
    {
        #region === Fields ===

        /// <summary>
        /// This is the lowest Environment.OSVersion major version for which GetDefaultDownloadPath
        /// queries the shell. Below it, that method throws NotSupportedException without catching
        /// it.
        /// </summary>
        private const int MAJOR_VERSION = 6;

        /// <summary>
        /// Places where the files are saved on the computer.This ID defines the computer environment from which it is retrieved.
        /// </summary>
        private static Guid FolderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// Win32 known-folder lookup. It returns an HRESULT that is 0 on success, and on success a
        /// COM-allocated string in path that must be freed with CoTaskMemFree. Flags 0 and a zero
        /// token ask for the current user's folder.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetKnownFolderPath(
                        [MarshalAs(UnmanagedType.LPStruct)] Guid id,
                        int flags,
                        IntPtr token,
                        out IntPtr path);

        private readonly ServiceProvider serviceProvider;

        // Booleans indicating whether product number and/or beta visibility changed.
        private bool isProductDisplayNumChanged;
        /// <summary>
        /// Set by the two display-count setters and the IsBetaVersionShow setter, and cleared by
        /// RefreshProductDisplays. Several edits between saves therefore raise
        /// ProductDisplayNumChanged only once.
        /// </summary>
        private bool isBetaVersionShowChanged;

        // Currently selected UI culture.
        private CultureInfo selectedCulture;
        /// <summary>
        /// Cached download folder. The DownloadLocation setter keeps it and Settings.Default in
        /// step.
        /// </summary>
        private string downloadLocation;

        /// <summary>
        /// Index value that represents the current region for the DIA server.
        /// </summary>
        private int serverRegionIndex;

        #endregion
        #region === Ctors and Cleanup ===

        /// <summary>
        /// Initializes a new <see cref="HubSettings"/> instance.
        /// </summary>
        /// <param name="sp">The ServiceProvider instance to get DIA Hub logger.</param>
        /// <remarks>The initialization includes upgrading and determining the selected culture.</remarks>
        public HubSettings(ServiceProvider sp)
        {
            serviceProvider = sp;
            // Must exist before InitializeDefaultProperties, because InitialCurrentCulture matches
            // against this list and falls back to its first entry, en.
            SupportedCultures = new List<CultureInfo>
            {
                CultureInfo.GetCultureInfo("en"),
                CultureInfo.GetCultureInfo("zh-Hans"),
                CultureInfo.GetCultureInfo("zh-Hant")
            };

            // Runs first so that the defaults below read values carried over from the previous
            // version.
            UpgradeSettings();
            InitializeDefaultProperties();
        }

        /// <summary>
        /// Raised when the culture setting has been changed (read culture changed event).
        /// </summary>
        public event EventHandler<EventArgs> CultureChanged;

        // 当settings设定窗口的设定值是否有合法性时, 发起该event
        public event EventHandler<EventArgs> SettingsValidChanged;

        /// <summary>
        /// Occurs when [download location changed].
        /// </summary>
        public event EventHandler<EventArgs> DownloadLocationChanged;

        /// <summary>
        /// Raised by SaveSettings, after the save, only when a display count or beta visibility
        /// changed since the previous save.
        /// </summary>
        public event EventHandler<EventArgs> ProductDisplayNumChanged;

        /// <summary>
        /// Initializes properties with default values as necessary.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            // selectedCulture is still null, so the setter always runs. It applies the culture to
            // the thread and resources, stores the culture name and raises CultureChanged.
            this.SelectedCulture = this.InitialCurrentCulture;
            // The getter already substitutes the shell's Downloads folder for a stored path that
            // is unrooted or fails validation. Assigning through DownloadLocation also stores the
            // result and raises DownloadLocationChanged.
            DownloadLocation = DownloadLocation_PropertySettingsFile;

            // If the running machine doesn't contain the ID, find the place where the files are saved on the computer based on known folder ID.
            if (string.IsNullOrWhiteSpace(DownloadLocation))
            {
                // Second fallback, for when the value obtained above is still blank.
                DownloadLocation = GetDefaultDownloadPath();
            }

            // Example: a stored index of 7 that is not a ServerRegionType value is cached as 7,
            // then replaced by 0. The setter writes 0 back into Settings.Default, which reaches
            // disk only on SaveSettings.
            ServerRegionIndex = ServerRegion_PropertySettingsFile;
            if (!Enum.IsDefined(typeof(ServerRegionType), ServerRegionIndex))
            {
                ServerRegionIndex = 0;
            }

            // A blank proxy leaves WebRequest.DefaultWebProxy unchanged.
            if (!string.IsNullOrWhiteSpace(ServerProxy))
            {
                ApplyServerProxy(ServerProxy);
            }
        }

        /// <summary>
        /// Sends the web requests of the process through the proxy ("http://server:port"); without a
        /// valid one, through the system's proxy.
        /// </summary>
        private static void ApplyServerProxy(string proxy)
        {
            // Only an absolute URI becomes a WebProxy; a relative, malformed or null string
            // selects the system proxy. The setting is process-wide and affects every later
            // WebRequest.
            WebRequest.DefaultWebProxy = Uri.TryCreate(proxy, UriKind.Absolute, out Uri address) ? new WebProxy(address) : WebRequest.GetSystemWebProxy();
        }

        public void UpdateSettingsValidValue(bool isValid)
        {
            // Handlers receive the flag in a SettingsValidEventArgs typed as EventArgs, so they
            // must cast to read it.
            SettingsValidChanged?.Invoke(this, new SettingsValidEventArgs(isValid));
        }

        public void OnDownloadLocationChanged()
        {
            // The DownloadLocation setter calls this after each real change. Being public, it also
            // lets callers re-raise the event without changing the folder.
            DownloadLocationChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region === Properties ===

        /// <summary>
        /// Gets a collection of cultures supported by the client.
        /// </summary>
        public IList<CultureInfo> SupportedCultures { get; }

        /// <summary>
        /// Gets the culture according to the settings or the current UI-thread.
        /// </summary>
        public CultureInfo InitialCurrentCulture
        {
            get
            {
                // Get the initial culture corresponding to system language or user save.
                CultureInfo neutralCulture;
                // A stored name wins. An unknown name makes the CultureInfo constructor throw
                // CultureNotFoundException.
                string cultureName = CultureName_PropertySettingsFile;
                if (string.IsNullOrWhiteSpace(cultureName))
                {
                    // With no stored name, the UI culture is walked up two parent levels for names
                    // starting with zh and one level otherwise. Example: en-US gives en.
                    neutralCulture = Thread.CurrentThread.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ?
                        Thread.CurrentThread.CurrentUICulture.Parent.Parent : Thread.CurrentThread.CurrentUICulture.Parent;
                }
                else
                {
                    neutralCulture = new CultureInfo(cultureName);
                }

                // Get the initial culture not resource culture(en/zh-Hans/zh-Hant).
                CultureInfo selectCulture = this.SupportedCultures.FirstOrDefault(c => c.Name == neutralCulture.Name);
                // Without a supported match the result is en. For example, fr-FR gives fr, which
                // is not listed, so en; a neutral UI culture such as en has the invariant culture
                // as parent, and its empty name also falls back to en.
                return selectCulture == null ? this.SupportedCultures.First() : selectCulture;
            }
        }

        /// <summary>
        /// Culture used display the Installer UI.
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get => this.selectedCulture;
            set
            {
                // Compared by name with ordinal case, so a different CultureInfo object with the
                // same name changes nothing. A null value that differs from the current one
                // reaches CurrentCulture, which rejects null.
                if (!string.Equals(value?.Name, this.selectedCulture?.Name, StringComparison.Ordinal))
                {
                    this.selectedCulture = value;
                    // Only the calling thread's formatting culture changes; UI strings follow
                    // through SetResourcesCultureInfo.
                    Thread.CurrentThread.CurrentCulture = value;
                    SetResourcesCultureInfo(selectedCulture);

                    // Stored in memory only; it reaches disk on SaveSettings.
                    this.CultureName_PropertySettingsFile = value?.Name;
                    this.CultureChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string DownloadLocation
        {
            get => downloadLocation;
            set
            {
                // The comparison ignores case, so a change only in letter case neither stores the
                // value nor raises DownloadLocationChanged.
                if (!string.Equals(value, downloadLocation, StringComparison.OrdinalIgnoreCase))
                {
                    downloadLocation = value;
                    DownloadLocation_PropertySettingsFile = value;
                    OnDownloadLocationChanged();
                }
            }
        }

        /// <summary>
        /// Find a place where the files are saved on the computer based on known folder ID.
        /// The ID defines the computer environment from which it is retrieved.
        /// </summary>
        /// <returns>The downloads path.</returns>
        private string GetDefaultDownloadPath()
        {
            // Checked outside the try, so on an older OS the exception reaches the caller instead
            // of the user-profile fallback.
            if (Environment.OSVersion.Version.Major < MAJOR_VERSION)
            {
                throw new NotSupportedException();
            }

            IntPtr pathPtr = IntPtr.Zero;
            try
            {
                // A nonzero HRESULT is logged and replaced by the user-profile download path. The
                // same happens for any exception thrown by the call or by the string conversion.
                int result = SHGetKnownFolderPath(FolderDownloads, 0, IntPtr.Zero, out pathPtr);
                if (result == 0)
                {
                    return Marshal.PtrToStringUni(pathPtr);
                }
                else
                {
                    LogService.Info("GetDefaultDownloadPath",
                        $"SHGetKnownFolderPath return: {result}, to use user profile download path as default download path");
                    return WindowsOperation.GetUserProfileDownloadPath();
                }
            }
            catch (Exception exp)
            {
                LogService.Info("GetDefaultDownloadPath", exp.Message);
                return WindowsOperation.GetUserProfileDownloadPath();
            }
            finally
            {
                // Runs on every path. FreeCoTaskMem does nothing for IntPtr.Zero, so no allocation
                // is needed for this call to succeed.
                Marshal.FreeCoTaskMem(pathPtr);
            }
        }

        /// <summary>
        /// Update the selectedCulture, and raise culture changed event.
        /// </summary>
        private void RefreshCurrentCulture()
        {
            // Unlike the SelectedCulture setter, this writes the field directly and always raises
            // CultureChanged, even when the culture is unchanged. It also leaves the stored name
            // untouched, so after a reset the culture follows the default stored name.
            this.selectedCulture = this.InitialCurrentCulture;
            Thread.CurrentThread.CurrentCulture = this.selectedCulture;
            SetResourcesCultureInfo(this.selectedCulture);
            this.CultureChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the culture information associated with the resources.
        /// </summary>
        /// <param name="culture">Culture used for the resources.</param>
        private static void SetResourcesCultureInfo(CultureInfo culture)
        {
            // Both resource classes share the culture, so strings from this assembly and from
            // WPF.Extension.Library switch together.
            Resource.Culture = WPF.Extension.Library.Resources.Culture = culture;
        }

        /// <summary>
        /// This property, like most below, reads Settings.Default through a _PropertySettingsFile
        /// pass-through and writes only when the value differs.
        /// </summary>
        public bool IsAlertSpaceNotEnough
        {
            get => IsAlertSpaceNotEnough_PropertySettingsFile;
            set
            {
                if (this.IsAlertSpaceNotEnough != value)
                {
                    IsAlertSpaceNotEnough_PropertySettingsFile = value;
                }
            }
        }

        public int MinSpaceRequirement
        {
            get => MinSpaceRequirement_PropertySettingsFile;
            set
            {
                if (this.MinSpaceRequirement != value)
                {
                    MinSpaceRequirement_PropertySettingsFile = value;
                }
            }
        }

        public bool IsAutoUpdate
        {
            get => IsUpdateAuto_PropertySettingsFile;
            set
            {
                if (this.IsAutoUpdate != value)
                {
                    IsUpdateAuto_PropertySettingsFile = value;
                }
            }
        }

        public int AutoUpdateFrequencyIndex
        {
            get => AutoUpdateFrequency_PropertySettingsFile;
            set
            {
                if (this.AutoUpdateFrequencyIndex != value)
                {
                    AutoUpdateFrequency_PropertySettingsFile = value;
                }
            }
        }

        /// <summary>
        /// Stored as invariant-culture text, which keeps whole seconds only. A value with
        /// milliseconds therefore reads back different, and setting it again writes again.
        /// </summary>
        public DateTime LastProductsUpdatedDatetime
        {
            get => UpdatedDatetime_PropertySettingsFile;
            set
            {
                if (this.LastProductsUpdatedDatetime != value)
                {
                    UpdatedDatetime_PropertySettingsFile = value;
                }
            }
        }

        public bool IsSystemTray
        {
            get => IsSystemTray_PropertySettingsFile;
            set
            {
                if (this.IsSystemTray != value)
                {
                    IsSystemTray_PropertySettingsFile = value;
                }
            }
        }

        /// <summary>
        /// From registry to obtain the value to determine whether the program automatically.
        /// </summary>
        /// <value>Check the value.</value>
        public bool IsRunAutoAtStartup
        {
            // Not cached. Each read asks WindowsOperation whether the startup entry exists, and
            // the setter changes that entry at once, independent of SaveSettings, ReloadSettings
            // and ResetSettings.
            get => IsEnabledRunAutoAtStartup();
            set
            {
                if (this.IsRunAutoAtStartup != value)
                {
                    SetRunAtStartup(value);
                }
            }
        }

        public bool IsGuideShowNotifications
        {
            get => IsGuideShowNextTime_PropertySettingsFile;
            set
            {
                if (this.IsGuideShowNotifications != value)
                {
                    IsGuideShowNextTime_PropertySettingsFile = value;
                }
            }
        }

        // 显示beta版本 之前没有就默认关闭
        public bool IsBetaVersionShow
        {
            get => IsBetaVersionShowHub_PropertySettingsFile;
            set
            {
                if (this.IsBetaVersionShow != value)
                {
                    IsBetaVersionShowHub_PropertySettingsFile = value;
                    // The flag, not the value, decides whether ProductDisplayNumChanged fires.
                    // Toggling on and off before a save still raises the event.
                    this.isBetaVersionShowChanged = true;
                }
            }
        }

        /// <summary>
        /// Cached in serverRegionIndex. The setter does not check the value against
        /// ServerRegionType; GetServerRegion does that on read.
        /// </summary>
        public int ServerRegionIndex
        {
            get => this.serverRegionIndex;
            set
            {
                if (this.serverRegionIndex != value)
                {
                    this.serverRegionIndex = value;
                    this.ServerRegion_PropertySettingsFile = value;
                }
            }
        }

        public string ServerProxy
        {
            get => ServerProxy_PropertySettingsFile;
            set
            {
                if (this.ServerProxy != value)
                {
                    ServerProxy_PropertySettingsFile = value;
                    // Applied to WebRequest.DefaultWebProxy immediately, before any save.
                    // ReloadSettings and ResetSettings do not reapply it.
                    ApplyServerProxy(value);
                }
            }
        }

        public int MajorVersionMaxDisplayNum
        {
            get => this.MajorVersionMaxDisplayNum_PropertySettingsFile;
            set
            {
                if (this.MajorVersionMaxDisplayNum != value)
                {
                    this.MajorVersionMaxDisplayNum_PropertySettingsFile = value;
                    // Either count setter marks a change for RefreshProductDisplays.
                    this.isProductDisplayNumChanged = true;
                }
            }
        }

        public int PatchReleaseMaxDisplayNum
        {
            get => this.PatchReleaseMaxDisplayNum_PropertySettingsFile;
            set
            {
                if (this.PatchReleaseMaxDisplayNum != value)
                {
                    this.PatchReleaseMaxDisplayNum_PropertySettingsFile = value;
                    this.isProductDisplayNumChanged = true;
                }
            }
        }

        public bool UseEmbeddedBrowser
        {
            get => this.UseEmbeddedBrowser_PropertySettingsFile;
            set
            {
                if (this.UseEmbeddedBrowser != value)
                {
                    this.UseEmbeddedBrowser_PropertySettingsFile = value;
                }
            }
        }

        /// <summary>
        /// user has install LE and not open, if the LE is not up-to-date, we will remind 
        /// user to open LE to get update.
        /// </summary>
        public bool IsUpgradeReminder
        {
            get => this.IsUpgradeReminder_PropertySettingsFile;
            set
            {
                if (this.IsUpgradeReminder != value)
                {
                    this.IsUpgradeReminder_PropertySettingsFile = value;
                }
            }
        }

        #endregion
        #region === Methods ===

        /// <summary>
        /// Validation that the server's region type is valid ot not, 
        ///  if the server index is out of enum set, return default index
        /// </summary>
        /// <returns>
        /// Returns the index of the type of region corresponding to the server.
        /// </returns>
        public int GetServerRegion()
        {
            // Same range rule as InitializeDefaultProperties: an index outside ServerRegionType
            // maps to 0.
            return Enum.IsDefined(typeof(ServerRegionType), this.ServerRegionIndex) ? this.ServerRegionIndex : 0;
        }

        public string CultureName_PropertySettingsFile
        {
            get => Settings.Default.DisplayCultureName;
            set => Settings.Default.DisplayCultureName = value;
        }

        public string DownloadLocation_PropertySettingsFile
        {
            get
            {
                string downloadLocation = Settings.Default.DefaultDownloadLocation;
                // Path.IsPathRooted returns false for null or empty, so an unset location also
                // yields the shell default. Each such read calls GetDefaultDownloadPath again.
                if (!Path.IsPathRooted(downloadLocation) || !downloadLocation.ValidatePath().Pass)
                {
                    return GetDefaultDownloadPath();
                }
                else
                {
                    return downloadLocation;
                }
            }
            set
            {
                Settings.Default.DefaultDownloadLocation = value;
            }
        }

        public bool IsAlertSpaceNotEnough_PropertySettingsFile
        {
            get => Settings.Default.IsAlertSpaceNotEnough;
            set => Settings.Default.IsAlertSpaceNotEnough = value;
        }

        public int MinSpaceRequirement_PropertySettingsFile
        {
            get => Settings.Default.MinSpaceRequirement;
            set => Settings.Default.MinSpaceRequirement = value;
        }

        public bool IsUpdateAuto_PropertySettingsFile
        {
            get => Settings.Default.IsAutoUpdate;
            set => Settings.Default.IsAutoUpdate = value;
        }

        public int AutoUpdateFrequency_PropertySettingsFile
        {
            get => Settings.Default.AutoUpdateFrequencyIndex;
            set => Settings.Default.AutoUpdateFrequencyIndex = value;
        }

        public DateTime UpdatedDatetime_PropertySettingsFile
        {
            get
            {
                // A missing or unparseable string leaves updateDateTime at DateTime.MinValue,
                // which the getter returns.
                DateTime.TryParse(Settings.Default.LastCheckedUpdateDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime updateDateTime);
                return updateDateTime;
            }
            set => Settings.Default.LastCheckedUpdateDate = value.ToString(CultureInfo.InvariantCulture);
        }

        public bool IsSystemTray_PropertySettingsFile
        {
            get => Settings.Default.IsSystemTray;
            set => Settings.Default.IsSystemTray = value;
        }

        public int ServerRegion_PropertySettingsFile
        {
            get => Settings.Default.ServerRegionIndex;
            set => Settings.Default.ServerRegionIndex = value;
        }

        public string ServerProxy_PropertySettingsFile
        {
            get => Settings.Default.ServerProxy;
            set => Settings.Default.ServerProxy = value;
        }

        public int MajorVersionMaxDisplayNum_PropertySettingsFile
        {
            get => Settings.Default.MajorVersionMaxDisplayNum;
            set => Settings.Default.MajorVersionMaxDisplayNum = value;
        }

        public int PatchReleaseMaxDisplayNum_PropertySettingsFile
        {
            get => Settings.Default.PatchReleaseMaxDisplayNum;
            set => Settings.Default.PatchReleaseMaxDisplayNum = value;
        }

        public bool UseEmbeddedBrowser_PropertySettingsFile
        {
            get => Settings.Default.UseEmbeddedBrowser;
            set => Settings.Default.UseEmbeddedBrowser = value;
        }

        public bool IsUpgradeReminder_PropertySettingsFile
        {
            get => Settings.Default.IsUpgradeReminder;
            set => Settings.Default.IsUpgradeReminder = value;
        }

        public bool IsGuideShowNextTime_PropertySettingsFile
        {
            get => Settings.Default.IsGuideShowNextTime;
            set => Settings.Default.IsGuideShowNextTime = value;
        }

        public bool IsBetaVersionShowHub_PropertySettingsFile
        {
            get => Settings.Default.IsBetaVersionShow;
            set => Settings.Default.IsBetaVersionShow = value;
        }

        /// <summary>
        /// Upgrades the application settings based on a previous version of the application if the <see cref="Settings.UpgradeRequired"/> is set to true;
        /// otherwise does nothing.
        /// </summary>
        public void UpgradeSettings()
        {
            // Upgrade copies values stored by a previous application version. Clearing the flag
            // and saving right away makes later starts skip this step.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Load settings from disk.
        /// </summary>
        public void ReloadSettings()
        {
            // Reload discards unsaved changes. The two cached fields are then re-synced through
            // their setters, which raise DownloadLocationChanged only if the folder differs.
            Settings.Default.Reload();
            this.DownloadLocation = this.DownloadLocation_PropertySettingsFile;
            this.ServerRegionIndex = this.ServerRegion_PropertySettingsFile;
        }

        /// <summary>
        /// Saves the settings to disk.
        /// </summary>
        public void SaveSettings()
        {
            // Saving comes first so that handlers of ProductDisplayNumChanged see the persisted
            // values.
            Settings.Default.Save();
            RefreshProductDisplays();
        }

        /// <summary>
        /// Refreshes the product displays.
        /// </summary>
        private void RefreshProductDisplays()
        {
            if (this.isProductDisplayNumChanged || this.isBetaVersionShowChanged)
            {
                // Both flags are cleared before raising, so a handler that changes a display
                // setting marks a new change instead of having it erased.
                this.isProductDisplayNumChanged = this.isBetaVersionShowChanged = false;
                this.ProductDisplayNumChanged?.Invoke(this, EventArgs.Empty);
            }
        } 

        /// <summary>
        /// Resets the settings to their defaults.
        /// </summary>
        public void ResetSettings()
        {
            // After returning Settings.Default to its defaults, the cached download location and
            // region are re-synced and the culture is recomputed from the reset stored name.
            Settings.Default.Reset();
            this.DownloadLocation = this.DownloadLocation_PropertySettingsFile;
            this.ServerRegionIndex = this.ServerRegion_PropertySettingsFile;
            this.RefreshCurrentCulture();
        }

        private void SetRunAtStartup(bool isRunAtStartup)
        {
            // Setting and checking use the same command line, the executable path plus
            // WindowState=Minimized, so the check matches only an entry written by this method.
            WindowsOperation.SetRunAtStartup(EvlaRiaConsts.EvlaRiaRunOnceKey, Application.ExecutablePath + " WindowState=Minimized", isRunAtStartup);
        }

        private bool IsEnabledRunAutoAtStartup()
        {
            return WindowsOperation.IsAppRunAtStartupExist(EvlaRiaConsts.EvlaRiaRunOnceKey, Application.ExecutablePath + " WindowState=Minimized");
        }

        #endregion
    }
}
