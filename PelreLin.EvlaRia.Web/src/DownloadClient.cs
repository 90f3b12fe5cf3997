using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Web
{
    /// <summary>
    /// Downloads one file into a temp path, resuming from whatever that file already holds and
    /// retrying on network faults until the retry budget is spent.
    /// </summary>
    public class DownloadClient : IDisposable
    {
        /// <summary>
        /// One token source for the client's whole life, so a cancel also stops any pending retry
        /// delay.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private string downloadTempFileName;
        private HttpWebRequest webRequest;
        /// <summary>
        /// Never reset, so the budget of retries is shared by every download made through this
        /// instance.
        /// </summary>
        private int currentRetryCount;
        private const int MAX_RETRY_COUNT = 10;

        public bool IsBusy { get; set; }

        public event EventHandler<InstallerDownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// Aborting the request makes a blocked read fail with RequestCanceled, which the catch
        /// reports as completed and rethrows instead of retrying.
        /// </summary>
        public async Task CancelAsync()
        {
            cts.Cancel();
            webRequest?.Abort();
            await Task.CompletedTask;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both steps run whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // cancel request if it is in progress
            webRequest?.Abort();
            // dispose CancellationTokenSource object
            cts.Dispose();   
        }

        public async Task DownloadFileTaskAsync(Uri uri, string tempFileName)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Runs before any work, so a retry past the limit throws TimeoutException,
                    // which the general catch reports through DownloadFileCompleted.
                    CheckDownloadTimeout();

                    IsBusy = true;

                    // Used both for getting the response and for each read, so a stalled read
                    // fails after 10 seconds rather than hanging.
                    var timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
                    downloadTempFileName = tempFileName;

                    using (var fileStream = GetFileStream(tempFileName))
                    {
                        // Bytes already on disk from an earlier attempt; requesting the range from
                        // here resumes instead of starting over.
                        var rangePosition = fileStream.Length;

                        webRequest = (HttpWebRequest)WebRequest.Create(uri);
                        webRequest.Timeout = timeout;
                        webRequest.AddRange(rangePosition);

                        var response = await webRequest.GetResponseAsync();
                        // A server that ignores the range answers 200 with the whole file, which
                        // then replaces the partial bytes instead of following them.
                        if (((HttpWebResponse)response).StatusCode != HttpStatusCode.PartialContent)
                        {
                            fileStream.SetLength(0);
                            rangePosition = 0;
                        }
                        // ContentLength counts only the remaining range, so the bytes already held
                        // are added back to get the full size. Example: 3000 on disk plus 7000
                        // remaining gives 10000. With no length given (-1) the total stays unknown
                        // (-1).
                        var totalBytesToReceive = response.ContentLength < 0 ? -1 : response.ContentLength + rangePosition;

                        using (var stream = response.GetResponseStream())
                        {
                            stream.ReadTimeout = timeout;

                            var buffer = new byte[4096];
                            var length = stream.Read(buffer, 0, buffer.Length);

                            while (length > 0)
                            {
                                fileStream.Write(buffer, 0, length);
                                length = stream.Read(buffer, 0, buffer.Length);

                                var fileLength = fileStream.Length;
                                // Uses the file length so resumed bytes count. Example: 4000 of
                                // 10000 gives 40; an unknown total gives 0.
                                var percent = totalBytesToReceive < 0 ? 0 : (int)(100 * fileLength / totalBytesToReceive);
                                DownloadProgressChanged?.Invoke(this, new InstallerDownloadProgressChangedEventArgs(percent, null, fileStream.Length, totalBytesToReceive));
                            }
                        }

                        OnDownloadFileCompleted(null);
                    }
                }
                catch (WebException ex)
                {
                    LogService.Error("DownloadFileTaskAsync", ex);

                    // A cancel must not be retried, nor a range past the end of the file; every
                    // other WebException goes to the retry path.
                    if (ex.Status == WebExceptionStatus.RequestCanceled)
                    {
                        OnDownloadFileCompleted(ex);
                        throw;
                    }
                    // The range starts at the end of the file: it already holds the whole download,
                    // which the caller's checksum then checks.
                    if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        OnDownloadFileCompleted(null);
                        return;
                    }
                    // The retry runs inside this catch and awaits the whole new attempt, so the
                    // caller's task ends only when the last attempt does.
                    await RetryDownloadFileAsync(uri, tempFileName);
                }
                catch (IOException ex) when (ex.InnerException != null)
                {
                    LogService.Error("DownloadFileTaskAsync", ex);

                    if (ex.InnerException is System.Net.Sockets.SocketException)
                    {
                        await RetryDownloadFileAsync(uri, tempFileName);
                        return;
                    }
                    if (ex.InnerException is System.ComponentModel.Win32Exception win32Exception)
                    {
                        LogService.Debug("DownloadFileTaskAsync", $"Win32Exception : {win32Exception}. ErrorCode : {win32Exception.ErrorCode}");
                        await RetryDownloadFileAsync(uri, tempFileName);
                        return;
                    }
                    // Rethrowing from here does not reach the general catch below, so no completed
                    // event is raised for this case.
                    throw;
                }
                catch (Exception ex)
                {
                    LogService.Error("DownloadFileTaskAsync", ex);

                    OnDownloadFileCompleted(ex);
                    throw;
                }
                finally
                {
                    // Also runs after a nested retry, which has already set and cleared the flag
                    // itself.
                    IsBusy = false;
                }
            }, cts.Token);
        }

        private void CheckDownloadTimeout()
        {
            // Allows MAX_RETRY_COUNT + 1 retries before giving up, since the check is strictly
            // greater.
            if (currentRetryCount > MAX_RETRY_COUNT)
            {
                throw new TimeoutException();
            }
        }

        private async Task RetryDownloadFileAsync(Uri uri, string tempFileName)
        {
            currentRetryCount++;
            // Throws TaskCanceledException if cancelled during the wait, which ends the retry
            // chain.
            await Task.Delay(TimeSpan.FromSeconds(5), cts.Token);
            await DownloadFileTaskAsync(uri, tempFileName);
        }

        private void OnDownloadFileCompleted(Exception ex)
        {
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(ex, cts.IsCancellationRequested, downloadTempFileName));
        }

        private FileStream GetFileStream(string tempFileName)
        {
            // Opened at its end, so the partial data stays for the range request (not Append mode,
            // which could not truncate it for a whole-file answer); a new file starts from zero.
            var stream = new FileStream(tempFileName, FileMode.OpenOrCreate, FileAccess.Write);
            stream.Seek(0, SeekOrigin.End);
            return stream;
        }
    }   

    /// <summary>
    /// Progress args that carry byte counts including any part resumed from disk.
    /// </summary>
    public class InstallerDownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        private readonly long bytesReceived;
        private readonly long totalBytesToReceive;

        public long BytesReceived { get { return bytesReceived; } }
        public long TotalBytesToReceive { get { return totalBytesToReceive; } }

        public InstallerDownloadProgressChangedEventArgs(int progressPercentage, object userToken,
            long bytesReceived, long totalBytesToReceive)
            : base(progressPercentage, userToken)
        {
            this.bytesReceived = bytesReceived;
            this.totalBytesToReceive = totalBytesToReceive;
        }
    }
}
