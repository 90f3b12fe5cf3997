/*
 * Builds the category list for the application view from the product manager's products and keeps
 * it current. Install, uninstall, settings and synchronization events all lead to Refresh, which
 * rebuilds the list on the dispatcher thread. Each rebuild filters out beta products unless they
 * are shown, groups products by category and drops one reserved category. Per-category display
 * limits decide which versions appear. Each user selection is carried over to the new objects by
 * product id. Clear detaches every handler the constructor attached, including the handler on
 * whichever category collection is current.
 */
namespace PelreLin.EvlaRia.Hub
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;
    using PelreLin.EvlaRia.Hub.Assets;
    using PelreLin.EvlaRia.Hub.Interface;
    using PelreLin.EvlaRia.Logger;
    using PelreLin.EvlaRia.Package.Interface;
    using PelreLin.EvlaRia.Package.Model;
    using PelreLin.EvlaRia.Utility;
    using PelreLin.EvlaRia.Utility.Interface;

    /// <summary>
    /// The view model of an application view.
    /// </summary>
    public class ApplicationViewModel : ViewModelBase, ICleanup
    {
        /// <summary>
        /// The is busy
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Starts as true; it becomes false only through a connection-change event or a finished
        /// synchronization.
        /// </summary>
        private bool isConnected = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewModel" /> class.
        /// </summary>
        public ApplicationViewModel()
        {
            this.ApplicationCategories = new ObservableCollection<ApplicationCategory>();
            // The handler turns collection changes into HasItem notifications;
            // RefreshProductCategories moves it to each replacement collection.
            this.ApplicationCategories.CollectionChanged += this.ApplicationCategories_CollectionChanged;

            this.InstallManager.AfterInstall += this.InstallManager_AfterInstall;
            this.InstallManager.AfterUnInstall += this.InstallManager_AfterUnInstall;
            HubEnv.WebServiceConnectionChanged += this.HubEnv_WebServiceConnectionChanged;
            this.ProductManager.SynchronizeCompleted += this.ProductManager_SynchronizeCompleted;
            // Each handler below ends in Refresh, so these subscriptions are what keep the list
            // current.
            this.Settings.ProductDisplayNumChanged += this.Settings_ProductDisplayNumChanged;
        }

        /// <summary>
        /// Saved display limits or beta choice change which products are listed.
        /// </summary>
        private void Settings_ProductDisplayNumChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void ProductManager_SynchronizeCompleted(object sender, EventArgs e)
        {
            // Connection state is re-read first, so the view's connection flag matches the data
            // that is about to be listed.
            IsConnected = HubEnv.IsNetworkConnected;
            Refresh();
        }

        /// <summary>
        /// Gets the product categories.
        /// </summary>
        /// <value>
        /// The product categories.
        /// </value>
        public ObservableCollection<ApplicationCategory> ApplicationCategories { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has item.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has item; otherwise, <c>false</c>.
        /// </value>
        public bool HasItem => this.ApplicationCategories.Any();

        /// <summary>
        /// Gets the available version caption.
        /// </summary>
        /// <value>
        /// The available version caption.
        /// </value>
        public string AvailableVersionCaption => Resource.ApplicationViewAvailableVersionsCaption;

        /// <summary>
        /// Gets the release date caption.
        /// </summary>
        /// <value>
        /// The release date caption.
        /// </value>
        public string ReleaseDateCaption => Resource.ApplicationViewReleaseDateCaption;

        public string InstalledVersionCaption => Resource.ApplicationViewInstalledVersionCaption;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy != value)
                {
                    this.isBusy = value;
                    this.OnPropertyChanged(nameof(this.IsBusy));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }

            set
            {
                if (this.isConnected != value)
                {
                    this.isConnected = value;
                    this.OnPropertyChanged(nameof(this.IsConnected));
                }
            }
        }

        /// <summary>
        /// Gets the no internet connection caption.
        /// </summary>
        /// <value>
        /// The no internet connection caption.
        /// </value>
        public string NoInternetConnectionCaption => Resource.CannotConnectNetErrMsg;

        /// <summary>
        /// Notifies the localization update.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            // Caption properties read the Resource strings at each access, so raising them makes
            // bindings pick up the new language.
            this.OnPropertyChanged(nameof(this.AvailableVersionCaption));
            this.OnPropertyChanged(nameof(this.ReleaseDateCaption));
            this.OnPropertyChanged(nameof(this.NoInternetConnectionCaption));
            this.OnPropertyChanged(nameof(this.InstalledVersionCaption));
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public override void Refresh()
        {
            // Invoke is synchronous, so the list is rebuilt before Refresh returns; callers such
            // as the after-install handler rely on this.
            this.Dispatcher.Invoke(() =>
            {
                this.RefreshProductCategories();
            });
        }

        /// <summary>
        /// Initializes the async.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Polls once a second for at most ten tries. It returns normally even if
            // synchronization is still running, and the first list is then built from whatever
            // products exist.
            for (var timeout = 10; this.ProductManager.IsSynchronizing && timeout > 0; timeout--)
            {
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Refreshes the product categories.
        /// </summary>
        private void RefreshProductCategories()
        {
            try
            {
                // Snapshot of the old categories, kept only to find each category's previous
                // selection after the list is rebuilt.
                var selections = new ObservableCollection<ApplicationCategory>();
                foreach (var category in this.ApplicationCategories)
                {
                    selections.Add(category);
                }

                // Clearing raises CollectionChanged, so HasItem is re-evaluated even when the
                // method returns early below.
                this.ApplicationCategories.Clear();
                IEnumerable<IProduct> products;
                if (!Settings.IsBetaVersionShow)
                {
                    products = this.ProductManager.Products.Where(p => p.VersionStatus != VersionStatus.Beta);
                }
                else
                {
                    products = this.ProductManager.Products;
                }

                // With nothing to list, the collection stays empty and the finally block still
                // clears IsBusy.
                if (!products.Any())
                {
                    return;
                }

                // The category id is compared as text without regard to case, so any id that
                // matches the reserved constant in any casing is left out.
                var groups = products.GroupBy(i => i.Identity.CategoryId).Where(g => !string.Equals(g.Key.ToString(), EvlaRiaConsts.EvlaRiaCategoryId, StringComparison.OrdinalIgnoreCase));
                foreach (var categoryProducts in groups)
                {
                    var categoryId = categoryProducts.Key;
                    var category = new ProductCategory(categoryId);
                    this.AddProductsForCategory(category, categoryProducts);

                    var applicationCategory = new ApplicationCategory(category);
                    this.ApplicationCategories.Add(applicationCategory);

                    // Restores the old selection by matching category id, then product id without
                    // regard to case; if the selected version is no longer listed, the new
                    // category keeps its default selection.
                    var selection = selections.FirstOrDefault(i => i.CategoryId == categoryId)?.SelectedApplication;
                    if (selection == null)
                    {
                        continue;
                    }

                    var selectedItem = applicationCategory.Applications.FirstOrDefault(i => string.Equals(i.ProductId, selection.ProductId, StringComparison.OrdinalIgnoreCase));
                    if (selectedItem != null)
                    {
                        applicationCategory.SelectedApplication = selectedItem;
                    }
                }

                // The categories are sorted by Name into a new collection. The CollectionChanged
                // handler moves to it, so Clear and HasItem keep working on the collection the
                // view now binds to.
                var orderedCategories = new ObservableCollection<ApplicationCategory>(this.ApplicationCategories.OrderBy(item => item.Name));
                this.ApplicationCategories.CollectionChanged -= this.ApplicationCategories_CollectionChanged;
                orderedCategories.CollectionChanged += this.ApplicationCategories_CollectionChanged;
                this.ApplicationCategories = orderedCategories;
                this.OnPropertyChanged(nameof(this.ApplicationCategories));
            }
            catch (Exception ex)
            {
                // Any failure, including a version string that cannot be parsed, is logged, and
                // the list is left as built so far.
                LogService.Error("RefreshProductCategories", ex.Message);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reports whether the group holds the base release for this Major.Minor, meaning a coerced
        /// version whose Build is 0. For example, 2.1.0 exists for the patch 2.1.3.
        /// </summary>
        private bool CheckIsPatchMajorVersionExist(Version version, IEnumerable<IProduct> productGroup)
        {
            foreach (var p in productGroup)
            {
                var productVersion = new Version(p.Identity.Version).Coerce();
                if ((productVersion.Major == version.Major) && (productVersion.Minor == version.Minor) && (productVersion.Build == 0))
                {
                    return true;
                }
            }

            return false;
        }

        private int AddPatchForCategory(IProductCategory category, IProduct product, IEnumerable<IProduct> products, int patchCount)
        {
            // A limit of zero or less means every patch is listed without checks.
            var maxPatchNum = Settings.PatchReleaseMaxDisplayNum;
            if (maxPatchNum <= 0)
            {
                category.Products.Add(product);
            }
            else
            {
                var productVersion = new Version(product.Identity.Version).Coerce();
                var productMajorVersion = new Version(productVersion.Major, productVersion.Minor, 0).Coerce();
                // With a limit set, a patch is listed only when its base release is in the
                // category and fewer than the limit have been listed since the last base release.
                // The caller gets the updated count back.
                if (this.CheckIsPatchMajorVersionExist(productMajorVersion, products))
                {
                    if (patchCount < maxPatchNum)
                    {
                        category.Products.Add(product);
                        patchCount++;
                    }
                }
            }

            return patchCount;
        }

        private void AddProductsForCategory(IProductCategory category, IEnumerable<IProduct> categoryProducts)
        {
            var majorItemCount = 0;
            var patchItemCount = 0;
            var maxMajorItemNum = Settings.MajorVersionMaxDisplayNum;
            // Sorting newest first means a release line's patches are seen before its base
            // release.
            var orderedItems = categoryProducts.OrderByDescending(item => new Version(item.Identity.Version));
            foreach (var item in orderedItems)
            {
                // Deprecated and beta versions are always listed and count toward neither limit.
                if (item.VersionStatus == VersionStatus.Deprecated || item.VersionStatus == VersionStatus.Beta)
                {
                    category.Products.Add(item);
                    continue;
                }

                // Once the base-release limit is reached, every later non-beta, non-deprecated
                // version is skipped, patches included.
                if (maxMajorItemNum > 0 && majorItemCount >= maxMajorItemNum)
                {
                    continue;
                }

                var version = new Version(item.Identity.Version);
                if (version.Coerce().Build != 0)
                {
                    // Example with both limits set to 1 and versions 3.0.2, 3.0.1, 3.0.0, 2.5.0.
                    // 3.0.2 is listed, 3.0.1 is over the patch limit, 3.0.0 is listed as the first
                    // base release, and 2.5.0 is skipped by the base-release limit.
                    patchItemCount = this.AddPatchForCategory(category, item, orderedItems, patchItemCount);
                }
                else if (version.Coerce().Build == 0)
                {
                    category.Products.Add(item);
                    majorItemCount++;
                    // Resetting the count gives the next, older release line its own patch
                    // allowance.
                    patchItemCount = 0;
                }
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the ApplicationCategories collection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void ApplicationCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.HasItem));
        }

        private void InstallManager_AfterUnInstall(object sender, InstallEventArgs e)
        {
            this.Refresh();
        }

        private void InstallManager_AfterInstall(object sender, InstallEventArgs e)
        {
            // The list is rebuilt first, so the lookup below searches the new category objects
            // rather than the discarded ones.
            this.Refresh();
            this.UpdateSelectedApplicationItem(e);
        }

        private void UpdateSelectedApplicationItem(InstallEventArgs e)
        {
            // Selection moves only after a successful install, meaning exit code 0, of a known
            // product.
            if (e.ExitCode != 0 || string.IsNullOrEmpty(e.ProductId))
            {
                return;
            }

            var installedPackage = this.PackageProvider.GetPackage(e.ProductId);
            if (installedPackage == null)
            {
                return;
            }

            var category = this.ApplicationCategories
                .FirstOrDefault(c => c.CategoryId == installedPackage.Manifest.Identity.CategoryId);
            if (category == null)
            {
                return;
            }

            var item = category.Applications.FirstOrDefault(a => a.ProductId.Equals(e.ProductId, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                return;
            }

            category.SelectedApplication = item;
        }

        private void HubEnv_WebServiceConnectionChanged(object sender, WebServiceConnectionChangedEventArgs e)
        {
            // A missing event argument counts as disconnected. The update runs on the dispatcher
            // thread because the event may be raised elsewhere.
            Dispatcher.Invoke(() => { IsConnected = e != null && e.IsConnected; });
        }

        public void Clear()
        {
            // Detaches from the collection that is current now, which after any refresh is the
            // sorted replacement, not the one created in the constructor.
            ApplicationCategories.CollectionChanged -= this.ApplicationCategories_CollectionChanged;

            this.InstallManager.AfterInstall -= this.InstallManager_AfterInstall;
            this.InstallManager.AfterUnInstall -= this.InstallManager_AfterUnInstall;
            HubEnv.WebServiceConnectionChanged -= this.HubEnv_WebServiceConnectionChanged;
            this.ProductManager.SynchronizeCompleted -= this.ProductManager_SynchronizeCompleted;
            this.Settings.ProductDisplayNumChanged -= this.Settings_ProductDisplayNumChanged;
        }
    }
}
