/*
 * Builds and keeps up the list of download items shown in the download view. The list is rebuilt
 * from the repository's displayed records, and a live task item takes the place of a record
 * whenever the download manager holds a task with the same id. It is rebuilt again when a task is
 * added or completes, while removed tasks are dropped one at a time. Every item gets the same
 * collection and can remove itself from it. Clear must run when the view closes, to detach from
 * the manager's events and from the live tasks.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.Generic;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Storage;

namespace PelreLin.EvlaRia.Hub
{
    public class DownloadViewModel : ViewModelBase, ICleanup
    {
        public ObservableCollection<DownloadItem> DownloadItems { get; }

        /// <summary>
        /// Raised again on every collection change, so the empty caption in the view follows the
        /// count.
        /// </summary>
        public bool HasDownloadItem =>
            DownloadItems.Count > 0;

        public DownloadViewModel() : base()
        {
            DownloadItems = new ObservableCollection<DownloadItem>();
            Initialize();
        }

        public string EmptyDownloadItemCaption =>
            Assets.Resource.DownloadNoItemFoundCaption;

        private void Initialize()
        {
            DownloadManager.DownloadingTasksChanged += OnDownloadingTasksChanged;
            DownloadManager.OnDownloadTaskCompleted += DownloadManager_OnDownloadTaskCompleted;
            DownloadItems.CollectionChanged += DownloadItems_CollectionChanged;

            LoadDownloadItems();
        }

        private void DownloadItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasDownloadItem));
        }

        private void DownloadManager_OnDownloadTaskCompleted(object sender, EventArgs e)
        {
            LoadDownloadItems();
        }

        private void LoadDownloadItems()
        {
            // Old items are cleared before the list is emptied, so discarded task items stop
            // listening to their tasks.
            DownloadItems.OfType<ICleanup>().ToList().ForEach(i => i.Clear());
            DownloadItems.Clear();
            
            LoadFromDatabase();

            OnPropertyChanged(nameof(HasDownloadItem));
        }

        private void LoadDownloadTask()
        {
            var downloadingTasks = DownloadManager.Tasks.OrderByDescending(t => t.StartTime);
            foreach (var task in downloadingTasks)
            {
                if (task.IsBackground == false)
                {
                    AddDownloadTask(task);
                }
            }
        }

        private void LoadFromDatabase()
        {
            var items = new List<DownloadRecordItem>();
            var maintainedRecords = InstallationManager.DownloadRepo.GetAllDisplayed();
            foreach (var record in maintainedRecords)
            {
                var taskDirectory = new DirectoryInfo(record.FullName);
                // A record whose folder is gone is marked Remove both in the repository and in
                // memory, so its item shows as removed without a disk check.
                if (!taskDirectory.Exists)
                {
                    // The task many be aborted and then delete unexpectly.
                    InstallationManager.DownloadRepo.UpdateState(record.Id, (int)Interface.DownloadState.Remove);
                    record.State = (int)Interface.DownloadState.Remove;
                }

                items.Add(CreateDownloadItem<DownloadRecordItem>(record));
            }

            // Newest end time first; a record whose id matches a task in the manager is shown as
            // that live task instead, so one download is not listed twice.
            foreach (var item in items.OrderByDescending(r => r.Entity.EndTime))
            {
                var task = DownloadManager.Tasks.FirstOrDefault(t => t.Id == item.Entity.Id);

                if (task != null)
                {
                    AddDownloadTask(task);
                }
                else
                {
                    DownloadItems.Add(item);
                }
            }

            (Application.Current.MainWindow.DataContext as MainViewModel)?.Refresh();
        }

        private void OnDownloadingTasksChanged(object sender, DownloadTaskCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case DownloadTaskChangedAction.Added:
                    // Rebuilds the whole list once for each added task, so adding two tasks
                    // rebuilds it twice.
                    e.ChangedTasks.ToList().ForEach(t => LoadDownloadItems());
                    break;
                case DownloadTaskChangedAction.Removed:
                    // Only live task items are dropped here; record items stay until the next
                    // rebuild.
                    e.ChangedTasks.ToList().ForEach(t => RemoveDownloadTask(t));
                    break;
                default:
                    break;
            }

            OnPropertyChanged(nameof(HasDownloadItem));
        }

        private void AddDownloadTask(IDownloadTask task)
        {
            DownloadItems.Add(CreateDownloadItem<DownloadTaskItem>(task));
        }

        private void RemoveDownloadTask(IDownloadTask task)
        {
            // Matched by reference to the task object, not by id.
            var item = DownloadItems.FirstOrDefault(i => (i as DownloadTaskItem)?.Task == task);
            if (item != null)
            {
                DownloadItems.Remove(item);
                (item as ICleanup)?.Clear();
            }
        }

        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();

            // The caption comes from resources, so it is announced again after the language
            // changes.
            OnPropertyChanged(nameof(EmptyDownloadItemCaption));
        }

        /// <summary>
        /// Unsubscribes from the manager and the live tasks so a closed view is no longer
        /// referenced or updated; the view builds a new view model when it loads again.
        /// </summary>
        public void Clear()
        {
            DownloadItems.OfType<ICleanup>().ToList().ForEach(i => i.Clear());
            DownloadManager.DownloadingTasksChanged -= OnDownloadingTasksChanged;
            DownloadManager.OnDownloadTaskCompleted -= DownloadManager_OnDownloadTaskCompleted;
        }

        private T CreateDownloadItem<T>(object argument) where T : DownloadItem
        {
            // Activator picks the constructor by the runtime type of the argument: a
            // DownloadEntity for DownloadRecordItem and an IDownloadTask for DownloadTaskItem;
            // with no matching constructor it throws MissingMethodException.
            T item = Activator.CreateInstance(typeof(T), DownloadItems, argument) as T;

            if (item is DownloadItem t)
            {
                t.Initialize();
            }

            return item;
        }

        private bool HasInstallation(DirectoryInfo directory)
        {
            if (directory == null || !directory.Exists)
            {
                return false;
            }

            // Looks only at files directly in the folder, and true means at least one has a .exe
            // or .msi extension, in any letter case.
            return directory.GetFiles().Any(f => f.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase) ||
                f.Extension.Equals(".msi", StringComparison.OrdinalIgnoreCase));
        }
    }
}
