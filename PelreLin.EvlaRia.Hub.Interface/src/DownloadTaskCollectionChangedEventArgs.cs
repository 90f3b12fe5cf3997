/*
 * Describes one add or remove change to the download tasks, the argument type of
 * IDownloadManager.DownloadingTasksChanged.
 */
using System;
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Hub.Interface
{
  public class DownloadTaskCollectionChangedEventArgs : EventArgs
  {
    public DownloadTaskCollectionChangedEventArgs(DownloadTaskChangedAction action)
    {
      this.Action = action;
      // The list starts empty and is never null; because the constructor takes no tasks, whoever
      // raises the event must fill it afterwards.
      this.ChangedTasks = new List<IDownloadTask>();
    }

    public DownloadTaskChangedAction Action { get; }

    public IList<IDownloadTask> ChangedTasks { get; }
  }
}
