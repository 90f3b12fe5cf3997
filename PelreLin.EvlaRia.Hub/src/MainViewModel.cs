/*
 * Backs the hub's main window: it exposes login state, download counts, product sync progress,
 * localized captions and an FAQ menu as bindable properties, and runs the window's commands. The
 * constructor only builds the navigation links and an empty FAQ list. InitializeAsync then
 * attaches handlers to the download, logon, product, network and FAQ services, checks
 * connectivity, tries a cached login and synchronizes product and FAQ data. From then on, service
 * events drive the properties, and product sync and update events are marshalled onto the
 * dispatcher. FAQ menus arrive as JSON, are rebuilt into a sorted, validated tree for FAQItems,
 * and FAQManager.OpenAsync is used whenever no usable menu loads.
 */
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts true so the window shows as busy from construction until InitializeAsync reaches
        /// its finally block.
        /// </summary>
        private bool isBusy = true;

        private bool popUserInfo;

        private double taskbarProgress;

        private bool isOpenFAQ;

        private bool isNoNetwork;

        public bool IsShowQRCode { get; set; }

        private int syncProgress;

        private ViewLink selectedLink;

        private object frameContent;

        /// <summary>
        /// Only the link list and the empty FAQ collection are built here. Service events are not
        /// attached until InitializeAsync runs.
        /// </summary>
        public MainViewModel()
        {
            InitializeLinks();
            InitializeFAQItems();
        }

        public string SignOutCaption { get { return Resource.SignOutCaption;  } }

        public bool PopUserInfo
        {
            get { return popUserInfo; }
            set
            {
                popUserInfo = value;
                OnPropertyChanged("PopUserInfo");
            }
        }


        public double TaskbarProgress
        {
            get { return taskbarProgress; }
            set
            {
                // The two comparisons together store and notify only when the value actually
                // changes. A NaN value fails both comparisons and is not stored.
                if (taskbarProgress > value)
                {
                    taskbarProgress = value;
                    OnPropertyChanged("TaskbarProgress");
                }

                if (taskbarProgress < value)
                {
                    taskbarProgress = value;
                    OnPropertyChanged("TaskbarProgress");
                }
            }
        }

        public bool IsOpenFAQ
        {
            get { return isOpenFAQ; }
            set
            {
                isOpenFAQ = value;
                OnPropertyChanged("IsOpenFAQ");
            }
        }
        public bool IsLogin
        {
            get { return LogonService.IsLogin; }
        }
        /// <summary>
        /// When no user is logged in, both operands are null and the concatenation yields a single
        /// space.
        /// </summary>
        public string UserName
        {
            get
            {
                return LogonService.LoginUser?.FirstName + " " + LogonService.LoginUser?.LastName ;
            }
        }
        public string UserEmail
        {
            get
            {
                return LogonService.LoginUser?.Email;
            }
        }

        /// <summary>
        /// Takes the first character of the email and upper-cases it, for example "alice@x" gives
        /// "A". A null email returns null.
        /// </summary>
        public string InitialUserEmail
        {
            get
            {
                var email = UserEmail;
                return email?.FirstOrDefault().ToString().ToUpper();
            }
        }

        public bool IsEnableLogin
        {
            get
            {
                return HubEnv.IsNetworkConnected;
            }
        }

        public ObservableCollection<ViewLink> Links
        {
            get;
            private set;
        }

        public ObservableCollection<FaqMenuItem> FAQItems
        {
            get;
            private set;
        }

        public bool IsNoNetwork
        {
            get
            {
                return isNoNetwork;
            }
            set
            {
                if (isNoNetwork != value)
                {
                    isNoNetwork = value;
                    OnPropertyChanged("IsNoNetwork");
                }
            }
        }
        
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string MainWindowTitle
        {
            get
            {
                return HubConsts.EvlaRiaTitle;
            }
        }

        public int SyncProgress
        {
            get
            {
                return syncProgress;
            }
            set
            {
                if (syncProgress != value)
                {
                    syncProgress = value;
                    OnPropertyChanged("SyncProgress");
                }
            }
        }

        /// <summary>
        /// Derived from DownloadingCount, which is read live from DownloadManager, so Refresh
        /// raises change notifications for both.
        /// </summary>
        public bool HasDownloadTask
        {
            get
            {
                return DownloadingCount > 0;
            }
        }

        public int DownloadingCount
        {
            get
            {
                return this.DownloadManager.DownloadingRecordCount;
            }
        }

        public ViewLink SelectedLink
        {
            get
            {
                return selectedLink;
            }
            set
            {
                if (selectedLink != value)
                {
                    selectedLink = value;
                    OnPropertyChanged("SelectedLink");
                }
            }
        }

        /// <summary>
        /// DoRefreshAsync inspects this value and refreshes its data context when that context
        /// implements IRender.
        /// </summary>
        public object FrameContent
        {
            get
            {
                return frameContent;
            }
            set
            {
                if (frameContent != value)
                {
                    frameContent = value;
                    OnPropertyChanged("FrameContent");
                }
            }
        }

        /// <summary>
        /// The culture name is lower-cased, so "zh-Hans" gives
        /// "/Assets/Images/qrcode_knowledgebase_zh-hans.png".
        /// </summary>
        public string QRCodeImagePath
        {
            get
            {
                return "/Assets/Images/qrcode_knowledgebase_" + Settings.SelectedCulture.Name.ToLower(CultureInfo.CurrentCulture) + ".png";
            }
        }

        public bool IsShowFAQMenu
        {
            get
            {
                return FAQManager.HasFAQ();
            }
        }

        /// <summary>
        /// True only for the zh-Hans culture, compared case-insensitively. NotifyLocalizationUpdate
        /// re-raises it when the language changes.
        /// </summary>
        public bool IsShowKnowledgeBase
        {
            get
            {
                return Settings.SelectedCulture.Name.Equals("zh-Hans", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string KnowledgeBaseCaption { get { return Resource.MainKnowledgeBaseCaption; } }

        public string KnowledgeBaseQRCodeTipMessage { get { return Resource.MainKnowledgeBaseQRCodeTipMessage; } }

        public string FAQCaption { get { return Resource.MainFAQButtonCaption; } }

        public string AboutCaption { get { return Resource.MainAboutButtonCaption; } }

        public string HelpCaption { get { return Resource.MainHelpButtonCaption; } }

        public string NoInternetButtonTooltip { get { return Resource.NoInternetButtonTooltip; } }

        public string DownloadManagementButtonTooltip { get { return Resource.DownloadManagementButtonTooltip; } }

        public string RefreshButtonTooltip { get { return Resource.RefreshButtonTooltip; } }

        public string SettingsButtonTooltip { get { return Resource.SettingsButtonTooltip; } }

        public string AccountButtonTooltip { get { return Resource.AccountButtonTooltip; } }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand around the matching method.
        /// </summary>
        public RelayCommand RefreshCmd
        {
            get
            {
                return new RelayCommand(async o => 
                {
                    await DoRefreshAsync();
                });
            }
        }

        public RelayCommand OpenSettingsViewCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    OpenSettingsView();
                });
            }
        }

        public RelayCommand OpenDownloadViewCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    OpenDownloadView();
                });
            }
        }

        public RelayCommand AboutCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    AboutWindow aboutWindow = new AboutWindow();
                    aboutWindow.ShowDialog();
                });
            }
        }

        public RelayCommand SoftwareManualCmd
        {
            get
            {
                return new RelayCommand(O =>
                {
                    OpenSoftwareManual();
                });
            }
        }

        public RelayCommand OpenFAQCmd
        {
            get
            {
                return new RelayCommand(async O => await OpenFAQAsync());
            }
        }

        public RelayCommand MenuItemClickCmd
        {
            get
            {
                return new RelayCommand(o => MenuItemClick(o as FaqMenuItem));
            }
        }

        public RelayCommand OpenKnowledgeBaseCmd
        {
            get
            {
                return new RelayCommand(O =>
                {
                    OpenKnowledgeBase();
                });
            }
        }

        public RelayCommand LoginCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Login();
                });
            }
        }

        public RelayCommand LogoutCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Logout();
                });
            }
        }

        /// <summary>
        /// The order matters. Handlers are attached first so that events raised by later steps are
        /// seen, and the network flag is set before the login and sync calls. Product sync runs
        /// here only when the cached login fails. Any exception skips the remaining steps and is
        /// only logged, and IsBusy is cleared in every case. Because handlers are attached on each
        /// call, calling this again adds duplicate subscriptions.
        /// </summary>
        public async Task InitializeAsync()
        {
            IsBusy = true;
            try
            {
                InitializeEvents();
                await WebService.CheckAvailableEndpoint();
                await HubEnv.CheckNetworkHealth();
                IsNoNetwork = !HubEnv.IsNetworkConnected;
                var isLogin = AutoLogin();
                await DiaWebService.SendLaunchEventAsync();
                
                if (!isLogin)
                {
                    await ProductManager.Synchronize();
                }
                await ProductManager.CheckAvailableInstallerAsync();
                await FAQManager.SynchronizeAsync();
            }
            catch (Exception ex)
            {
                LogService.Error("MainViewModel.Initialize", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The first link, ApplicationLink, becomes the initial selection.
        /// </summary>
        private void InitializeLinks()
        {
            Links = new ObservableCollection<ViewLink>();
            Links.Add(new ApplicationLink());
            Links.Add(new InstalledLink());
            Links.Add(new UpdateLink());
            SelectedLink = Links.FirstOrDefault();
        }

        private void InitializeFAQItems()
        {
            FAQItems = new ObservableCollection<FaqMenuItem>();
        }

        private void InitializeEvents()
        {
            DownloadManager.DownloadProgressChanged += DownloadManager_DownloadProgressChanged;
            this.DownloadManager.OnDownloadTaskCompleted += DownloadManager_OnDownloadTaskCompleted;
            this.DownloadManager.DownloadingTasksChanged += DownloadManager_DownloadingTasksChanged;
            LogonService.LoginStateChanged += OnLoginStateChanged;
            ProductManager.SynchronizeProgressChanged += OnProductManagerSynchronizeProgressChanged;
            ProductManager.SynchronizeCompleted += OnProductManagerSynchronizeCompleted;
            ProductManager.AvailableUpdatesChanged += OnAvailableProductUpdatesChanged;
            ProductManager.InstallerAvailableChanged += OnInstallerAvailableChanged;
            HubEnv.WebServiceConnectionChanged += OnWebServiceConnectionChanged;
            FAQManager.SynchronizeCompleted += FAQManager_SynchronizeCompleted;
        }

        /// <summary>
        /// FAQ data may have changed, so the menu's visibility is re-evaluated through HasFAQ.
        /// </summary>
        private void FAQManager_SynchronizeCompleted(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.FAQCaption));
            OnPropertyChanged(nameof(this.IsShowFAQMenu));
        }

        private void DownloadManager_DownloadingTasksChanged(object sender, DownloadTaskCollectionChangedEventArgs e)
        {
            this.Refresh();
        }

        private void DownloadManager_OnDownloadTaskCompleted(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void OnInstallerAvailableChanged(object sender, EventArgs e)
        {
            ShowUpgradeBalloonTip();
        }

        /// <summary>
        /// Download progress goes straight to TaskbarProgress, whose setter raises a notification
        /// only when the value differs.
        /// </summary>
        private void DownloadManager_DownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            this.TaskbarProgress = e.DownloadProgress;
        }

        /// <summary>
        /// Re-raises every property whose value depends on the selected culture or on localized
        /// resources, so bindings pick up the new language.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();
            OnPropertyChanged("IsShowKnowledgeBase");
            OnPropertyChanged("QRCodeImagePath");
            OnPropertyChanged("KnowledgeBaseCaption");
            OnPropertyChanged("KnowledgeBaseQRCodeTipMessage");
            OnPropertyChanged("FAQCaption");
            OnPropertyChanged("AboutCaption");
            OnPropertyChanged("HelpCaption");
            OnPropertyChanged("NoInternetButtonTooltip");
            OnPropertyChanged("DownloadManagementButtonTooltip");
            OnPropertyChanged("RefreshButtonTooltip");
            OnPropertyChanged("SettingsButtonTooltip");
            OnPropertyChanged("AccountButtonTooltip");
            OnPropertyChanged("SignOutCaption");
        }

        public override void Refresh()
        {
            OnPropertyChanged("DownloadingCount");
            OnPropertyChanged("HasDownloadTask");
        }

        /// <summary>
        /// The release-notes load starts before product sync so that both run concurrently. A
        /// synchronous throw while starting it is logged separately, so product sync still runs. A
        /// fault inside the release-notes task surfaces at its await and is logged under the
        /// ProductManager.Synchronize label. The current frame's view model is refreshed only after
        /// both tasks succeed.
        /// </summary>
        public async Task DoRefreshAsync()
        {
            Task releaseNoteTask = null;
            try
            {
                releaseNoteTask = ReleaseNotesProvider.LoadReleaseNotesInfoAsync();
            }
            catch(Exception ex)
            {
                LogService.Error("ReleaseNotesProvider.LoadReleaseNotesInfoAsync", ex.Message);
            }
            try
            {
                await ProductManager.Synchronize();
                if(releaseNoteTask != null)
                {
                    await releaseNoteTask;
                }
                if (FrameContent is Control control && control.DataContext is PelreLin.EvlaRia.Utility.Interface.IRender viewModel)
                {
                    viewModel.Refresh();
                }
            }
            catch (Exception ex)
            {
                LogService.Error("ProductManager.Synchronize", ex.Message);
            }
        }

        public void OpenSettingsView()
        {
            var settingWindow = new SettingsWindow()
            {
                DataContext = new SettingsViewModel()
            };
            settingWindow.ShowDialog();
        }

        public bool IsEnableSystemTray()
        {
            return Settings.IsSystemTray;
        }

        /// <summary>
        /// When offline, the QR code is shown instead of opening a browser. IsShowQRCode is an
        /// auto-property, so its change is announced by hand.
        /// </summary>
        private void OpenKnowledgeBase()
        {
            if (IsNoNetwork)
            {
                this.IsShowQRCode = true;
                OnPropertyChanged("IsShowQRCode");
                return;
            }
            var knowledgebaseUrl = WebService.BaseUrl + "knowledgebase\"?lang=" + Settings.SelectedCulture.Name + "\"";
            Process.Start(WindowsOperation.ExplorerPath, knowledgebaseUrl);
        }

        /// <summary>
        /// The path is base directory, then manual folder, then the culture's Windows three-letter
        /// language name (for example "ENU" for en-US), then the manual file name. If the file does
        /// not exist, only the debug log records the attempt.
        /// </summary>
        private void OpenSoftwareManual()
        {
            var manualPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HubConsts.UserManualFolder, Settings.SelectedCulture.ThreeLetterWindowsLanguageName,
                 HubConsts.UserManualName);
            LogService.Debug("OpenSoftwareManual", "ManualPath:" + manualPath);
            if (File.Exists(manualPath))
            {
                Process.Start(WindowsOperation.ExplorerPath, manualPath);
            }
        }

        /// <summary>
        /// A blank URL returns without closing the FAQ popup. Otherwise the URL is started and the
        /// popup is closed.
        /// </summary>
        private void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            Process.Start(new ProcessStartInfo(url));
            this.IsOpenFAQ = false;
        }

        /// <summary>
        /// Top-level items built by SortMenuItems get no Parent assigned, so their siblings are the
        /// root FAQItems collection.
        /// </summary>
        private IEnumerable<FaqMenuItem> GetSiblings(FaqMenuItem item)
        {
            if (item.Parent != null)
            {
                return item.Parent.SubMenus;
            }
            return FAQItems;
        }

        /// <summary>
        /// Collapses every other menu at the same level, leaving the clicked item's own state to
        /// MenuItemClick.
        /// </summary>
        private void CloseSiblingMenus(FaqMenuItem currentItem)
        {
            foreach (var sibling in GetSiblings(currentItem))
            {
                if (sibling != currentItem)
                {
                    sibling.CollapseAllSubMenus();
                }
            }
        }

        /// <summary>
        /// Clicking a parent item collapses its whole subtree and then expands only the item
        /// itself. Clicking a leaf item collapses it and opens its URL, which also closes the
        /// popup.
        /// </summary>
        private void MenuItemClick(FaqMenuItem item)

        {
            if (item == null)
            {
                return;
            }

            CloseSiblingMenus(item);

            if (item.HasSubMenu)
            {
                item.CollapseAllSubMenus();
                item.IsExpanded = true;
                return;
            }
            item.IsExpanded = false;
            OpenUrl(item.Url);
        }

        /// <summary>
        /// An item is kept only when it has a non-blank name and a well-formed absolute URL. This
        /// also applies to items that carry submenus.
        /// </summary>
        private bool IsValidMenuItem(FaqMenuItem item)
        {
            var hasName = !string.IsNullOrWhiteSpace(item.Name);
            var hasValidUrl = !string.IsNullOrWhiteSpace(item.Url)
                              && Uri.IsWellFormedUriString(item.Url, UriKind.Absolute);

            return hasName && hasValidUrl;
        }

        /// <summary>
        /// Recursively rebuilds the tree bottom-up. Each item is copied with its sorted children,
        /// and each child's Parent is pointed at the new copy. Invalid items are then dropped
        /// together with their whole subtree, and the rest are ordered by Order. OrderBy is stable,
        /// so items with Orders 2, 1, 1 come out as the two 1s in their input order, then the 2.
        /// Null entries are skipped.
        /// </summary>
        private List<FaqMenuItem> SortMenuItems(List<FaqMenuItem> items)
        {
            if (items == null || items.Count == 0)
            {
                return new List<FaqMenuItem>();
            }

            return items
                .Where(item => item != null)
                .Select(item =>
                {
                    var subMenus = item.SubMenus?.ToList() ?? new List<FaqMenuItem>();
                    var sortedSubMenus = new ObservableCollection<FaqMenuItem>(SortMenuItems(subMenus));

                    var newItem = new FaqMenuItem
                    {
                        Name = item.Name,
                        Url = item.Url,
                        Order = item.Order,
                        SubMenus = sortedSubMenus
                    };

                    foreach (var subItem in sortedSubMenus)
                    {
                        subItem.Parent = newItem;
                    }
                    return newItem;
                })
                .Where(IsValidMenuItem)
                .OrderBy(item => item.Order)
                .ToList();
        }

        /// <summary>
        /// The list is cleared on the dispatcher first, so any later failure leaves the menu empty.
        /// The method returns false for blank JSON, a null or empty deserialized list, a list where
        /// every item is filtered out, or any exception. It returns true only after the sorted
        /// items have been added on the dispatcher.
        /// </summary>
        private async Task<bool> LoadFAQItemsAsync()
        {
            string languageName = Settings.SelectedCulture.ThreeLetterWindowsLanguageName;
            try
            {
                await Dispatcher.InvokeAsync(() => FAQItems.Clear());

                var json = FAQManager.GetFAQMenus(languageName);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return false;
                }

                var faqItems = JsonConvert.DeserializeObject<List<FaqMenuItem>>(json);
                if (faqItems == null || !faqItems.Any())
                {
                    return false;
                }

                var sortedItems = SortMenuItems(faqItems);
                if (sortedItems.Count == 0)
                {
                    return false;
                }

                await Dispatcher.InvokeAsync(() => 
                {
                    foreach (var item in sortedItems)
                    {
                        FAQItems.Add(item);
                    }
                });
                
                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("LoadFAQItems", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// When offline, the menu is not loaded and FAQManager opens its own view. Online, a
        /// successful load sets IsOpenFAQ to show the popup, and a failed load falls back to the
        /// same FAQManager view.
        /// </summary>
        private async Task OpenFAQAsync()
        {
            try
            {
                if (isNoNetwork)
                {
                    await FAQManager.OpenAsync();
                    return;
                }
                
                IsOpenFAQ = await LoadFAQItemsAsync();
                
                if (!IsOpenFAQ)
                {
                    await FAQManager.OpenAsync();
                }
            }
            catch (Exception ex)
            {
                LogService.Error("FAQManager.OpenAsync", ex.Message);
            }
        }

        /// <summary>
        /// Nothing happens unless a user is logged in. The account popup is closed and IsLogin is
        /// re-announced.
        /// </summary>
        private void Logout()
        {
            if (LogonService.LoginUser != null)
            {
                LogonService.Logout();
                PopUserInfo = false;
                OnPropertyChanged(nameof(this.IsLogin));
            }
        }

        /// <summary>
        /// A logged-in user gets the account popup. Otherwise a login starts, and after it
        /// completes the state properties are announced only if a user was set. A failed or
        /// cancelled login raises no notification.
        /// </summary>
        private void Login()
        {
            if (LogonService.IsLogin)
            {
                PopUserInfo = true;
            }
            else
            {
                LogonService.Login().ContinueWith(t =>
                {
                    if(LogonService.LoginUser != null)
                    {
                        OnPropertyChanged(nameof(this.IsLogin));
                        OnPropertyChanged(nameof(this.UserName));
                        OnPropertyChanged(nameof(this.UserEmail));
                    }
                });
            }
        }

        /// <summary>
        /// Returns exactly what the cached-credential login reports.
        /// </summary>
        private bool AutoLogin()
        {
            if (LogonService.LoginByUserCache())
            {
                return true;
            }
            return false;
        }

        private void OpenDownloadView()
        {
            DownloadView downloadsView = new DownloadView();
            downloadsView.ShowDialog();
        }

        /// <summary>
        /// Raises change notifications for all four user-related properties, including
        /// InitialUserEmail, which Login's continuation does not raise.
        /// </summary>
        private void OnLoginStateChanged(object sender, LoginStateChangedEventArgs e)
        {
            RefreshLoginStates();
        }

        private void RefreshLoginStates()
        {
            OnPropertyChanged("IsLogin");
            OnPropertyChanged("UserName");
            OnPropertyChanged("UserEmail");
            OnPropertyChanged("InitialUserEmail");
        }

        /// <summary>
        /// Sync completion clears the busy flag and resets the progress bar to 0 on the UI thread.
        /// </summary>
        private void OnProductManagerSynchronizeCompleted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                IsBusy = false;
                SyncProgress = 0;
            });
        }

        /// <summary>
        /// Each progress report sets the window busy and records the percentage, marshalled onto
        /// the UI thread.
        /// </summary>
        private void OnProductManagerSynchronizeProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                IsBusy = true;
                SyncProgress = e.ProgressPercentage;
            });
        }

        /// <summary>
        /// Event arguments that are not AvailableUpdatesEventArgs count as 0 updates. The count
        /// becomes the badge on each UpdateLink, and Links is re-announced so the badge binding
        /// updates.
        /// </summary>
        private void OnAvailableProductUpdatesChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {

                AvailableUpdatesEventArgs args = e as AvailableUpdatesEventArgs;
                int availableUpdatesCount = (args == null) ? 0 : args.AvailableUpdatesCount;
                foreach (ViewLink link in Links)
                {
                    if (link is UpdateLink)
                    {
                        link.NoteCount = availableUpdatesCount;
                        OnPropertyChanged("Links");
                    }
                }
            });
        }

        private void ShowUpgradeBalloonTip()
        {
            notificationService.ShowBalloonTip(Resource.NotifyBalloonTipNewVersionAvailableTitle,
               Resource.NotifyBalloonTipNewVersionAvailableMsg,
               HubConsts.BalloonTipUpgradeTag);
        }

        /// <summary>
        /// Null event arguments are treated as disconnected. On a disconnect, the update badge is
        /// reset to 0 on the UI thread. On a reconnect, the badge is left for the next updates
        /// event to set.
        /// </summary>
        private void OnWebServiceConnectionChanged(object sender, WebServiceConnectionChangedEventArgs e)
        {
            OnPropertyChanged("IsEnableLogin");
            var isConnected = e != null && e.IsConnected;
            IsNoNetwork = !isConnected;
            if(isConnected)
            {
                return;
            }
            Dispatcher.Invoke(() =>
            {
                foreach (ViewLink link in Links)
                {
                    if (link is UpdateLink)
                    {
                        link.NoteCount = 0;
                        OnPropertyChanged("Links");
                    }
                }
            });
        }
    }
}
