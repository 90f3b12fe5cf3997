/*
 * Wraps a live download task for the download list. The constructor subscribes to the task's
 * completion and progress events and turns them into property changes and display text. The status
 * flags are read straight from the task on each access. Clear detaches the handlers; the view
 * model calls it when it rebuilds or removes items and when the view closes. A cancelled task
 * removes its item from the shared list when it completes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Hub
{
    public class DownloadTaskItem : DownloadItem, ICleanup
    {
        private readonly IDownloadTask task;

        public DownloadTaskItem(ObservableCollection<DownloadItem> container, IDownloadTask task) : base(container)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            this.task = task;
            // While these handlers are attached, the task keeps a reference to this item until
            // Clear detaches them.
            this.task.DownloadCompleted += OnDownloadCompleted;
            this.task.DownloadProgressChanged += OnDownloadProgressChanged;

            LoadIcon();
            Refresh();
        }

        public IDownloadTask Task => task;

        public override DirectoryInfo DownloadDirectory => task.DownloadDirectory;

        public override bool IsDownloading => task.IsDownloading;

        public override bool IsShowProgressBar => IsDownloading;

        /// <summary>
        /// Checked on every read, so the flag changes as soon as the execution file appears on
        /// disk.
        /// </summary>
        public override bool IsDownloadFileExists => File.Exists(task.ExecutionFile.FullName);

        public override bool IsRemoved => !IsDownloading && !IsDownloadFileExists;

        public override string ItemStatus => !IsDownloading && !IsDownloadFileExists ? "Strike-through" : "No Strike-through";

        public override string Name => task.DisplayName;

        public override bool IsDownloadCompleted => task.IsCompleted;

        /// <summary>
        /// Live tasks never offer resume; only record items do.
        /// </summary>
        public override bool IsResume => false;

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled task detaches its handlers and takes its item out of the list; the
            // notification below still runs.
            if (task.IsCancelled)
            {
                Clear();
                container?.Remove(this);
            }

            OnPropertyChanged(new string[] { nameof(IsDownloadCompleted), nameof(IsDownloading), nameof(IsRemoved)});
        }

        private void OnDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = task.Progress;
            DownloadSpeed = task.Speed.GetDisplaySpeedText();
            // The remaining time is shown as hours, minutes and seconds, so one hour, five minutes
            // and three seconds renders as 01:05:03.
            EstimatedRemainingTime = string.Format(
                Assets.Resource.DownloadEstimatedRemainingTimeCaption,
                task.EstimatedRemainingTime.ToString("hh\\:mm\\:ss"));
        }

        /// <summary>
        /// A second call has no effect, because removing a handler that is not attached does
        /// nothing.
        /// </summary>
        public void Clear()
        {
            if (task != null)
            {
                task.DownloadCompleted -= OnDownloadCompleted;
                task.DownloadProgressChanged -= OnDownloadProgressChanged;
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            OnPropertyChanged(new string[] { nameof(IsDownloadCompleted), nameof(IsDownloading), nameof(IsRemoved) });
        }

        protected override void Cancel()
        {
            // The item leaves the list first, so it disappears even when the task has already
            // finished or been cancelled.
            if (container.Contains(this))
            {
                container.Remove(this);
            }

            if (task == null || task.IsCancelled || task.IsCompleted)
            {
                return;
            }

            task.Cancel();
        }

        protected override void RemoveRecord()
        {
            // Only a running task is cancelled, but the task is handed to the manager for removal
            // in every case.
            if (task != null && task.IsDownloading)
            {
                task.Cancel();
            }

            DownloadManager.RemoveTask(task);
        }

        protected override void LoadIcon()
        {
            var package = task.Package;
            // With no package the icon is left unset.
            if (package == null)
            {
                return;
            }

            string imagePath = package.Manifest.Metadata.ComponentImage;
            Icon = package.GetImage(imagePath);
        }
    }
}
