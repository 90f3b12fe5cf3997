/*
 * Contract for downloading one package's installer. It exposes the task's identity, status text,
 * progress, timing, speed, target directory, resulting file and outcome flags. Start returns a
 * Task that callers can await, and Cancel stops the download. Progress and completion are reported
 * through events that use the web layer's progress argument type and the standard
 * AsyncCompletedEventArgs.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Web;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IDownloadTask
    {
        int Id { get; }
        string Status { get; }
        int Progress { get; }
        IPackage Package { get; }
        string DisplayName { get; }
        /// <summary>
        /// This and IsBackground are the only members with setters.
        /// </summary>
        DirectoryInfo DownloadDirectory { get; set; }
        FileInfo ExecutionFile { get; }
        bool IsDownloading { get; }
        bool IsCompleted { get; }
        bool IsSuccess { get; }
        bool IsCancelled { get; }
        bool IsFault { get; }
        /// <summary>
        /// The exception is exposed beside the IsFault flag, so callers can read the reason for a
        /// failure.
        /// </summary>
        Exception Error { get; }
        bool IsBackground { get; set; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        long Speed { get; }
        TimeSpan EstimatedRemainingTime { get; }

        Task Start();

        void Cancel();

        event EventHandler<InstallerDownloadProgressChangedEventArgs> DownloadProgressChanged;

        event EventHandler<AsyncCompletedEventArgs> DownloadCompleted;
    }
}
