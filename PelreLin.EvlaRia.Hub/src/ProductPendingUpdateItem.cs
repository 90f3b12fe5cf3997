/*
 * Holds one installed product with pending updates for display, reading its name, description and
 * category from the installed item's manifest. The view fills two version lists, and each change
 * raises notifications: changes to CurrentVersions refresh the joined display text, while changes
 * to AvailableVersions reset SelectedVersion to the list's last entry. SelectedVersion in turn
 * drives HasWarning. When the language changes, the culture-dependent captions are raised again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Linq;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Hub
{
    public class ProductPendingUpdateItem : ViewModelBase
    {
        /// <summary>
        /// Supplies both the manifest and the installed Version that IsMajorUpdate compares
        /// against. The constructor does not check it for null, so a null item fails on first use.
        /// </summary>
        private readonly ProductInstalledItem installedItem;
        private Version selectedVersion;
        /// <summary>
        /// The change handlers are attached here. Both collections are get-only, so they cannot be
        /// replaced and lose these handlers.
        /// </summary>
        public ProductPendingUpdateItem(ProductInstalledItem installedItem)
        {
            this.installedItem = installedItem;
            this.CurrentVersions = new ObservableCollection<Version>();
            this.AvailableVersions = new ObservableCollection<Version>();
            this.CurrentVersions.CollectionChanged += this.CurrentVersions_CollectionChanged;
            this.AvailableVersions.CollectionChanged += this.AvailableVersions_CollectionChanged;
        }

        public IPackageManifest Manifest
        {
            get
            {
                return this.installedItem.Manifest;
            }
        }

        public string Name
        {
            get
            {
                // The culture is read on every get, so raising Name again from
                // NotifyLocalizationUpdate is enough to show a new language.
                return this.Manifest.Metadata.GetNameByCulture(Settings.SelectedCulture?.Name);
            }
        }

        public string Description
        {
            get
            {
                return this.Manifest.Metadata.GetDescriptionByCulture(Settings.SelectedCulture?.Name);
            }
        }

        public Guid CategoryId
        {
            get
            {
                return this.Manifest.Identity.CategoryId;
            }
        }

        public string CurrentVersionDisplay
        {
            get
            {
                // Joins the versions with ';', e.g. 1.2 and 2.0 give "1.2;2.0"; no versions give an
                // empty text.
                return string.Join(";", this.CurrentVersions);
            }
        }

        public bool IsMultiVersion
        {
            get
            {
                return this.Manifest.Metadata.MultiVersion;
            }
        }

        public string ActionButtonCaption
        {
            get
            {
                // A multi-version manifest shows the install caption, and any other shows the
                // update caption.
                return this.IsMultiVersion ? Resource.InstallButtonCaption : Resource.UpdateButtonCaption;
            }
        }

        public string CurrentVersionPrefix
        {
            get
            {
                return Resource.CurrentVersionCaption + ":";
            }
        }

        public string TargetVersionPrefix
        {
            get
            {
                return Resource.TargetVersionCaption + ":";
            }
        }

        public string UpgradeUninstallWarningTip
        {
            get
            {
                return Resource.UpdatesViewUpgradeMajorVersionWarningMsg;
            }
        }

        public ObservableCollection<Version> CurrentVersions { get; }

        public ObservableCollection<Version> AvailableVersions { get; }

        public Version SelectedVersion
        {
            get
            {
                return this.selectedVersion;
            }
            set
            {
                // Version's != compares values, so assigning an equal Version raises no events.
                if (this.selectedVersion != value)
                {
                    this.selectedVersion = value;
                    this.OnPropertyChanged("SelectedVersion");
                    // HasWarning is computed from SelectedVersion and has no setter of its own, so
                    // it must be raised here for bindings to refresh.
                    this.OnPropertyChanged("HasWarning");
                }
            }
        }

        /// <summary>
        /// True when the selected version's major or minor number is higher than the installed one,
        /// e.g. 3.1 to 3.2 counts. The minor check ignores the major, so 4.0 over 3.5 is also true
        /// through the major. False while no version is selected.
        /// </summary>
        public bool IsMajorUpdate
        {
            get
            {
                // For example, installed 2.3 with selected 2.3.5 gives false, because neither the
                // major nor the minor number is higher.
                return this.SelectedVersion != null
                    && (this.SelectedVersion.Major > this.installedItem.Version.Major || this.SelectedVersion.Minor > this.installedItem.Version.Minor);
            }
        }

        public bool HasWarning
        {
            get
            {
                return this.IsMajorUpdate;
            }
        }

        protected override void NotifyLocalizationUpdate()
        {
            // These are the resource- or culture-based texts; the version and manifest values do
            // not depend on the language.
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("Description");
            this.OnPropertyChanged("CurrentVersionPrefix");
            this.OnPropertyChanged("TargetVersionPrefix");
            this.OnPropertyChanged("ActionButtonCaption");
            this.OnPropertyChanged("UpgradeUninstallWarningTip");
        }

        private void CurrentVersions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("CurrentVersionDisplay");
        }

        private void AvailableVersions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The last entry becomes the default choice, so the order in which versions are added
            // decides it. An empty list, such as after Clear, gives null, which makes HasWarning
            // false.
            this.SelectedVersion = this.AvailableVersions.LastOrDefault();
        }
    }
}
