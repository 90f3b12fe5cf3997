/*
 * Talks to an installer web API at one base URL. When no URL is given, it probes every listed
 * endpoint in parallel and keeps the first one that passes both a health check and a product
 * query. Once the base URL is set, each query builds its address from ApiUrl and goes through the
 * inherited Get, GetData or PostDataAsync helpers, most of which turn failures into null or empty
 * results. DownloadManifest downloads the manifest archive to a temporary file, checks its hash
 * against the server's file properties, and only then moves it to the requested name. DetectHealth
 * clears an automatically chosen base URL once it stops answering, so the next call probes again.
 */
using System;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Utility;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Net.Http;
using System.Net;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Web.Model;
using System.Security.Cryptography;
using PelreLin.EvlaRia.Utility.Interface;
using Newtonsoft.Json;
using System.IO;

namespace PelreLin.EvlaRia.Web
{
    public class AzureService : WebService
    {
        /// <summary>
        /// True only when the service was built without a URL. In that case DetectHealth may drop a
        /// failing base URL and let CheckAvailableEndpoint choose again, while a URL passed to the
        /// constructor stays fixed.
        /// </summary>
        private readonly bool isAutoConfigUrl;

        public AzureService() : this(string.Empty)
        { }

        public AzureService(string url) : base(url)
        {
            // Null, empty and whitespace all count as no URL, which matches the IsNullOrWhiteSpace
            // checks on BaseUrl elsewhere.
            if (string.IsNullOrWhiteSpace(url))
            {
                isAutoConfigUrl = true;
            }
        }

        public override IList<string> GetAvailableEndpoints()
        {
            var endpoints = new List<string>();

            // This order is the order in which the probes start, not the order of preference:
            // CheckAvailableEndpoint keeps whichever probe succeeds first.
            endpoints.AddRange(new[] { "https://api-cn.example/" });
            endpoints.AddRange(new[] { "https://api-global.example/" });

            return endpoints;
        }

        public override async Task CheckAvailableEndpoint()
        {
            // The url has been specified.
            if (!string.IsNullOrWhiteSpace(BaseUrl))
            {
                return;
            }
            var endpoints = GetAvailableEndpoints();
            var tasks = new List<Task<bool>>();
            var success = false;
            foreach (var endpoint in endpoints)
            {
                // Each endpoint gets its own task. It first checks the health text, then runs a
                // real product query through Get, so an endpoint that reports healthy but whose
                // data query fails is still rejected.
                var task = Task.Run(async () =>
                {
                    if (!await DetectHealth(endpoint))
                    {
                        // A failing probe reports false only after 5 seconds, so when every
                        // endpoint fails, CheckAvailableEndpoint returns no sooner than that.
                        await Task.Delay(5000);
                        LogService.Info("Detect Endpoint Error", $"Endpoint {endpoint} can not reach.");
                        return false;
                    }
                    // The empty userId asks for the product list without a user, the same request
                    // QueryAllProducts sends for an empty token.
                    var result = await Get(new Uri($"{endpoint}api/v1/installer/component/products?userId="));
                    if (result != null && result.IsSuccess())
                    {
                        // Only the first successful probe sets baseUrl; later successful probes
                        // still return true but leave it alone.
                        if (!success)
                        {
                            success = true;
                            baseUrl = endpoint;
                            LogService.Info("Check API Endpoint", $"API endpoint is: {endpoint}");
                        }
                        return true;
                    }
                    LogService.Info("Detect Endpoint Error", $"Endpoint {endpoint} data service is wrong.");
                    await Task.Delay(5000);
                    return false;
                });
                tasks.Add(task);
            }
            // Waits for the first probe that succeeds, or for all of them to fail; probes still
            // running after a success keep running but no longer set BaseUrl.
            while (tasks.Count > 0)
            {
                var done = await Task.WhenAny(tasks);
                // Awaiting the finished task yields its bool. A false result is removed so WhenAny
                // waits on the rest; if every probe returns false the loop ends and BaseUrl stays
                // empty.
                if (await done)
                {
                    return;
                }
                tasks.Remove(done);
            }
        }

