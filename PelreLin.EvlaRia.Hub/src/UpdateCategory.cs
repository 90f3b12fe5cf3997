/*
 * View model for one product category of updates. It collects the distinct installed versions of
 * the category's products, newest first, and selects the first one. Selecting an installed version
 * rebuilds Updates from the products that match it and selects the first update. Selecting an
 * update refreshes every update item and re-raises the displayed properties. DownloadManager
 * completion also triggers that refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using WPF.Extension.Library.Presentation;
using System.Windows.Media;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub
{
    public class UpdateCategory: ViewModelBase, ICleanup
    {
        #region Field

        private readonly ProductCategory category;

        /// <summary>
        /// Overwritten on each matching loop pass. Because the products are sorted newest first, it
        /// ends up holding the display version of the oldest product that has an installed package.
        /// </summary>
        private string installedVersion;

        private UpdateItem selectedUpdate;
        private string selectedInstalledVersion;
        

        #endregion

        #region Constructor

        public UpdateCategory(ProductCategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            this.category = category;
            this.Initialize();
        }

        #endregion
        #region Property

        public Guid CategoryId => this.category.CategoryId;

        public ImageSource Icon => SelectedUpdate?.Icon;

        public string Name => SelectedUpdate?.Name;

        public string Description => SelectedUpdate?.Description;

        public string ReleaseDate => SelectedUpdate?.ReleaseDate;

        public string InstalledVersion => installedVersion;

        public ObservableCollection<UpdateItem> Updates { get; private set; }

        public ObservableCollection<string> InstalledVersions { get; private set; }

        public UpdateItem SelectedUpdate
        {
            get { return selectedUpdate; }
            // Refresh runs before the change notification, so bound fields already reflect the new
            // selection.
            set
            {
                if (selectedUpdate != value)
                {
                    selectedUpdate = value;
                    this.Refresh();

                    OnPropertyChanged(nameof(SelectedUpdate));
                }
            }
        }

        public string SelectedInstalledVersion
        {
            get { return selectedInstalledVersion; }
            // Rebuilding Updates in turn sets SelectedUpdate, which refreshes the display.
            set
            {
                if(selectedInstalledVersion != value)
                {
                    selectedInstalledVersion = value;
                    this.RefreshAvailableUpdateItems();

                    OnPropertyChanged(nameof(SelectedInstalledVersion));
                }
            }
        }

        /// <summary>
        /// The version picker matters only when at least two distinct installed versions exist.
        /// </summary>
        public bool IsMoreInstalledVersions => this.InstalledVersions.Count > 1;

        public bool IsBeta =>   SelectedUpdate!=null &&SelectedUpdate.VersionStatus == VersionStatus.Beta;

        public string BetaCaption => Resource.BetaCaption;






        #endregion

        /// <summary>
        /// The collections must exist before InitializeInstalledVersionItems, because setting
        /// SelectedInstalledVersion fills Updates. When DownloadManager is null, nothing is
        /// subscribed.
        /// </summary>
        private void Initialize()
        {
            this.Updates = new ObservableCollection<UpdateItem>();

            this.InstalledVersions = new ObservableCollection<string>();

            this.InitializeInstalledVersionItems();

            if (this.DownloadManager != null)
            {
                this.DownloadManager.OnDownloadTaskCompleted += OnDownloadTaskCompleted;
            }

        }

       
        private void InitializeInstalledVersionItems()
        {
            var sortedProducts = category.Products.OrderByDescending(product => new Version(product.Identity.Version));

            foreach(var product in sortedProducts)
            {
                UpdateProduct updateProduct = product as UpdateProduct;

                if (updateProduct != null)
                {
                    var productId = updateProduct.InstalledProductId;
                    var installedProduct = PackageProvider.GetPackage(productId);

                    if(installedProduct!=null)
                    {
                        installedVersion = installedProduct.GetDisplayVersion();
                        if(!this.InstalledVersions.Contains(installedVersion))
                        {
                            this.InstalledVersions.Add(installedVersion);
                        }
                    }
                }
            }

            // Picks the installed version of the newest product. With no installed versions this
            // is null, which equals the current value, so the setter does nothing and Updates
            // stays empty.
            this.SelectedInstalledVersion = this.InstalledVersions.FirstOrDefault() ;
        }

        /// <summary>
        /// Example: for products 3.0 and 2.0 whose installed packages show versions A and B,
        /// selecting A keeps only the 3.0 item. Products that are not UpdateProduct, and
        /// UpdateProducts whose package is not found, are always kept. For duplicate ProductIds,
        /// compared case-insensitively, only the first and therefore newest item is kept.
        /// </summary>
        private void RefreshAvailableUpdateItems()
        {
            this.Updates.Clear();
            var sortedProducts = category.Products.OrderByDescending(product => new Version(product.Identity.Version));

            foreach (var product in sortedProducts)
            {
                UpdateProduct updateProduct = product as UpdateProduct;

                if (updateProduct != null)
                {
                    var productId = updateProduct.InstalledProductId;
                    var installedProduct = PackageProvider.GetPackage(productId);

                    if (installedProduct != null && installedProduct.GetDisplayVersion() != this.selectedInstalledVersion)
                    {
                        continue;
                    }
                }

                UpdateItem item = new UpdateItem(product);
                if (!this.Updates.Any(u => u.ProductId.Equals(item.ProductId, StringComparison.OrdinalIgnoreCase)))
                {
                    this.Updates.Add(item);
                }
            }

            // Null when nothing matched.
            this.SelectedUpdate = this.Updates.FirstOrDefault();
        }



        private void OnDownloadTaskCompleted(object sender, EventArgs e)
        {
            this.Refresh();
        }


        /// <summary>
        /// Each update item is refreshed before the category re-raises its own displayed
        /// properties.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            foreach (var update in Updates)
            {
                update.Refresh();
            }

            RefreshUI();
        }

        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();

            RefreshUI();
        }

        private void RefreshUI()
        {
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ReleaseDate));
            OnPropertyChanged(nameof(SelectedUpdate));
            OnPropertyChanged(nameof(IsBeta));
            OnPropertyChanged(nameof(BetaCaption));
        }

        #region Cleanup members

        /// <summary>
        /// Clears each update item.
        /// </summary>
        public void Clear()
        {
            foreach (var update in this.Updates)
            {
                update.Clear();
            }
        }

        #endregion
    }
}
