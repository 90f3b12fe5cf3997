/*
 * Extends the download manager with a progress event and a count of downloading records.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IDownloadManager2 : IDownloadManager
    {
        event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;
        int DownloadingRecordCount { get; }
    }
}
