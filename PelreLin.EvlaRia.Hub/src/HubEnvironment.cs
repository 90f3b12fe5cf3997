/*
 * Manages the hub's temporary folders and tracks whether the web service can be reached.
 * Construction creates a random package temp folder and starts a repeating 10-second timer. On
 * each tick the timer polls the web service's health. A real change in connection state raises
 * WebServiceConnectionChanged and synchronizes the product manager, and when online it also loads
 * release notes in the background. The download folder lives on the largest drive and is hidden;
 * if the same path is handed out again, it is wiped and recreated. Clear deletes both folders.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Timers;

namespace PelreLin.EvlaRia.Hub
{
    public class HubEnvironment : IHubEnvironment, ICleanup
    {
        private const string EvlaRiaPackageName = "Packages";
        private const string TempDownloadDirName = "~DIADownloads";

        private readonly ServiceProvider sp;

        private DirectoryInfo tempDownloadDir;
        private DirectoryInfo tempPackageDir;
        private bool isNetworkConnected;
        /// <summary>
        /// This is passed to WindowsOperation.DeleteFolder as its timeout when the download folder
        /// is removed.
        /// </summary>
        private readonly int TIMEOUT_VALUE = 5;

        public HubEnvironment(ServiceProvider sp)
        {
            this.sp = sp;

            // Polling starts here, and the first health check runs only after the first 10-second
            // interval.
            Initialize();
        }

        private WebService WebService
        {
            get { return sp.GetService<WebService>(); }
        }
        private IProductManager ProductManager
        {
            get { return sp.GetService<IProductManager>(); }
        }
        private ReleaseNotesProvider ReleaseNotesProvider
        {
            get { return sp.GetService<ReleaseNotesProvider>(); }
        }

        public DirectoryInfo GetPackageTempDirById(string packageId)
        {
            // The shared "Packages" parent is created if needed, but the per-package folder is
            // only described, for example <temp>\Packages\abc, and it is not created.
            string evlaRiaDirPath = Path.Combine(tempPackageDir.FullName, EvlaRiaPackageName);
            DirectoryInfo evlaRiaDir = CreateDirectory(evlaRiaDirPath);

            string fullPath = Path.Combine(evlaRiaDir.FullName, packageId);
            return new DirectoryInfo(fullPath);
        }
        public DirectoryInfo GetTempDownloadDirectory()
        {
            string diskPath = WindowsOperation.RetrieveLargestDiskDriverPath();
            string tempPath = Path.Combine(diskPath, TempDownloadDirName);

            DirectoryInfo tempDownloadPathInfo = new DirectoryInfo(tempPath);
            if (!tempDownloadPathInfo.Exists) tempDownloadPathInfo.Create();

            // If the same folder was handed out before, its old contents are deleted before reuse,
            // and the folder is made again.
            if (tempDownloadDir != null && string.Equals(tempDownloadDir.FullName, tempDownloadPathInfo.FullName, StringComparison.Ordinal))
            {
                ClearDownloadTempDir();
                // ClearDownloadTempDir deletes the folder and nulls the field, so the folder is
                // made again before it is reused.
                tempDownloadPathInfo.Create();
            }
            tempDownloadDir = tempDownloadPathInfo;
            tempDownloadPathInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            return tempDownloadPathInfo;
        }

        public bool IsNetworkConnected
        {
            get { return isNetworkConnected; }
            private set
            {
                // Only an actual change notifies listeners, so repeated polls with the same result
                // do nothing; the field starts false, so the first successful check counts as a
                // change.
                if (isNetworkConnected != value)
                {
                    isNetworkConnected = value;
                    OnWebServiceConnectionChanged();
                }
            }
        }
        public async System.Threading.Tasks.Task<bool> CheckNetworkHealth()
        {
            try { IsNetworkConnected = await WebService.DetectHealth(); }
            catch { IsNetworkConnected = false; }
            return IsNetworkConnected;
        }

        public event EventHandler<WebServiceConnectionChangedEventArgs> WebServiceConnectionChanged;

        public void Clear()
        {
            ClearPackageTempDir();
            ClearDownloadTempDir();
        }

        private void Initialize()
        {
            InitializePackageTempDir();
            InitializeDetector();
        }

        private void InitializePackageTempDir()
        {
            string packageTempDirPath = WindowsOperation.GetEvlaRiaRandomTempFolder();
            tempPackageDir = CreateDirectory(packageTempDirPath);
        }
        private void InitializeDetector()
        {
            System.Timers.Timer detector = new System.Timers.Timer()
            {
                Interval = 10000,
                AutoReset = true,
                Enabled = true
            };
            detector.Elapsed += DetectorTimer_Elapsed;
            detector.Start();
        }

        private void ClearPackageTempDir()
        {
            if (tempPackageDir != null && tempPackageDir.Exists) tempPackageDir.Delete(true);
        }
        private void ClearDownloadTempDir()
        {
            if (tempDownloadDir != null && tempDownloadDir.Exists)
            {
                WindowsOperation.DeleteFolder(tempDownloadDir.FullName, TIMEOUT_VALUE);
                // Nulling the field makes later Clear calls skip this folder until
                // GetTempDownloadDirectory sets it again.
                tempDownloadDir = null;
            }
        }
        private DirectoryInfo CreateDirectory(string fullPath)
        {
            if (!Directory.Exists(fullPath)) Directory.CreateDirectory(fullPath);

            return new DirectoryInfo(fullPath);
        }

        private void OnWebServiceConnectionChanged()
        {
            // When this is reached from the timer, it runs on a thread-pool thread, so handlers
            // are not called on a UI thread.
            WebServiceConnectionChanged?.Invoke(this, new WebServiceConnectionChangedEventArgs(IsNetworkConnected));

            // Synchronization runs on both connect and disconnect.
            ProductManager.Synchronize();
            if (isNetworkConnected) // fire Threadpool task
            {
                // The load is not awaited, so this method returns without waiting for release
                // notes.
                System.Threading.Tasks.Task.Run(async () => await ReleaseNotesProvider.LoadReleaseNotesInfoAsync());
            }
        }

        private async void DetectorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await CheckNetworkHealth();
        }
    }
}
