/*
 * Wraps one ProductCategory as a bindable view model. The constructor builds an ApplicationItem
 * for each product, newest version first, then chooses the selected item. Name, icon, description,
 * release date and the beta flag all mirror the selected item; installed state and installed
 * versions are read through the ProductManager and PackageProvider members. A selection change,
 * Refresh and a localization change all end in RefreshUI, which raises change notifications for
 * the mirrored and computed properties.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using System.Windows.Media;

namespace PelreLin.EvlaRia.Hub
{
    public class ApplicationCategory : ViewModelBase
    {
        private readonly ProductCategory category;
        private ApplicationItem selectedApplication;
        private bool isExpanded;

        /// <summary>
        /// A null category throws. Initialize runs here, so Applications and the selection exist
        /// before any binding reads them.
        /// </summary>
        public ApplicationCategory(ProductCategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException(nameof(category));
            }

            this.category = category;

            this.Initialize();
        }

        public Guid CategoryId => this.category.CategoryId;

        public ImageSource Icon => this.SelectedApplication?.Icon;

        public string Name => this.SelectedApplication?.Name;

        public string Description => this.SelectedApplication?.Description;

        public string ReleaseDate => this.SelectedApplication?.ReleaseDate;

        public string InstallCmdCaption => Assets.Resource.InstallButtonCaption;

        public ObservableCollection<ApplicationItem> Applications { get; private set; }

        /// <summary>
        /// Joins one display version per installed product whose category matches, separated by ",
        /// ". The result is an empty string when nothing matches, and two matches give "A, B" in
        /// the order of InstalledProducts. For InstalledProduct2 entries with an UnOfficialVersion,
        /// that version is shown in place of the package's display version.
        /// </summary>
        public string InstalledVersion
        {
            get
            {
                string result = string.Empty;

                var installedProducts = this.ProductManager.InstalledProducts;

                foreach (var installed in installedProducts)
                {
                    var package = this.PackageProvider.GetPackage(installed.ProductId);

                    // Guid.ToString() gives the lowercase hyphenated form, so comparing while
                    // ignoring case also matches ids stored in uppercase.
                    if (string.Equals(installed.CategoryId, this.CategoryId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (installed is InstalledProduct2 product && product.UnOfficialVersion != null)
                        {
                            result = string.IsNullOrWhiteSpace(result) ? $"{new DisplayVersion(product.UnOfficialVersion)}" : $"{result}, {new DisplayVersion(product.UnOfficialVersion)}";
                        }
                        else
                        {
                            var displayVersion = package.GetDisplayVersion();
                            result = string.IsNullOrWhiteSpace(result) ? $"{displayVersion}" : $"{result}, {displayVersion}";
                        }
                    }
                }

                return result;
            }
        }
        public bool IsCategoryInstalled
        {
            get
            {
                return ProductManager.IsProductCategoryInstalled(this.CategoryId.ToString());
            }
        }
        /// <summary>
        /// Setting a different item refreshes all items and the UI before SelectedApplication is
        /// raised; assigning the same reference does nothing.
        /// </summary>
        public ApplicationItem SelectedApplication
        {
            get
            {
                return selectedApplication;
            }
            set
            {
                if (this.selectedApplication != value)
                {
                    this.selectedApplication = value;
                    this.Refresh();
                    this.OnPropertyChanged(nameof(this.SelectedApplication));
                }
            }
        }

        /// <summary>
        /// False when the category has no products, since SelectedApplication is then null.
        /// </summary>
        public bool IsBeta => this.selectedApplication?.IsBeta == true;

        public string BetaCaption => Assets.Resource.BetaCaption;

        /// <summary>
        /// ItemStatus is built from IsExpanded, so the two are raised together.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    this.OnPropertyChanged(nameof(IsExpanded));
                    this.OnPropertyChanged(nameof(ItemStatus));
                }
            }
        }

        /// <summary>
        /// Produces text such as 'IsExpanded': 'True'.
        /// </summary>
        public string ItemStatus => $"'{nameof(this.IsExpanded)}': '{this.IsExpanded}'";
        private void Initialize()
        {
            this.Applications = new ObservableCollection<ApplicationItem>();

            // Products are sorted by parsed Version, descending, so "1.10" ranks above "1.9", the
            // reverse of a string sort. An Identity.Version that is not a valid version string
            // makes new Version throw, and construction fails.
            foreach (var app in this.category.Products.OrderByDescending(p => new Version(p.Identity.Version)))
            {
                var item = new ApplicationItem(app);
                this.Applications.Add(item);
            }

            // Assigning through the setter means Refresh and the notifications run once during
            // construction.
            this.SelectedApplication = this.GetDefaultSelectedApplicationItem();
        }

        /// <summary>
        /// The first installed item in newest-first order wins; otherwise the newest item is
        /// chosen. The result is null when the category has no products.
        /// </summary>
        private ApplicationItem GetDefaultSelectedApplicationItem()
        {
            if (!this.Applications.Any(a => a.IsProductInstalled))
            {
                return this.Applications.FirstOrDefault();
            }
            else
            {
                return this.Applications.FirstOrDefault(a => a.IsProductInstalled);
            }
        }

        /// <summary>
        /// The base refresh runs first, then each item updates its own state, and only then are
        /// this view's notifications raised, so bindings read values computed after the items
        /// changed.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            foreach(var item in this.Applications)
            {
                item.Refresh();
            }

            this.RefreshUI();
        }

        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();
            this.RefreshUI();
        }

        /// <summary>
        /// Raises every mirrored and computed property so bound views read them again.
        /// SelectedApplication is included here and is also raised by its setter.
        /// </summary>
        private void RefreshUI()
        {
            this.OnPropertyChanged(nameof(this.Icon));
            this.OnPropertyChanged(nameof(this.Name));
            this.OnPropertyChanged(nameof(this.Description));
            this.OnPropertyChanged(nameof(this.ReleaseDate));
            this.OnPropertyChanged(nameof(this.SelectedApplication));
            this.OnPropertyChanged(nameof(this.InstalledVersion));
            this.OnPropertyChanged(nameof(this.IsCategoryInstalled));
            this.OnPropertyChanged(nameof(this.ItemStatus));
            this.OnPropertyChanged(nameof(this.IsBeta));
            this.OnPropertyChanged(nameof(this.BetaCaption));
        }
    }
}