        /// <summary>
        /// Ensures a base URL exists first, then checks that URL's health route. Example: with no
        /// URL at start, probing picks an endpoint; if that endpoint later fails its health check,
        /// baseUrl is reset to empty so the next call probes again. A URL given to the constructor
        /// is never reset, and the method just returns false.
        /// </summary>
        public override async Task<bool> DetectHealth()
        {
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                await CheckAvailableEndpoint();
            }
            if (!string.IsNullOrWhiteSpace(BaseUrl))
            {
                var result = await DetectHealth(BaseUrl);
                if (result)
                {
                    return result;
                }
            }
            if (isAutoConfigUrl)
            {
                baseUrl = string.Empty;
            }
            return false;
        }

        /// <summary>
        /// When the request fails or the result code is not Success, the empty list is returned. If
        /// no base URL is set, ApiUrl is relative, the Uri constructor throws, and the catch also
        /// returns the empty list.
        /// </summary>
        public override async Task<IList<PackageDto>> QueryAllProducts(string accessToken)
        {
            var packages = new List<PackageDto>();
            try
            {
                // The token is appended without URL encoding, so it must already be valid in a
                // query string.
                var uri = string.IsNullOrEmpty(accessToken)
                    ? new Uri(ApiUrl + "component/products?userId=")
                    : new Uri(ApiUrl + "component/products?userId=" + accessToken);

                var response = await Get(uri);
                if (response != null && response.IsSuccess())
                {
                    packages = response.Deserialize<List<PackageDto>>();
                }
                return packages;
            }
            catch
            {
                return packages;
            }
        }

        /// <summary>
        /// Same flow as QueryAllProducts against the references route, yielding component records
        /// instead of packages.
        /// </summary>
        public override async Task<IList<ComponentDto>> QueryAllReferences(string accessToken)
        {
            var packages = new List<ComponentDto>();
            try
            {
                var uri = string.IsNullOrEmpty(accessToken)
                    ? new Uri(ApiUrl + "component/references?userId=")
                    : new Uri(ApiUrl + "component/references?userId=" + accessToken);

                var response = await Get(uri);
                if (response != null && response.IsSuccess())
                {
                    packages = response.Deserialize<List<ComponentDto>>();
                }
                return packages;
            }
            catch
            {
                return packages;
            }
        }

        /// <summary>
        /// Both arguments are URL-encoded before going into the query, and the options string,
        /// already encoded by RequestOptions, is appended only when non-empty. Example: packageId
        /// "a b", name Manifest.zip and Region "cn" give
        /// componentId=a+b&amp;name=Manifest.zip&amp;Region=cn. GetData returns null on a failed
        /// request or a non-success code.
        /// </summary>
        public override async Task<FilePropertiesDto> GetComponentFileProperties(string packageId, string componentFileName, RequestOptions options)
        {
            var encodePackageId = HttpUtility.UrlEncode(packageId);
            var encodeComponentFileName = HttpUtility.UrlEncode(componentFileName);
            var optionString = options?.GetUrlQueryString();

            var query = $"componentId={encodePackageId}&name={encodeComponentFileName}";
            if (!string.IsNullOrWhiteSpace(optionString))
            {
                query += $"&{optionString}";
            }

            var api = ApiUrl + "storage/properties?" + query;
            return await GetData<FilePropertiesDto>(new Uri(api));
        }

