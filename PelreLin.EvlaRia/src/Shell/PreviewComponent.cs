using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Shell
{
    using System.Linq;
    using Utility;

    /// <summary>
    /// Preview component model.
    /// Inherit from ConfigureComponent,only for pageview use.
    /// </summary>
    public class PreviewComponent : ConfigureComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewComponent"/> class.
        /// Package must be component membership for who has multimembership.
        /// </summary>
        /// <param name="package">package.</param>
        /// <param name="packageProvider">The package provider.</param>
        public PreviewComponent(IPackage package, IPackageCollection packageProvider)
            : base(package, packageProvider)
        {
        }

        /// <summary>
        /// Gets or sets the base package related to current package.
        /// Its size can add to package's own to form a complete package.
        /// </summary>
        public IPackage BasePackage { get; set; }

        /// <summary>
        /// Gets the size of current package.
        /// In preview page,cumulatively in any case,no matter installed or not.
        /// And when installed there parts volecity two parts,new install one and uninstall one.
        /// for more deatial and accurate function refer to /Overview/TotalRequiredDiskSpace
        /// </summary>
        public override string Size
        {
            get
            {
                // The base package's size adds to this package's own size. Both parts are zero or
                // positive, so a zero total shows the empty-size text.
                long size = this.GetPackageTotalSize(this.package);
                if (this.BasePackage != null)
                {
                    // Compute new size.
                    size += this.GetPackageTotalSize(this.BasePackage);
                }

                if (size == 0)
                {
                    return Assets.Resources.AppEmptySize;
                }

                return size.GetSizeDisplayText();
            }
        }

        #region implement ITreeViewModel

        /// <summary>
        /// Gets or sets a value indicating whether the current package is selected to install.
        /// Handle the itemStatus info change.
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;

                    this.OnPropertyChanged("IsSelected");
                    // ItemStatus is derived from selection, so it is notified together with
                    // IsSelected.
                    this.OnPropertyChanged("ItemStatus");
                }
            }
        }

        #endregion

        /// <summary>
        /// Notify the localized texts to update when the culture changes.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("Description");
            this.OnPropertyChanged("Tooltip");
        }
        /// <summary>
        /// Gets a value indicating whether it is component package.
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns> Returns a value indicating whether is a compontent.</returns>
        private bool IsComponent(IPackage pkg)
        {
            return string.Equals(pkg.Manifest.Metadata.Type, "Component",
                                 System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a value indicating whether the specified component is installed.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>Returns a value indicating whether is installed.</returns>
        private bool IsComponentInstalled(IPackage component)
        {
            if (component == null)
            {
                return false;
            }

            var detections = component.Manifest?.InstallInfo?.Detections;
            if (detections == null)
            {
                return false;
            }
                // A component counts as installed if any PackageDetection reports it. Other
                // detection types are ignored, and a missing list means not installed.
                return detections.OfType<PackageDetection>().Any(i => i.Detect());
        }

        /// <summary>
        /// Gets a value indicating whether it is product package.
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns>Returns a value indicating whether is a product.</returns>
        private bool IsProduct(IPackage pkg)
        {
            return string.Equals(pkg.Manifest.Metadata.Type, "Product",
                                 System.StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Gets a value indicating whether it is patch.
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns>Returns a value indicating whether is a patch.</returns>
        private bool IsPatch(IPackage pkg)
        {
            return string.Equals(pkg.Manifest.Metadata.Type, "Patch",
                                 System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the actual required size of the specified component.
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns>The total size of the component.</returns>
        private static long? GetComponentRequiredSize(IPackage pkg)
        {
            return pkg.GetPackageActualSize();
        }

        /// <summary>
        /// Gets the size of the product.
        /// When product is installing you will not use this logic.
        /// When product is installed for component has be installed !!!!(true)
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns>The total size of the product.</returns>
        private long CalcProductSize(IPackage pkg)
        {
            long size = 0;
            // Every dependency is summed, and nested products recurse. A dependency that cannot be
            // found counts as 0, because GetPackageTotalSize returns 0 for null.
            foreach (IPackageRef pkgRef in pkg.Manifest.Dependencies)
            {
                IPackage component = this.packageProvider.GetPackage(pkgRef);
                size += this.GetPackageTotalSize(component);
            }

            return size;
        }

        /// <summary>
        /// Gets the size of the package.
        /// This is different from those who occupied size in project.
        /// </summary>
        /// <param name="pkg">The package.</param>
        /// <returns>The total size of the package.</returns>
        private long GetPackageTotalSize(IPackage pkg)
        {
            
            if (pkg == null)
            {
                return 0;
            }
            

            // for component, compute its size only at select or installed.
            if ((IsComponent(pkg) || this.IsPatch(pkg)) &&
                (this.IsSelected || this.IsComponentInstalled(pkg)))
            {
                // Components and patches count when this item is selected or they are detected as
                // installed, using their actual installed size. A missing size counts as 0, and an
                // undetected component of an unselected item adds nothing.
                return GetComponentRequiredSize(pkg)??0;

            }

            // for product, compute sum of dependencies' size.
            if (IsProduct(pkg))
            {
                return this.CalcProductSize(pkg);
            }

       

            // Packages of any other type contribute no size.
            return 0;
        }
    }
}
