/*
 * Downloads a package's files with checksum verification and tracks the task's state.
 * DownloadFileAsync asks the web service for a file's URI, hash and hash algorithm. If a local
 * file already exists with a matching checksum, it is reused; otherwise the file is downloaded to
 * a temporary name, checked, and moved into place. Failures become Error, IsFault and IsCancelled
 * state plus a call to OnDownloadFileCompleted. Derived classes implement Start and the path
 * members, and finish through OnDownloadCompleted, which raises DownloadCompleted on the
 * dispatcher and shows a notification.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace PelreLin.EvlaRia.Hub
{
  using Logger = PelreLin.EvlaRia.Logger.LogService;

  public abstract class DownloadTask : IDownloadTask, IDisposable
  {
    /// <summary>
    /// A file being downloaded carries this suffix and gets its final name only after its checksum
    /// passes, so a partial download never sits at the final path.
    /// </summary>
    protected static readonly string TempFileNameExtension = ".download";

    /// <summary>
    /// Dispose sets this to null, and Cancel uses that to choose between cancelling the client and
    /// reporting cancellation itself.
    /// </summary>
    protected DownloadClient client;
    protected bool disposedValue = false; // To detect redundant calls
    /// <summary>
    /// Together with lastEstimatedTime, this is the baseline for UpdateDownloadState. While
    /// lastEstimatedTime holds its default value, the first call divides by a span of many
    /// centuries, so the computed speed rounds to 0 and only the baseline is reset.
    /// </summary>
    protected long lastEstimatedReceivedBytes;
    protected DateTime lastEstimatedTime;
    protected readonly IServiceProvider sp;
    private Exception error;
    /// <summary>
    /// Kept apart from error so a fault can be flagged, for example on a checksum mismatch, without
    /// any exception.
    /// </summary>
    private bool isFault = false;

    protected DownloadTask(IPackage package, IServiceProvider sp)
    {
      Package = package;
      this.sp = sp;
      client = new DownloadClient();
      // Client progress goes to an empty virtual handler; derived classes override it to report
      // progress.
      client.DownloadProgressChanged += OnDownloadFileProgressChanged;
    }

    public abstract Task Start();

    /// <summary>
    /// With a live client, this only asks the client to cancel. After Dispose it reports
    /// cancellation once, guarded by IsCancelled, and then removes the download directory.
    /// </summary>
    public virtual void Cancel()
    {
      if (client != null)
        client.CancelAsync();
      else
      {
        if (!IsCancelled)
        {
          IsCancelled = true;
          OnDownloadCompleted(this, new AsyncCompletedEventArgs(null, true, null));
        }

        DeleteInstallationDirectory();
      }
    } 

    public IPackage Package { get; private set; }

    /// <summary>
    /// Reads DownloadDirectory, so that property must be set before DisplayName is used.
    /// </summary>
    public string DisplayName { get { return DownloadDirectory.Name; } }
    public DirectoryInfo DownloadDirectory { get; set; }
    public string Status { get; protected set; }
    public int Progress { get; protected set; }
    public bool IsDownloading { get; protected set; }
    public bool IsCompleted { get; set; }
    public bool IsCancelled { get; protected set; }
    public Exception Error
    {
      get { return error; }
      // Any assignment, even null, sets the fault flag.
      protected set
      {
        error = value;
        isFault = true;
      }
    }
    public bool IsBackground { get; set; }
    public int Id { get; set; }
    public DateTime StartTime { get; protected set; }
    public DateTime EndTime { get; protected set; }
    public long Speed { get; protected set; }
    public TimeSpan EstimatedRemainingTime { get; protected set; }
    public bool IsFault
    {
      // Setting this to false does not clear the fault while Error is non-null.
      get { return isFault || Error != null; }
      set { isFault = value; }
    }
    public bool IsSuccess { get { return IsCompleted && !isFault && !IsCancelled; } }
    public event EventHandler<InstallerDownloadProgressChangedEventArgs> DownloadProgressChanged;
    public event EventHandler<AsyncCompletedEventArgs> DownloadCompleted;

    /// <summary>
    /// The guard makes repeated calls no-ops. The client is cancelled before being disposed and
    /// then nulled, which switches Cancel to its clientless path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        client?.CancelAsync();
        client?.Dispose();
        client = null;
        disposedValue = true;
      }
    }

    ~DownloadTask()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns null when the service is not registered or is not a T.
    /// </summary>
    protected T GetService<T>() where T : class
    {
      return sp.GetService(typeof(T)) as T;
    }

    protected IHubSettings Settings { get => GetService<IHubSettings>(); }

    protected IPackageProvider PackageProvider { get => GetService<IPackageProvider>(); }

    protected INotificationService NotificationService { get => GetService<INotificationService>(); }

    protected ILogonService LogonService { get => GetService<ILogonService>(); }

    protected WebService WebService { get => GetService<WebService>(); }

    protected Dispatcher Dispatcher { get => GetService<Dispatcher>(); }

    protected ReleaseNotesProvider ReleaseNotesProvider => GetService<ReleaseNotesProvider>();

    /// <summary>
    /// Returns true when the file is in place with a valid checksum. Blank arguments return false
    /// without setting a fault or raising completion.
    /// </summary>
    protected async Task<bool> DownloadFileAsync(string packageId, string remoteFileName, string localFileName)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(packageId) || string.IsNullOrWhiteSpace(remoteFileName) ||
            string.IsNullOrWhiteSpace(localFileName))
        {
          return false;
        }

        FilePropertiesDto properties = await WebService.GetComponentFileProperties(packageId, remoteFileName, GetRequestOptions());
        if (properties == null)
        {
          Logger.Debug("DownloadFileAsync", $"Failed to get properties for component {packageId}");
          IsFault = true;
          return false;
        }
        FileInfo localFile = new FileInfo(localFileName);
        // A matching existing file is reported as 100% progress and completed, with no network
        // transfer. A mismatching file is deleted and downloaded again.
        if (localFile.Exists)
        {
          if (await ValidateChecksumAsync(properties, localFile.FullName))
          {
            OnDownloadFileProgressChanged(client, new InstallerDownloadProgressChangedEventArgs(100, null, localFile.Length, localFile.Length));
            OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(null, false, null));
            return true;
          }
          else
            localFile.Delete();
        }

        string tempFileName = localFileName + TempFileNameExtension;
        await client.DownloadFileTaskAsync(new Uri(properties.Uri), tempFileName);
        // A corrupt download is removed and flagged as a fault, but OnDownloadFileCompleted is not
        // called on this path.
        if (!await ValidateChecksumAsync(properties, tempFileName))
        {
          await Task.Run(() => File.Delete(tempFileName));
          IsFault = true;
          return false;
        }

        await Task.Run(() => File.Move(tempFileName, localFileName));
        OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(null, false, null));
        return true;
      }
      catch (WebException ex)
      {
        // Only a request-cancelled status counts as cancellation; any other web failure is a
        // fault.
        IsCancelled = ex.Status == WebExceptionStatus.RequestCanceled;
        Error = ex;
        Logger.Error(nameof(DownloadFileAsync), "WebException - " + ex);
        OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(ex, IsCancelled, null));
        return false;
      }
      catch (TaskCanceledException ex)
      {
        IsCancelled = ex.CancellationToken.IsCancellationRequested;
        Error = ex;
        Logger.Info(nameof(DownloadFileAsync), $"TaskCanceledException - {ex.Message}");
        OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(ex, IsCancelled, null));
        return false;
      }
      catch (UnauthorizedAccessException ex)
      {
        Error = ex;
        var downloadDirectory = new FileInfo(localFileName).DirectoryName;
        // The original exception is replaced with a PathUnauthorizedException whose message names
        // the directory, so that OnDownloadCompleted can add that message to its notification.
        var unAuthorizedError = string.Format(Assets.Resource.DownloadPathUnauthorizedErrMsg, downloadDirectory ?? "");

        OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(new PathUnauthorizedException(unAuthorizedError), false, null));
        Logger.Error(nameof(DownloadFileAsync), "UnauthorizedAccessException - " + ex);
        return false;
      }
      catch (Exception ex)
      {
        Error = ex;
        OnDownloadFileCompleted(client, new AsyncCompletedEventArgs(ex, false, null));
        Logger.Error(nameof(DownloadFileAsync), ex.ToString());
        return false;
      }
    }

    protected async Task<bool> ValidateChecksumAsync(FilePropertiesDto properties, string filePath)
    {
      // Runs on the thread pool so that hashing a large file does not block the caller.
      return await Task.Run(() =>
      {
        if (properties == null || !File.Exists(filePath))
        {
          Logger.Debug(nameof(ValidateChecksumAsync), $"Check File : {filePath}");
          return false;
        }

        using (HashAlgorithm algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(properties.HashArgorithm))
        using (FileStream fsStream = File.OpenRead(filePath))
        {
          // The digest is Base64-encoded and compared case-insensitively with properties.Hash.
          string hash = Convert.ToBase64String(algorithm.ComputeHash(fsStream));
          bool checksumMatch = string.Equals(hash, properties.Hash, StringComparison.OrdinalIgnoreCase);
          if (!checksumMatch)
            Logger.Debug(nameof(ValidateChecksumAsync), $"{properties.Uri}:{properties.Hash}.{filePath}:{hash}");

          return checksumMatch;
        }
      });
    }

    #region Download Events

    protected virtual void OnDownloadFileProgressChanged(object sender, InstallerDownloadProgressChangedEventArgs e)
    {
    }

    protected virtual void OnDownloadProgressChanged(object sender, InstallerDownloadProgressChangedEventArgs e)
    {
      Dispatcher.Invoke(() =>
      {
        DownloadProgressChanged?.Invoke(this, e);
      });
    }

    /// <summary>
    /// Merges a result into the task's state. A fault is only ever set here, never cleared. A
    /// second cancelled result that arrives after IsCancelled is already true disposes the client.
    /// </summary>
    protected virtual void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      if (e != null)
      {
        if (!IsFault)
          IsFault = e.Error != null;

        if (!IsCancelled)
          IsCancelled = e.Cancelled;
        else
          Dispose();
      }
    }

    /// <summary>
    /// The IsCompleted guard limits this to one run per task. The state changes and the event run
    /// on the dispatcher, and the directory is deleted when the task was cancelled.
    /// </summary>
    protected virtual void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
      if (IsCompleted)
        return;

      try
      {
        Dispatcher.Invoke(() =>
        {
          IsCompleted = true;
          IsDownloading = false;
          IsCancelled = e.Cancelled;
          if (!IsFault)
            IsFault = e.Error != null || Error != null;
          DeleteInstallationDirectory(IsCancelled);
          DownloadCompleted?.Invoke(this, e);
        });

        // Without a notification service, completion is still signalled but no balloon is shown.
        if (NotificationService == null)
          return;

        if (IsSuccess)
          NotificationService.ShowBalloonTip(string.Format(Assets.Resource.DownloadCompleteBalloonTip, Package.GetPackageName()));
        else if (IsFault && !IsCancelled)
        {
          // Only an unauthorized-path error adds its message to the notification; other errors
          // show the generic text.
          if (e.Error is PathUnauthorizedException)
          {
            string notifyText = string.Format(Assets.Resource.DownloadErrorBalloonTip, Package.GetPackageName()) +
               Environment.NewLine + e.Error.Message;
            NotificationService.ShowBalloonError(notifyText);
          }
          else
          {
            string notifyText = string.Format(Assets.Resource.DownloadErrorBalloonTip, Package.GetPackageName());
            NotificationService.ShowBalloonError(notifyText);

          }
        }
      }
      catch (Exception ex)
      {
        Logger.Error("DownloadTask.OnDownloadCompleted", ex.Message);
      }
    }

    /// <summary>
    /// A null exception is ignored. The current IsCancelled value is passed on unchanged.
    /// </summary>
    protected virtual void OnDownloadError(Exception ex)
    {
      if (ex == null)
        return;

      Error = ex;
      OnDownloadCompleted(this, new AsyncCompletedEventArgs(ex, IsCancelled, null));
    }

    /// <summary>
    /// Recomputes the figures at most once per second. Example: 5,000,000 bytes received against a
    /// baseline of 3,000,000 over 2 s gives 1,000,000 B/s. With a total of 10,000,000, that leaves
    /// 5 s remaining. A zero speed keeps the previous Speed and estimate.
    /// </summary>
    protected void UpdateDownloadState(long total, long received)
    {
      TimeSpan estimatedPeriod = DateTime.UtcNow - lastEstimatedTime;
      if (estimatedPeriod.TotalSeconds > 1)
      {
        long estimatedSpeed = (long)((received - lastEstimatedReceivedBytes) / estimatedPeriod.TotalSeconds);

        lastEstimatedTime = DateTime.UtcNow;
        lastEstimatedReceivedBytes = received;

        if (estimatedSpeed != 0)
        {
          Speed = estimatedSpeed;
          EstimatedRemainingTime = TimeSpan.FromSeconds((total - received) / (double)Speed);
        }
      }
    }

    #endregion

    protected abstract string GetDownloadInstallationPath(IPackage package);

    protected void DeleteInstallationDirectory(bool delete)
    {
      if (delete)
      {
        DeleteInstallationDirectory();
      }
    }

    protected void DeleteInstallationDirectory()
    {
      // Deletes recursively, including any downloaded files.
      if (DownloadDirectory != null && Directory.Exists(DownloadDirectory.FullName))
        DownloadDirectory.Delete(true);
    }
    protected RequestOptions GetRequestOptions()
    {
      // The region comes from the settings as an invariant-culture string, so IHubSettings must be
      // registered.
      return new RequestOptions
      {
        Region = Settings.GetServerRegion().ToString(CultureInfo.InvariantCulture)
      };
    }
    public abstract FileInfo ExecutionFile { get; }
  }
}
