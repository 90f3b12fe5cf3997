using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// A fixed name shared by every copy. A process that creates the mutex owns it from the
        /// start, so it stays held for that process's lifetime; a later copy opens the same mutex
        /// but gets no ownership.
        /// </summary>
        static readonly Mutex mutex = new Mutex(true, "88A77A09-2CFF-4096-A5D2-655F50BDB642");

        HubSettings settings;
        IHubEnvironment HubEnv;
        Dictionary<string, string> arguments;

        public App()
        {
            // Set AssemblyResolve event handler to resolve library issues
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            // Created here, not in OnStartup, so GetArgument returns the default instead of
            // failing when called before parsing or after service setup returned early.
            arguments = new Dictionary<string, string>();
        }

        /// <summary>
        /// OnStartup event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // A second copy only wakes the first one and ends.
            if (!VerifySingleton())
            {
                return;
            }

            InitializeServices();

            ParseArguments(e?.Args);
        }

        /// <summary>
        /// OnExit event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Null when the user config failed to load.
            settings?.SaveSettings();

            (HubEnv as ICleanup)?.Clear();

            base.OnExit(e);
        }

        /// <summary>
        /// Initialize service
        /// initialize services which are required for application
        /// </summary>
        private void InitializeServices()
        {
            try
            {
                // Initialize HubSettings
                this.settings = new HubSettings(ServiceProvider.Instance);
            }
            catch (ConfigurationErrorsException confException)
            {
                // Filename can be null or empty; DeleteUserConfigFile ignores those.
                string filename = confException.Filename;
                ModernMessageBox.ShowError(Assets.Resource.ApplicationUserConfigLaunchFailedCaption, Assets.Resource.ApplicationUserConfigLaunchFailedMsg);
                // Deleting the corrupt user config lets the next launch start from defaults.
                // Nothing is registered on this path, so settings stays null and the application
                // ends instead of opening a window without services.
                DeleteUserConfigFile(filename);
                LogService.Error(confException);
                Shutdown();
                return;
            }

            // get webservice URL
            string serviceUrl = ConfigurationManager.AppSettings.Get("ServerUrl");

            // initialize servicepointmanager
            ServicePointManagerInitializer.Initialize();

            // Initialize ReleaseNotesProvider
            ReleaseNotesProvider releaseNotesProvider = new ReleaseNotesProvider();

            // Initialize InstallationManager
            InstallationManager2 installationManager = new InstallationManager2();

            // Initialize product manager
            IProductManager productManager = new ProductManager(ServiceProvider.Instance);

            // create package provider
            IPackageProvider packageProvider = new PackageProvider();

            // create install manager
            IInstallManager installManager = new InstallManager(ServiceProvider.Instance);

            // Initialize DownloadManager
            IDownloadManager2 downloadManager = new DownloadManager(ServiceProvider.Instance, settings);

            // Initialize LogonService
            ILogonService logonService = new LogonService(ServiceProvider.Instance);

            // Initialize hub environment
            this.HubEnv = new HubEnvironment(ServiceProvider.Instance);

            // Initialize WebService
            Web.WebService webService = new Web.AzureService(serviceUrl);

            IDranoVelWebService dranoVelWebService = new DranoVelWebService(ServiceProvider.Instance, new DranoVel.Web.Wrapper.AppEventService(), webService);
            // Initialize FAQ Manager
            IFAQManager faqManager = new Hub.Library.FAQ.FAQManager(ServiceProvider.Instance);



            // Register the services 
            ServiceProvider.Instance.AddService<IHubSettings>(settings);
            // Registration follows creation of all instances, so every service is registered
            // together.
            ServiceProvider.Instance.AddService<PelreLin.EvlaRia.Storage.InstallationManager2>(installationManager);
            ServiceProvider.Instance.AddService<ReleaseNotesProvider>(releaseNotesProvider);
            ServiceProvider.Instance.AddService<IProductManager>(productManager);
            ServiceProvider.Instance.AddService<IPackageProvider>(packageProvider);
            ServiceProvider.Instance.AddService<IInstallManager>(installManager);
            // App is created on the UI thread, so this is the UI dispatcher.
            ServiceProvider.Instance.AddService<Dispatcher>(this.Dispatcher);
            ServiceProvider.Instance.AddService<IDownloadManager2>(downloadManager);
            ServiceProvider.Instance.AddService<ILogonService>(logonService);
            ServiceProvider.Instance.AddService<IHubEnvironment>(this.HubEnv);
            ServiceProvider.Instance.AddService<Web.WebService>(webService);
            ServiceProvider.Instance.AddService<IDranoVelWebService>(dranoVelWebService);
            ServiceProvider.Instance.AddService<IFAQManager>(faqManager);
        }

        /// <summary>
        /// Searches the Dlls folder for the required dll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            int commaIndex = args.Name.IndexOf(",");
            string assemblyName = commaIndex < 0 ? args.Name : args.Name.Substring(0, commaIndex);

            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dlls", assemblyName + ".dll");
            if (!File.Exists(filePath))
            {
                // Null lets the runtime report its usual load failure.
                return null;
            }

            // Loading from bytes leaves the file unlocked.
            return Assembly.Load(File.ReadAllBytes(filePath));
        }


        /// <summary>
        /// Verify singleton
        /// If another instance holds the mutex, bring its window to top and exit; keep old instance instead of new one
        /// </summary>
        /// <returns>False when another instance runs and this one shuts down.</returns>
        bool VerifySingleton()
        {
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                // In the first copy, WaitOne succeeds recursively on top of the initial ownership,
                // so this release undoes only that wait and the name stays held.
                mutex.ReleaseMutex();
                return true;
            }
            else
            {
                //EvlaRia.Hub main exe already running, wake it to top; exit current one.
                Process runningInstance = Process.GetProcessesByName(GetType().Assembly.GetName().Name).OrderBy(p => p.Id).FirstOrDefault(p => p.Id != Process.GetCurrentProcess().Id);
                if (runningInstance != null)
                    WindowsOperation.ShowActiveWindow(HubConsts.EvlaRiaTitle);
                Shutdown();
                return false;
            }
        }

        /// <summary>
        /// Parse command line arguments which is provided by external source on starting application
        /// </summary>
        /// <param name="args"></param>
        void ParseArguments(string[] args)
        {
            foreach (string arg in args)
            {
                try
                {
                    // Only the first two parts count: "a=b=c" gives key "a", value "b". Arguments
                    // without '=' are skipped.
                    string[] parts = arg.Split(new char[] { '=' });
                    if (parts.Length > 1)
                    {
                        // A duplicate key throws here; the first value is kept and the duplicate
                        // is logged.
                        arguments.Add(parts[0], parts[1]);
                    }

                }
                catch (Exception e)
                {
                    LogService.Error("ParseArguments", "Invalid parameter " + arg + ", Exception: " + e.Message);
                }
            }
        }

        void DeleteUserConfigFile(string configPath)
        {
            if (string.IsNullOrWhiteSpace(configPath) == true)
            {
                return;
            }

            try
            {
                if (System.IO.File.Exists(configPath) == true)
                {
                    System.IO.File.Delete(configPath);
                }
            }
            catch (Exception ex)
            {
                LogService.Error("configPath", ex.ToString());
            }
        }

        /// <summary>
        /// Return argument by key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetArgument(string key, string defaultValue)
        {
            string value;
            // Keys use the default comparer, so lookups are case-sensitive.
            if (this.arguments.TryGetValue(key, out value))
            {
                return value;
            }

            return defaultValue;
        }
    }
}
