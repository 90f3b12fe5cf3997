/*
 * View model for one installed product in the hub. It reads name, description, icon and version
 * from the product's package manifest, and offers uninstall and modify commands through a context
 * menu that is rebuilt each time the More button is pressed. The InstallManager before/after
 * events toggle a running flag, and the menu items' enabled state is copied from that flag when
 * the menu is built. Whether the More button shows depends on CanModify, which weighs shell use,
 * dependent-product status, the network state and any downloaded installation. The constructor
 * subscribes to events, and Clear must be called to detach them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using WPF.Extension.Library.Presentation;
using WPF.Extension.Library.Controls;

using Application = System.Windows.Application;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace PelreLin.EvlaRia.Hub
{
    public class InstalledItemViewModel : ViewModelBase, ICleanup
    {
        #region Field

        /// <summary>
        /// Installed product record given to the constructor. It supplies ProductId and
        /// InstallDate, and its runtime type (InstalledProduct2, IInstalledProduct3) switches on
        /// the dependent-product and beta behavior.
        /// </summary>
        private readonly IInstalledProduct product;
        /// <summary>
        /// True only when product is an InstalledProduct2. In that case DisplayVersion uses
        /// unofficialVersion, CanModify returns false, and uninstall without shell takes the native
        /// path.
        /// </summary>
        private bool isDependentProduct;
        private bool isUnofficialProduct;
        private Version unofficialVersion;
        /// <summary>
        /// Copied from InstalledProduct2 and passed to UninstallNativeAsync; it stays null for
        /// other product types.
        /// </summary>
        private string unOfficialProductCode;
        /// <summary>
        /// Snapshot of InstallManager.IsExecutorRunning taken at Initialize. The before/after
        /// install and uninstall events keep it current afterwards.
        /// </summary>
        private bool isInstallExecutorRunning;
        /// <summary>
        /// Online modify requires this flag; it is refreshed from WebServiceConnectionChanged.
        /// </summary>
        private bool isConnected;
        private IPackage package;
        private bool isMenuOpen;
        private bool isVisibleBtnMore;
        #endregion

        #region Property


        /// <summary>
        /// False unless product also implements IInstalledProduct3 and reports Beta status.
        /// </summary>
        public bool IsBeta =>  product is IInstalledProduct3 installedProduct && installedProduct.VersionStatus == VersionStatus.Beta;

        public string BetaCaption => Resource.BetaCaption;

        public string UninstallCaption
        {
            get { return Resource.InstalledViewUninstallButtonCaption; }
        }

        /// <summary>
        /// Looked up by product id on first read and cached. A null lookup result is not cached, so
        /// later reads try the lookup again.
        /// </summary>
        public IPackage Package
        {
            get
            {
                if (package == null)
                {
                    package = PackageProvider.GetPackage(product.ProductId);
                }

                return package;
            }
        }

        private IPackageManifest Manifest => Package.Manifest;

        /// <summary>
        /// False when the package has no manifest; otherwise the manifest metadata decides.
        /// </summary>
        private bool IsUseShell
        {
            get
            {
                if (Manifest == null)
                {
                    return false;
                }

                return Manifest.Metadata.UseShell;
            }
        }

        public string ProductId => product.ProductId;

        public string Name => Manifest.Metadata.GetNameByCulture(Settings.SelectedCulture.Name);

        #region -Icon-

        

        public System.Windows.Media.Imaging.BitmapImage Icon { get; private set; }

        #endregion

        /// <summary>
        /// The description.
        /// </summary>
        public string Description => Manifest.Metadata.GetDescriptionByCulture(Settings.SelectedCulture.Name);

        public string VersionCaption
        {
            get { return Resource.InstalledViewVersionCaption; }
        }

        public bool IsUnofficialProduct
        {
            get { return isUnofficialProduct; }
        }

        public string UnofficialProductToolTips
        {
            get { return Resource.InstalledViewTrialVersionTip; }
        }

        /// <summary>
        /// For dependent products the version comes from the installed record; otherwise it comes
        /// from the package, or is null when no package is found.
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                if (isDependentProduct)
                {
                    return new DisplayVersion(unofficialVersion).ToString();
                }

                return Package?.GetDisplayVersion();
            }
        }

        public string InstalledDateCaption
        {
            get { return Resource.InstalledViewInstalledDateCaption; }
        }

        /// <summary>
        /// Converted to local time and then formatted with the current culture's short date
        /// pattern, so the text changes with culture.
        /// </summary>
        public string InstalledDate
        {
            get
            {
                var date = product.InstallDate;
                date = date.ToLocalTime();
                return date.ToShortDateString();
            }
        }
        public bool IsUninstallEnabled => !isInstallExecutorRunning;

        /// <summary>
        /// Each read creates a new command. A context-menu item keeps the instance it was given
        /// when the menu was built.
        /// </summary>
        public RelayCommand UninstallCmd
        {
            get
            {
                return new RelayCommand(async o =>
                {
                    await DoUninstallAsync();
                }, null);
            }
        }

        public RelayCommand ModifyCmd
        {
            get
            {
                return new RelayCommand(async o =>
                {
                    await DoModifyAsync();
                }, null);
            }
        }
        /// <summary>
        /// Rebuilds the menu items and then opens the menu.
        /// </summary>
        public RelayCommand MoreCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    PopupContextMenu();
                }, null);
            }
        }

        /// <summary>
        /// Raises a change only when the value actually changes; PopupContextMenu sets it to true
        /// to open the menu.
        /// </summary>
        public bool IsMenuOpen
        {
            get
            {
                return isMenuOpen;
            }
            set
            {
                if(isMenuOpen != value)
                {
                    isMenuOpen = value;
                    OnPropertyChanged(nameof(IsMenuOpen));
                }
            }
        }

        public bool IsVisibleBtnMore
        {
            get
            {
                return isVisibleBtnMore;
            }
            set
            {
                if(isVisibleBtnMore != value)
                {
                    isVisibleBtnMore = value;
                    OnPropertyChanged(nameof(IsVisibleBtnMore));
                }
            }
        }

        public ObservableCollection<ContextMenuItem> ContextMenus { get; }

        /// <summary>
        /// Clearing first stops items from piling up across clicks. The items are rebuilt each time
        /// because their IsEnabled is a copy taken at build time; an item in an open menu does not
        /// follow later executor changes.
        /// </summary>
        private void PopupContextMenu()
        {
            ContextMenus.Clear();
            AppendUninstallMenuItem();
            AppendModifyMenuItem();



            IsMenuOpen = true;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The product and the collection are set before Initialize, because LoadIcon reaches the
        /// package through product.
        /// </summary>
        public InstalledItemViewModel(IInstalledProduct product)
        {
            this.product = product;
            this.ContextMenus = new ObservableCollection<ContextMenuItem>();

            Initialize();
        }

        #endregion

        /// <summary>
        /// InstalledDate is included because its short-date format depends on culture.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(DisplayVersion));
            OnPropertyChanged(nameof(UninstallCaption));
            OnPropertyChanged(nameof(VersionCaption));
            OnPropertyChanged(nameof(InstalledDateCaption));
            OnPropertyChanged(nameof(InstalledDate));
            OnPropertyChanged(nameof(UnofficialProductToolTips));
            OnPropertyChanged(nameof(BetaCaption));
        }

        #region Private Methods

        /// <summary>
        /// CheckIfUnofficialInstalledProduct and the isConnected read must come before
        /// SetMoreButtonVisibleProperty, since CanModify reads isDependentProduct and isConnected.
        /// </summary>
        private void Initialize()
        {
            LoadIcon();
            SubscribeEvents();
            isInstallExecutorRunning = InstallManager.IsExecutorRunning();
            isConnected = HubEnv.IsNetworkConnected;
            CheckIfUnofficialInstalledProduct();

            SetMoreButtonVisibleProperty();
        }

        /// <summary>
        /// For other product types, unofficialVersion and unOfficialProductCode keep their
        /// defaults.
        /// </summary>
        private void CheckIfUnofficialInstalledProduct()
        {
            if (product is InstalledProduct2 v2)
            {
                isDependentProduct = true;
                isUnofficialProduct = v2.IsUnOfficialProduct;
                unofficialVersion = v2.UnOfficialVersion;
                unOfficialProductCode = v2.UnOfficialProductCode;
            }
            else
            {
                isDependentProduct = false;
                isUnofficialProduct = false;
            }
        }

        /// <summary>
        /// When no package is found, Icon stays null; otherwise the image name comes from manifest
        /// metadata.
        /// </summary>
        private void LoadIcon()
        {
            if (Package == null)
            {
                return;
            }

            string name = Manifest.Metadata.ComponentImage;
            Icon = this.Package.GetImage(name);
        }

        /// <summary>
        /// Checks run in this order. First, a shell-based unofficial product only gets an
        /// information box. Second, a failed precondition shows its message. Third, a dependent
        /// product without shell asks Yes/No and uninstalls natively, without hiding the window.
        /// Everything else, including a dependent product that uses shell, goes through
        /// UninstallAsync.
        /// </summary>
        private async Task DoUninstallAsync()
        {
            if (IsUseShell)
            {
                if (isUnofficialProduct)
                {
                    ModernMessageBox.ShowInfomation(Resource.InformationCaption,
                        Resource.InstalledViewUnInstallInternalMsg, MessageBoxButton.OK);
                    return;
                }
            }

            // Runs before any confirmation, so the user is not asked to confirm an uninstall that
            // cannot start.
            var preCondition = InstallManager.CheckPrecondition();
            if (!preCondition.Success)
            {
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, preCondition.Message, MessageBoxButton.OK);
                return;
            }


            // Example: an InstalledProduct2 whose manifest has UseShell false asks whether to
            // uninstall "Name DisplayVersion". Only Yes continues, and it passes both the product
            // code and the product id.
            if (isDependentProduct && !IsUseShell)
            {
                var res = ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption,
                    string.Format(Resource.InstalledViewConfirmUnInstallMsg, Name + " " + this.DisplayVersion),
                    MessageBoxButton.YesNo);
                if (res == MessageBoxResult.Yes)
                {
                    await InstallManager.UninstallNativeAsync(unOfficialProductCode, ProductId);
                }

                return;
            }

            // The hub window is hidden while the external uninstaller runs and restored
            // afterwards, also when UninstallAsync fails; the failure is logged.
            Application.Current.Hide();
            try
            {
                await InstallManager.UninstallAsync(ProductId);
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(InstalledItemViewModel) + "." + nameof(DoUninstallAsync), ex.Message);
            }
            Application.Current.Restore();
        }

        /// <summary>
        /// Unlike uninstall, this method makes no shell or dependent-product check of its own. Only
        /// the precondition guards it.
        /// </summary>
        private async Task DoModifyAsync()
        {
            var preCondition = InstallManager.CheckPrecondition();
            if (!preCondition.Success)
            {
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, preCondition.Message, MessageBoxButton.OK);
                return;
            }

            // As with uninstall, a failure in ModifyAsync is logged and the window restored.
            Application.Current.Hide();

            try
            {
                await InstallManager.ModifyAsync(ProductId);
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(InstalledItemViewModel) + "." + nameof(DoModifyAsync), ex.Message);
            }

            Application.Current.Restore();
        }
        /// <summary>
        /// Detaching first means a second call does not attach the handlers twice. For standard
        /// events, removing a handler that is not attached has no effect.
        /// </summary>
        private void SubscribeEvents()
        {
            UnSubscribeEvents();

            InstallManager.BeforeInstall += OnInstallManagerBeforeExecution;
            InstallManager.AfterInstall += OnInstallManagerAfterExecution;
            InstallManager.BeforeUnInstall += OnInstallManagerBeforeExecution;
            InstallManager.AfterUnInstall += OnInstallManagerAfterExecution;
            HubEnv.WebServiceConnectionChanged += HubEnv_WebServiceConnectionChanged;
        }

        /// <summary>
        /// Shared by BeforeInstall and BeforeUnInstall, so either kind of execution disables
        /// uninstall and modify.
        /// </summary>
        private void OnInstallManagerBeforeExecution(object sender, EventArgs e)
        {
            isInstallExecutorRunning = true;
            OnPropertyChanged(nameof(IsUninstallEnabled));
        }
        private void OnInstallManagerAfterExecution(object sender, EventArgs e)
        {
            isInstallExecutorRunning = false;
            OnPropertyChanged(nameof(IsUninstallEnabled));
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke so the field update and the property change happen on
        /// that dispatcher's thread. Null event args count as disconnected.
        /// </summary>
        private void HubEnv_WebServiceConnectionChanged(object sender, WebServiceConnectionChangedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                isConnected = e != null && e.IsConnected;
                SetMoreButtonVisibleProperty();
            }));
        }
        /// <summary>
        /// Recomputed only at Initialize and on connection changes; a later download does not
        /// trigger it here.
        /// </summary>
        private void SetMoreButtonVisibleProperty()
        {
            IsVisibleBtnMore = CanModify();
        }


        /// <summary>
        /// Enabled state is copied from IsUninstallEnabled at the moment the item is created.
        /// </summary>
        private void AppendUninstallMenuItem()
        {
            var uninstallMenuItem = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.UninstallMenu,
                DisplayName = Resource.InstalledViewUninstallButtonCaption,
                Command = UninstallCmd,
                IsEnabled = this.IsUninstallEnabled
            };

            this.ContextMenus.Add(uninstallMenuItem);
        }

        /// <summary>
        /// Uses the same running flag as uninstall, so modify is also disabled while an executor
        /// runs.
        /// </summary>
        private void AppendModifyMenuItem()
        {
            var modifyMenuItem = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.ModifyMenu,
                DisplayName = Resource.InstalledViewModifyButtonCaption,
                Command = ModifyCmd,
                IsEnabled = this.IsUninstallEnabled
            };

            this.ContextMenus.Add(modifyMenuItem);
        }

        /// <summary>
        /// Returns package.GetPatchFor only when the package is a product patch; otherwise it
        /// returns null.
        /// </summary>
        private IPackage GetPatchFor(IPackage package)
        {
            if (package.IsProductPatch(PackageProvider))
            {
                return package.GetPatchFor(PackageProvider);
            }
            return null;
        }

        /// <summary>
        /// Example: a shell product, not dependent, with optional components and no downloaded
        /// installation file returns isConnected. The same product with a downloaded installation
        /// is judged by CanOfflineModify, whatever the network state.
        /// </summary>
        private bool CanModify()
        {
            if (!this.IsUseShell || this.isDependentProduct)
            {
                return false;
            }

            var optionalComponents = this.GetOptionalComponents();
            if (IsOfflineModify())
            {
                return CanOfflineModify(optionalComponents);
            }
            else
            {
                return isConnected && optionalComponents.Any();
            }
        }

        /// <summary>
        /// True only when a downloaded installation is recorded and its file exists on disk.
        /// </summary>
        private bool IsOfflineModify()
        {
            var installation = DownloadManager.GetDownloadedInstallation(ProductId);

            return installation != null && File.Exists(installation.FullName);
        }

        /// <summary>
        /// Compact components are the package's compact dependencies. For a patch, the patch's own
        /// entry is removed from them and the patch's compact dependencies are added. Optional
        /// components are the non-compact dependencies that have detection and that no compact
        /// package depends on. The patch's non-compact dependencies are filtered the same way and
        /// appended.
        /// </summary>
        private List<IPackageRef> GetOptionalComponents()
        {
            var compactComponents = this.Package.Manifest.Dependencies.Where(d => d.IsCompact()).ToList();
            var patchForProduct = GetPatchFor(this.Package);
            if(patchForProduct != null)
            {
                // Package ids are compared case-insensitively.
                compactComponents.RemoveAll(c=>string.Equals(c.GetPackageId(), patchForProduct.GetPackageId(),StringComparison.OrdinalIgnoreCase));
                compactComponents.AddRange(patchForProduct.Manifest.Dependencies.Where(d => d.IsCompact()));
            }

            var optionalComponents = this.Package.Manifest.Dependencies.Where(d => !d.IsCompact())
                                                                              .Where(d => HasDetection(d))
                                                                              .Where(d => !IsDependedOnCompactPackages(d, compactComponents))
                                                                              .ToList();
            if(patchForProduct != null)
            {
                optionalComponents.AddRange(patchForProduct.Manifest.Dependencies.Where(d => !d.IsCompact())
                                                                              .Where(d => HasDetection(d))
                                                                              .Where(d => !IsDependedOnCompactPackages(d, compactComponents)));
            }

            return optionalComponents;
        }

        /// <summary>
        /// The install image file next to the installation is loaded. If it lists component ids,
        /// the answer is whether any optional component's package id is among them, compared
        /// case-insensitively. If not, the answer is whether any optional component's install file
        /// exists in the local redist directory.
        /// </summary>
        private bool CanOfflineModify(List<IPackageRef> optionalComponents)
        {
            var installation = DownloadManager.GetDownloadedInstallation(ProductId);

            if (installation != null && File.Exists(installation.FullName))
            {
                var loader = new InstallImageLoader();
                InstallImageFile imageFile = loader.Load(Path.Combine(installation.DirectoryName, InstallationConsts.InstallImageName));

                if (imageFile !=null && imageFile.ComponentIds.Any())
                {
                    return optionalComponents.Any(p=> imageFile.ComponentIds.Any(c => string.Equals(c, p.GetPackageId(), StringComparison.OrdinalIgnoreCase)));
                }

                return optionalComponents.Any(p => CheckLocalInstallationExistence(p, installation.Directory.FullName));

            }

            return false;
        }

        /// <summary>
        /// The path is localDirectory, then InstallShellRedistDir, then the install file name. A
        /// missing package, manifest, install info or file name yields false.
        /// </summary>
        private bool CheckLocalInstallationExistence(IPackageRef pkgRef, string localDirectory)
        {
            var file = this.PackageProvider.GetPackage(pkgRef)?.Manifest?.InstallInfo?.InstallFile?.FileName;

            return file != null && File.Exists(Path.Combine(localDirectory, HubConsts.InstallShellRedistDir, file));
        }

        private bool HasDetection(IPackageRef packageRef)
        {
            return PackageProvider.GetPackage(packageRef).HasDetection();
        }

        /// <summary>
        /// Depth-first search through the dependencies of each given package and their dependencies
        /// in turn. Matching uses ComponentId.Equals as is, not the case-insensitive comparison
        /// used elsewhere.
        /// </summary>
        private bool IsDependedOnCompactPackages(IPackageRef packageRef, IEnumerable<IPackageRef> packages)
        {
            foreach(IPackageRef p in packages)
            {
                IPackage package = PackageProvider.GetPackage(p);
                // A package that is not at hand names no dependencies.
                if (package == null)
                {
                    continue;
                }

                if(package.Manifest.Dependencies.Any(d=>d.ComponentId.Equals(packageRef.ComponentId)))
                {
                    return true;
                }

                if(IsDependedOnCompactPackages(packageRef, package.Manifest.Dependencies))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region ICleanup members

        /// <summary>
        /// Detaches the InstallManager and HubEnv handlers that the constructor attached.
        /// </summary>
        public void Clear()
        {
            UnSubscribeEvents();
        }

        private void UnSubscribeEvents()
        {
            InstallManager.BeforeInstall -= OnInstallManagerBeforeExecution;
            InstallManager.AfterInstall -= OnInstallManagerAfterExecution;
            InstallManager.BeforeUnInstall -= OnInstallManagerBeforeExecution;
            InstallManager.AfterUnInstall -= OnInstallManagerAfterExecution;
            HubEnv.WebServiceConnectionChanged -= HubEnv_WebServiceConnectionChanged;
        }

        #endregion
    }
}
