/*
 * Base view model for one entry in a download list. It holds the collection the entry belongs to,
 * exposes progress, speed and remaining-time values that raise change notifications, and offers
 * commands bound by the view. Each command calls a virtual method; Cancel, RemoveRecord and Resume
 * do nothing here, and OpenFolder opens the download directory. Derived types supply the
 * directory, status flags and icon, and Initialize must be called to load the icon.
 */
namespace PelreLin.EvlaRia.Hub
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Media;
    using PelreLin.EvlaRia.Hub.Assets;
    using PelreLin.EvlaRia.Utility;
    using WPF.Extension.Library.Presentation;

    public abstract class DownloadItem : ViewModelBase
    {
        /// <summary>
        /// The list this entry belongs to, required non-null by the constructor and available to
        /// derived types.
        /// </summary>
        protected ObservableCollection<DownloadItem> container;
        private string downloadSpeed;
        private string estimatedRemainingTime;
        private int progress;

        protected DownloadItem(ObservableCollection<DownloadItem> container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            this.container = container;
        }

        public string CancelCmdCaption => Resource.DownloadCancelCaption;

        public string OpenFolderCmdCaption => Resource.DownloadOpenFolderCaption;

        public string ResumeCmdCaption => Resource.ResumeMenuCaption;

        public RelayCommand CancelCmd
        {
            get
            {
                // Each read of a command property creates a new RelayCommand that calls the
                // matching virtual method.
                return new RelayCommand(o =>
                {
                    this.Cancel();
                });
            }
        }

        public RelayCommand OpenFolderCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    this.OpenFolder();
                });
            }
        }

        public RelayCommand RemoveRecordCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    this.RemoveRecord();
                });
            }
        }

        public RelayCommand ResumeCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    this.Resume();
                });
            }
        }

        /// <summary>
        /// The path is shown for resumed entries and for any entry that is not downloading.
        /// </summary>
        public bool IsShowDownloadPath => this.IsResume || !this.IsDownloading;

        public ImageSource Icon
        {
            get;
            protected set;
        }

        public virtual string Name
        {
            get;
            protected set;
        }

        public string RemoveFromListTooltip => Resource.RemoveFromListTooltip;

        public virtual bool IsDownloadCompleted { get; protected set; }

        public string DownloadFullPath
        {
            get
            {
                // A missing directory yields an empty string rather than null, so bindings always
                // receive text.
                if (this.DownloadDirectory == null)
                {
                    return string.Empty;
                }

                return this.DownloadDirectory.FullName;
            }
        }

        public abstract DirectoryInfo DownloadDirectory { get; }

        public abstract bool IsDownloadFileExists { get; }

        public abstract bool IsDownloading { get; }

        public abstract bool IsShowProgressBar { get; }

        public abstract bool IsRemoved { get; }

        public abstract bool IsResume { get; }

        public abstract string ItemStatus { get; }

        public string DownloadSpeed
        {
            get
            {
                return this.downloadSpeed;
            }

            set
            {
                // Ordinal comparison; null to null raises nothing, but null to an empty string
                // raises a change.
                if (!string.Equals(this.downloadSpeed, value, StringComparison.Ordinal))
                {
                    this.downloadSpeed = value;
                    this.OnPropertyChanged(nameof(this.DownloadSpeed));
                }
            }
        }

        public string EstimatedRemainingTime
        {
            get
            {
                return this.estimatedRemainingTime;
            }

            set
            {
                if (!string.Equals(this.estimatedRemainingTime, value, StringComparison.Ordinal))
                {
                    this.estimatedRemainingTime = value;
                    this.OnPropertyChanged(nameof(this.EstimatedRemainingTime));
                }
            }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    this.OnPropertyChanged(nameof(this.Progress));
                }
            }
        }

        public void Initialize()
        {
            // The icon is loaded here rather than in the constructor, because LoadIcon is abstract
            // and derived types supply it.
            this.LoadIcon();
        }

        protected virtual void OpenFolder()
        {
            // The folder is opened only when the directory exists on disk; otherwise the command
            // does nothing.
            if (this.DownloadDirectory.Exists)
            {
                WindowsOperation.OpenAndSelectFolder(this.DownloadDirectory.FullName);
            }
        }

        protected virtual void Cancel()
        {
        }

        protected virtual void RemoveRecord()
        {
        }

        protected virtual void Resume()
        {
        }

        protected abstract void LoadIcon();
    }
}
