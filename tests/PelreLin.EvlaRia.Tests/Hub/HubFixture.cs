/*
 * Builds the machine the Hub tests share. Package manifests, install files, app ids, release notes
 * and FAQ content are written into a folder that a StandInServer then serves. A background thread
 * runs a WPF Dispatcher, and the registry and the install database are seeded before any service
 * exists. Services are then registered in the process-wide ServiceProvider.Instance, and the
 * start-up sequence runs against the server. The order matters: files come before the server, the
 * dispatcher before its registration, and the seeding before the services that read it. Tests
 * reach everything through Get<T> and the package ids kept in the public fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PelreLin.DranoVel.Web.Wrapper;
using PelreLin.EvlaRia.Hub;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Hub.Library.FAQ;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Tests.Web;
using PelreLin.EvlaRia.Web;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    /// <summary>
    /// The Hub's services share one ServiceProvider.Instance, so all Hub tests run in one collection, after the others
    /// (the storage tests share the database).
    /// </summary>
    [CollectionDefinition("Hub", DisableParallelization = true)]
    public class HubCollection : ICollectionFixture<HubFixture>
    {
    }

    /// <summary>
    /// A machine with the Hub started as App.InitializeServices and MainViewModel.InitializeAsync start it, against
    /// the stand-in server serving: Studio 2.0 and 2.1 (shell products, each with a Core component), Tool 1.0 (a
    /// plain product with a ToolCore component) and its patch 1.0.1 (a ToolFix patch component), the DranoVel app
    /// ids, release notes and the FAQ. Before the start
    /// Studio 2.0 and Tool 1.0 are recorded as installed, and only Core 2.0 is detected (registry).
    /// </summary>
    public sealed class HubFixture : IAsyncLifetime
    {
        /// <summary>
        /// Current-user registry key read by the detection rules. Only this key gets a Version
        /// value; Tool's rule reads CoreKey + "Tool", which is never written, so Tool 1.0 is not
        /// detected.
        /// </summary>
        public const string CoreKey = @"HKEY_CURRENT_USER\Software\EvlaRiaHubTests\Core";

        public readonly string Folder = Directory.CreateDirectory(Path.Combine(TestEntry.MachineFolder, "hub-server")).FullName;
        public readonly string DownloadFolder = Directory.CreateDirectory(Path.Combine(TestEntry.MachineFolder, "Downloads")).FullName;
        /// <summary>
        /// The Hub takes Windows folder paths only (StringValidationExtensions.ValidatePath); a path starting with "//"
        /// passes as a share path and names the same folder here.
        /// </summary>
        public string DownloadLocation => "/" + DownloadFolder;
        /// <summary>
        /// Event arguments raised during start-up and later. Writes go through Record, which locks
        /// the list.
        /// </summary>
        public readonly List<EventArgs> Events = new List<EventArgs>();
        private Thread dispatcherThread;

        public StandInServer Server { get; private set; }
        public Dispatcher Dispatcher { get; private set; }
        public HubSettings Settings { get; private set; }
        /// <summary>
        /// Package ids returned by Package: each is generated from the component id, platform, arch
        /// and version, so Studio20 and Studio21 differ only by version.
        /// </summary>
        public string Studio20, Studio21, Tool, ToolPatch;

        /// <summary>
        /// Every Get resolves from the one process-wide instance, so registrations made here are
        /// seen by all Hub tests.
        /// </summary>
        public ServiceProvider Services => ServiceProvider.Instance;
        public T Get<T>() where T : class => Services.GetService<T>();

        public async Task InitializeAsync()
        {
            // studio and tool are category ids shared by the versions of each product. core and
            // toolCore are component ids; toolCore is reused by the ToolFix patch at 1.0.1.
            Guid studio = Guid.NewGuid(), core = Guid.NewGuid(), tool = Guid.NewGuid(), toolCore = Guid.NewGuid();
            // Components carry an install file with its bytes and a registry detection rule. Core
            // 2.0 compares against Value 2.0, which matches the 2.0.0 written to CoreKey below.
            Package("core20", "Core", core, "2.0.0", "Component", "<UseShell>true</UseShell>", "", "Core.msi", new byte[] { 1, 2, 3, 4 },
                $@"<Detection Type=""RegistryValue"" Comparison=""Equal, Greater"" Path=""{CoreKey}"" Name=""Version"" Value=""2.0"" />");
            Package("core21", "Core", core, "2.1.0", "Component", "<UseShell>true</UseShell>", "", "Core.msi", new byte[] { 5, 6, 7 },
                $@"<Detection Type=""RegistryValue"" Comparison=""Equal, Greater"" Path=""{CoreKey}"" Name=""Version"" Value=""2.1"" />");
            // Products have no install file and an empty detection list; they point at their
            // component version through a Ref dependency.
            Studio20 = Package("studio20", "Studio", studio, "2.0.0", "Product", "<UseShell>true</UseShell>", Ref(core, "2.0.0"), null, null, "");
            Studio21 = Package("studio21", "Studio", studio, "2.1.0", "Product", "<UseShell>true</UseShell>", Ref(core, "2.1.0"), null, null, "");
            Package("toolcore", "ToolCore", toolCore, "1.0.0", "Component", "<UseShell>false</UseShell>", "", "ToolSetup.exe", new byte[] { 8 },
                $@"<Detection Type=""RegistryValue"" Comparison=""Equal"" Path=""{CoreKey}Tool"" Name=""Version"" Value=""1.0"" />");
            Tool = Package("tool", "Tool", tool, "1.0.0", "Product", "<UseShell>false</UseShell>", Ref(toolCore, "1.0.0"), null, null, "");
            // The patch shares toolCore's component id at version 1.0.1, and ToolPatch depends on
            // it.
            Package("toolfix", "ToolFix", toolCore, "1.0.1", "Patch", "<UseShell>false</UseShell>", "", "ToolFix.msp", new byte[] { 9 }, "");
            ToolPatch = Package("toolpatch", "Tool", tool, "1.0.1", "Product", "<UseShell>false</UseShell>", Ref(toolCore, "1.0.1"), null, null, "");
            // App ids that the usage-event tests expect: 7 for the launch, 21 for Studio and 22
            // for Tool.
            Write("dranovel/apps.txt", "EvlaRia=7\nStudio=21\nTool=22");
            // Culture folder that the release-notes test finds for "en" and version 2.0.0.
            Write("dranovel/releasenotes/Studio/V2.0.0/1033/notes.pdf", "Studio 2.0 notes");
            Write("faq/0/Menus.json", @"{""enu"":[{""Name"":""Start"",""Url"":""https://help.example/start"",""Order"":1}]}");
            // The writer is disposed before the archive, so the entry's content is flushed before
            // the zip file is finished.
            using (var zip = ZipFile.Open(Path.Combine(Folder, "faq", "0", "FAQ.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("PELRELIN-OSW_EvlaRia_FAQ_ENU.pdf").Open()))
            {
                writer.Write("FAQ");
            }

            // Started only after every file is in place. Its address is also set as the static
            // WebService.BaseUrl.
            Server = new StandInServer(Folder);
            PelreLin.DranoVel.Web.WebService.BaseUrl = Server.BaseUrl;
            // Signals once the thread has created its Dispatcher, so Dispatcher is set before
            // InitializeServices registers it.
            var started = new ManualResetEventSlim();
            dispatcherThread = new Thread(() =>
            {
                Dispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                // Run blocks and processes work for this thread until DisposeAsync calls
                // InvokeShutdown. IsBackground keeps the thread from holding the process open.
                Dispatcher.Run();
            }) { IsBackground = true };
            dispatcherThread.Start();
            started.Wait();

            // Already on the machine: Studio 2.0 (its Core detected) and Tool 1.0 (no longer detected).
            Registry.SetValue(CoreKey, "Version", "2.0.0");
            // Seeds the install database before the services start, so the product manager finds
            // Studio 2.0 and Tool 1.0 already marked Installed.
            var db = new InstallationManager2();
            foreach (var (id, name, category, version) in new[] { (Studio20, "Studio", studio, "2.0.0"), (Tool, "Tool", tool, "1.0.0") })
            {
                db.ProductRepo.AddProduct(new ProductEntity { ProductId = id, ProductName = name, CategoryId = category.ToString(), Platform = "Windows", Arch = "x64", Version = new Version(version), InstallStatus = (int)ProductInstallState.Installed });
            }

            // Registration must come first, because StartAsync resolves every service it calls
            // through Get.
            InitializeServices();
            await StartAsync();
        }

        /// <summary>
        /// App.InitializeServices, with the stand-in's address as ServerUrl and the download folder of this machine.
        /// </summary>
        private void InitializeServices()
        {
            // DownloadLocation is set before DownloadManager is built with these settings.
            Settings = new HubSettings(ServiceProvider.Instance);
            Settings.DownloadLocation = DownloadLocation;
            ServicePointManagerInitializer.Initialize();
            var releaseNotesProvider = new ReleaseNotesProvider();
            var installationManager = new InstallationManager2();
            // Objects are built first and registered below; their constructors receive the
            // provider itself.
            IProductManager productManager = new ProductManager(ServiceProvider.Instance);
            IPackageProvider packageProvider = new PackageProvider();
            IInstallManager installManager = new InstallManager(ServiceProvider.Instance);
            IDownloadManager2 downloadManager = new DownloadManager(ServiceProvider.Instance, Settings);
            ILogonService logonService = new LogonService(ServiceProvider.Instance);
            IHubEnvironment hubEnv = new HubEnvironment(ServiceProvider.Instance);
            WebService webService = new AzureService(Server.BaseUrl);
            IDranoVelWebService dranoVelWebService = new DranoVelWebService(ServiceProvider.Instance, new AppEventService(), webService);
            IFAQManager faqManager = new FAQManager(ServiceProvider.Instance);

            Services.AddService<IHubSettings>(Settings);
            Services.AddService<InstallationManager2>(installationManager);
            Services.AddService<ReleaseNotesProvider>(releaseNotesProvider);
            Services.AddService<IProductManager>(productManager);
            Services.AddService<IPackageProvider>(packageProvider);
            Services.AddService<IInstallManager>(installManager);
            // Registers the dispatcher running on the background thread.
            Services.AddService<Dispatcher>(Dispatcher);
            Services.AddService<IDownloadManager2>(downloadManager);
            Services.AddService<ILogonService>(logonService);
            Services.AddService<IHubEnvironment>(hubEnv);
            Services.AddService<WebService>(webService);
            Services.AddService<IDranoVelWebService>(dranoVelWebService);
            Services.AddService<IFAQManager>(faqManager);
        }

        /// <summary>
        /// The steps of MainViewModel.InitializeAsync; the events it listens to are recorded.
        /// </summary>
        private async Task StartAsync()
        {
            var products = Get<IProductManager>();
            // Handlers are attached before the network checks, so the connection change that
            // CheckNetworkHealth raises is recorded.
            products.AvailableUpdatesChanged += (s, e) => Record(e);
            Get<IHubEnvironment>().WebServiceConnectionChanged += (s, e) => Record(e);
            await Get<WebService>().CheckAvailableEndpoint();
            await Get<IHubEnvironment>().CheckNetworkHealth();
            var isLogin = Get<ILogonService>().LoginByUserCache();
            await Get<IDranoVelWebService>().SendLaunchEventAsync();
            // Products are synchronized here only when LoginByUserCache returns false.
            if (!isLogin)
            {
                await products.Synchronize();
            }

            await products.CheckAvailableInstallerAsync();
            await Get<IFAQManager>().SynchronizeAsync();
        }

        /// <summary>
        /// Used as the event handler, so it takes the lock before adding.
        /// </summary>
        public void Record(EventArgs e)
        {
            lock (Events)
            {
                Events.Add(e);
            }
        }

        /// <summary>
        /// A new synchronization once the one running and the 2 s pause after it are over.
        /// </summary>
        public async Task SynchronizeAsync()
        {
            var products = Get<IProductManager>();
            // Waits at least one 2.1 s delay, then keeps waiting while a synchronization runs. For
            // example, if a run ends 0.5 s in, the first delay ends at 2.1 s, already past the 2 s
            // pause.
            do
            {
                await Task.Delay(2100);
            }
            while (products.IsSynchronizing);
            await products.Synchronize();
        }

        /// <summary>
        /// The records the stand-in server keeps of what was posted to the path.
        /// </summary>
        public JArray Posted(string path)
        {
            using (var client = new WebClient())
            {
                // Plain GET on the server's base address plus path; the response must parse as a
                // JSON array.
                return JArray.Parse(client.DownloadString(Server.BaseUrl + path));
            }
        }

        public void Write(string path, string text)
        {
            // path is relative to Folder; missing parent folders are created first.
            var file = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public static string Ref(Guid id, string version)
        {
            // Dependency element naming a component id and version with install type Compact.
            return $@"<Package ComponentId=""{id}"" Platform=""Windows"" Arch=""x64"" Version=""{version}"" InstallType=""Compact"" />";
        }

        public string Package(string folder, string name, Guid id, string version, string type, string metadata, string dependencies, string installFile, byte[] content, string detections)
        {
            // Each package gets its own folder holding Manifest.zip, which contains a single
            // Manifest.xml.
            var package = Directory.CreateDirectory(Path.Combine(Folder, "packages", folder)).FullName;
            using (var zip = ZipFile.Open(Path.Combine(package, "Manifest.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Manifest.xml").Open()))
            {
                // Both the metadata fragment and the detections are inserted verbatim; the
                // InstallFile element appears only when installFile is not null.
                writer.Write($@"<Manifest PackageDefVer=""1.0.3"">
  <Identity><ComponentId>{id}</ComponentId><Platform>Windows</Platform><Arch>x64</Arch><Version>{version}</Version></Identity>
  <Metadata><Name>{name}</Name><Description>{name} {version}</Description><Type>{type}</Type><DefaultLang>en-US</DefaultLang><SupportDownload>true</SupportDownload><VersionStatus>Latest</VersionStatus>{metadata}</Metadata>
  <Dependencies>{dependencies}</Dependencies>
  <InstallInfo><Detections>{detections}</Detections>{(installFile == null ? "" : $"<InstallFile><FileName>{installFile}</FileName></InstallFile>")}</InstallInfo>
</Manifest>");
            }

            // Install file bytes are written next to the manifest only for packages that name one.
            if (installFile != null)
            {
                File.WriteAllBytes(Path.Combine(package, installFile), content);
            }

            return PackageIdGenerator.Generate(id, "Windows", "x64", new Version(version));
        }

        public Task DisposeAsync()
        {
            // Null-conditional calls, because initialization may stop before the server or
            // dispatcher exists. InvokeShutdown ends the Run loop, which lets the thread exit.
            Server?.Dispose();
            Dispatcher?.InvokeShutdown();
            return Task.CompletedTask;
        }
    }
}
