/*
 * Tests ShellStartup through ShellRun, which resets the ShellServiceProvider singleton and lays
 * out Data\Product.zip and the package zips before each start. The command-line test calls
 * Initialize only and checks where each switch lands in the InstallContext4, the shell settings
 * and the configuration. The other start tests call ShellRun.Start, which runs RunAsync only when
 * Initialize succeeded. They check the package cache, the extracted manifests, component
 * selection, manifest downloads from a StandInServer and the WebView2 plug-in's version check.
 */
using System;
using System.IO;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Tests.Web;
using PelreLin.EvlaRia.Utility.Interface;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Shell
{
    /// <summary>
    /// Joins ShellStartCollection so xUnit runs these tests one after another and never alongside
    /// other starts that use the same Data and Redist folders and the same HKLM key.
    /// </summary>
    [Collection(ShellStartCollection.Name)]
    public class ShellStartTests
    {
        /// <summary>
        /// Names the same file that WritePackage copies under Plugins/ when it is given
        /// ShellRun.WebViewPlugin, so manifest and zip agree on the plug-in.
        /// </summary>
        private const string WebViewPluginElement = "<Plugin>PelreLin.WebViewDetector.Plugin.dll</Plugin>";

        /// <summary>
        /// Install and self-upgrade as the Hub's InstallShellExecutor sends them, a downloaded image
        /// as InstallNativeExecutor starts it (no -Action, no -OnlineMode) and a silent uninstall by
        /// hand.
        /// </summary>
        [Theory]
        [InlineData("-Action=Install -VersionStatus=Latest -OnlineMode=Online -Owner=EvlaRia -Culture=zh-Hans -DownloadPath=/tmp/EvlaRia.Downloads -Region=1 -ServerUrl=http://127.0.0.1:9/api?a=b", InstallMode.Install, false, false, "zh-Hans", VersionStatus.Latest)]
        [InlineData("-UpgradeFrom=0123456789abcdef -Action=SelfUpgrade -OnlineMode=Online -Owner=EvlaRia -Culture=en -Region=0 -ServerUrl=http://127.0.0.1:9/", InstallMode.SelfUpgrade, false, false, "en", VersionStatus.Normal)]
        [InlineData("-Culture=zh-Hant -Owner=EvlaRia -VersionStatus=Beta", InstallMode.None, true, false, "zh-Hant", VersionStatus.Beta)]
        [InlineData("/quiet -Action=Uninstall -Culture=en -Reboot=ReallySuppress", InstallMode.Uninstall, true, true, "en", VersionStatus.Normal)]
        public void Command_line_is_read_into_the_context(string commandLine, InstallMode mode, bool offline, bool silent, string culture, VersionStatus status)
        {
            // A fresh run per row: disposing it deletes Data, so the zips written for one row are
            // gone before the next row starts.
            using (var run = new ShellRun())
            {
                // Initialize expects Product.zip in Data; UpgradeFromProduct.zip is written for
                // every row, yet the check at 184 expects UpgradeFromProductPackage only when
                // -UpgradeFrom is passed.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product"), name: "Product.zip");
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product"), name: "UpgradeFromProduct.zip");
                // Splits on single spaces with no empty-entry removal, unlike Start; none of these
                // command lines has doubled spaces. The result is keyed by switch name, as
                // ContainsKey("-Owner") below shows.
                var arguments = ShellStartup.ParseArguments(commandLine.Split(' '));

                // Only Initialize runs here; RunAsync is not called, so the test checks parsing
                // and context setup without the rest of the start.
                Assert.True(run.Startup.Initialize(arguments).Success);

                InstallContext4 context = run.Context;
                var settings = run.Services.GetService<IShellSettings>();
                // The context is registered as IInstallContext in the same provider, so anything
                // that reads the provider gets this instance.
                Assert.Same(context, run.Services.GetService(typeof(IInstallContext)));
                Assert.Equal(mode, context.InstallMode);
                Assert.Equal(offline, context.IsOfflineInstall);
                Assert.Equal(silent, context.IsSilentInstallMode);
                Assert.Equal(status, context.VersionStatus);
                Assert.Equal(culture, settings.SelectedCulture.Name);
                Assert.Equal(culture, context.Configuration.CultureName);
                // Standalone means no -Owner: only the uninstall row omits it and so expects
                // IsStandalone true.
                Assert.Equal(!arguments.ContainsKey("-Owner"), context.IsStandalone);
                Assert.Equal(arguments.ContainsKey("-UpgradeFrom"), context.UpgradeFromProductPackage != null);
                // ServerRegion holds the raw -Region text, for example "1" in the first row, and
                // null in the last two rows, which pass no -Region.
                Assert.Equal(context.GetArgument("-Region", null), context.ServerRegion);
                string serverUrl = commandLine.Split(' ').FirstOrDefault(a => a.StartsWith("-ServerUrl="))?.Substring("-ServerUrl=".Length);
                Assert.Equal(serverUrl ?? "https://localhost:44359", settings.RemoteServerUrl);
                // Passing -DownloadPath turns on saving downloads and becomes the directory;
                // without it the directory is the empty string.
                Assert.Equal(arguments.ContainsKey("-DownloadPath"), context.Configuration.IsSavingDownloads);
                Assert.Equal(context.GetArgument("-DownloadPath", string.Empty), context.Configuration.SavingDownloadsDirectory);
                // Only the silent row passes -Reboot=ReallySuppress; every other row expects
                // InstallRebootMode.None.
                Assert.Equal(silent ? InstallRebootMode.ReallySuppress : InstallRebootMode.None, ((IInstallConfiguration2)context.Configuration).RebootMode);
            }
        }

        [Fact]
        public void Help_switch_asks_for_the_help_of_the_switches()
        {
            // "/?" counts as help even when another switch comes before it.
            Assert.True(ShellStartup.IsHelp(ShellStartup.ParseArguments(new[] { "-Culture=en", "/?" })));

            var viewModel = new HelpViewModel();
            // Joins the three option groups in this order; the result must be exactly these four
            // commands in this order, each with a non-blank description.
            var options = viewModel.DisplayOptions.Concat(viewModel.InstallOptions).Concat(viewModel.HelpOptions).ToList();
            Assert.Equal(new[] { "/quiet", "-Action", "-Reboot", "/? or /help" }, options.Select(o => o.Command));
            Assert.All(options, o => Assert.False(string.IsNullOrWhiteSpace(o.Description)));
        }

        [Fact]
        public void Offline_init_loads_the_product_tree_from_Data_extracts_it_and_chooses_its_components()
        {
            using (var run = new ShellRun())
            {
                // Builds a chain: the product references component, which references shared.
                Guid component = Guid.NewGuid(), shared = Guid.NewGuid();
                // With no name given, each zip is saved as its package id plus ".zip", which the
                // cache assertion relies on.
                string sharedId = ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(shared, "Component"));
                string componentId = ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(component, "Component", ShellRun.Ref(shared)));
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(component)), name: "Product.zip");

                // No -Action is passed, yet after the full start the mode is Install (218),
                // whereas the Initialize-only row without -Action expects None.
                IResult result = run.Start("-Culture=en -Owner=EvlaRia -VersionStatus=Latest");

                Assert.True(result.Success, result.Message);
                Assert.Equal(InstallMode.Install, run.Context.InstallMode);
                // The cache lists the product first, then the component, then its dependency, in
                // reference order.
                Assert.Equal(new[] { "Product.zip", componentId + ".zip", sharedId + ".zip" }, run.Context.PackageCache.GetPackages().Select(p => p.ArchiveFile.Name));
                string temp = run.Services.GetService<IInstallEnvironment>().GetTempDirectory().FullName;
                // Each cached zip is extracted into a folder named after the zip file, inside the
                // environment's temp directory.
                Assert.All(run.Context.PackageCache.GetPackages(), p => Assert.True(File.Exists(Path.Combine(temp, p.ArchiveFile.Name, "Manifest.xml"))));

                // Selection puts the dependency before its dependent and leaves out the product
                // itself: shared, then component.
                run.Startup.SelectProductComponents();
                Assert.Equal(new[] { sharedId, componentId }, run.Context.Configuration.PackagesToInstall.Select(p => p.Package.GetPackageId()));
            }
        }

        [Fact]
        public void Offline_init_fails_when_a_referenced_package_is_missing()
        {
            using (var run = new ShellRun())
            {
                // The product references a random Guid that has no zip in Data, so the tree cannot
                // load.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(Guid.NewGuid())), name: "Product.zip");

                IResult result = run.Start("-Action=Install -Culture=en -Owner=EvlaRia");

                Assert.False(result.Success);
                // The result carries the generic MainViewMsgCannotLoadInstallation text, not the
                // id of the missing package.
                Assert.Equal(Resources.MainViewMsgCannotLoadInstallation, result.Message);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Online_init_downloads_the_manifests_the_package_store_lacks(bool serverHasAll)
        {
            Guid component = Guid.NewGuid(), shared = Guid.NewGuid();
            // The server's folder lives under TestEntry.MachineFolder, the temp folder the whole
            // test process uses.
            string serverData = Path.Combine(TestEntry.MachineFolder, "ShellServer" + Guid.NewGuid().ToString("N"));
            string packages = Path.Combine(serverData, "packages");
            // When serverHasAll is false the shared manifest is written outside packages, so the
            // server cannot serve it, while the component's manifest is always under packages.
            string sharedId = ShellRun.WritePackage(Path.Combine(serverHasAll ? packages : serverData, "shared"), ShellRun.Manifest(shared, "Component"), name: "Manifest.zip");
            string componentId = ShellRun.WritePackage(Path.Combine(packages, "component"), ShellRun.Manifest(component, "Component", ShellRun.Ref(shared)), name: "Manifest.zip");
            // The server is created first and disposed last, so it outlives the run.
            using (var server = new StandInServer(serverData))
            using (var run = new ShellRun())
            {
                // Data holds only the product, so the component and shared manifests must come
                // from the server.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(component)), name: "Product.zip");

                IResult result = run.Start("-Action=Install -OnlineMode=Online -Owner=EvlaRia -Culture=en -Region=0 -ServerUrl=" + server.BaseUrl);

                Assert.Equal(serverHasAll, result.Success);
                // The component manifest reaches the package store in both rows; the shared one
                // only when the server has it.
                Assert.True(File.Exists(InstallationUtility.GetPackagePath(componentId)));
                Assert.Equal(serverHasAll, File.Exists(InstallationUtility.GetPackagePath(sharedId)));
                // Counts the product, the component and, when served, shared: 3, or 2 when shared
                // is missing.
                Assert.Equal(serverHasAll ? 3 : 2, run.Context.PackageCache.GetPackages().Count);
                if (!serverHasAll)
                {
                    Assert.Equal(Resources.FailureMsgDownloadManifest, result.Message);
                }
            }
        }

        /// <summary>
        /// The WebView2 detector in a component's Plugins folder is loaded and run by the start: it
        /// passes from the runtime's minimum version on, and stops the start with its message below.
        /// </summary>
        [Theory]
        [InlineData("92.0.902.67", true)]
        [InlineData("92.0.902.66", false)]
        public void WebView_plugin_of_a_package_lets_the_start_pass_only_with_the_runtime_it_needs(string runtimeVersion, bool passes)
        {
            using (var run = new ShellRun())
            {
                Guid component = Guid.NewGuid();
                // Passing ShellRun.WebViewPlugin zips the detector DLL under Plugins/ beside the
                // manifest that names it.
                string componentId = ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(component, "Component", plugin: WebViewPluginElement), ShellRun.WebViewPlugin);
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(component)), name: "Product.zip");
                // The two rows differ only in the last version field, so the line between pass and
                // fail lies exactly at 92.0.902.67.
                ShellRun.SetWebViewVersion(runtimeVersion);

                IResult result = run.Start("-Action=Install -Culture=en -Owner=EvlaRia");

                // The plug-in is loaded for the component in both rows, whether or not its check
                // then stops the start.
                Assert.Equal("WebView2Plugin", Assert.Single(run.Services.GetService<IPluginManager>().GetPlugins(componentId)).Name);
                Assert.Equal(passes, result.Success);
                if (!passes)
                {
                    // The message uses the product's manifest name, "Sample " plus the type, and
                    // links the WebView2 runtime page.
                    Assert.Contains("Before installing Sample Product", result.Message);
                    Assert.Contains("https://developer.microsoft.com/en-us/microsoft-edge/webview2", result.Message);
                }
            }
        }
    }
}
