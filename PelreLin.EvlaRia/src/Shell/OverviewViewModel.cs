/*
 * Builds the overview page's data for the current install run. Initialize reads the product
 * package and configuration from the install context, and the configuration's package-list event
 * then mirrors the packages to install into a bindable collection. Captions, the disk-space
 * message and release-notes visibility are derived from the current install mode. The mode-changed
 * event subscribed in the constructor routes through NotifyLocalizationUpdate, so visibility is
 * recomputed and bound text is refreshed when the mode or culture changes. Disk space comes from
 * one of three sums chosen by mode, and the modify sum can go negative, which switches the message
 * to the freed-space wording.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web.Model;
using WPF.Extension.Library.Media;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Overview view model.
    /// </summary>
    public class OverviewViewModel : ViewModelBase
    {
        #region Field definition

        /// <summary>
        /// The install package.
        /// </summary>
        private IPackage package;

        /// <summary>
        /// The configuration.
        /// </summary>
        private InstallConfiguration configuration;

        /// <summary>
        /// Whether release notes is visible.
        /// </summary>
        private bool isReleaseNotesVisible;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewViewModel"/> class.
        /// </summary>
        public OverviewViewModel()
        {
            // The collection is created once and exposed through a getter-only property, so the
            // same instance stays bound while the package-list handler clears and refills it.
            InstallItemCollection = new ObservableCollection<InstallPackage2>();

            // A mode change re-evaluates release-notes visibility and raises notifications for the
            // mode-dependent captions and disk-space text.
            InstallContext.InstallModeChanged += this.InstallContext_InstallModeChanged;
        }

        /// <summary>
        /// Initialize the data.
        /// </summary>
        public void Initialize()
        {
            // Without an install context nothing is stored, and the package and configuration
            // fields stay null.
            if (InstallContext != null)
            {
                this.package = InstallContext.ProductPackage;
                // Visibility is computed here for the starting mode; later mode changes recompute
                // it through NotifyLocalizationUpdate.
                this.UpdateReleaseNotesFile();

                // Only a concrete InstallConfiguration is kept. With any other type the disk-space
                // property reports the empty size and the item collection is never filled.
                InstallConfiguration config = InstallContext.Configuration as InstallConfiguration;
                if (config != null)
                {
                    this.configuration = config;
                    // The item collection is filled only by this handler, so it stays empty until
                    // the configuration raises the event after this subscription.
                    this.configuration.PackagesToInstallChanged += this.OnPackagesToInstallChanged;
                }
            }
        }
        /// <summary>
        /// Gets the beta caption.
        /// </summary>
        public string BetaCaption => Assets.Resources.BetaCaption;
        /// <summary>
        /// Gets the TotalRequiredDiskSpace.
        /// </summary>
        public string TotalRequiredDiskSpace
        {
            get
            {
                // Before Initialize has stored a configuration, the message shows the empty-size
                // text for the current mode.
                if (this.configuration == null)
                {
                    return GetDisplaySizeMessage(0);
                }

                long requiredDisk = 0;
                // Uninstall sums the actual size of the packages being removed. Modify sums a net
                // change that may be negative. Install, reinstall and any other mode sum the
                // declared uncompressed size.
                switch (InstallContext.InstallMode)
                {
                    case InstallMode.Uninstall:
                        requiredDisk = GetFreeDiskSpace();
                        break;
                    case InstallMode.Modify:
                        requiredDisk = GetChangedDiskSpace();
                        break;
                    default:
                        requiredDisk = GetRequiredDiskSpace(); // default INSTALLTYPE
                        break;
                }

                return GetDisplaySizeMessage(requiredDisk);
            }
        }

        /// <summary>
        /// Gets the InstallationDetails caption.
        /// </summary>
        public string InstallationDetailsCaption
        {
            get
            {
                switch (InstallContext.InstallMode)
                {
                    case InstallMode.Modify:
                        return Assets.Resources.OverViewModificationDetailsCaption;

                    case InstallMode.Uninstall:
                        return Assets.Resources.OverViewUnInstallationDetailsCaption;

                    case InstallMode.Install:
                    case InstallMode.Reinstall:
                    default:
                        return Assets.Resources.OverViewInstallationDetailsCaption;
                }
            }
        }

        /// <summary>
        /// Gets the releaseNotes caption.
        /// </summary>
        public string ReleaseNotesCaption => Assets.Resources.OverViewReleaseNotesCaption;
        /// <summary>
        /// Gets the product name to display.
        /// </summary>
        public string ProductName
        {
            get
            {
                // The selected culture's name picks the localized name. The result is null when
                // the manifest or its metadata is absent.
                return this.productManifest?.Metadata?.GetNameByCulture(Settings.SelectedCulture.Name);
            }
        }

        public bool IsBeta
        {
            get
            {
                // Only contexts that implement IInstallContext4 carry a version status; all other
                // contexts report not beta.
                if (InstallContext is IInstallContext4 context)
                {
                    return context.VersionStatus == VersionStatus.Beta;
                }

                return false;
            }
        }

      
        /// <summary>
        /// Gets the product description to display.
        /// </summary>
        public string ProductDescription
        {
            get
            {
                string description = this.productManifest?.Metadata?.GetDescriptionByCulture(Settings.SelectedCulture.Name);
                if (string.IsNullOrWhiteSpace(description))
                {
                    return string.Empty;
                }
                else
                {
                    // Parse the description into popup work.
                    // The optimized description to display within the popup.
                    string[] result = System.Text.RegularExpressions.Regex.Split(description, "\n *\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // The description is split at the first blank line (a newline, optional
                    // spaces, then another newline), and only the first paragraph is kept. For
                    // example, "Core tools\n  \nDetails" gives "Core tools". Regex.Split always
                    // returns at least one element, so index 0 exists.
                    return result[0];
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the releaseNotes fille is visible.
        /// </summary>
        public bool IsReleaseNotesVisible
        {
            get
            {
                return this.isReleaseNotesVisible;
            }

            set
            {
                // A notification is raised only on a real change, so repeated recomputation with
                // the same result causes no rebinding.
                if (this.isReleaseNotesVisible != value)
                {
                    this.isReleaseNotesVisible = value;
                    this.OnPropertyChanged("IsReleaseNotesVisible");
                }
            }
        }

        /// <summary>
        /// Gets the install item collection.
        /// </summary>
        public ObservableCollection<InstallPackage2> InstallItemCollection { get; }

        /// <summary>
        /// Gets the image to display.
        /// </summary>
        public ImageSource OverviewImageSource
        {
            get
            {
                // The image is loaded again on every read of this getter; nothing is cached.
                return GetProductImage();
            }
        }

        /// <summary>
        /// Gets the open release notes command.
        /// </summary>
        public RelayCommand ReleaseNotesCommand => new RelayCommand(o => this.OpenReleaseNotes());

        #region Interface implementation

        /// <summary>
        /// Open releaseNotes file.
        /// </summary>
        private void OpenReleaseNotes()
        {
            string releaseNotes = GetReleaseNotes();
            if (string.IsNullOrWhiteSpace(releaseNotes))
            {
                return;
            }

            try
            {
                // A value starting with "http", which also covers "https", is handed to the shell.
                // Anything else is treated as a file path and opened through the explorer
                // executable. A failure to start the process is logged and not shown.
                if (releaseNotes.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    System.Diagnostics.Process.Start(releaseNotes);
                }
                else
                {
                    System.Diagnostics.Process.Start(WindowsOperation.ExplorerPath, releaseNotes);
                }
            }
            catch (Exception ex)
            {
                LogService.Error("OpenReleaseNotes", ex.Message);
            }
        }

        /// <summary>
        /// Update releaseNotes data.
        /// </summary>
        private void UpdateReleaseNotesFile()
        {
            // Release notes are offered only for install and reinstall. Modify and uninstall hide
            // the link even when a file exists.
            if (InstallContext.InstallMode != InstallMode.Install && InstallContext.InstallMode != InstallMode.Reinstall)
            {
                this.IsReleaseNotesVisible = false;
                return;
            }

            this.IsReleaseNotesVisible = !string.IsNullOrWhiteSpace(this.GetReleaseNotes());
        }

        /// <summary>
        /// Get the image of current product.
        /// </summary>
        /// <returns>The image to display.</returns>
        private ImageSource GetProductImage()
        {
            string imageFile = this.productManifest?.Metadata?.ProductImage;
            if (string.IsNullOrWhiteSpace(imageFile))
            {
                return null;
            }

            // The image named in the manifest is looked up through the package, relative to the
            // installer's temp directory. A missing file yields no image rather than an error.
            FileInfo imageFileInfo = this.package.GetFile(InstallEnv.GetTempDirectory().FullName, imageFile);
            if (imageFileInfo != null && imageFileInfo.Exists)
            {
                return ImageLoader.LoadImage(imageFileInfo.FullName);
            }

            return null;
        }

        /// <summary>
        /// The event handler of packageToInstall changed event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The <see cref="EventArgs"/>.</param>
        private void OnPackagesToInstallChanged(object sender, EventArgs e)
        {
            IList<IInstallPackage> packageList = this.configuration.PackagesToInstall;
            // The collection is rebuilt from scratch on each change, so it matches the
            // configuration's current list exactly.
            this.InstallItemCollection.Clear();
            foreach (IInstallPackage package in packageList)
            {
                // In uninstall mode a package is listed only if it is visible, has a product code,
                // and is a component or a patch. A product package or a hidden base package is
                // skipped. In every other mode all packages are listed.
                if (InstallContext.InstallMode == InstallMode.Uninstall &&
                    ((!package.Package.IsComponent && !package.Package.IsPatch) ||
                    string.IsNullOrWhiteSpace(package.Package.GetPackageProductCode()) ||
                    !package.Package.IsVisible))
                {
                    continue;
                }

                this.InstallItemCollection.Add(package as InstallPackage2);
            }

            // The disk-space total is computed from the same list, so it is re-read after the
            // rebuild.
            this.OnPropertyChanged("TotalRequiredDiskSpace");
        }

        /// <summary>
        /// Gets the size message to display.
        /// </summary>
        /// <param name="size">The total size value.</param>
        /// <returns>The message describes the size.</returns>
        private string GetDisplaySizeMessage(long size)
        {
            string desc = Assets.Resources.AppEmptySize;
            // A zero total shows the empty-size text. Otherwise only the magnitude is formatted,
            // and the sign affects only the wording chosen below.
            if (size != 0)
            {
                desc = Math.Abs(size).GetSizeDisplayText();
            }

            switch (InstallContext.InstallMode)
            {
                
                case InstallMode.Install:
                case InstallMode.Reinstall:
                    return Assets.Resources.OverViewTotalRequiredDiskSpaceMsg + " " + desc;
                case InstallMode.Uninstall:
                    return Assets.Resources.OverViewTotalSizeMsg + " " + desc;
                case InstallMode.Modify:
                    // A negative modify total means space is freed on balance. For example,
                    // installing 200 MB and removing 500 MB gives -300, which is shown as 300 MB
                    // with the total-size wording instead of the required-space wording.
                    if (size < 0)
                    { // free disk space
                        return Assets.Resources.OverViewTotalSizeMsg + " " + desc;
                    }

                    return Assets.Resources.OverViewTotalRequiredDiskSpaceMsg + " " + desc;
                default:
                    // Modes not named above produce no disk-space text.
                    return string.Empty;
            }
        }
        /// <summary>
        /// when InstallContext.InstallMode changed , notify view Update;
        /// </summary>
        private void InstallContext_InstallModeChanged(object sender,InstallModeChangedEventArgs e)
        {
            NotifyLocalizationUpdate();
        }

        protected override void NotifyLocalizationUpdate()
        {
            // Visibility is updated first, so the view sees the release-notes state for the new
            // mode along with the refreshed captions.
            this.UpdateReleaseNotesFile();

            this.OnPropertyChanged("InstallationDetailsCaption",
                                   "ProductDescription",
                                   "TotalRequiredDiskSpace",
                                   "ReleaseNotesCaption",
                                   "BetaCaption");
        }

        /// <summary>
        /// Gets the releaseNotes file path.
        /// </summary>
        /// <returns>The releaseNotes file path.</returns>
        private string GetReleaseNotes()
        {
            // Create a URL by passing in command line arguments. iFix75255
            string releaseNoteArg = (Application.Current as App)?.GetArgument(ShellArguments.ReleaseNotes, string.Empty);
            // A release-notes value from the command line takes precedence over local files. It is
            // returned as given and may be a URL.
            if (!string.IsNullOrWhiteSpace(releaseNoteArg))
            {
                return releaseNoteArg;
            }

            var di = new DirectoryInfo(InstallPathHelper.GetReleaseNotesDir());
            // A missing or empty directory means there are no release notes, which hides the link
            // and makes the command do nothing.
            if (!di.Exists || di.GetFiles().Length == 0)
            {
                return string.Empty;
            }

            string lang = GetLangNameValue();

            // The file is matched by a name containing "RN_" plus the language code; for example,
            // culture zh-Hans looks for "RN_SC". The first match in GetFiles order wins.
            FileInfo tmpFile =  di.GetFiles()?.FirstOrDefault(f => f.Name.Contains("RN_" + lang));
            if (tmpFile != null)
            {
                return tmpFile.FullName;
            }

            // When no file matches the language, the first file in the directory is used instead.
            return di.GetFiles()?.FirstOrDefault()?.FullName;
        }

        private string GetLangNameValue()
        {
            string langName;
            // The culture name is compared upper-cased. Only zh-Hans and zh-Hant map to their own
            // codes, so a name such as zh-CN falls through to EN.
            switch (Settings.SelectedCulture.Name.ToUpperInvariant())
            {
                case "ZH-HANS":
                    langName = "SC";
                    break;
                case "ZH-HANT":
                    langName = "TC";
                    break;
                default:
                    langName = "EN";
                    break;
            }

            return langName;
        }

        /// <summary>
        /// calculate the disk space freed by uninstallation;
        /// </summary>
        protected long GetFreeDiskSpace()
        {
            long requiredDisk = 0;
            foreach (var item in this.configuration.PackagesToInstall)
            {
                // Packages that declare no required disk space are skipped. For the rest, the
                // actual installed size is added, not the declared size.
                var diskSpace = item?.Package?.Manifest?.InstallInfo?.RequiredDiskSpace;
                if (diskSpace == null)
                {
                    continue;
                }

                  requiredDisk += item.Package.GetPackageActualSize();
            }

            return requiredDisk;
        }
        /// <summary>
        /// calculate the required disk space ;
        /// </summary>
        protected long GetRequiredDiskSpace()
        {
            //when Install and patch ,use the uncompressed disk space.

            long requiredDisk = 0;
            foreach (var item in this.configuration.PackagesToInstall)
            {
                var diskSpace = item?.Package?.Manifest?.InstallInfo?.RequiredDiskSpace;
                if (diskSpace == null)
                {
                    continue;
                }

                // Install-style modes add the declared total size from the manifest.
                requiredDisk += diskSpace.GetTotalSize();               
            }
            
            return requiredDisk;
        }

        ///<summary>
        ///calculate the changedDiskspace
        /// </summary>
        protected long GetChangedDiskSpace()
        {
            long requiredDisk = 0;
            // OfType keeps only InstallPackage2 entries, since only they carry the Action that is
            // switched on below.
            foreach (var item in this.configuration.PackagesToInstall.OfType<InstallPackage2>())
            {
                var diskSpace = item?.Package?.Manifest?.InstallInfo?.RequiredDiskSpace;
                if (diskSpace == null)
                {
                    continue;
                }

                // Install actions add the declared size and uninstall actions subtract the actual
                // size; any other action contributes nothing. For example, +200 and -500 gives
                // -300.
                switch (item.Action)
                {
                    case InstallAction.Install:
                        requiredDisk += diskSpace.GetTotalSize();
                        break;
                    case InstallAction.Uninstall:
                        requiredDisk -= item.Package.GetPackageActualSize();
                        break;
                }
            }

            return requiredDisk;
        }
        #endregion
    }
}