        /// <summary>
        /// A file already at fileName is returned as it is, with no hash check. Otherwise the
        /// properties of Manifest.zip for the package supply the download URI and expected hash.
        /// The download goes to fileName plus .download, and the file is moved into place only if
        /// the hash matches.
        /// </summary>
        public override async Task<DownloadFileResult> DownloadManifest(string packageId, string fileName, RequestOptions options)
        {
            if (System.IO.File.Exists(fileName))
            {
                return new DownloadFileResult(new FileInfo(fileName));
            }
            var properties = await GetComponentFileProperties(packageId, ManifestFileName, options);
            if (properties == null || properties.Uri == null)
            {
                var error = "Get Properties Error";
                LogService.Error(nameof(DownloadManifest), error);
                return new DownloadFileResult(false, error);
            }
            // WebClient progress is forwarded through OnDownloadProgressChanged to this service's
            // DownloadProgressChanged event.
            var client = new WebClient();
            var tempFileName = fileName + DownloadTempSuffix;
            AsyncCompletedEventArgs args = null;
            try
            {
                client.DownloadProgressChanged += OnDownloadProgressChanged;
                client.DownloadFileCompleted += (object o, AsyncCompletedEventArgs e) => { args = e; };
                await client.DownloadFileTaskAsync(properties.Uri, tempFileName);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
                return new DownloadFileResult(false, ex.Message);
            }
            finally
            {
                client.Dispose();
                client = null;
            }
            // The algorithm name comes from the server with the file properties. Both the
            // algorithm and the stream are disposed before the temp file is moved or deleted
            // below, so the file is no longer held open.
            using (HashAlgorithm algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(properties.HashArgorithm))
            using (FileStream stream = System.IO.File.Open(tempFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var actualHash = algorithm.ComputeHash(stream);
                // The expected Hash is the Base64 text of the raw digest bytes.
                var actualHashString = Convert.ToBase64String(actualHash);
                if (!string.Equals(actualHashString, properties.Hash, StringComparison.OrdinalIgnoreCase))
                {
                    System.IO.File.Delete(tempFileName);
                    return new DownloadFileResult(false, "Validate checksum error");
                }
            }
            // If a file appeared at fileName in the meantime, that file is kept and the temp copy
            // is deleted, because File.Move throws when the target exists.
            await Task.Run(() =>
            {
                if (!System.IO.File.Exists(fileName))
                {
                    System.IO.File.Move(tempFileName, fileName);
                }
                else
                {
                    System.IO.File.Delete(tempFileName);
                }
            });
            return new DownloadFileResult(new FileInfo(fileName));
        }

        /// <summary>
        /// packageId goes into the path without encoding. GetData returns null for a failed request
        /// or a non-success code.
        /// </summary>
        public override async Task<ComponentDto> GetComponentInfo(string packageId, RequestOptions options)
        {
            var query = options?.GetUrlQueryString();
            var api = string.IsNullOrWhiteSpace(query)
                ? $"{ApiUrl}component/{packageId}"
                : $"{ApiUrl}component/{packageId}?{query}";
            return await GetData<ComponentDto>(new Uri(api));
        }

        /// <summary>
        /// Posts the record as JSON: a null userId becomes Guid.Empty, and Time is local time.
        /// Newtonsoft writes RecordAction as its number, for example Install as 2. PostDataAsync
        /// only logs failures.
        /// </summary>
        public override async Task AddRecordAsync(string packageId, Guid? userId, RecordAction recordAction)
        {
            var api = ApiUrl + "Record";

            var postData = new
            {
                PackageId = packageId,
                Action = recordAction,
                UserId = userId ?? Guid.Empty,
                Time = DateTime.Now
            };

            await PostDataAsync(new Uri(api), postData);
        }

        public override async Task AddAppModelAsync(object appModel)
        {
            var api = ApiUrl + "Record/appmodel";

            await PostDataAsync(new Uri(api), appModel);
        }

        /// <summary>
        /// True only for HTTP 200. Unlike the list queries, errors from building the Uri or sending
        /// the request propagate, because GetResponseOKStatusAsync has no catch.
        /// </summary>
        public override async Task<bool> CheckIfOfficialProductAsync(string productName, string productVersion)
        {
            var api = new Uri($"{ApiUrl}Component/product/{productName}/{productVersion}");
            return await GetResponseOKStatusAsync(api);
        }

        /// <summary>
        /// Reads the HTTP status and parses the body directly as FilePropertiesDto, not through a
        /// WebResult envelope. A null or empty name or null options gives null, as does any status
        /// other than 200; network errors are not caught.
        /// </summary>
        public override async Task<FilePropertiesDto> GetFaqFileProperties(string faqFileName, RequestOptions options)
        {
            if(string.IsNullOrEmpty(faqFileName) || options == null)
            {
                return null;
            }

            var api = $"{ApiUrl}Faq/properties?fileName={faqFileName}&region={options.Region}";
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(new Uri(api));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<FilePropertiesDto>(await response.Content.ReadAsStringAsync());
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the raw body text for status 200, and null for any other status or an empty
        /// language.
        /// </summary>
        public override async Task<string> GetFaqMenus(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }

            var api = $"{ApiUrl}Faq/menus?language={language}";
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(new Uri(api));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }

            return null;
        }

        /// <summary>
        /// Paths are appended directly, so baseUrl must end with a slash. With an empty baseUrl the
        /// result is a relative path, and new Uri on it throws.
        /// </summary>
        private string ApiUrl
        {
            get
            {
                return $"{baseUrl}api/v1/installer/";
            }
        }        
    }
}
