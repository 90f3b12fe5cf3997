/*
 * Event argument carrying one download task, whose reference is fixed at construction.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
  public class DownloadTaskChangedEventArgs : EventArgs
  {
    public DownloadTaskChangedEventArgs(IDownloadTask task)
    {
      this.Task = task;
    }

    public IDownloadTask Task { get; }
  }
}
