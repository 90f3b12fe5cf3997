/*
 * Lists available product updates grouped by category for binding. Refresh rebuilds the list from
 * the product manager's updates. It drops beta versions unless they are shown, groups by category
 * and then by installed version, and trims the list to the display limits from Settings. It then
 * keeps each category's previously selected product and sorts by name. Refresh runs when the view
 * loads, when the manager reports changed updates and when the display settings change. Manager
 * and connection events are moved to the dispatcher thread.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Hub
{
    public class UpdateViewModel : ViewModelBase, ICleanup
    {
        private bool isBusy;
        private bool isConnected;

        /// <summary>
        /// The number of milliseconds InitializeAsync waits before reading the network state.
        /// </summary>
        private readonly int DELAY_TIME = 500;

        public string AvailableVersionCaption { get { return Resource.UpdatesViewAvailableVersionsCaption; }}

        public string ReleaseDateCaption { get { return Resource.UpdatesViewReleaseDateCaption; } }
        public string InstalledVersionCaption { get { return Resource.UpdatesViewInstalledVersionCaption;}}
        public string NoInternetConnectionCaption { get { return Resource.CannotConnectNetErrMsg; } }
        public string NoUpdatesCaption { get { return Resource.UpdatesViewNoUpdatesCaption; } }
        public ObservableCollection<UpdateCategory> UpdateCategories { get; private set; }

        public bool HasItem
        {
            get
            {
                // No setter raises this, so Refresh raises HasItem itself after rebuilding.
                return this.UpdateCategories.Any();
            }
        }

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
                    this.OnPropertyChanged("IsBusy");
                }
            }
        }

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
                    this.OnPropertyChanged("IsConnected");
                }
            }
        }

        public UpdateViewModel()
        {
            this.UpdateCategories = new ObservableCollection<UpdateCategory>();
            this.ProductManager.AvailableUpdatesChanged += this.ProductManager_AvailableUpdatesChanged;

            HubEnv.WebServiceConnectionChanged += this.HubEnv_WebServiceConnectionChanged;
            // Saved display limits or beta choice change which updates are listed.
            Settings.ProductDisplayNumChanged += (s, e) => this.Refresh();
        }

        public async Task InitializeAsync()
        {
            await Task.Delay(DELAY_TIME);
            this.IsConnected = HubEnv.IsNetworkConnected;
        }

        protected override void NotifyLocalizationUpdate()
        {
            this.OnPropertyChanged("AvailableVersionCaption");
            this.OnPropertyChanged("ReleaseDateCaption");
            this.OnPropertyChanged("InstalledVersionCaption");
            this.OnPropertyChanged("NoInternetConnectionCaption");
            this.OnPropertyChanged("NoUpdatesCaption");
        }

        public override void Refresh()
        {
            this.RefreshProductUpdateCategories();
        }

        private void RefreshProductUpdateCategories()
        {
            try
            {
                // The old categories are copied so their selections can still be read after the
                // list is cleared.
                var originalSelections = new ObservableCollection<UpdateCategory>();
                foreach (var category in this.UpdateCategories)
                {
                    originalSelections.Add(category);
                }

                // This empties each old category's contents before the list itself is emptied.
                this.Clear();
                this.UpdateCategories.Clear();

                IEnumerable<IUpdateProduct> updateProducts;
                if (!Settings.IsBetaVersionShow)
                {
                    // This is a lazy query, so the manager's list is read again by Any and by
                    // GroupBy.
                    updateProducts = this.ProductManager.AvailableProductUpdates.Where(p => p.VersionStatus != VersionStatus.Beta);
                }
                else
                {
                    updateProducts = this.ProductManager.AvailableProductUpdates;
                }

                // With nothing to show, the list stays empty and the method returns before
                // sorting. The finally block still runs.
                if (!updateProducts.Any())
                {
                    this.OnPropertyChanged("HasItem");
                    return;
                }

                foreach (var group in updateProducts.GroupBy(i => i.Identity.CategoryId))
                {
                    var category = new ProductCategory(group.Key);
                    this.AddProductsForCategory(category, group);

                    var updateCategory = new UpdateCategory(category);
                    this.UpdateCategories.Add(updateCategory);

                    // Categories are matched by CategoryId and products by ProductId, ignoring
                    // case. If the old product is gone, the category keeps its default selection.
                    var originalItem = originalSelections.FirstOrDefault(i => i.CategoryId == category.CategoryId);
                    var originalSelectedProduct = originalItem?.SelectedUpdate;
                    if (originalSelectedProduct != null)
                    {
                        var productToSelect = updateCategory.Updates.FirstOrDefault(i => string.Equals(i.ProductId, originalSelectedProduct.ProductId, StringComparison.OrdinalIgnoreCase));
                        if (productToSelect != null)
                        {
                            updateCategory.SelectedUpdate = productToSelect;
                        }
                    }
                }

                // This creates a new, name-sorted collection instance, so the property has to be
                // raised explicitly for bindings to pick up the new object.
                this.UpdateCategories = new ObservableCollection<UpdateCategory>(this.UpdateCategories.OrderBy(item => item.Name));
                this.OnPropertyChanged("UpdateCategories");
                this.OnPropertyChanged("HasItem");
            }
            catch (Exception ex)
            {
                // Only the message is logged. Categories added before the failure stay in the
                // list.
                LogService.Error("RefreshProductCategories", ex.Message);
            }
            finally
            {
                // This runs on every path, including the early return.
                this.IsBusy = false;
            }
        }

        private void AddProductsForCategory(IProductCategory category, IEnumerable<IUpdateProduct> categoryProducts)
        {
            // Sorts newest first by the parsed version string, then groups by installed version.
            // Grouping keeps that order, so each group is newest first. An unparsable version
            // string throws here and is caught by the catch block in
            // RefreshProductUpdateCategories.
            var groups = categoryProducts.OrderByDescending(item => new Version(item.Identity.Version)).GroupBy(
            item => item.InstalledVersion);

            foreach (var group in groups)
            {
                this.AddUpdatesBasedOnInstalledVersion(category, group);
            }
        }

        private void AddUpdatesBasedOnInstalledVersion(IProductCategory category, IGrouping<Version, IUpdateProduct> group)
        {
            int majorCount = 0;
            int patchCount = 0;
            var majorMaxDisplayNum = Settings.MajorVersionMaxDisplayNum;
            var patchMaxDisplayNum = Settings.PatchReleaseMaxDisplayNum;

            // A coerced Build other than 0 counts as a patch, and 0 counts as a major release. A
            // limit of 0 or less means no limit. Take limits major 1 and patch 2 with 3.0.2,
            // 3.0.1, 3.0.0 and 2.0.0: the two patches and 3.0.0 are listed, and 2.0.0 is skipped
            // because one major is already counted.
            foreach (var item in group)
            {
                if (item.VersionStatus == VersionStatus.Deprecated || item.VersionStatus == VersionStatus.Beta)
                {
                    // Deprecated and beta entries are always listed and count toward neither
                    // limit.
                    category.Products.Add(item);
                    continue;
                }

                var version = new Version(item.Identity.Version);

                if (version.Coerce().Build != 0 && (patchMaxDisplayNum <= 0 || patchCount < patchMaxDisplayNum))
                {
                    if (majorMaxDisplayNum > 0 && majorCount >= majorMaxDisplayNum)
                    {
                        // Once the major limit is reached, only patches in the installed version's
                        // major.minor line can still be added.
                        patchCount = AddInstalledVersionPatch(category, item, version.Coerce(), patchCount);
                    }
                    else
                    {
                        category.Products.Add(item);
                        patchCount++;
                    }
                }
                else if (version.Coerce().Build == 0 && (majorMaxDisplayNum <= 0 || majorCount < majorMaxDisplayNum))
                {
                    category.Products.Add(item);
                    majorCount++;
                    // Older versions follow this release, so their patches get a fresh allowance.
                    patchCount = 0;
                }
            }
        }

        private int AddInstalledVersionPatch(IProductCategory category, IProduct product, Version version, int patchCount)
        {
            var item = product as UpdateProduct;
            // Only UpdateProduct instances can match. For example, with 2.1.0 installed, 2.1.3 is
            // added but 2.2.1 is not.
            if (item != null && item.InstalledVersion.Major == version.Major && item.InstalledVersion.Minor == version.Minor)
            {
                category.Products.Add(product);
                patchCount++;
            }

            return patchCount;
        }

        private void ProductManager_AvailableUpdatesChanged(object sender, EventArgs e)
        {
            // The refresh runs synchronously on the dispatcher thread, so the bound collections
            // change there.
            Dispatcher.Invoke(() =>
            {
                this.Refresh();
            });
        }

        private void HubEnv_WebServiceConnectionChanged(object sender, WebServiceConnectionChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Null event args are treated as a lost connection.
                this.IsConnected = e != null && e.IsConnected;
            });
        }

        public void Clear()
        {
            // This empties each category but leaves the UpdateCategories list itself in place.
            foreach (var category in this.UpdateCategories)
            {
                category.Clear();
            }
        }
    }
}
