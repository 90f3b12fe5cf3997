/*
 * Base class for the installer API clients: derived services supply endpoint choice and the API
 * queries, while this class holds the shared base URL and the HTTP helpers they call. Get reads a
 * JSON WebResult envelope and returns null on failure, GetData unwraps it into a typed object, and
 * PostDataAsync sends JSON and only logs errors. DownloadFile and DownloadManifest write to a
 * .download temp file and forward WebClient progress through this class's events.
 */
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Web
{
    public abstract class WebService
    {
        /// <summary>
        /// Name of the manifest archive that DownloadManifest requests from storage.
        /// </summary>
        protected static readonly string ManifestFileName = "Manifest.zip";
        /// <summary>
        /// Added to the target name while a download runs, so a partial file never sits under the
        /// final name.
        /// </summary>
        protected static readonly string DownloadTempSuffix = ".download";
        /// <summary>
        /// Protected so a derived class can set it after probing; BaseUrl exposes it read-only. It
        /// must end with a slash, because paths are appended directly.
        /// </summary>
        protected string baseUrl;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadCompleted;

        public abstract IList<string> GetAvailableEndpoints();

        public abstract Task CheckAvailableEndpoint();

        public abstract Task<bool> DetectHealth();

        public abstract Task<IList<PackageDto>> QueryAllProducts(string accessToken);

        public abstract Task<IList<ComponentDto>> QueryAllReferences(string accessToken);

        public abstract Task<FilePropertiesDto> GetComponentFileProperties(string packageId, string componentFileName, RequestOptions options);

        public abstract Task<FilePropertiesDto> GetFaqFileProperties(string faqFileName, RequestOptions options);

        public abstract Task<string> GetFaqMenus(string language);

        public abstract Task<DownloadFileResult> DownloadManifest(string packageId, string fileName, RequestOptions options);

        public abstract Task<ComponentDto> GetComponentInfo(string packageId, RequestOptions options);

        public abstract Task AddRecordAsync(string packageId, Guid? userId, RecordAction recordAction);

        public abstract Task AddAppModelAsync(object appModel);

        public abstract Task<bool> CheckIfOfficialProductAsync(string productName, string productVersion);

        protected WebService(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public string BaseUrl
        {
            get
            {
                return baseUrl;
            }
        }

        /// <summary>
        /// Unlike DownloadManifest, no hash is checked and an existing file is replaced: it is
        /// deleted before the temp file is moved in. Any failure, including the move, becomes a
        /// failed DownloadFileResult carrying the exception message.
        /// </summary>
        public virtual async Task<DownloadFileResult> DownloadFile(Uri uri, string fileName, RequestOptions options = null)
        {
            var client = new WebClient();
            try
            {
                var tempFileName = fileName + DownloadTempSuffix;
                client.DownloadProgressChanged += OnDownloadProgressChanged;
                client.DownloadFileCompleted += OnDownloadCompleted;

                await client.DownloadFileTaskAsync(uri, tempFileName);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                File.Move(tempFileName, fileName);
                return new DownloadFileResult(new FileInfo(fileName));
            }
            catch (Exception ex)
            {
                return new DownloadFileResult(false, ex.Message);
            }
            finally
            {
                client.DownloadProgressChanged -= OnDownloadProgressChanged;
                client.DownloadFileCompleted -= OnDownloadCompleted;
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// Any failure, including a non-success HTTP status (which GetStringAsync turns into an
        /// exception), is logged and returns null. Callers therefore check for null before calling
        /// IsSuccess.
        /// </summary>
        public async Task<WebResult> Get(Uri uri)
        {
            var httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetStringAsync(uri);
                return JsonConvert.DeserializeObject<WebResult>(response);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
                return null;
            }
            finally
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// Returns the raw body, or null on any error. The path is built from baseUrl directly
        /// rather than through a derived ApiUrl.
        /// </summary>
        public async Task<string> GetManifestDataAsync()
        {
            var httpClient = new HttpClient();
            try
            {
                var api = baseUrl + "api/v1/installer/Component/component/manifest/data/all";
                return await httpClient.GetStringAsync(new Uri(api));
            }
            catch
            {
                return null;
            }
            finally
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// True only for HTTP 200. Exceptions from the request reach the caller, and the client is
        /// disposed either way.
        /// </summary>
        protected async Task<bool> GetResponseOKStatusAsync(Uri uri)
        {
            var httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetAsync(uri);
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                return false;
            }
            finally
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// Null covers three cases: the request failed, Code was not Success, or Data was missing
        /// or did not deserialize into T.
        /// </summary>
        public async Task<T> GetData<T>(Uri uri) where T : class
        {
            try
            {
                var response = await Get(uri);
                if (response != null && response.IsSuccess())
                {
                    return response.Deserialize<T>();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The response status is only written to the debug log along with the posted JSON.
        /// Exceptions are logged, not thrown, so callers never learn that a post failed.
        /// </summary>
        public async Task PostDataAsync<T>(Uri uri, T data)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var postData = JsonConvert.SerializeObject(data);
                    using (var content = new StringContent(postData, Encoding.UTF8, "application/json"))
                    {
                        var response = await httpClient.PostAsync(uri, content);
                        LogService.Debug(nameof(PostDataAsync), $"StatusCode : {response.StatusCode}." + $"PostData : {postData}");
                    }
                }
            }
            catch(Exception ex)
            {
                LogService.Error(nameof(PostDataAsync), ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Re-raises the WebClient event with this service as sender.
        /// </summary>
        protected void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        protected void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// An endpoint counts as healthy only when a GET of url plus health returns the text
        /// Healthy, ignoring case, so url must end with a slash. Any error, including a non-success
        /// status, gives false.
        /// </summary>
        protected async Task<bool> DetectHealth(string url)
        {
            var httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetStringAsync(url + "health");
                return string.Equals(response, "Healthy", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
            finally
            {
                httpClient.Dispose();
            }
        }
    }
}
