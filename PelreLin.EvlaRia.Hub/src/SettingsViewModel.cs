/*
 * Backs a settings window by copying the stored values from the static Settings class into
 * editable fields, letting bound controls change them through properties that raise change
 * notifications, and writing them all back in SaveSettings. Numeric options are kept as text, so
 * unparseable or out-of-range input can stay visible next to an error tooltip, and each has its
 * own validity flag. The download path is checked with ValidatePath, and the tooltip setter
 * reports the result to Settings.UpdateSettingsValidValue. The path flag that the save button
 * reads is set only by the SettingsValidChanged handler. IsEnableSaveButton combines a changed
 * flag with every validity flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Utility;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Every setter notifies bindings through OnPropertyChanged from ViewModelBase, passing the
    /// property name either by nameof or as a literal string.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Becomes true on the first edit that goes through UpdateSaveButtonStatus, and only
        /// InitializeViewModel sets it back to false, so undoing an edit does not disable saving.
        /// </summary>
        private bool isSettingsChanged = false;

        /// <summary>
        /// Written only by OnSettingsValidChanged and false at the start, so until that event
        /// reports a valid path the save button stays disabled and SelectDownloadPath does not
        /// preselect a folder.
        /// </summary>
        private bool isDownloadPathValid = false;

        private object settingsView;

        private CultureInfo displayCurrentCulture;

        private string displayDownloadLocation;

        /// <summary>
        /// Null until the first validation in InitializeViewModel; an empty string means the path
        /// passed.
        /// </summary>
        private string downloadLocationErrorTooltip;

        private bool isAlertDiskSpace = true;

        /// <summary>
        /// Upper bound for MinSpaceRequirement; values from 1 to 10 inclusive are valid.
        /// </summary>
        private readonly int MaxDriveSpaceSize = 10;

        /// <summary>
        /// Holds text rather than a number so that input which fails to parse can remain shown in
        /// the box.
        /// </summary>
        private string minSpaceRequirement;

        private bool isMinSpaceRequirementValid = true;

        private bool isAutoUpdate = false;

        private IList<UpdateFrequencyItem> autoUpdateFreqItems;

        private UpdateFrequencyItem currentAutoUpdateFreqItem;

        /// <summary>
        /// DateTime.MinValue here means no product update has been recorded, which IsProductUpdated
        /// tests for.
        /// </summary>
        private DateTime lastProductUpdatesDatetime;

        /// <summary>
        /// Upper bound shared by both version display counts; values from 1 to 99 inclusive are
        /// valid.
        /// </summary>
        private readonly int MaxDisplayVersionNum = 99;

        private string maxMajorVersionDisplayNum;

        private bool isMaxMajorVersionValueValid = true;

        private string maxPatchVersionDisplayNum;

        private bool isMaxPatchVersionValueValid = true;

        private bool isSystemTray = false;

        private bool isRunAutoAtStartup = false;

        private bool isGuideShowNotifications = false;

        private bool isUpgradeNotifications = false;

        private IList<ServerRegionItem> serverRegionItems;

        private ServerRegionItem currentServerRegion;

        private string serverProxyValue = string.Empty;

        private bool useWebBrowser = true;

        private bool isBetaVersionShow = false;
        #endregion

        #region Constructor & OnSettingsValidChanged
        public SettingsViewModel()
        {
            // Subscribes before InitializeViewModel, so a SettingsValidChanged event raised while
            // the loaded path is validated reaches this instance's handler.
            Settings.SettingsValidChanged += OnSettingsValidChanged;

            InitializeViewModel();
        }

        private void OnSettingsValidChanged(object sender, EventArgs e)
        {
            // Only SettingsValidEventArgs carry a validity value; any other argument type leaves
            // the flag as it was.
            if (e is SettingsValidEventArgs validArgs)
            {
                this.isDownloadPathValid = validArgs.IsSettingsValid;
                // Only IsEnableSaveButton is refreshed, because it is the only property that reads
                // this flag.
                this.OnPropertyChanged(nameof(IsEnableSaveButton));
            }
        }
        #endregion

        #region Initialize SettingsViewModel
        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so loading
        /// neither marks the settings as changed nor raises notifications. Each list is built
        /// before its matching lookup because the lookups search those lists.
        /// </summary>
        private void InitializeViewModel()
        {
            this.isSettingsChanged = false;

            this.displayCurrentCulture = Settings.SelectedCulture;

            this.displayDownloadLocation = Settings.DownloadLocation;

            this.isAlertDiskSpace = Settings.IsAlertSpaceNotEnough;

            // Converted to invariant-culture text, the same form the MinSpaceRequirement setter
            // writes after parsing.
            this.minSpaceRequirement = Settings.MinSpaceRequirement.ToString(CultureInfo.InvariantCulture);

            this.isAutoUpdate = Settings.IsAutoUpdate;

            this.autoUpdateFreqItems = GetInitialUpdateFrequencyItems();

            this.currentAutoUpdateFreqItem = GetInitialCurrentUpdateFreqItem(Settings.AutoUpdateFrequencyIndex);

            this.lastProductUpdatesDatetime = Settings.LastProductsUpdatedDatetime;

            this.maxMajorVersionDisplayNum = Settings.MajorVersionMaxDisplayNum.ToString(CultureInfo.InvariantCulture);

            this.maxPatchVersionDisplayNum = Settings.PatchReleaseMaxDisplayNum.ToString(CultureInfo.InvariantCulture);

            this.isSystemTray = Settings.IsSystemTray;

            this.isRunAutoAtStartup = Settings.IsRunAutoAtStartup;

            this.useWebBrowser = !Settings.UseEmbeddedBrowser;

            this.serverRegionItems = GetInitialServerRegionItems();

            this.currentServerRegion = GetInitialCurrentServerRegionItem(Settings.ServerRegionIndex);

            this.serverProxyValue = Settings.ServerProxy;

            this.isGuideShowNotifications = Settings.IsGuideShowNotifications;

            this.isUpgradeNotifications = Settings.IsUpgradeReminder;

            this.isBetaVersionShow = Settings.IsBetaVersionShow;

            // Runs last, through the DownloadLocationErrorTooltip setter. The backing tooltip
            // starts as null, and both an empty string and an error text differ from null, so this
            // first call always counts as a change and always reports the loaded path's validity
            // to Settings.
            UpdateDownloadLocationErrorTooltip(displayDownloadLocation);
        }

        /// <summary>
        /// The list order is the order exposed through AutoUpdateFreqItems. The first entry,
        /// PerHour, is the fallback used by GetInitialCurrentUpdateFreqItem.
        /// </summary>
        private IList<UpdateFrequencyItem> GetInitialUpdateFrequencyItems()
        {
            return new List<UpdateFrequencyItem>
            {
                new UpdateFrequencyItem()
                {
                    Type = UpdateFrequencyType.PerHour,
                    DisplayValue = Resource.SettingsUpdateOptionPerHour,
                },
                new UpdateFrequencyItem()
                {
                    Type = UpdateFrequencyType.Daily,
                    DisplayValue = Resource.SettingsUpdateOptionDaily,
                },
                new UpdateFrequencyItem()
                {
                    Type = UpdateFrequencyType.Weekly,
                    DisplayValue = Resource.SettingsUpdateOptionWeekly,
                },
                new UpdateFrequencyItem()
                {
                    Type = UpdateFrequencyType.Monthly,
                    DisplayValue = Resource.SettingsUpdateOptionMonthly,
                }
            };
        }

        /// <summary>
        /// Maps the stored integer to the item with the same enum value; for example, the integer
        /// value of UpdateFrequencyType.Weekly selects the Weekly item. An integer the enum does
        /// not define, or a defined value that has no item, falls back to the first item.
        /// </summary>
        private UpdateFrequencyItem GetInitialCurrentUpdateFreqItem(int autoUpdateFreqIndex)
        {
            // The cast below would succeed for any integer, so Enum.IsDefined is what keeps
            // undefined stored values out of the search.
            if (Enum.IsDefined(typeof(UpdateFrequencyType), autoUpdateFreqIndex))
            {
                var updateFrequencyType = (UpdateFrequencyType)autoUpdateFreqIndex;
                foreach (var autoUpdateFreqItem in autoUpdateFreqItems)
                {
                    if (autoUpdateFreqItem.Type == updateFrequencyType)
                    {
                        return autoUpdateFreqItem;
                    }
                }
            }

            return autoUpdateFreqItems.FirstOrDefault();
        }

        /// <summary>
        /// Auto comes first and is the fallback for an unknown stored index. The Singapore region
        /// is shown with the Global caption.
        /// </summary>
        private IList<ServerRegionItem> GetInitialServerRegionItems()
        {
            return new List<ServerRegionItem>
            {
                new ServerRegionItem()
                {
                    Type = ServerRegionType.Auto,
                    DisplayValue = Resource.SettingsServerOptionsAuto,
                },
                new ServerRegionItem()
                {
                    Type = ServerRegionType.China,
                    DisplayValue = Resource.SettingsServerOptionsChina,
                },
                new ServerRegionItem()
                {
                    Type = ServerRegionType.Singapore,
                    DisplayValue = Resource.SettingsServerOptionsGlobal,
                }
            };
        }

        /// <summary>
        /// Uses the same lookup rules as GetInitialCurrentUpdateFreqItem. An undefined index, such
        /// as a value outside the enum, falls back to the Auto item.
        /// </summary>
        private ServerRegionItem GetInitialCurrentServerRegionItem(int serverRegionIndex)
        {
            if (Enum.IsDefined(typeof(ServerRegionType), serverRegionIndex))
            {
                var serverRegionType = (ServerRegionType)serverRegionIndex;

                foreach (var serverRegionItem in serverRegionItems)
                {
                    if (serverRegionItem.Type == serverRegionType)
                    {
                        return serverRegionItem;
                    }
                }
            }

            return serverRegionItems.FirstOrDefault();
        }
        #endregion

        #region SettingsWindow
        /// <summary>
        /// This caption and those below have only getters that read Resource on each access, so
        /// they never raise change notifications.
        /// </summary>
        public string Title
        {
            get { return Resource.SettingsWindowTitle; }
        }

        public string LanguageCaption
        {
            get { return Resource.SettingsLanguageCaption; }
        }
        #endregion

        #region Groupbox: Download Options
        public string DownloadOptionsCaption
        {
            get { return Resource.SettingsDownloadOptionsCaption; }
        }

        public string DownloadPathCaption
        {
            get { return Resource.SettingsDownloadPathCaption; }
        }

        public string DownloadCKBCaption
        {
            get { return Resource.SettingsDownloadCKBCaption; }
        }
        #endregion

        #region Groupbox: Update Options
        public string UpdateOptionsCaption
        {
            get { return Resource.SettingsUpdateOptionsCaption; }
        }

        public string UpdateCKBCaption
        {
            get { return Resource.SettingsUpdateCKBCaption; }
        }

        public string UpdateFreqCaption
        {
            get { return Resource.SettingsUpdateFreqCaption; }
        }

        public string UpdateLastCaption
        {
            get { return Resource.SettingsUpdateLastCaption; }
        }

        public string UpdateOptionPerHour
        {
            get { return Resource.SettingsUpdateOptionPerHour; }
        }

        public string UpdateOptionDaily
        {
            get { return Resource.SettingsUpdateOptionDaily; }
        }

        public string UpdateOptionWeekly
        {
            get { return Resource.SettingsUpdateOptionWeekly; }
        }

        public string UpdateOptionMonthly
        {
            get { return Resource.SettingsUpdateOptionMonthly; }
        }
        #endregion

        #region Groupbox: General Options
        public string MaxDisplayNumCaption
        {
            get { return Resource.SettingsDisplayNumCaption; }
        }

        public string MaxMajorVersionCaption
        {
            get { return Resource.SettingsDisplayNumMajorVersionCaption; }
        }

        public string MaxPatchVersionCaption
        {
            get { return Resource.SettingsDisplayNumPatchVersionCaption; }
        }

        public string MainWindowCaption
        {
            get { return Resource.SettingsMainWindowCaption; }
        }

        public string MainWindowMinCKBCaption
        {
            get { return Resource.SettingsMainWindowMinCaption; }
        }

        public string MainWindowAutoRunCKBCaption
        {
            get { return Resource.SettingsMainWindowAutoRunCaption; }
        }
        #endregion

        #region Groupbox: Server Options
        public string ServerSettingsCaption
        {
            get { return Resource.SettingsServerSettingsCaption; }
        }

        public string ServerRegionCaption
        {
            get { return Resource.SettingsServerRegionCaption; }
        }

        public string ServerProxyCaption
        {
            get { return Resource.SettingsServerProxyCaption; }
        }

        public string ServerProxyHelp
        {
            get { return Resource.SettingsServerProxyHelp; }
        }
        #endregion

        #region Groupbox: Login Options
        public string LoginOptionCaption
        {
            get { return Resource.SettingsLoginOptionCaption; }
        }

        public string UseUseWebBrowserCKBCaption
        {
            get { return Resource.SettingsUseWebBrowserCKBCaption; }
        }
        #endregion

        #region Button: Save or Cancel
        public string SaveBtnContent
        {
            get { return Resource.SettingsWindowOKBtnCaption; }
        }

        public string CancelBtnContent
        {
            get { return Resource.SettingsWindowCancelBtnCaption; }
        }
        #endregion

        #region Groupbox : Guide View Notifications
        public string GuideViewNotificationsCaption
        {
            get { return Resource.SettingsGuideViewNotificationsCaption; }
        }

        public string GuideViewNotificationsShowCaption
        {
            get { return Resource.SettingsGuideViewNotificationsShowCaption; }
        }
        #endregion

        #region Upgrade Notifications
        public string UpgradeNotificationsShowCaption
        {
            get { return Resource.SettingsUpgradeNotificationsShowCaption; }
        }
        #endregion

        #region Beta Version
        public string BetaVersionCaption
        {
            get { return Resource.SettingsBetaVersionCaption; }
        }

        public string BetaVersionShowCaption
        {
            get { return Resource.SettingsBetaVersionShowCaption; }
        }
        #endregion

        #region SettingsView
        /// <summary>
        /// Whether the save button should be enable or not.
        /// </summary>
        public bool IsEnableSaveButton
        {
            // Also requires both version counts to be in range.
            get
            {
                // when the settings changed, meanwhile, the download path is valid, then enabled the save button.
                return isSettingsChanged && isDownloadPathValid && isMinSpaceRequirementValid && IsMaxDisplayNumValid();
            }
        }

        /// <summary>
        /// Get or set the settings view which under the window.
        /// </summary>
        public Object SettingsView
        {
            get { return settingsView; }
            set
            {
                // For object operands, != compares references, so only a different view instance
                // raises the change.
                if (settingsView != value)
                {
                    settingsView = value;
                    OnPropertyChanged("SettingsView");
                }
            }
        }

        /// <summary>
        /// Get the set download path command.
        /// </summary>
        public RelayCommand DownloadPathCommand
        {
            get
            {
                // A new RelayCommand is built on every read of this property, and its parameter is
                // ignored.
                return new RelayCommand((o) =>
                {
                    this.SelectDownloadPath();
                });
            }
        }

        /// <summary>
        /// Get the supported cultures which are defined in Settings.
        /// </summary>
        public IList<CultureInfo> SupportedCultures
        {
            // Returned straight from Settings, so the window lists exactly the cultures Settings
            // defines.
            get { return Settings.SupportedCultures; }
        }

        /// <summary>
        /// Get or set the display current culture.
        /// Set this value will update the IsEnableSaveButton property.
        /// </summary>
        public CultureInfo DisplayCurrentCulture
        {
            get { return displayCurrentCulture; }
            set
            {
                // Compares with CultureInfo.Equals, so assigning an equal culture raises nothing
                // and does not mark the settings changed.
                if (!this.DisplayCurrentCulture.Equals(value))
                {
                    displayCurrentCulture = value;
                    OnPropertyChanged(nameof(DisplayCurrentCulture));
                    // The native name is derived from the culture, so its binding has to be
                    // refreshed along with it.
                    OnPropertyChanged(nameof(DisplayCurrentCultureNativeName));
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Get the display current culture name.
        /// </summary>
        public string DisplayCurrentCultureNativeName
        {
            get { return displayCurrentCulture?.NativeName; }
        }

        /// <summary>
        /// Get and set the download location string to be display.
        /// </summary>
        public string DisplayDownloadLocation
        {
            get { return displayDownloadLocation; }
            set
            {
                // The comparison is ordinal, so values that differ only in letter case, such as
                // "D:\Data" and "d:\data", count as a change.
                if (!string.Equals(this.DisplayDownloadLocation, value, StringComparison.Ordinal))
                {
                    displayDownloadLocation = value;
                    OnPropertyChanged(nameof(DisplayDownloadLocation));
                    UpdateSaveButtonStatus();
                }

                // update the download location error tool tip
                UpdateDownloadLocationErrorTooltip(displayDownloadLocation);
            }
        }

        /// <summary>
        /// whether the local download location is valid or not.
        /// The ture means the location is vaild.
        /// The false means the location is invalid.
        /// </summary>
        public bool IsDownloadLocationValid
        {
            get
            {
                // Valid exactly when the tooltip is null, empty or whitespace.
                // UpdateDownloadLocationErrorTooltip sets it to empty for a path that passes.
                return string.IsNullOrWhiteSpace(DownloadLocationErrorTooltip);
            }
        }

        /// <summary>
        /// Get and set the download location error tooltip text to be display.
        /// </summary>
        public string DownloadLocationErrorTooltip
        {
            get { return downloadLocationErrorTooltip; }
            set
            {
                // Settings is updated only when the tooltip text changes, with true for blank
                // text. Switching from one error message to a different one still calls it again,
                // with false.
                if (!string.Equals(downloadLocationErrorTooltip, value, StringComparison.Ordinal))
                {
                    this.downloadLocationErrorTooltip = value;
                    OnPropertyChanged("DownloadLocationErrorTooltip");
                    OnPropertyChanged(nameof(IsDownloadLocationValid));

                    Settings.UpdateSettingsValidValue(string.IsNullOrWhiteSpace(value));
                }
            }
        }

        /// <summary>
        /// Whether alert the driver space is not enough.
        /// </summary>
        public bool IsAlertDiskSpace
        {
            get { return isAlertDiskSpace; }
            set
            {
                if (value != isAlertDiskSpace)
                {
                    isAlertDiskSpace = value;
                    UpdateSaveButtonStatus();
                    OnPropertyChanged(nameof(IsAlertDiskSpace));
                }
            }
        }

        /// <summary>
        /// Parseable input is normalized and checked against the range 1 to MaxDriveSpaceSize. For
        /// example, "05" becomes "5" and is valid, "0" or "11" is kept but invalid, and "abc" is
        /// kept as typed and invalid. Only valid input marks the settings changed, but every path
        /// re-evaluates IsEnableSaveButton, which reads false while this value is invalid.
        /// </summary>
        public string MinSpaceRequirement
        {
            get { return minSpaceRequirement; }
            set
            {
                // The comparison is on raw text. If "5" is stored and " 5" arrives, it parses to
                // 5, is written back as "5", and the notification below replaces the typed text
                // with the normalized form.
                if (minSpaceRequirement == value)
                {
                    return;
                }

                if (int.TryParse(value, out int minSpaceValue))
                {
                    minSpaceRequirement = minSpaceValue.ToString(CultureInfo.InvariantCulture);
                    if (minSpaceValue > 0 && minSpaceValue <= this.MaxDriveSpaceSize)
                    {
                        isMinSpaceRequirementValid = true;
                        this.UpdateSaveButtonStatus();
                    }
                    else
                    {
                        isMinSpaceRequirementValid = false;
                    }
                }
                else
                {
                    minSpaceRequirement = value;
                    isMinSpaceRequirementValid = false;
                }

                // These four notifications run on every path past the early return, including for
                // invalid input, so the text, the error state, the tooltip and the save button all
                // refresh together.
                OnPropertyChanged(nameof(MinSpaceRequirement));
                OnPropertyChanged(nameof(IsMinSpaceRequirementValid));
                OnPropertyChanged(nameof(MinSpaceRequirementToolTip));
                OnPropertyChanged(nameof(IsEnableSaveButton));
            }
        }

        /// <summary>
        /// Whether the min space requirement value valid.
        /// </summary>
        public bool IsMinSpaceRequirementValid
        {
            get
            {
                return isMinSpaceRequirementValid;
            }
        }

        /// <summary>
        /// Get the min space value error tool tip text.
        /// </summary>
        public string MinSpaceRequirementToolTip
        {
            get
            {
                // The tooltip is empty while the value is valid, so no error text is shown.
                if (!isMinSpaceRequirementValid)
                {
                    return Resource.SettingsDownloadMiniSpaceToolTip;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Whether the auto update option is check.
        /// </summary>
        public bool IsAutoUpdate
        {
            get { return isAutoUpdate; }
            set
            {
                if (value != isAutoUpdate)
                {
                    isAutoUpdate = value;
                    OnPropertyChanged(nameof(IsAutoUpdate));
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Get the auto update frequency item list.
        /// </summary>
        public IList<UpdateFrequencyItem> AutoUpdateFreqItems
        {
            get { return autoUpdateFreqItems; }
        }

        /// <summary>
        /// Get and set the current auto update frequency item.
        /// </summary>
        public UpdateFrequencyItem CurrentAutoUpdateFreqItem
        {
            get { return currentAutoUpdateFreqItem; }
            set
            {
                // The current item and the candidate both come from autoUpdateFreqItems, so
                // picking the entry that is already selected raises nothing.
                if (!this.CurrentAutoUpdateFreqItem.Equals(value))
                {
                    currentAutoUpdateFreqItem = value;
                    OnPropertyChanged(nameof(CurrentAutoUpdateFreqItem));
                    OnPropertyChanged(nameof(CurrentAutoUpdateFreqItemName));
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Get the current auto update frequency item name.
        /// </summary>
        public string CurrentAutoUpdateFreqItemName
        {
            // Returns null when no item is selected.
            get { return currentAutoUpdateFreqItem?.DisplayValue; }
        }

        /// <summary>
        /// Whether the last time product been updated.
        /// No need to update UI, so this method is not raise the is property changed event.
        /// </summary>
        public bool IsProductUpdated
        {
            // Any time other than DateTime.MinValue counts as updated.
            get { return lastProductUpdatesDatetime != DateTime.MinValue; }
        }

        /// <summary>
        /// The get last product updated date time.
        /// The set method will check the date time, and set the text view.
        /// </summary>
        public DateTime LastProductUpdatesDatetime
        {
            get { return lastProductUpdatesDatetime; }
            set
            {
                if (lastProductUpdatesDatetime != value)
                {
                    lastProductUpdatesDatetime = value;
                    // Notifies the two derived properties by their string names. This property
                    // itself is not notified.
                    OnPropertyChanged("LastCheckedUpdateDate");
                    OnPropertyChanged("IsProductUpdated");
                }
            }
        }

        /// <summary>
        /// Get the last great product updated.
        /// </summary>
        public string LastCheckedUpdateDate
        {
            get
            {
                // ToLocalTime treats a value whose Kind is Unspecified as UTC. The text is
                // formatted with the saved Settings.SelectedCulture, not with the
                // DisplayCurrentCulture being edited in the window.
                return lastProductUpdatesDatetime.ToLocalTime().ToString(Settings.SelectedCulture);
            }
        }

        /// <summary>
        /// Whether the max major version values valid.
        /// </summary>
        public bool IsMaxMajorVersionValueValid
        {
            get
            {
                return isMaxMajorVersionValueValid;
            }
        }

        /// <summary>
        /// Get the major version value error tool tip.
        /// </summary>
        public string MaxMajorVersionValueErrorToolTip
        {
            get
            {
                if (!isMaxMajorVersionValueValid)
                {
                    return Resource.SettingsDisplayNumToolTip;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get and set max major version display number.
        /// </summary>
        public string MaxMajorVersionDisplayNum
        {
            // Follows the same rules as MinSpaceRequirement, with the range 1 to
            // MaxDisplayVersionNum. For example, "007" is stored as "7" and is valid, while "100"
            // is kept and invalid.
            get { return maxMajorVersionDisplayNum; }
            set
            {
                if (maxMajorVersionDisplayNum == value)
                {
                    return;
                }

                // Text that does not parse is stored exactly as typed, so the user sees their own
                // input next to the error tooltip.
                if (int.TryParse(value, out int versionNum))
                {
                    maxMajorVersionDisplayNum = versionNum.ToString(CultureInfo.InvariantCulture);
                    if (versionNum > 0 && versionNum <= MaxDisplayVersionNum)
                    {
                        isMaxMajorVersionValueValid = true;
                        UpdateSaveButtonStatus();
                    }
                    else
                    {
                        isMaxMajorVersionValueValid = false;
                    }
                }
                else
                {
                    maxMajorVersionDisplayNum = value;
                    isMaxMajorVersionValueValid = false;
                }

                // These notifications run on every path, including for invalid input, so the error
                // tooltip and the save button update as the user types.
                OnPropertyChanged(nameof(MaxMajorVersionDisplayNum));
                OnPropertyChanged(nameof(MaxMajorVersionValueErrorToolTip));
                OnPropertyChanged(nameof(IsMaxMajorVersionValueValid));
                OnPropertyChanged(nameof(IsEnableSaveButton));
            }
        }

        /// <summary>
        /// Whether the max patch version values valid.
        /// </summary>
        public bool IsMaxPatchVersionValueValid
        {
            get
            {
                return isMaxPatchVersionValueValid;
            }
        }

        /// <summary>
        /// Get the patch version value error tool tip.
        /// </summary>
        public string MaxPatchVersionValueErrorToolTip
        {
            get
            {
                if (!isMaxPatchVersionValueValid)
                {
                    return Resource.SettingsDisplayNumToolTip;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get and set max patch version display number.
        /// </summary>
        public string MaxPatchVersionDisplayNum
        {
            // Works like MaxMajorVersionDisplayNum; IsMaxDisplayNumValid needs both flags to be
            // true before saving is allowed.
            get { return maxPatchVersionDisplayNum; }
            set
            {
                if (maxPatchVersionDisplayNum == value)
                {
                    return;
                }

                if (int.TryParse(value, out int versionNum))
                {
                    // Normalizes parsed input, so "+5" or " 5" is stored as "5".
                    maxPatchVersionDisplayNum = versionNum.ToString(CultureInfo.InvariantCulture);
                    if (versionNum > 0 && versionNum <= MaxDisplayVersionNum)
                    {
                        isMaxPatchVersionValueValid = true;
                        UpdateSaveButtonStatus();
                    }
                    else
                    {
                        isMaxPatchVersionValueValid = false;
                    }
                }
                else
                {
                    maxPatchVersionDisplayNum = value;
                    isMaxPatchVersionValueValid = false;
                }

                OnPropertyChanged(nameof(MaxPatchVersionDisplayNum));
                OnPropertyChanged(nameof(MaxPatchVersionValueErrorToolTip));
                OnPropertyChanged(nameof(IsMaxPatchVersionValueValid));
                OnPropertyChanged(nameof(IsEnableSaveButton));
            }
        }

        /// <summary>
        /// Whether the system tray is check
        /// </summary>
        public bool IsSystemTray
        {
            get { return isSystemTray; }
            set
            {
                // This setter and the IsRunAutoAtStartup, UseWebBrowser and IsBetaVersionShow
                // setters raise no notification for their own property; they only mark the
                // settings changed.
                if (isSystemTray != value)
                {
                    isSystemTray = value;
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Whether run automatic at startup
        /// </summary>
        public bool IsRunAutoAtStartup
        {
            get { return isRunAutoAtStartup; }
            set
            {
                if (isRunAutoAtStartup != value)
                {
                    isRunAutoAtStartup = value;
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Whether guide view show notifications
        /// </summary>
        public bool IsGuideShowNotifications
        {
            get { return isGuideShowNotifications; }
            set
            {
                // There is no equality check here, so any assignment, even of the current value,
                // marks the settings changed.
                isGuideShowNotifications = value;
                UpdateSaveButtonStatus();
            }
        }

        /// <summary>
        /// Whether upgrade show notifications
        /// </summary>
        public bool IsUpgradeNotifications
        {
            get { return isUpgradeNotifications; }
            set
            {
                // As with IsGuideShowNotifications, assigning the current value still marks the
                // settings changed.
                isUpgradeNotifications = value;
                UpdateSaveButtonStatus();
            }
        }

        /// <summary>
        /// Get the server region item list.
        /// </summary>
        public IList<ServerRegionItem> ServerRegionItems
        {
            get { return serverRegionItems; }
        }

        /// <summary>
        /// Get and set the current server region item.
        /// </summary>
        public ServerRegionItem CurrentServerRegion
        {
            get { return currentServerRegion; }
            set
            {
                // Compares references, so only a different instance from serverRegionItems counts
                // as a change. CurrentServerRegionValue is notified; CurrentServerRegion is not.
                if (!object.ReferenceEquals(currentServerRegion, value))
                {
                    currentServerRegion = value;
                    OnPropertyChanged(nameof(CurrentServerRegionValue));
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Get the current server region item value.
        /// </summary>
        public string CurrentServerRegionValue
        {
            get { return currentServerRegion?.DisplayValue; }
        }

        /// <summary>
        /// Get and set the server proxy value.
        /// </summary>
        public string ServerProxyValue
        {
            get { return serverProxyValue; }
            set
            {
                // The raw incoming value is compared with the stored trimmed value. If "abc" is
                // stored and " abc " arrives, the values differ, the trimmed result is the same
                // "abc", and the settings are still marked changed. A null value stays null.
                if (this.ServerProxyValue != value)
                {
                    serverProxyValue = value?.Trim();
                    OnPropertyChanged(nameof(ServerProxyValue));
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// Whether use web browser for login view.
        /// Contrary with the embedded browser.
        /// In setting dialog, use the web browser means true, contrary not use.
        /// In setting file, use the embedded browser, so the false and revers with setting dialog.
        /// </summary>
        public bool UseWebBrowser
        {
            get
            {
                return useWebBrowser;
            }
            set
            {
                if (useWebBrowser != value)
                {
                    useWebBrowser = value;
                    UpdateSaveButtonStatus();
                }
            }
        }

        /// <summary>
        /// whether show beta version or not.
        /// </summary>
        public bool IsBetaVersionShow
        {
            get
            {
                return isBetaVersionShow;
            }
            set
            {
                if (isBetaVersionShow != value)
                {
                    isBetaVersionShow = value;
                    UpdateSaveButtonStatus();
                }
            }
        }
        #endregion

        #region Private Method
        private void SelectDownloadPath()
        {
            // The dialog is disposed when the using block ends, whatever the user chooses.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (this.isDownloadPathValid)
                {
                    // A folder is preselected only when the path was last reported valid.
                    // GetFullPath resolves a relative location against the process's current
                    // directory.
                    dialog.SelectedPath = System.IO.Path.GetFullPath(this.DisplayDownloadLocation);
                }

                // Show the FolderBrowserDialog.
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Assigned through the property, so the new path is validated and the tooltip
                    // is updated. Cancelling leaves the location unchanged.
                    this.DisplayDownloadLocation = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Update the error tool tip when the download location is not valid, empty when the location is valid.
        /// </summary>
        /// <param name="downloadLocation">The download location.</param>
        private void UpdateDownloadLocationErrorTooltip(string downloadLocation)
        {
            // ValidatePath is an extension method on string from PelreLin.EvlaRia.Utility; its
            // result decides between an empty tooltip and a formatted error.
            ValidateResult validateResult = downloadLocation.ValidatePath();
            // Set through the property so that IsDownloadLocationValid refreshes and Settings
            // learns the result whenever the text changes.
            DownloadLocationErrorTooltip = validateResult.Pass ? string.Empty : StringTooltip.StringTooltipValue(validateResult, Settings.SelectedCulture);
        }

        private void UpdateSaveButtonStatus()
        {
            // This latch stays on, so the save button depends only on the validity flags from here
            // on.
            isSettingsChanged = true;
            OnPropertyChanged(nameof(IsEnableSaveButton));
        }

        private bool IsMaxDisplayNumValid()
        {
            return isMaxMajorVersionValueValid && isMaxPatchVersionValueValid;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Copies every edited value back into Settings, then calls Settings.SaveSettings last,
        /// after all the assignments. Enum item types are written as integers, which
        /// InitializeViewModel maps back through Enum.IsDefined.
        /// </summary>
        public void SaveSettings()
        {
            Settings.SelectedCulture = this.DisplayCurrentCulture;
            Settings.DownloadLocation = this.DisplayDownloadLocation;
            Settings.IsAlertSpaceNotEnough = this.IsAlertDiskSpace;

            // If the text does not parse, TryParse sets its out value to 0, so 0 is what gets
            // written.
            int.TryParse(this.MinSpaceRequirement, out int minSpace);
            Settings.MinSpaceRequirement = minSpace;

            Settings.IsAutoUpdate = this.IsAutoUpdate;
            // The backing field is dereferenced directly, so a frequency item must be selected.
            Settings.AutoUpdateFrequencyIndex = (int)currentAutoUpdateFreqItem.Type;

            int.TryParse(this.MaxMajorVersionDisplayNum, out int majorNum);
            Settings.MajorVersionMaxDisplayNum = majorNum;

            int.TryParse(this.MaxPatchVersionDisplayNum, out int patchNum);
            Settings.PatchReleaseMaxDisplayNum = patchNum;

            Settings.IsSystemTray = this.IsSystemTray;
            Settings.IsRunAutoAtStartup = this.IsRunAutoAtStartup;

            Settings.ServerRegionIndex = (int)CurrentServerRegion.Type;
            Settings.ServerProxy = ServerProxyValue;

            // Inverts the value back to the embedded-browser form that Settings stores.
            Settings.UseEmbeddedBrowser = !UseWebBrowser;
            Settings.IsGuideShowNotifications = IsGuideShowNotifications;
            Settings.IsUpgradeReminder = IsUpgradeNotifications;
            Settings.IsBetaVersionShow = IsBetaVersionShow;

            Settings.SaveSettings();
        }

        /// <summary>
        /// Only a path last reported valid is touched. A bare drive such as "D:" refers to the
        /// current directory on that drive rather than its root, so a separator is appended, giving
        /// "D:\" on Windows. Assigning through the setter revalidates the path and marks the
        /// settings changed.
        /// </summary>
        public void VerifyAndResetPathString()
        {
            if (isDownloadPathValid)
            {
                if (DisplayDownloadLocation.EndsWith(":", StringComparison.OrdinalIgnoreCase))
                {
                    DisplayDownloadLocation = DisplayDownloadLocation + System.IO.Path.DirectorySeparatorChar;
                }
            }
        }
        #endregion
    }
}
