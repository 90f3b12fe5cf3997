/*
 * Keeps the hub's product catalog, its list of installed products and its list of available
 * updates, and rebuilds all three in one Synchronize run. A lock and a two-second throttle let
 * only one run start at a time. Online runs fetch the catalog from the web service and store it in
 * the local database, then work out installed state from package detection rules, database records
 * and Windows Installer upgrade codes. Offline runs reuse the stored catalog and skip every web
 * check. Installed programs that the service does not confirm as official are recorded as
 * unofficial and get no update offers. A one-minute timer checks the user's auto-update schedule,
 * refreshes manifest archives when the server's manifest hash changes, and sends a legacy-products
 * event.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Win32;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Products, InstalledProducts and AvailableProductUpdates are created once in the constructor
    /// and are later cleared and refilled in place, so callers holding one of these lists see each
    /// run's result in it.
    /// </summary>
    public class ProductManager : IProductManager
    {
        /// <summary>
        /// Both locks are static, so every ProductManager instance shares them, even though the
        /// flags they guard belong to each instance.
        /// </summary>
        private static readonly object syncLockObj = new object();
        private static readonly object loadLockObj = new object();
        private readonly ServiceProvider serviceProvider;
        private readonly ConcurrentDictionary<string, FileInfo> pendingUpdateManifests;
        /// <summary>
        /// Windows Installer programs found through catalog upgrade codes during the current run;
        /// the official or unofficial checks walk this list.
        /// </summary>
        private readonly IList<IInstalledProgram> installedPrograms;
        private bool isSynchronizing;
        /// <summary>
        /// Stays false until the first online run finishes, whether or not it succeeded; until
        /// then, online runs also sync manifests first.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Set for the length of SyncManifestsAsync so that a call arriving while it is running
        /// returns at once.
        /// </summary>
        private bool isSyncingManifests;
        /// <summary>
        /// Starts at MinValue so that the first Synchronize call always passes the throttle.
        /// </summary>
        private DateTime lastSyncTime = DateTime.MinValue;
        /// <summary>
        /// Timer period in milliseconds, so the timer fires once a minute.
        /// </summary>
        private readonly double syncTimerInterval = 60000;
        /// <summary>
        /// Throttle window, in seconds, measured from the last SynchronizeCompleted.
        /// </summary>
        private readonly int minSyncTime = 2;
        private readonly int WEEKLY_DAYS = 7;

        /// <summary>
        /// Progress is split between the catalog download (up to 50) and the installed-state steps
        /// (the remaining 50, reported in thirds).
        /// </summary>
        private readonly int UpdatePackagesProportion = 50;
        private readonly int UpdateInstalledProportion = 50;

        /// <summary>
        /// Starts the sync timer straight away, so the first tick comes one interval after
        /// construction.
        /// </summary>
        public ProductManager(ServiceProvider sp)
        {
            serviceProvider = sp;
            Products = new List<IProduct>();
            installedPrograms = new List<IInstalledProgram>();
            InstalledProducts = new List<IInstalledProduct>();
            AvailableProductUpdates = new List<IUpdateProduct>();
            pendingUpdateManifests = new ConcurrentDictionary<string, FileInfo>();

            SetSyncTimer();
        }

        /// <summary>
        /// Each of these services is looked up from the service provider every time it is used, not
        /// stored in a field.
        /// </summary>
        private WebService WebService => serviceProvider.GetService<WebService>();

        private InstallationManager2 DbManager => serviceProvider.GetService<InstallationManager2>();

        private ILogonService LogonService => serviceProvider.GetService<ILogonService>();

        private IPackageProvider PackageProvider => serviceProvider.GetService<IPackageProvider>();

        private IHubEnvironment HubEnv => serviceProvider.GetService<IHubEnvironment>();

        private IHubSettings Settings => serviceProvider.GetService<IHubSettings>();

        private IDranoVelWebService StudioService => serviceProvider.GetService<IDranoVelWebService>();

        private IFAQManager FAQManager => serviceProvider.GetService<IFAQManager>();

        public event EventHandler<EventArgs> AllProductUpdatesChanged;

        public event EventHandler<EventArgs> AvailableUpdatesChanged;

        public event EventHandler<ProgressChangedEventArgs> SynchronizeProgressChanged;

        public event EventHandler<EventArgs> SynchronizeCompleted;

        public event EventHandler<EventArgs> InstallerAvailableChanged;

        /// <summary>
        /// Synchronize checks and sets the flag under the same lock, so only one caller starts.
        /// </summary>
        public bool IsSynchronizing
        {
            get
            {
                lock (syncLockObj)
                {
                    return isSynchronizing;
                }
            }

            // Raises progress 0 on true and SynchronizeCompleted on false while still holding
            // syncLockObj, so handlers run inside the lock.
            private set
            {
                lock (syncLockObj)
                {
                    isSynchronizing = value;

                    if (isSynchronizing)
                    {
                        OnSynchronizeProgressChanged(0);
                    }
                    else
                    {
                        OnSynchronizeCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Uses its own lock, separate from the synchronize flag, so reading it never waits on a
        /// run in progress.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                lock (loadLockObj)
                {
                    return isLoaded;
                }
            }

            private set
            {
                lock (loadLockObj)
                {
                    isLoaded = value;
                }
            }
        }

        public IList<IProduct> Products { get; private set; }

        public IList<IInstalledProduct> InstalledProducts { get; private set; }

        public IList<IUpdateProduct> AvailableProductUpdates { get; private set; }

        /// <summary>
        /// Picks the offline or online path from the network state, logs any exception, and always
        /// clears the flag so that a later call can start.
        /// </summary>
        public async Task Synchronize()
        {
            lock (syncLockObj)
            {
                // Example: if the last run completed at time t, a call at t + 1.5 s sees 1.5 < 2
                // and returns without doing anything; a call at t + 2.5 s goes ahead.
                if (isSynchronizing || (DateTime.UtcNow - lastSyncTime).TotalSeconds < minSyncTime)
                {
                    return;
                }

                isSynchronizing = true;
            }

            try
            {
                // Progress 0 as the setter raises it on true; the false setter raises
                // SynchronizeCompleted and stamps lastSyncTime used by the throttle above.
                OnSynchronizeProgressChanged(0);
                if (!HubEnv.IsNetworkConnected)
                {
                    await OfflineSynchronizeAsync();
                }
                else
                {
                    await OnlineSynchronizeAsync();
                }

            }
            catch (Exception ex)
            {
                // Exceptions from either path end here with only their message logged; the finally
                // below still runs.
                LogService.Error("ProductManager.OfflineSynchronize", ex.Message);
            }
            finally
            {
                // Runs after both success and failure, so SynchronizeCompleted is raised and the
                // throttle window starts even when the run failed.
                IsSynchronizing = false;
            }
        }

        /// <summary>
        /// Compares the server's manifest index with the copy saved at ManifestDataPath and
        /// downloads the archives that changed; the local copy is rewritten only after every
        /// download succeeds.
        /// </summary>
        private async Task SyncManifestsAsync()
        {
            if (isSyncingManifests || !HubEnv.IsNetworkConnected)
            {
                return;
            }

            try
            {
                isSyncingManifests = true;
                var localJsonFile = InstallationUtility.ManifestDataPath;
                var serverString = await WebService.GetManifestDataAsync();
                JObject serverData = GetJObject(serverString);

                // A missing file gives an empty text, which GetJObject turns into an empty object;
                // that counts as no local data, so every product is downloaded.
                var localString = File.Exists(localJsonFile) ? File.ReadAllText(localJsonFile) : string.Empty;

                JObject localData = GetJObject(localString);

                // Returns when the server sent nothing usable or when both top-level hashes are
                // equal.
                if (!CheckManifestDataHash(serverData, localData))
                {
                    return;
                }

                var result = await UpdateManifestsAsync(serverData, localData);
                // If any download fails, the old index stays on disk, so the next tick finds the
                // hashes still different and tries again.
                if (result)
                {
                    File.WriteAllText(localJsonFile, serverString);
                }
            }
            finally
            {
                isSyncingManifests = false;
            }
        }

        /// <summary>
        /// Queues a download for each server product that is missing from the local index or whose
        /// hash differs, then reports true only if all queued downloads succeeded.
        /// </summary>
        private async Task<bool> UpdateManifestsAsync(JObject serverData, JObject localData)
        {
            var tasks = new Queue<Task<bool>>();
            var data = serverData[HubConsts.DataPropertyName];
            foreach (var product in data)
            {
                var packageId = product[HubConsts.PackageIdPropertyName].ToString();
                // Matches local entries to server entries by package id; an index with no data
                // property matches nothing, so every product is queued.
                var localProduct = localData.ContainsKey(HubConsts.DataPropertyName)
                    ? localData[HubConsts.DataPropertyName].FirstOrDefault(j =>
                    {
                        return j[HubConsts.PackageIdPropertyName].Equals(product[HubConsts.PackageIdPropertyName]);
                    })
                    : null;
                if (localProduct == null)
                {
                    // Calling the async method starts the download at once, so all queued
                    // downloads run at the same time and are only collected by WhenAll.
                    tasks.Enqueue(DownloadManifestAsync(packageId));
                    continue;
                }
                else
                {
                    if (!localProduct[HubConsts.HashPropertyName].Equals(product[HubConsts.HashPropertyName]))
                    {
                        tasks.Enqueue(DownloadManifestAsync(packageId));
                    }
                }
            }
            // With no queued downloads, WhenAll returns an empty array and TrueForAll gives true,
            // so an index whose entries are all unchanged is still written to disk.
            var result = await Task.WhenAll(tasks);
            return result.ToList().TrueForAll(r => r);
        }

        /// <summary>
        /// Fetches the Manifest.zip properties for the package, and downloads and hash-checks the
        /// archive only when the file on disk is missing or has a different hash. Returns false on
        /// a missing property set, a hash mismatch or any exception.
        /// </summary>
        private async Task<bool> DownloadManifestAsync(string packageId)
        {
            try
            {
                var fileProp = await WebService.GetComponentFileProperties(packageId, "Manifest.zip", null);
                if (fileProp == null)
                {
                    LogService.Error(nameof(DownloadManifestAsync), $"{packageId} properties are null");
                    return false;
                }
                var urlStr = fileProp.Uri;
                var url = new Uri(urlStr);
                var fileInfo = PackageProvider.GetPackageFile(packageId);
                // If the archive on disk already has the server's hash, nothing is downloaded.
                if (fileInfo.Exists)
                {
                    var hashName = fileProp.HashArgorithm;
                    var hashString = GetHashString(hashName, fileInfo.FullName);
                    if (hashString == fileProp.Hash)
                    {
                        return true;
                    }
                }

                // The archive is downloaded to a temporary file so that a failed or corrupt
                // download never replaces the current package file.
                var tempFile = Path.GetTempFileName();
                try
                {
                    using (var client = new WebClient())
                    {
                        await client.DownloadFileTaskAsync(url, tempFile);
                    }

                    // The hash is checked before the move; on a mismatch the package file is left
                    // untouched and the temporary file is removed by the finally.
                    var downloadedHash = GetHashString(fileProp.HashArgorithm, tempFile);
                    if (downloadedHash != fileProp.Hash)
                    {
                        LogService.Error(nameof(DownloadManifestAsync), $"{packageId} manifest hash does not match");
                        return false;
                    }

                    if (File.Exists(fileInfo.FullName))
                    {
                        File.Delete(fileInfo.FullName);
                    }
                    File.Move(tempFile, fileInfo.FullName);
                }
                finally
                {
                    // After a successful move the temporary path no longer exists, so this only
                    // removes leftovers from failed downloads.
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(DownloadManifestAsync), ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Hashes the whole file with the algorithm named by hashName and returns the digest as
        /// Base64, the same form this class compares against the server's hash strings.
        /// </summary>
        private string GetHashString(string hashName, string fileName)
        {
            using (var hashAlg = ChecksumAlgorithmFactory.CreateHashAlgorithm(hashName))
            {
                using (var stream = File.Open(fileName,
                    FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return Convert.ToBase64String(hashAlg.ComputeHash(stream));
                }
            }
        }

        /// <summary>
        /// Any text that does not parse, including an empty text, gives an empty object, so callers
        /// only need to test HasValues.
        /// </summary>
        private JObject GetJObject(string data)
        {
            try
            {
                return JObject.Parse(data);
            }
            catch
            {
                return new JObject();
            }
        }

        /// <summary>
        /// Returns true when manifests need syncing: the server sent data and either no local data
        /// exists or the two top-level hash values differ. An exception, such as one thrown when
        /// the server data has no hash property, is logged and counts as "no sync".
        /// </summary>
        private bool CheckManifestDataHash(JObject serverData, JObject localData)
        {
            try
            {
                if (!serverData.HasValues)
                {
                    return false;
                }
                if (!localData.HasValues)
                {
                    return true;
                }
                return !serverData[HubConsts.HashPropertyName].Equals(localData[HubConsts.HashPropertyName]);
            }
            catch (Exception e)
            {
                LogService.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Compares product ids without regard to case.
        /// </summary>
        public bool IsProductInstalledExist(string productId)
        {
            return InstalledProducts.Any(p => string.Equals(p.ProductId, productId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolves each installed product's package and compares its upgrade code without regard
        /// to case; stops at the first match.
        /// </summary>
        public bool IsProductUpgradeCodeInstalled(string upgradeCode)
        {
            foreach (var product in InstalledProducts)
            {
                if (string.Equals(PackageProvider.GetPackage(product.ProductId).GetProductUpgradeCode(PackageProvider), upgradeCode, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as IsProductUpgradeCodeInstalled, but returns the version of the first
        /// match, or null when no installed product matches.
        /// </summary>
        public Version ProductUpgradeCodeInstalledVersion(string upgradeCode)
        {
            foreach (var product in InstalledProducts)
            {
                if (string.Equals(PackageProvider.GetPackage(product.ProductId).GetProductUpgradeCode(PackageProvider), upgradeCode, StringComparison.OrdinalIgnoreCase))
                {
                    return product.Version;
                }
            }
            return null;
        }

        public bool IsProductCategoryInstalled(string categoryId)
        {
            return InstalledProducts.Any(p => string.Equals(p.CategoryId, categoryId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the package of the first installed product in the category, or null when none is
        /// installed.
        /// </summary>
        public IPackage GetCategoryInstalledPackage(string categoryId)
        {
            var product = InstalledProducts.FirstOrDefault(p => string.Equals(p.CategoryId, categoryId, StringComparison.OrdinalIgnoreCase));

            return product == null ? null : PackageProvider.GetPackage(product.ProductId);
        }

        /// <summary>
        /// Polls every two seconds until no run is in progress, then raises
        /// InstallerAvailableChanged if an available update belongs to the EvlaRia category.
        /// </summary>
        public async Task CheckAvailableInstallerAsync()
        {
            while (IsSynchronizing)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
            }

            if (!IsSynchronizing && AvailableProductUpdates.Any(
                p => p.Identity.CategoryId.ToString().Equals(EvlaRiaConsts.EvlaRiaCategoryId, StringComparison.OrdinalIgnoreCase)))
            {
                InstallerAvailableChanged?.Invoke(this, new AvailableUpdatesEventArgs(1));//this value should >0 and is not important
            }
        }

        /// <summary>
        /// AutoReset makes the timer fire every interval until it is disabled; the timer is
        /// referenced only by this local variable and its Elapsed handler.
        /// </summary>
        private void SetSyncTimer()
        {
            Timer productSyncTimer = new Timer(syncTimerInterval);
            productSyncTimer.Elapsed += OnSyncTimerElapsed;
            productSyncTimer.AutoReset = true;
            productSyncTimer.Enabled = true;
        }

        /// <summary>
        /// Runs the schedule check, then the manifest sync, then the legacy-products event for the
        /// logged-in user, if any, one after another on each tick.
        /// </summary>
        private async void OnSyncTimerElapsed(object sender, ElapsedEventArgs e)
        {
            await SyncProductAsync();
            await SyncManifestsAsync();
            await StudioService.SendLegacyProductsDetectEventAsync(LogonService?.LoginUser?.UserId);
        }

        /// <summary>
        /// Runs a full sync, the installer check and the FAQ sync only when auto-update is on and
        /// the next scheduled time has passed, then stamps the time that the next schedule is
        /// counted from.
        /// </summary>
        private async Task SyncProductAsync()
        {
            // sync product info
            try
            {
                var updateTime = CalcNextProductUpdateTime(Settings.LastProductsUpdatedDatetime, Settings.AutoUpdateFrequencyIndex);
                if (DateTime.Compare(DateTime.UtcNow, updateTime) > 0
                    && Settings.IsAutoUpdate)
                {
                    await Synchronize();
                    await CheckAvailableInstallerAsync();

                    await FAQManager.SynchronizeAsync();

                    Settings.LastProductsUpdatedDatetime = DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                LogService.Error("ProductManager.OnProductSyncTimer()", "ProductSyncTimer error: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one hour, day, week (WEEKLY_DAYS) or month to the last update time, as picked by
        /// the frequency index. Example: with Daily and a last update at 08:00 UTC, the next run is
        /// due after 08:00 the following day. If the last update time is MinValue, the result lies
        /// far in the past, so the first tick syncs.
        /// </summary>
        private DateTime CalcNextProductUpdateTime(DateTime lastUpdateTime, int updateFrequencyIndex)
        {
            DateTime updateTime;

            // An index that is not an UpdateFrequencyType value gives MaxValue, so the comparison
            // in SyncProductAsync never passes and scheduled syncs stop.
            var isDefined = Enum.IsDefined(typeof(UpdateFrequencyType), updateFrequencyIndex);
            if (isDefined)
            {
                switch ((UpdateFrequencyType)updateFrequencyIndex)
                {
                    case UpdateFrequencyType.PerHour:
                        updateTime = lastUpdateTime.AddHours(1);
                        break;
                    case UpdateFrequencyType.Daily:
                        updateTime = lastUpdateTime.AddDays(1);
                        break;
                    case UpdateFrequencyType.Weekly:
                        updateTime = lastUpdateTime.AddDays(WEEKLY_DAYS);
                        break;
                    case UpdateFrequencyType.Monthly:
                        // AddMonths clamps the day to the length of the target month, so a run
                        // stamped on the 31st is next due on that month's last day.
                        updateTime = lastUpdateTime.AddMonths(1);
                        break;
                    // Catches enum values other than the four handled here and treats them as
                    // hourly.
                    default:
                        updateTime = lastUpdateTime.AddHours(1);
                        break;
                }
            }
            else
            {
                updateTime = DateTime.MaxValue;
            }

            return updateTime;
        }

        private void SyncManifest(string packageId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(packageId))
                {
                    return;
                }
                var awaiter = CheckManifestChangedAsync(packageId).ConfigureAwait(false).GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    if (awaiter.IsCompleted && awaiter.GetResult())
                    {
                        var file = PackageProvider.GetPackageFile(packageId);
                        pendingUpdateManifests.TryAdd(packageId, file);
                    }
                });

                var package = PackageProvider.GetPackage(packageId);
                var manifest = package?.Manifest;
                if (manifest != null)
                {
                    foreach (var p in manifest.Prerequisites)
                    {
                        this.SyncManifest(p.GetPackageId());
                    }
                    foreach (var p in manifest.Dependencies)
                    {
                        this.SyncManifest(p.GetPackageId());
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Error("ProductManager.DownloadManifest", ex.Message);
            }
        }

        private async Task<bool> CheckManifestChangedAsync(string packageId)
        {
            if (string.IsNullOrWhiteSpace(packageId))
            {
                return false;
            }

            var packageFile = PackageProvider.GetPackageFile(packageId);
            if (!packageFile.Exists)
            {
                return false;
            }

            var serverMd5 = string.Empty;
            var component = await WebService.GetComponentInfo(packageId, new RequestOptions { Region = Settings.GetServerRegion().ToString(CultureInfo.InvariantCulture) });

            if (string.IsNullOrWhiteSpace(component?.Hash))
            {
                serverMd5 = (await WebService.GetComponentFileProperties(packageId, "Manifest.zip", new RequestOptions { Region = Settings.GetServerRegion().ToString(CultureInfo.InvariantCulture) }))?.Hash;
            }
            else
            {
                serverMd5 = component?.Hash;
            }

            using (var md5 = ChecksumAlgorithmFactory.CreateHashAlgorithm(ChecksumAlgorithmNames.Md5Algorithm))
            {
                if (!File.Exists(packageFile.FullName))
                {
                    LogService.Error(nameof(CheckManifestChangedAsync), $"Package {packageId} file ${packageFile.FullName} is not existed.");
                    return false;
                }
                using (var file = File.OpenRead(packageFile.FullName))
                {
                    var localMd5 = Convert.ToBase64String(md5.ComputeHash(file));
                    return !string.Equals(localMd5, serverMd5, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Progress values are on a 0 to 100 scale; the user state is always null.
        /// </summary>
        private void OnSynchronizeProgressChanged(int progress)
        {
            if (SynchronizeProgressChanged != null)
            {
                var arg = new ProgressChangedEventArgs(progress, null);
                SynchronizeProgressChanged.Invoke(this, arg);
            }
        }

        /// <summary>
        /// The stamp is taken before handlers run, so a handler that calls Synchronize at once is
        /// turned away by the two-second throttle.
        /// </summary>
        private void OnSynchronizeCompleted()
        {
            lastSyncTime = DateTime.UtcNow;
            SynchronizeCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the steps in a fixed order: the catalog from the server, then installed state, then
        /// available updates, then the timestamp, then the update-count event. Each step reads
        /// lists that the step before it filled. Failures are logged here and do not reach
        /// Synchronize's catch.
        /// </summary>
        private async Task OnlineSynchronizeAsync()
        {
            try
            {
                InitializePackagesDirectory();

                // Only before the first load; after that, manifests are refreshed by the timer.
                if (!IsLoaded)
                {
                    await SyncManifestsAsync();
                }

                var productEntities = await AccessAllProductsFromServerAsync();
                // A null result from the server step makes this load the stored catalog from the
                // database instead.
                UpdateAllProductsInfoFromLocalDB(productEntities);

                await UpdateOnlineProductsInstalledStatusAsync();

                UpdateAvailableProductUpdates();

                UpdateLastUpdateDateTime();

                SyncAvailableUpdateProductInfo();
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(OnlineSynchronizeAsync), ex.ToString());
            }
            finally
            {
                // Set even after a failure, so later runs skip the manifest sync.
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Creates the package storage folder when it is missing; creating it is a no-op when it
        /// already exists.
        /// </summary>
        private void InitializePackagesDirectory()
        {
            DirectoryInfo directory = new DirectoryInfo(InstallationUtility.PackageStorageFolder);
            if (!directory.Exists)
            {
                directory.Create();
            }
        }

        /// <summary>
        /// Stamps only a value that was never set, so the first online run sets the starting point
        /// for the auto-update schedule without moving later ones.
        /// </summary>
        private void UpdateLastUpdateDateTime()
        {
            if (Settings.LastProductsUpdatedDatetime == DateTime.MinValue)
            {
                Settings.LastProductsUpdatedDatetime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Counts categories, not entries. Example: three updates, two of them in one category,
        /// give a count of 2. The event is raised even when the count is 0.
        /// </summary>
        private void SyncAvailableUpdateProductInfo()
        {
            int availableProductCount = 0;
            if (AvailableProductUpdates.Any())
            {
                availableProductCount = AvailableProductUpdates
                                .GroupBy(i => i.Identity.CategoryId).Count();

            }

            AvailableUpdatesChanged?.Invoke(this, new AvailableUpdatesEventArgs(availableProductCount));
        }

        /// <summary>
        /// Offline order: stored catalog, then installed state without web checks, then a second
        /// de-duplication that also covers the records added by the unofficial check.
        /// </summary>
        private async Task OfflineSynchronizeAsync()
        {
            InitializePackagesDirectory();

            UpdateAllProductsInfoFromLocalDB(null);

            await UpdateOfflineProductsInstalledStatusAsync();

            UpdateFinalInstalledProducts();
        }

        /// <summary>
        /// Builds database rows from the server catalog for the logged-in user, replaces the stored
        /// catalog with them, and returns the rows. Returns null when the server lists no products,
        /// which leaves the stored catalog untouched.
        /// </summary>
        private async Task<List<ProductInfoEntity>> AccessAllProductsFromServerAsync()
        {
            var products = (await WebService.QueryAllProducts(LogonService?.LoginUser?.UserId.ToString())).Select(d => new Product(d)).ToList();
            if (!products.Any())
            {
                return null;
            }

            var productInfoEntities = new List<ProductInfoEntity>();
            foreach (var p in products)
            {
                var id = p.Identity;
                // The product id is generated from category, platform, architecture and version,
                // and is the key used to look packages up later.
                var productId = PackageIdGenerator.Generate(id.CategoryId, id.Platform, id.Arch, new Version(id.Version));
                var productInfoEntity = new ProductInfoEntity
                {
                    ProductId = productId,
                    ProductName = p.Name,
                    Description = string.Empty,
                    ReleaseTime = p.ReleaseDate,
                    VersionStatus = (int)p.VersionStatus
                };
                // CanDownload is stored as 1 or 0 and the category as a string;
                // UpdateAllProductsInfoFromLocalDB turns them back into a bool and a Guid.
                productInfoEntity.CanDownload = p.CanDownload ? 1 : 0;
                productInfoEntity.CategoryId = p.Identity.CategoryId.ToString();
                productInfoEntity.Platform = p.Identity.Platform;
                productInfoEntity.Arch = p.Identity.Arch;
                productInfoEntity.Version = p.Identity.Version;

                productInfoEntities.Add(productInfoEntity);
                // Reports 50 after each product, so progress jumps to 50 on the first product and
                // stays there.
                OnSynchronizeProgressChanged(UpdatePackagesProportion);
            }

            // The database is cleared and refilled before the sync goes on, so a following sync
            // never meets it partly written; a failed write puts the stored products back and ends
            // this sync with its log.
            await Task.Run(() =>
            {
                var storedProductInfos = DbManager.ProductInfoRepo.LoadAllProductInfo().ToList();
                ResetProductsInfoInLocalDB();
                if (!UpdateProductsInfoIntoLocalDB(productInfoEntities))
                {
                    UpdateProductsInfoIntoLocalDB(storedProductInfos);
                    throw new InvalidOperationException("The products could not be saved to the local database.");
                }
            });

            return productInfoEntities;
        }

        private void ResetProductsInfoInLocalDB()
        {
            // reset 
            DbManager.ProductInfoRepo.ClearAllProductInfo();
        }

        /// <summary>
        /// A null or empty list writes nothing and counts as success.
        /// </summary>
        private bool UpdateProductsInfoIntoLocalDB(List<ProductInfoEntity> productEntities)
        {
            if (productEntities == null || productEntities.Count == 0)
            {
                return true;
            }

            // update product info
            return DbManager.ProductInfoRepo.AddProductInfos(productEntities);
        }

        /// <summary>
        /// Rebuilds Products from the given rows, or from the stored rows when none are given; the
        /// list is cleared first, so it only holds this call's rows.
        /// </summary>
        private void UpdateAllProductsInfoFromLocalDB(IList<ProductInfoEntity> productInfoEntities)
        {
            Products.Clear();

            if (productInfoEntities == null)
            {
                productInfoEntities = DbManager.ProductInfoRepo.LoadAllProductInfo();
            }

            foreach (var p in productInfoEntities)
            {
                // new Guid parses the stored category string, which was written from a Guid in
                // AccessAllProductsFromServerAsync.
                var productIdentity = new Web.Model.PackageIdentityDto()
                {
                    Arch = p.Arch,
                    CategoryId = new Guid(p.CategoryId),
                    Platform = p.Platform,
                    Version = p.Version
                };

                var productInfo = new Product()
                {
                    Name = p.ProductName,
                    Description = p.Description,
                    CanDownload = p.CanDownload == 1,
                    ReleaseDate = p.ReleaseTime,
                    Identity = new ProductIdentity(productIdentity),
                    VersionStatus = (VersionStatus)p.VersionStatus,
                };

                Products.Add(productInfo);
            }
        }

        /// <summary>
        /// Offline installed-state steps: clear the lists, find installed programs by upgrade code,
        /// check the database records, de-duplicate, then record unofficial versions without asking
        /// the server.
        /// </summary>
        private async Task UpdateOfflineProductsInstalledStatusAsync()
        {
            ResetInstalledProductLists();
            await GetInstalledProgramsByUpgradeCodes();
            await UpdateInstalledRecordProductsAsync();
            UpdateFinalInstalledProducts();
            OfflineUpdateUnofficialProducts();
        }

        /// <summary>
        /// Online adds one step before de-duplication, which detects catalog products that are
        /// installed but have no database record, and then checks official status through the web
        /// service.
        /// </summary>
        private async Task UpdateOnlineProductsInstalledStatusAsync()
        {
            ResetInstalledProductLists();
            await GetInstalledProgramsByUpgradeCodes();
            await UpdateInstalledRecordProductsAsync();
            await UpdateInstalledProductsWithoutRecordAsync();

            UpdateFinalInstalledProducts();
            await OnlineUpdateUnofficialProductsAsync();
        }

        private void ResetInstalledProductLists()
        {
            InstalledProducts.Clear();
            installedPrograms.Clear();
        }

        /// <summary>
        /// Maps each catalog product id to the upgrade codes that must all be installed for it: the
        /// upgrade codes of the core components for current packages, or the single product upgrade
        /// code for legacy installations. Patches and products without an id are skipped, and so is
        /// a legacy product with a blank upgrade code.
        /// </summary>
        private Dictionary<string, List<string>> GetProductCoreComponentUpgradeCodes()
        {
            var coreComponentUpgradeCodes = new Dictionary<string, List<string>>();
            foreach (var p in Products)
            {
                var productId = p.GetProductId();
                var package = PackageProvider.GetPackage(productId);

                if (string.IsNullOrEmpty(productId) || package.IsProductPatch(PackageProvider))
                {
                    continue;
                }

                if (!package.IsLegacyInstallation())
                {
                    var packages = package.GetCoreComponents(PackageProvider);
                    var upgradeCodes = packages.Select(c => c.GetPackageUpgradeCode()).ToList();
                    coreComponentUpgradeCodes.Add(productId, upgradeCodes);
                }
                else
                {
                    var upgradeCode = package.GetProductUpgradeCode(PackageProvider);
                    if (!string.IsNullOrWhiteSpace(upgradeCode) && !coreComponentUpgradeCodes.Keys.Contains(p.GetProductId()))
                    {
                        coreComponentUpgradeCodes.Add(p.GetProductId(), new List<string> { upgradeCode });
                    }
                }
            }

            return coreComponentUpgradeCodes;
        }

        /// <summary>
        /// For each product whose upgrade codes are all present, reads the first related product
        /// code of its first upgrade code and records the installed name, the registry version and
        /// the UTC install date. Products with no registry version are skipped.
        /// </summary>
        private async Task GetInstalledProgramsByUpgradeCodes()
        {
            await Task.Run(() =>
            {
                foreach (var p in GetProductCoreComponentUpgradeCodes())
                {
                    if (IsRelatedProductInstalled(p.Value))
                    {
                        var upgradeCode = p.Value.FirstOrDefault();
                        var relatedProductCodes = WindowsInstaller.GetRelatedProducts(upgradeCode);
                        var productCode = relatedProductCodes?.FirstOrDefault();
                        if (!string.IsNullOrEmpty(productCode))
                        {
                            var productName = WindowsInstaller.GetProductInfo(productCode, "InstalledProductName");
                            // The registry lookup and the stored ProductCode use the code without
                            // braces, while the Windows Installer calls take it with braces.
                            var versionString = RegistryHelper.GetProductDisplayVersionByRegistry(productCode.TrimStart('{').TrimEnd('}'));
                            if (!string.IsNullOrWhiteSpace(versionString))
                            {
                                var data = new InstalledProgram
                                {
                                    ProductCode = productCode.TrimStart('{').TrimEnd('}'),
                                    UpgradeCode = upgradeCode,
                                    Name = productName,
                                    Version = new Version(versionString)
                                };
                                var installed = WindowsInstaller.GetProductInstallDate(productCode);
                                if (installed.HasValue)
                                {
                                    data.InstallDate = installed.Value.ToUniversalTime();
                                }

                                installedPrograms.Add(data);
                            }
                        }
                    }
                }
            });

            // Integer maths: 50 + 50 / 3 = 50 + 16 = 66.
            OnSynchronizeProgressChanged(UpdatePackagesProportion + UpdateInstalledProportion / 3);
        }

        /// <summary>
        /// True only when every upgrade code has at least one related installed product; an empty
        /// list gives true.
        /// </summary>
        private bool IsRelatedProductInstalled(List<string> upgradeCodes)
        {
            foreach (var upgradeCode in upgradeCodes)
            {
                var productCode = WindowsInstaller.GetRelatedProducts(upgradeCode)?.FirstOrDefault();
                if (string.IsNullOrEmpty(productCode))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps database rows marked Installed only when the package detection rules still report
        /// them installed; rows that fail detection are deleted, so uninstalled products drop out
        /// of the database.
        /// </summary>
        private async Task UpdateInstalledRecordProductsAsync()
        {
            await Task.Run(() =>
            {
                InstalledProducts?.Clear();
                var productEntities = DbManager.ProductRepo.GetProducts().Where(p => p.InstallStatus == (int)ProductInstallState.Installed);
                if (productEntities.Any())
                {
                    foreach (var p in productEntities)
                    {
                        if (CheckProductInstallState(p.ProductId))
                        {
                            InstalledProducts.Add(new InstalledProduct3(p));
                        }
                        else
                        {
                            DbManager.ProductRepo.RemoveProduct(p.ProductId);
                        }
                    }
                }
            });

            // 50 + 50 * 2 / 3 = 50 + 100 / 3 = 50 + 33 = 83.
            OnSynchronizeProgressChanged(UpdatePackagesProportion + UpdateInstalledProportion * 2 / 3);
        }

        /// <summary>
        /// Adds catalog products that detection reports installed but that have no entry yet
        /// (matched by product id, ignoring case), saving each as a new database record as well.
        /// </summary>
        private async Task UpdateInstalledProductsWithoutRecordAsync()
        {
            await Task.Run(() =>
            {
                foreach (var p in Products)
                {
                    var productId = p.GetProductId();
                    if (!IsProductInstalledExist(productId))
                    {
                        if (CheckProductInstallState(productId))
                        {
                            var productEntity = GenerateProductInstallRecord(p);
                            DbManager.ProductRepo.AddProduct(productEntity.Entity);
                            InstalledProducts.Add(productEntity);
                        }
                    }
                }
            });

            // 50 + 50 = 100, the end of the progress range.
            OnSynchronizeProgressChanged(UpdatePackagesProportion + UpdateInstalledProportion);
        }

        /// <summary>
        /// A package of type Package counts as installed when all of its Compact dependencies do,
        /// checked recursively; any other package is checked through its detection rules.
        /// </summary>
        private bool IsPackageRefInstalled(IPackageRef packageRef)
        {
            var package = PackageProvider.GetPackage(packageRef);

            // A dependency whose package is not at hand goes to IsPackageInstalled, which counts
            // it as not installed.
            if (package?.Manifest.Metadata.Type == PackageType.Package.ToString())
            {
                return package.Manifest.Dependencies
                    .Where(d => string.Equals(d.InstallType, "Compact", StringComparison.OrdinalIgnoreCase))
                    .All(p => IsPackageRefInstalled(p));
            }
            else
            {
                return IsPackageInstalled(package);
            }
        }

        /// <summary>
        /// Any single detection rule that reports a match is enough.
        /// </summary>
        private bool IsPackageInstalled(IPackage package)
        {
            if (package == null)
            {
                return false;
            }

            return package.Manifest.InstallInfo.Detections.Any(d => d.Detect());
        }

        /// <summary>
        /// A product counts as installed when all of its Compact dependencies are installed; with
        /// no Compact dependencies, All on an empty sequence gives true. A product whose package
        /// cannot be found counts as not installed.
        /// </summary>
        private bool CheckProductInstallState(string productId)
        {
            var package = PackageProvider.GetPackage(productId);

            if (package == null)
            {
                return false;
            }

            return package.Manifest.Dependencies
                .Where(d => string.Equals(d.InstallType, "Compact", StringComparison.OrdinalIgnoreCase))
                .All(p => IsPackageRefInstalled(p));
        }

        /// <summary>
        /// Builds an Installed record from the package manifest plus the catalog entry's version
        /// status; returns null when the package, manifest or manifest identity is missing.
        /// </summary>
        private InstalledProduct3 GenerateProductInstallRecord(IProduct product)
        {
            var package = PackageProvider.GetPackage(product.GetProductId());
            if (package == null)
            {
                return null;
            }

            var manifest = package.Manifest;
            if (manifest == null || manifest.Identity == null)
            {
                return null;
            }

            var record = new InstalledProduct3()
            {
                ProductId = package.GetPackageId(),
                ProductName = manifest.Metadata?.Name,
                CategoryId = manifest.Identity.CategoryId.ToString(),
                Platform = manifest.Identity.Platform,
                Arch = manifest.Identity.Arch,
                Version = manifest.Identity.Version,
                InstallStatus = (byte)ProductInstallState.Installed,
                VersionStatus = product.VersionStatus,
            };

            var productTime = GetProductInstallTime(package);
            if (productTime.HasValue)
            {
                record.InstallDate = productTime.Value.ToUniversalTime();
            }

            return record;
        }

        /// <summary>
        /// Windows Installer expects the product code in braces, so they are added here; returns
        /// null when no install date is known.
        /// </summary>
        private DateTime? GetProductInstallTime(IPackage package)
        {
            if (package == null)
            {
                return null;
            }

            var productCode = package.GetProductCode(PackageProvider);
            var productTime = WindowsInstaller.GetProductInstallDate("{" + productCode + "}");
            if (productTime.HasValue)
            {
                return productTime.Value;
            }

            return null;
        }

        /// <summary>
        /// Pairs each installed product with every catalog product that IsAvailableUpdatesVersion
        /// accepts, so one installed product can yield several entries. Unofficial installs get no
        /// offers.
        /// </summary>
        private void UpdateAvailableProductUpdates()
        {
            AvailableProductUpdates.Clear();

            foreach (var p in InstalledProducts)
            {
                var program = p as InstalledProduct2;
                if (program != null && program.IsUnOfficialProduct)
                {
                    continue;
                }

                foreach (var n in Products)
                {
                    if (IsAvailableUpdatesVersion(p, n))
                    {
                        var updateProductInfo = new UpdateProduct(n)
                        {
                            InstalledProductId = p.ProductId,
                            InstalledVersion = p.Version,
                        };

                        AvailableProductUpdates.Add(updateProductInfo);
                    }
                }
            }
        }

        /// <summary>
        /// With the same upgrade code, any higher version is an update. With a different upgrade
        /// code in the same category, the newer product is offered only if nothing installed
        /// already uses its upgrade code. Example: installed 2.0 with code A and catalog 3.0 with
        /// code B in the same category give an offer, unless a product with code B is installed.
        /// </summary>
        private bool IsAvailableUpdatesVersion(IInstalledProduct currentProduct, IProduct newProduct)
        {
            var currentUpgradeCode = PackageProvider.GetPackage(currentProduct.ProductId).GetProductUpgradeCode(PackageProvider);
            var newUpgradeCode = PackageProvider.GetPackage(newProduct.GetProductId()).GetProductUpgradeCode(PackageProvider);

            var newVersion = new Version(newProduct.Identity.Version);
            var currentVersion = currentProduct.Version;

            if (newUpgradeCode.Equals(currentUpgradeCode, StringComparison.OrdinalIgnoreCase))
            {
                return IsNewVersionHigher(newVersion, currentVersion);
            }
            else
            {
                var categoryId = currentProduct.CategoryId;
                if (newProduct.Identity.CategoryId.ToString().Equals(categoryId, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var i in InstalledProducts)
                    {
                        var upgradeCode = PackageProvider.GetPackage(i.ProductId)?.GetProductUpgradeCode(PackageProvider);
                        if (newUpgradeCode.Equals(upgradeCode, StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }

                    return IsNewVersionHigher(newVersion, currentVersion);
                }
                else
                {
                    return false;
                }
            }
        }

        private bool IsNewVersionHigher(Version newVersion, Version currentVersion)
        {
            return newVersion > currentVersion;
        }

        /// <summary>
        /// Returns the upgrade code of the core component, or null when the package has none.
        /// </summary>
        private string GetInstalledProductUpgradeCode(IInstalledProduct product)
        {
            var coreComponent = PackageProvider.GetPackage(product.ProductId).GetCoreComponent(PackageProvider);
            if (coreComponent == null)
            {
                return null;
            }
            return coreComponent.GetPackageUpgradeCode();
        }

        /// <summary>
        /// Sorting by category and then by version from high to low, and keeping the first product
        /// per category and core upgrade code, leaves only the highest version of each. Example:
        /// 1.0 and 2.0 in the same category with the same core code leave only 2.0.
        /// </summary>
        private void UpdateFinalInstalledProducts()
        {
            IList<IInstalledProduct> finalInstalledProducts = new List<IInstalledProduct>();

            foreach (var product in InstalledProducts.OrderBy(p => p.CategoryId).ThenByDescending(p => p.Version))
            {
                if (!finalInstalledProducts.Any(p =>
                string.Equals(p.CategoryId, product.CategoryId, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(GetInstalledProductUpgradeCode(p), GetInstalledProductUpgradeCode(product), StringComparison.OrdinalIgnoreCase)))
                {
                    finalInstalledProducts.Add(product);
                }
            }

            // Refills the existing list instead of replacing it, so references to
            // InstalledProducts held elsewhere see the result.
            InstalledProducts.Clear();
            foreach (var p in finalInstalledProducts)
            {
                InstalledProducts.Add(p);
            }
        }

        /// <summary>
        /// Version-only check used when there is no network.
        /// </summary>
        private void OfflineUpdateUnofficialProducts()
        {
            foreach (IInstalledProgram program in installedPrograms)
            {
                OfflineCheckIsUnofficialProduct(program);
            }
        }

        /// <summary>
        /// Each program is checked in turn, because each check may remove or add entries in
        /// InstalledProducts.
        /// </summary>
        private async Task OnlineUpdateUnofficialProductsAsync()
        {
            foreach (IInstalledProgram program in installedPrograms)
            {
                await OnlineCheckIsUnofficialProductAsync(program);
            }
        }

        /// <summary>
        /// Finds the installed product whose core component shares the program's upgrade code and
        /// asks the service whether that name and the program's version are official. If they are,
        /// the entry is kept. If not, it is replaced by an unofficial record. If no installed
        /// product matches, the catalog decides through AddInstalledProgramAsync.
        /// </summary>
        private async Task OnlineCheckIsUnofficialProductAsync(IInstalledProgram program)
        {
            bool isUnofficial = false;

            foreach (var product in InstalledProducts)
            {
                var coreComponent = PackageProvider.GetPackage(product.ProductId)
                    .GetCoreComponent(PackageProvider);

                if (coreComponent?.GetPackageUpgradeCode() != program.UpgradeCode)
                {
                    continue;
                }

                var isOfficialProduct = await WebService
                    .CheckIfOfficialProductAsync(product.ProductName, program.Version.ToString());

                if (isOfficialProduct)
                {
                    return;
                }

                // Removing inside the foreach is followed straight away by break, so enumeration
                // does not continue over the changed list.
                InstalledProducts.Remove(product);
                isUnofficial = true;
                break;
            }

            if (isUnofficial)
            {
                AddDependentForUnofficialVersion(program);
            }
            else
            {
                await AddInstalledProgramAsync(program);
            }
        }

        /// <summary>
        /// Adds a catalog record for the program, marked unofficial unless the catalog match is
        /// confirmed official.
        /// </summary>
        private async Task AddInstalledProgramAsync(IInstalledProgram program)
        {
            if (await CheckIsOfficialVersionByUpgradeCodeAsync(program) == false)
            {
                AddDependentForUnofficialVersion(program);
            }
            else
            {
                AddDependentForUnofficialVersion(program, false);
            }
        }

        /// <summary>
        /// Asks the service about the first catalog product whose core component shares the
        /// program's upgrade code; returns false when no catalog product matches.
        /// </summary>
        private async Task<bool> CheckIsOfficialVersionByUpgradeCodeAsync(IInstalledProgram program)
        {
            bool isOfficialVersion = false;
            foreach (var product in Products)
            {
                var package = PackageProvider.GetPackage(product.GetProductId());
                var coreComponent = package.GetCoreComponent(PackageProvider);

                if (coreComponent?.GetPackageUpgradeCode() != program.UpgradeCode)
                {
                    continue;
                }

                var packageName = package.GetPackageName();
                isOfficialVersion = await WebService
                    .CheckIfOfficialProductAsync(packageName, program.Version.ToString());

                break;
            }

            return isOfficialVersion;
        }

        /// <summary>
        /// Offline rule: an installed product sharing the program's upgrade code is kept only when
        /// its version equals the program's version exactly. Otherwise it is removed, and an
        /// unofficial record is added, also when no installed product matched.
        /// </summary>
        private void OfflineCheckIsUnofficialProduct(IInstalledProgram program)
        {
            foreach (var product in InstalledProducts)
            {
                var coreComponent = PackageProvider.GetPackage(product.ProductId)
                    .GetCoreComponent(PackageProvider);

                if (coreComponent?.GetPackageUpgradeCode() != program.UpgradeCode)
                {
                    continue;
                }

                if (program.Version == product.Version)
                {
                    return;
                }
                else
                {
                    InstalledProducts.Remove(product);
                    break;
                }
            }

            AddDependentForUnofficialVersion(program);
        }

        /// <summary>
        /// Shorthand for adding the record marked as unofficial.
        /// </summary>
        private void AddDependentForUnofficialVersion(IInstalledProgram program)
        {
            AddDependentForUnofficialVersion(program, true);
        }

        /// <summary>
        /// Collects catalog packages whose core component has the program's upgrade code (a
        /// case-sensitive comparison here) and whose manifest version, taken through
        /// ProductVersion(), is not above the program's. Only the first one after ordering by
        /// category and then by version from high to low is added, which is the highest qualifying
        /// version in the first category.
        /// </summary>
        private void AddDependentForUnofficialVersion(IInstalledProgram program, bool isUnofficial)
        {
            IList<IInstalledProduct2> dependentProducts = new List<IInstalledProduct2>();

            foreach (IProduct product in Products)
            {
                var package = PackageProvider.GetPackage(product.GetProductId());
                var coreComponent = package.GetCoreComponent(PackageProvider);

                var newVersion = package.Manifest.Identity.Version;
                var currentVersion = program.Version;

                if (string.Equals(coreComponent?.GetPackageUpgradeCode(), program.UpgradeCode) &&
                    newVersion.ProductVersion() <= currentVersion.ProductVersion())
                {
                    var record = GenerateUnofficialProductInstallRecord(package, program,
                        isUnofficial);

                    dependentProducts.Add(record);
                }
            }

            var finalProducts = dependentProducts.OrderBy(p => p.CategoryId).ThenByDescending(p => p.Version);
            if (finalProducts.Any())
            {
                InstalledProducts.Add(finalProducts.FirstOrDefault());
            }
        }

        /// <summary>
        /// The record takes its identity from the catalog package but keeps the program's own
        /// product code, version and install date, so the actual installed version stays available
        /// alongside the matched catalog entry.
        /// </summary>
        private InstalledProduct2 GenerateUnofficialProductInstallRecord(IPackage package, IInstalledProgram program, bool isUnofficial)
        {
            var manifest = package.Manifest;
            if (manifest == null || manifest.Identity == null)
            {
                return null;
            }

            var record = new InstalledProduct2()
            {
                ProductId = package.GetPackageId(),
                ProductName = manifest.Metadata?.Name,
                CategoryId = manifest.Identity.CategoryId.ToString(),
                Platform = manifest.Identity.Platform,
                Arch = manifest.Identity.Arch,
                Version = manifest.Identity.Version,
                InstallStatus = (byte)ProductInstallState.Installed,
                IsUnOfficialProduct = isUnofficial,
                UnOfficialProductCode = program.ProductCode,
                UnOfficialVersion = program.Version,
                InstallDate = program.InstallDate,
            };

            return record;
        }
    }
}
