/*
 * A view model for one installed product. It reads the name, description, version, platform and
 * category from the package manifest, and the install date from the stored entity. It also drives
 * an uninstall through InstallAgent. UninstallAsync disables the uninstall button and subscribes
 * to InstallAgent progress before starting. Progress updates then reach the Progress property.
 * Clear must be called afterwards to detach that handler and re-enable the button. Name,
 * Description and DisplayVersion depend on the selected culture, so they are re-announced when
 * localization changes.
 */
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using WPF.Extension.Library.Media;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// ProductInstalledItem
    /// </summary>
    public class ProductInstalledItem : ViewModelBase, ICleanup
    {
        /// <summary>
        /// Persisted record of the installation; it is used only for the install date.
        /// </summary>
        private readonly ProductEntity entity;
        /// <summary>
        /// Source of the manifest and the icon image; Manifest yields null when this is null.
        /// </summary>
        private readonly IPackage package;

        /// <summary>
        /// Gets product icon
        /// </summary>
        public ImageSource ProductIcon { get; set; }

        /// <summary>
        /// Gets or sets the progress of uninstalling process.
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether whether the uninstall is enabled.
        /// </summary>
        public bool IsUninstallEnabled { get; set; }

        /// <summary>
        /// ProductInstalledItem
        /// </summary>
        public ProductInstalledItem(ProductEntity entity, IPackage package)
        {
            this.entity = entity;

            this.package = package;

            // Starts enabled. UninstallAsync turns it off, and only Clear turns it back on.
            IsUninstallEnabled = true;
        }

        /// <summary>
        /// Get the manifest.
        /// </summary>
        public IPackageManifest Manifest
        {
            get
            {
                return package?.Manifest;
            }
        }

        /// <summary>
        /// Gets the product id.
        /// </summary>
        public string ProductId
        {
            get
            {
                return Manifest.Identity?.GetPackageId();
            }
        }

        /// <summary>
        /// Gets the product category Id.
        /// </summary>
        public Guid CategoryId
        {
            get
            {
                // Without a manifest the category falls back to Guid.Empty rather than throwing.
                if (this.Manifest != null)
                {
                    return Manifest.Identity.CategoryId;
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Name
        {
            get
            {
                // The name is resolved for the currently selected culture on every read, so a
                // culture switch is picked up once NotifyLocalizationUpdate re-announces it.
                return Manifest.Metadata.GetNameByCulture(Settings.SelectedCulture.Name);
            }
        }

        /// <summary>
        /// Gets the product description.
        /// </summary>
        public string Description
        {
            get
            {
                return Manifest.Metadata.GetDescriptionByCulture(Settings.SelectedCulture.Name);
            }
        }

        /// <summary>
        /// Gets the product platform.
        /// </summary>
        public string Platform
        {
            get
            {
                return Manifest.Identity.Platform;
            }
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public Version Version
        {
            get
            {
                return Manifest.Identity.Version;
            }
        }

        /// <summary>
        /// Gets the display version.
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                return Resource.InstalledViewVersionCaption + " " + Manifest.Identity.Version.ToString();
            }
        }

        internal System.Threading.Tasks.Task<ActionResult> UninstallAsync()
        {
            // Disables the button before the call starts, so a second click cannot launch a
            // parallel uninstall.
            UpdateUninstallButtonStatus(false);

            // Attached before the uninstall begins so the first progress report is not missed.
            // Clear removes it.
            InstallAgent.OnUninstallProgressChanged += InstallAgent_OnUninstallProgressChanged;

            return InstallAgent.UninstallAsync(ProductId);
        }

        private void UpdateUninstallButtonStatus(bool isEnable)
        {
            IsUninstallEnabled = isEnable;

            OnPropertyChanged(nameof(this.IsUninstallEnabled));
        }

        private void InstallAgent_OnUninstallProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports of zero or below are ignored, so Progress never drops back to 0 while the
            // uninstall is running.
            if (e.ProgressPercentage > 0)
            {
                this.Progress = e.ProgressPercentage;
                OnPropertyChanged(nameof(this.Progress));
            }
        }

        /// <summary>
        /// Gets the install date.
        /// </summary>
        public string InstallDate
        {
            get
            {
                DateTime dateTime = entity.CreatedDate;
                // DateTime.ToLocalTime treats a value of Unspecified kind as UTC. The stored time
                // is then formatted with the current culture's default pattern.
                dateTime = dateTime.ToLocalTime();
                return dateTime.ToString();
            }
        }

        /// <summary>
        /// Gets the product icon.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                // The entry stream is opened on every read and disposed when the block ends, so
                // the image must be fully loaded from it before returning.
                using (Stream image = package.GetPackageEntry(Manifest.Metadata.ProductImage))
                {
                    if (image == null)
                    {
                        return null;
                    }

                    return ImageLoader.LoadImage(image);
                }
            }
        }

        /// <summary>
        ///  NotifyLocalizationUpdate
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(DisplayVersion));
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Detaches the progress handler added in UninstallAsync, so later uninstalls of other
            // items do not update this one.
            InstallAgent.OnUninstallProgressChanged -= InstallAgent_OnUninstallProgressChanged;

            this.UpdateUninstallButtonStatus(true);
        }
    }
}
