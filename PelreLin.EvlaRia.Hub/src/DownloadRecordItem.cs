/*
 * Represents a download that is kept as a stored record rather than a live task. Its state comes
 * from the record's State value and from whether the expected installer file is on disk under the
 * record's folder. The directory, file-existence and status properties are worked out on every
 * read, so they show the disk as it is at that moment. Resume rebuilds a task from the package for
 * the record's product id, gives it the record's id and folder, and passes it to the download
 * manager. Cancel drops the record from the repository and from the shared list, deletes the
 * folder, and asks the main view model to refresh.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using WPF.Extension.Library.Controls;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub
{
    public class DownloadRecordItem : DownloadItem
    {
        /// <summary>
        /// The stored record behind this item; the constructor rejects null, so it is set for the
        /// item's whole life.
        /// </summary>
        private readonly DownloadEntity entity;

        public DownloadRecordItem(ObservableCollection<DownloadItem> container, DownloadEntity entity) : base(container)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.entity = entity;
            // The name is copied once here, so a later change to the entity's Name does not show
            // on this item.
            Name = entity.Name;
        }

        public DownloadEntity Entity => entity;

        public override DirectoryInfo DownloadDirectory => new DirectoryInfo(entity.FullName);

        /// <summary>
        /// A record counts as downloading only while its state says Downloading and the installer
        /// file is not yet there; once the file exists it is treated as finished even if the stored
        /// state still says Downloading.
        /// </summary>
        public override bool IsDownloading => Entity.State == (int)Interface.DownloadState.Downloading
            && !IsDownloadFileExists;

        public override bool IsShowProgressBar => false;

        public override bool IsDownloadFileExists
        {
            get
            {
                // Records marked Remove, as the view model does when their folder is gone, report
                // no file without looking up the package or the disk.
                if (Entity.State == (int)Interface.DownloadState.Remove)
                {
                    return false;
                }

                return DetectInstallationExistence();
            }
        }

        /// <summary>
        /// Uses the same test as ItemStatus: state Downloading with the file present gives
        /// IsDownloading false and IsDownloadFileExists true, so the item is neither removed nor
        /// struck through.
        /// </summary>
        public override bool IsRemoved => !IsDownloading && !IsDownloadFileExists;

        public override string ItemStatus => !IsDownloading && !IsDownloadFileExists ? "Strike-through" : "No Strike-through";

        public override bool IsResume => IsDownloading;

        protected async override void Resume()
        {
            // The network is checked before login, so no login prompt appears while offline.
            if (!HubEnv.IsNetworkConnected)
            {
                ModernMessageBox.ShowWarning(
                    Assets.Resource.InformationCaption,
                    Assets.Resource.NoInternetWarningMsg,
                    MessageBoxButton.OK);
                return;
            }

            if (!LogonService.IsLogin)
            {
                // A failed or declined login ends the resume without a message.
                if (!await LogonService.Login())
                {
                    return;
                }
            }

            var task = DownloadTaskFactory.
                CreateDownloadTask(PackageProvider.GetPackage(entity.ProductId), serviceProvider);
            // Only a DownloadTask gets the id and folder and is started; any other task type the
            // factory returns is dropped.
            if (task is DownloadTask t)
            {
                // Reusing the record's id lets the view model match the running task to this
                // record by Id and show it as a live task item.
                t.Id = entity.Id;
                t.DownloadDirectory = new DirectoryInfo(entity.FullName);
                await DownloadManager.StartTask(task);
            }
        }

        protected override void Cancel()
        {
            // The record leaves the repository and the list before the folder is deleted, and
            // DeleteDirectory catches its own errors, so a failed delete still leaves the item
            // removed and the refresh runs.
            RemoveRecord();
            DeleteDirectory();

            (Application.Current.MainWindow.DataContext as MainViewModel)?.Refresh();
        }

        protected override void RemoveRecord()
        {
            if (entity != null)
            {
                InstallationManager.DownloadRepo.Remove(entity.Id);
                container.Remove(this);
            }
        }

        protected override void OpenFolder()
        {
            if (DownloadDirectory.Exists)
            {
                // Does nothing when the folder no longer exists.
                WindowsOperation.OpenAndSelectFolder(entity.FullName);
            }
        }

        protected bool DetectInstallationExistence()
        {
            var package = PackageProvider.GetPackage(entity.ProductId);
            // With no package or manifest the installer path cannot be worked out, so the file is
            // treated as absent.
            if (package == null || package.Manifest == null)
            {
                return false;
            }

            // GetInstallationFullName returns null when no file name is known, and File.Exists
            // returns false for null.
            return File.Exists(GetInstallationFullName(package));
        }

        protected override void LoadIcon()
        {
            var package = PackageProvider.GetPackage(entity.ProductId);
            if (package == null || package.Manifest == null)
            {
                return;
            }

            string imagePath = package.Manifest.Metadata.ComponentImage;
            Icon = package.GetImage(imagePath);
        }

        private void DeleteDirectory()
        {
            try
            {
                if (Directory.Exists(entity.FullName))
                {
                    // Recursive delete removes the folder together with everything under it.
                    Directory.Delete(entity.FullName, true);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the Cancel name and swallowed, so Cancel carries on.
                LogService.Error("DowloadRecordItem" + "." + nameof(Cancel), ex.Message);
            }
        }

        private string GetInstallationFullName(IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Shell packages always look for the fixed shell process name in the record's folder.
            if (package.Manifest.Metadata.UseShell)
            {
                return Path.Combine(entity.FullName, HubConsts.JalteRioShellProcessName);
            }

            IPackage fileProvider = null;
            // Patch packages take the installer file name from their patch component, and all
            // others from their core component.
            if (package.IsProductPatch(PackageProvider))
            {
                fileProvider = package.GetPatchComponent(PackageProvider);
            }
            else
            {
                fileProvider = package.GetCoreComponent(PackageProvider);
            }

            // Any missing link in this chain gives null, which the caller reads as "file not
            // present".
            string fileName = fileProvider?.Manifest?.InstallInfo?.InstallFile?.FileName;
            if (fileName == null)
            {
                return null;
            }

            return Path.Combine(entity.FullName, fileName);
        }
    }
}
