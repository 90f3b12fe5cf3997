using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Microsoft.Win32;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Shell
{
    /// <summary>
    /// One start of Setup.exe as App runs it, with a fresh program service provider (the one the
    /// view models read): the test lays out what the Hub prepares beside the program
    /// (Data\Product.zip, Data\&lt;id&gt;.zip, Redist\) and passes a command line. Dispose removes the
    /// Data and Redist folders (a run started inside another shares them) and the run's temp folder.
    /// </summary>
    sealed class ShellRun : IDisposable
    {
        public static readonly string TestDirectory = Path.GetDirectoryName(new Uri(typeof(ShellRun).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// The WebView2 detector (PelreLin.WebViewDetector.Plugin) as a package ships it.
        /// </summary>
        public static readonly string WebViewPlugin = Path.Combine(TestDirectory, "PelreLin.WebViewDetector.Plugin.dll");

        public ShellRun()
        {
            Directory.CreateDirectory(DataDir);
            typeof(ShellServiceProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Services = ShellServiceProvider.Instance;
            Startup = new ShellStartup(Services);
        }

        public static string DataDir => InstallPathHelper.GetPackageDataDir();

        public static string RedistDir => InstallPathHelper.GetRedistDir();

        public ShellServiceProvider Services { get; }

        public ShellStartup Startup { get; }

        public InstallContext4 Context => Startup.Context;

        public IResult Start(string commandLine)
        {
            IResult result = Startup.Initialize(ShellStartup.ParseArguments(commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            return result.Success ? Startup.RunAsync().GetAwaiter().GetResult() : result;
        }

        public static string Manifest(Guid id, string type, string dependencies = "", string plugin = "")
        {
            return $@"<Manifest PackageDefVer=""1.0.3"">
  <Identity><ComponentId>{id}</ComponentId><Platform>Windows</Platform><Arch>x64</Arch><Version>1.0.0</Version></Identity>
  <Metadata><Name>Sample {type}</Name><Type>{type}</Type><DefaultLang>en-US</DefaultLang><UseShell>true</UseShell></Metadata>
  <Dependencies>{dependencies}</Dependencies>
  <InstallInfo><InstallFile><FileName>{id}.msi</FileName></InstallFile></InstallInfo>
  <Plugins>{plugin}</Plugins>
</Manifest>";
        }

        public static string Ref(Guid id)
        {
            return $@"<Package ComponentId=""{id}"" Platform=""Windows"" Arch=""x64"" Version=""1.0.0"" />";
        }

        /// <summary>
        /// Writes a package zip (Manifest.xml, and the plug-in under Plugins/) into the folder as
        /// &lt;package id&gt;.zip, or under the given name, and returns its package id.
        /// </summary>
        public static string WritePackage(string folder, string manifest, string pluginFile = null, string name = null)
        {
            string path = Path.Combine(Directory.CreateDirectory(folder).FullName, Guid.NewGuid().ToString("N"));
            using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("Manifest.xml").Open()))
                {
                    writer.Write(manifest);
                }

                if (pluginFile != null)
                {
                    byte[] plugin = File.ReadAllBytes(pluginFile);
                    using (Stream entry = archive.CreateEntry("Plugins/" + Path.GetFileName(pluginFile)).Open())
                    {
                        entry.Write(plugin, 0, plugin.Length);
                    }
                }
            }

            string packageId = new RaldaFen(new FileInfo(path)).GetPackageId();
            File.Move(path, Path.Combine(folder, name ?? packageId + ".zip"));
            return packageId;
        }

        /// <summary>
        /// Sets the WebView2 runtime's version ("pv") where Windows keeps it for 32-bit programs.
        /// </summary>
        public static void SetWebViewVersion(string version)
        {
            string software = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node" : "SOFTWARE";
            Registry.SetValue($@"HKEY_LOCAL_MACHINE\{software}\Microsoft\EdgeUpdate\Clients\{{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}}", "pv", version);
        }

        public void Dispose()
        {
            Services.GetService<IInstallEnvironment>()?.Clear();
            if (Directory.Exists(DataDir))
            {
                Directory.Delete(DataDir, true);
            }

            if (Directory.Exists(RedistDir))
            {
                Directory.Delete(RedistDir, true);
            }
        }
    }

    /// <summary>
    /// The starts share the Data folder beside the program and the registry, so they run one at a
    /// time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ShellStartCollection
    {
        public const string Name = "Shell start";
    }
}
