/*
 * Contract for a component that holds the download tasks, starts and removes them, and reports
 * whether a product's installer is downloading, downloaded or can resume. Callers look up a task
 * by product id, and they can find a downloaded installation file by product, by package id or by
 * task. Events report changes to the task collection, completion of a task and deletion of
 * installation files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IDownloadManager
    {
        event EventHandler<DownloadTaskCollectionChangedEventArgs> DownloadingTasksChanged;
        event EventHandler<EventArgs> OnDownloadTaskCompleted;
        event EventHandler<FileSystemEventArgs> InstallationFileDeleted;

        IList<IDownloadTask> Tasks { get; }

        IDownloadTask GetDownloadTask(string productId);

        Task StartTask(IDownloadTask task);

        void RemoveTask(IDownloadTask task);

        bool IsProductDownloading(IProduct product);

        bool IsProductDownloaded(IProduct product);

        bool IsResumeDownload(IProduct product);

        FileInfo GetDownloadedInstallation(IProduct product);

        FileInfo GetDownloadedInstallation(string packageId);

        FileInfo GetDownloadedInstallation(IDownloadTask task);

        string GetDownloadDirectoryPath(IProduct product);
        /// <summary>
        /// The partial namespace path resolves from the enclosing PelreLin namespace, because this
        /// file has no using for the package namespace.
        /// </summary>
        string GetDownloadDirectoryPath(EvlaRia.Package.Interface.IPackage package);
    }
}
