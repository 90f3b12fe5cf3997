/*
 * Downloads the single install file of one component package, which the subclass chooses. The
 * manifest's install file name is used as both the remote file and the local name in the download
 * folder. Progress is taken straight from that one transfer, and the finished transfer raises task
 * completion directly.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;

using System;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// 提供單一安裝檔下載
    /// </summary>
    public abstract class SingleDownloadTask : DownloadTask
    {
        protected SingleDownloadTask(IPackage package, IServiceProvider sp) : base(package, sp)
        {
        }

        /// <summary>
        /// Resets the estimate baseline fields before the transfer starts. Any exception, including
        /// one from the subclass's component lookup, is reported through OnDownloadError.
        /// </summary>
        public override async Task Start()
        {
            try
            {
                this.StartTime = DateTime.UtcNow;
                this.lastEstimatedReceivedBytes = 0;
                this.lastEstimatedTime = DateTime.UtcNow;
                this.IsDownloading = true;

                var package = this.GetDownloadComponentPackage();
                var packageId = package.GetPackageId();
                var fileName = this.GetInstallFileName(package);
                var localFileName = this.GetDownloadInstallationPath(package);
                await this.DownloadFileAsync(packageId, fileName , localFileName);
            }
            catch (Exception ex)
            {
                this.OnDownloadError(ex);
            }
        }

        public override FileInfo ExecutionFile
        {
            get
            {
                // The component this task downloads: the core one, or the patch one for the patch
                // subclass.
                var comp = this.GetDownloadComponentPackage();
                return new FileInfo(this.GetDownloadInstallationPath(comp));
            }
        }

        /// <summary>
        /// The file goes directly into the download folder, not a subfolder; ExecutionFile points
        /// to the same path.
        /// </summary>
        protected override string GetDownloadInstallationPath(IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            return Path.Combine(this.DownloadDirectory.FullName, this.GetInstallFileName(package));
        }

        protected override void OnDownloadFileProgressChanged(object sender, InstallerDownloadProgressChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // The percentage and byte counts are taken from the event as they are.
            this.Progress = e.ProgressPercentage;
            this.UpdateDownloadState(e.TotalBytesToReceive, e.BytesReceived);
            base.OnDownloadProgressChanged(sender, e);
        }

        /// <summary>
        /// Every finished transfer, successful or not, becomes task completion with the same
        /// arguments.
        /// </summary>
        protected override void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            base.OnDownloadCompleted(sender, e);
        }

        /// <summary>
        /// A null component throws, while a missing part of its manifest yields null rather than an
        /// exception.
        /// </summary>
        private string GetInstallFileName(IPackage installComponent)
        {
            if (installComponent == null)
            {
                throw new ArgumentNullException(nameof(installComponent));
            }

            return installComponent.Manifest?.InstallInfo?.InstallFile?.FileName;
        }

        protected abstract IPackage GetDownloadComponentPackage();
    }
}
