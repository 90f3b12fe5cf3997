/*
 * Carries a download progress value as a double, the argument type of
 * IDownloadManager2.DownloadProgressChanged.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(double downloadProgress)
        {
            DownloadProgress = downloadProgress;
        }

        /// <summary>
        /// Unlike the other argument types here, this value has a public setter, so handlers can
        /// overwrite it.
        /// </summary>
        public double DownloadProgress { get; set; }
    }
}
