/*
 * Drives whole Setup.exe jobs and single executors against installers that are written as shell
 * scripts, then checks what the scripts logged and what the storage recorded. The static
 * constructor puts an msiexec script first on PATH, and each instance deletes the shared log, so
 * Logged holds only the current test's lines. Packages are assembled from XML fragments (Exe,
 * Size, Detection, Installed) and written into ShellRun.DataDir by WriteProduct or Load. A job
 * test starts a ShellRun, creates the page view models in the order the pages would, and blocks in
 * Complete until the context raises a completion event. AssertProduct then reads the
 * InstallationManager repositories, and the probe subclasses expose protected executor members to
 * the theories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Tests.Web;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Shell
{
    /// <summary>
    /// Each job of Setup.exe from its start to its result, through the view models its pages (or
    /// /quiet) create. The installers are stand-in scripts that log their name and arguments and
    /// exit 0 or 1; msiexec is one of them, on PATH.
    /// </summary>
    [Collection(ShellStartCollection.Name)]
    public class ShellJobTests
    {
        /// <summary>
        /// Tests append the action name directly, so Start + "Install" gives "-Owner=EvlaRia
        /// -Culture=en -Action=Install"; anything after it needs its own leading space.
        /// </summary>
        private const string Start = "-Owner=EvlaRia -Culture=en -Action=";
        /// <summary>
        /// Every script appends to this file, and ArgumentPlugin builds the same path itself, so
        /// the two must stay in step.
        /// </summary>
        private static readonly string Log = Path.Combine(TestEntry.MachineFolder, "installers.log");

        /// <summary>
        /// Runs once, before the first test of the class, so all job tests share one msiexec
        /// script.
        /// </summary>
        static ShellJobTests()
        {
            string tools = Path.Combine(TestEntry.MachineFolder, "Tools");
            Script(Path.Combine(tools, "msiexec"));
            // Prepending Tools means a bare "msiexec" resolves to the script ahead of any other
            // msiexec on PATH; the change holds for the rest of the process.
            Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with no log;
        /// File.Delete does nothing when the file is absent.
        /// </summary>
        public ShellJobTests()
        {
            File.Delete(Log);
        }

        /// <summary>
        /// Reads the file again on each access, so polling it (as the cancel test does) sees new
        /// lines; with no file it is empty, which is what Assert.Empty expects when no installer
        /// ran.
        /// </summary>
        private static string[] Logged => File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];

        /// <summary>
        /// A modify that deselects the component then saves its image and shell over the ones in
        /// the same download folder, and ends.
        /// </summary>
        [Fact]
        public void Online_install_downloads_runs_and_records_the_product_and_saves_the_offline_image()
        {
            // The fresh GUID names the server folder, the component and the download folder, so
            // repeated runs never reuse an earlier image.
            Guid component = Guid.NewGuid();
            string serverData = Path.Combine(TestEntry.MachineFolder, "JobServer" + component.ToString("N"));
            // The marker is absent at first, so the component's detection reports it as not
            // installed and the install runs it.
            string marker = Marker(false);
            // The component manifest and its .msi sit together under packages/c on the server; the
            // expected file text is compared after the download.
            string componentId = ShellRun.WritePackage(Path.Combine(serverData, "packages", "c"), Manifest(component, $"<InstallFile><FileName>{component}.msi</FileName></InstallFile><Detections>{Installed(marker)}</Detections>"), name: "Manifest.zip");
            File.WriteAllText(Path.Combine(serverData, "packages", "c", component + ".msi"), "the installer");
            string downloads = Path.Combine(TestEntry.MachineFolder, "Downloads" + component.ToString("N"));
            using (var server = new StandInServer(serverData))
            using (var run = new ShellRun())
            {
                // Only the product is local; it refers to the component, which has to come from
                // the server.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(component)), name: "Product.zip");
                // This archive holds the only Setup.exe entry the test creates, and the image
                // check at the end expects Setup.exe in the saved folder.
                using (var shell = new ZipArchive(File.Create(Path.Combine(Directory.CreateDirectory(ShellRun.RedistDir).FullName, "Installer")), ZipArchiveMode.Create))
                {
                    shell.CreateEntry("Setup.exe");
                }

                Assert.True(run.Start($"{Start}Install -OnlineMode=Online -VersionStatus=Latest -DownloadPath={downloads} -ServerUrl={server.BaseUrl}").Success);
                // Page selects the product's components before the installing view model is
                // created, and Complete waits for InstallCompleted.
                IResult result = Complete(run, () => Page(run, () => new OnlineInstallingViewModel()));

                // The same folder form appears in the download-folder theory below: product name,
                // arch and three-field version.
                string image = Path.Combine(downloads, "Sample Product-x64-1.0.0");
                string file = Path.Combine(image, "Redist", component + ".msi");
                Assert.True(result.Success, result.Message);
                Assert.Equal(0, ShellStartup.GetExitCode(result));
                Assert.Equal("the installer", File.ReadAllText(file));
                // msiexec gets the downloaded file from the image's Redist folder; the verbose log
                // path after "/l*v " varies, hence StartsWith.
                Assert.StartsWith($"msiexec /i {file} /qn /l*v ", Assert.Single(Logged));
                AssertProduct(run, ProductInstallState.Installed, componentId);
                Assert.True(File.Exists(Path.Combine(image, "Data", "Product.zip")));
                Assert.Contains(componentId, File.ReadAllText(Path.Combine(image, "InstallImage.dimg")));
                Assert.True(File.Exists(Path.Combine(image, "Setup.exe")));

                // With the marker present the component now detects as installed, and clearing the
                // log leaves only the modify's lines to check.
                File.WriteAllText(marker, string.Empty);
                File.Delete(Log);
                using (var modify = new ShellRun())
                {
                    Assert.True(modify.Start($"{Start}Modify -OnlineMode=Online -VersionStatus=Latest -DownloadPath={downloads} -ServerUrl={server.BaseUrl}").Success);
                    result = Complete(modify, () =>
                    {
                        // Deselecting the only installed component makes the modify a removal,
                        // which the single "msiexec /x" line confirms.
                        new CustomizeViewModel().Components[0].IsSelected = false;
                        return new OnlineModifyingViewModel();
                    });

                    Assert.True(result.Success, result.Message);
                    Assert.StartsWith("msiexec /x ", Assert.Single(Logged));
                    // No ids are passed, so the product stays recorded as Installed with an empty
                    // component list.
                    AssertProduct(modify, ProductInstallState.Installed);
                }
            }
        }

        /// <summary>
        /// The Delta kind reports its progress as XML lines; a BeforeInstall plug-in's argument
        /// reaches the installer and AfterInstall runs after it.
        /// </summary>
        [Fact]
        public void Silent_offline_install_runs_the_installer_from_Redist_with_the_plugin_argument()
        {
            using (var run = new ShellRun())
            {
                // The Delta builder selects ExeComponentInstallExecutor (see the executor theory),
                // which reads the script's output as install messages.
                string componentId = WriteProduct("Product.zip", Exe("setup.exe", "Delta"))[0];
                // The script prints two message lines: Initialize with "Starting", then Progress
                // with "Copying files" at 3 of 8.
                Script(Path.Combine(ShellRun.RedistDir, "setup.exe"), 0,
                    Message("Initialize", "<Data><Message>Starting</Message></Data>"),
                    Message("Progress", "<Data xsi:type=\"InstallProgressMessage\"><Message>Copying files</Message><CurrentProgress>3</CurrentProgress><TotalProgress>8</TotalProgress></Data>"));
                // No -Action is given; RunSilently chooses the job and returns its view model.
                Assert.True(run.Start("/quiet -Owner=EvlaRia -Culture=en").Success);
                // The plug-in is registered after Start, once services exist, and before
                // RunSilently, so it applies to this component's install; PluginFile ties the
                // plug-in's assembly to the cached component package.
                run.Services.GetService<IPluginManager>().AddPluginFile(new PluginFile(run.Context.PackageCache.GetPackage(componentId), typeof(ArgumentPlugin).Assembly));
                BaseInstallingViewModel viewModel = null;

                // The assignment inside the lambda keeps the returned view model for the
                // assertions after completion.
                IResult result = Complete(run, () => viewModel = (BaseInstallingViewModel)run.Startup.RunSilently());

                Assert.True(result.Success, result.Message);
                Assert.IsType<OfflineInstallingViewModel>(viewModel);
                // The status ends on the last message received, the Progress line, not
                // Initialize's "Starting".
                Assert.Equal("Copying files", viewModel.InstallStatus);
                // The installer log path may or may not be quoted, so the regex allows an optional
                // quote on each side; the plug-in's line must follow the installer's.
                Assert.Collection(Logged,
                    line => Assert.Matches(@"^setup\.exe /quiet -log '?.*setup\.exe\.log'? -FromPlugin$", line),
                    line => Assert.Equal("AfterInstall", line));
                AssertProduct(run, ProductInstallState.Installed, componentId);
            }
        }

        /// <summary>
        /// Redist exists but is empty, so the install file cannot be found: the run fails with
        /// 15601, names the file and starts no installer.
        /// </summary>
        [Fact]
        public void Offline_install_without_its_file_in_Redist_fails_with_15601()
        {
            using (var run = new ShellRun())
            {
                WriteProduct("Product.zip", Exe("setup.exe"));
                Directory.CreateDirectory(ShellRun.RedistDir);
                Assert.True(run.Start(Start + "Install").Success);

                IResult result = Complete(run, () => Page(run, () => new OfflineInstallingViewModel()));

                Assert.False(result.Success);
                Assert.Contains("setup.exe", result.Message);
                Assert.Equal(15601, ShellStartup.GetExitCode(result));
                Assert.Empty(Logged);
            }
        }

        /// <summary>
        /// The uninstall string is unquoted and its path holds a space; the uninstaller removes what
        /// the detection finds. The preview's size adds the size of its base package (a component
        /// with the same product code, not installed).
        /// </summary>
        [Fact]
        public void Uninstall_runs_the_uninstall_string_of_each_listed_component_and_marks_the_product_uninstalled()
        {
            using (var run = new ShellRun())
            {
                // UninstallKey adds the braces around this code.
                string code = Guid.NewGuid().ToString().ToUpperInvariant();
                string marker = Marker(true);
                // The uninstaller sits in a folder whose name has a space; deleting the marker
                // makes the detection report uninstalled afterwards.
                string uninstaller = Script(Path.Combine(TestEntry.MachineFolder, "Program Files", code, "unins.exe"), 0, $"rm '{marker}'");
                // The value is unquoted, so finding the executable depends on how the uninstall
                // string is split (see the uninstall-string theory).
                Registry.SetValue(UninstallKey(code), "UninstallString", uninstaller + " /S /norestart");
                // The first info has a size and no install file; the second is the uninstallable
                // component with 1024 bytes, and [1] takes its id. The preview shows 1024 + 2048 =
                // 3072 bytes, which is "3 KB".
                string componentId = WriteProduct("Product.zip", Size(2048), Exe("setup.exe", detections: Detection("SoftwareCodeDetection", code) + Installed(marker)) + Size(1024))[1];
                Assert.True(run.Start(Start + "UnInstall -OnlineMode=Offline").Success);
                // Record reads the product id from run.Context, so it has to come after Start;
                // only the second component is recorded as installed.
                Record(run, componentId);

                IResult result = Complete(run, () =>
                {
                    // Only the recorded component is offered for uninstall, not the size-only one.
                    ConfigureComponent component = Assert.Single(new PreviewViewModel().Components);
                    Assert.Equal(componentId, component.Package.GetPackageId());
                    Assert.Equal("3 KB", component.Size);
                    return new UninstallingViewModel();
                });

                Assert.True(result.Success, result.Message);
                // The script logs the basename of $0, so the line shows "unins.exe" followed by
                // the arguments taken from the uninstall string.
                Assert.Equal("unins.exe /S /norestart", Assert.Single(Logged));
                AssertProduct(run, ProductInstallState.Uninstalled);
            }
        }

        [Fact]
        public void Modify_removes_the_deselected_component_and_adds_the_selected_one()
        {
            using (var run = new ShellRun())
            {
                // The braced, uppercase product code is what msiexec receives with /x when the
                // first component is removed.
                string code = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
                // The first component (a.msi) detects as installed through an existing marker and
                // the second (b.exe) as not installed through a missing one.
                string[] ids = WriteProduct("Product.zip",
                    $"<ProductCode>{code}</ProductCode><InstallFile><FileName>a.msi</FileName></InstallFile><Detections>{Installed(Marker(true))}</Detections>",
                    Exe("b.exe", detections: Installed(Marker(false))));
                // a.msi only needs to exist, because msiexec resolves to the logging script.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(ShellRun.RedistDir).FullName, "a.msi"), string.Empty);
                Script(Path.Combine(ShellRun.RedistDir, "b.exe"));
                Assert.True(run.Start(Start + "Modify -OnlineMode=Offline").Success);
                Record(run, ids[0]);

                IResult result = Complete(run, () =>
                {
                    var page = new CustomizeViewModel();
                    // The initial selection mirrors the recorded state: first selected, second
                    // not.
                    Assert.Equal(new[] { true, false }, page.Components.Select(c => c.IsSelected));
                    page.Components[0].IsSelected = false;
                    page.Components[1].IsSelected = true;
                    return new OfflineModifyingViewModel();
                });

                Assert.True(result.Success, result.Message);
                // The removal runs before the addition: first msiexec /x with the product code,
                // then b.exe with its silent command line.
                Assert.Collection(Logged,
                    line => Assert.StartsWith($"msiexec /x {code} /qn Reboot=ReallySuppress /l*v ", line),
                    line => Assert.Equal("b.exe /quiet", line));
                // Only the added component is left on the product.
                AssertProduct(run, ProductInstallState.Installed, ids[1]);
            }
        }

        /// <summary>
        /// A failure of a component its reference marks critical stops the run the same way, with
        /// the installer's exit code.
        /// </summary>
        [Theory]
        [InlineData(false, 15608)]
        [InlineData(true, 1)]
        public void Cancel_during_install_stops_before_the_next_package_and_exits_with_15608_and_a_critical_failure_with_its_code(bool criticalFailure, int exitCode)
        {
            using (var run = new ShellRun())
            {
                Guid first = Guid.NewGuid(), second = Guid.NewGuid();
                ShellRun.WritePackage(ShellRun.DataDir, Manifest(first, Exe("first.exe")));
                ShellRun.WritePackage(ShellRun.DataDir, Manifest(second, Exe("second.exe")));
                // The Critical attribute is spliced in by replacing the " />" ending of the first
                // Ref, so it depends on that exact ending.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", ShellRun.Ref(first).Replace(" />", $@" Critical=""{criticalFailure}"" />") + ShellRun.Ref(second)), name: "Product.zip");
                // The one-second sleep keeps first.exe running while the cancel arrives; in the
                // critical case the script exits with 1.
                Script(Path.Combine(ShellRun.RedistDir, "first.exe"), criticalFailure ? 1 : 0, "sleep 1");
                Script(Path.Combine(ShellRun.RedistDir, "second.exe"));
                Assert.True(run.Start(Start + "Install").Success);

                // The meanwhile step waits up to 10 seconds for first.exe's log line, so the
                // cancel falls inside the first package's run.
                IResult result = Complete(run, () => Page(run, () => new OfflineInstallingViewModel()), () =>
                {
                    Assert.True(SpinWait.SpinUntil(() => Logged.Length > 0, 10000));
                    if (!criticalFailure)
                    {
                        run.Context.OnInstallCanceled();
                    }
                });

                Assert.False(result.Success);
                Assert.Equal(exitCode, ShellStartup.GetExitCode(result));
                // In both cases second.exe never runs, so the log holds first.exe's line alone.
                Assert.Equal(new[] { "first.exe /quiet" }, Logged);
            }
        }

        [Fact]
        public void Self_upgrade_installs_the_product_and_marks_the_one_it_upgrades_from_uninstalled()
        {
            using (var run = new ShellRun())
            {
                // The old product's id is passed with -UpgradeFrom; its package is written under a
                // different name from the new product.
                string oldProductId = ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product"), name: "UpgradeFromProduct.zip");
                string componentId = WriteProduct("Product.zip", "<InstallFile><FileName>new.msi</FileName></InstallFile>")[0];
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(ShellRun.RedistDir).FullName, "new.msi"), string.Empty);
                Assert.True(run.Start($"-UpgradeFrom={oldProductId} {Start}SelfUpgrade -OnlineMode=Offline").Success);
                var db = run.Services.GetService<InstallationManager>();
                // The old product is recorded after Start (when services exist) so there is an
                // installed record for the upgrade to mark uninstalled.
                db.ProductRepo.AddProduct(new ProductEntity { ProductId = oldProductId, Version = new Version(1, 0), InstallStatus = (int)ProductInstallState.Installed });

                IResult result = Complete(run, () => Page(run, () => new OfflineInstallingViewModel()));

                Assert.True(result.Success, result.Message);
                Assert.StartsWith("msiexec /i ", Assert.Single(Logged));
                AssertProduct(run, ProductInstallState.Installed, componentId);
                Assert.Equal((int)ProductInstallState.Uninstalled, db.ProductRepo.GetProduct(oldProductId).InstallStatus);
            }
        }

        [Fact]
        public void Licence_of_the_product_is_listed_and_must_be_accepted_before_install()
        {
            using (var run = new ShellRun())
            {
                string licence = @"<LicenseAgreements><LicenseAgreement Path=""License/EULA.rtf"">Licence agreement</LicenseAgreement></LicenseAgreements>";
                // Inserting before "<Plugins>" depends on the product manifest containing that
                // tag.
                ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product").Replace("<Plugins>", licence + "<Plugins>"), name: "Product.zip");
                Assert.True(run.Start(Start + "Install").Success);

                // Only the page is built; no job runs, so Complete is not used.
                var page = new LicenseViewModel();

                KeyValuePair<string, Uri> agreement = Assert.Single(page.Licenses);
                Assert.Equal("Licence agreement", agreement.Key);
                string temp = run.Services.GetService<IInstallEnvironment>().GetTempDirectory().FullName;
                // The agreement's Path resolves under the temp directory, in a folder named after
                // the package file.
                Assert.Equal(Path.Combine(temp, "Product.zip", "License", "EULA.rtf"), agreement.Value.LocalPath);
                // The page reports an error until the licence is accepted, and the error clears as
                // soon as IsAccepted is set.
                Assert.NotNull(page.Error);
                page.IsAccepted = true;
                Assert.Null(page.Error);
            }
        }

        /// <summary>
        /// 0, 1641 and 3010 pass, 1638 only for the VC++ 14.28 redistributable, any other code only
        /// when the manifest lists it as ignored.
        /// </summary>
        [Theory]
        [InlineData(3010, "", true)]
        [InlineData(1638, "", false)]
        [InlineData(1603, "", false)]
        [InlineData(1603, "5,1603", true)]
        public void Installer_exit_code_counts_as_success_by_the_rules(int exitCode, string ignored, bool success)
        {
            // Initialized gives registered services without a running job, which is all an
            // executor needs.
            using (var run = Initialized(Start + "Install"))
            {
                // ExeProbe reaches GetResult directly; the ignored codes are comma separated, so
                // "5,1603" lets 1603 pass.
                var executor = new ExeProbe(Load(Exe("setup.exe").Replace("</FileName>", $"</FileName><IgnoredReturnCode>{ignored}</IgnoredReturnCode>")), run.Services);

                Assert.Equal(success, executor.ResultOf(exitCode).Success);
            }
        }

        /// <summary>
        /// The install file's extension picks the executor (for an EXE also the builder and UseShell);
        /// the first detection picks the uninstall executor.
        /// </summary>
        [Theory]
        [InlineData("a.msi", "", true, "", "MsiInstallExecutor", "MsiUninstallExecutor")]
        [InlineData("a.MSP", "", true, "Custom", "MspInstallExecutor", "MsiUninstallExecutor")]
        [InlineData("a.zip", "", true, "", "ZipInstallExecutor", "MsiUninstallExecutor")]
        [InlineData("setup.exe", "Delta", true, "SoftwareCodeDetection", "ExeComponentInstallExecutor", "UninstallStringExecutor")]
        [InlineData("Setup.EXE", "", true, "MsiComponent", "ExeSilentInstallExecutor", "MsiUninstallExecutor")]
        [InlineData("setup.exe", "", false, "", "ExeNativeInstallExecutor", "MsiUninstallExecutor")]
        [InlineData("readme.txt", "", true, "", null, "MsiUninstallExecutor")]
        public void Executor_is_chosen_by_the_install_file_and_the_first_detection(string fileName, string builder, bool useShell, string detection, string executor, string uninstallExecutor)
        {
            using (var run = Initialized(Start + "Install"))
            {
                // An empty detection argument means no Detection element at all; useShell false
                // with no builder gives the native executor.
                InstallPackage2 package = Load(Exe(fileName, builder, detection == "" ? "" : Detection(detection, "X")), useShell);
                var factory = new ExecutorFactory(run.Services);

                // readme.txt has no executor, so CreateExecutor returns null and ?. makes the
                // expected name null.
                Assert.Equal(executor, factory.CreateExecutor(package)?.GetType().Name);
                Assert.Equal(uninstallExecutor, factory.CreateUninstallExecutor(package).GetType().Name);
            }
        }

        [Theory]
        [InlineData(@"""C:\Program Files\App\unins.exe"" /S", @"C:\Program Files\App\unins.exe", "/S")]
        [InlineData(@"C:\Program Files\App\unins.exe /S /norestart", @"C:\Program Files\App\unins.exe", "/S /norestart")]
        [InlineData(@"C:\App\unins.exe", @"C:\App\unins.exe", "")]
        public void Uninstall_string_gives_the_uninstaller_and_all_its_arguments(string uninstallString, string fileName, string arguments)
        {
            using (var run = Initialized(Start + "UnInstall"))
            {
                // The code is lowercase here; UninstallKey wraps it in braces.
                string code = Guid.NewGuid().ToString();
                Registry.SetValue(UninstallKey(code), "UninstallString", uninstallString);

                ProcessStartInfo startInfo = new UninstallProbe(Load(Exe("setup.exe", detections: Detection("SoftwareCodeDetection", code))), run.Services).StartInfo;

                Assert.Equal(fileName, startInfo.FileName);
                // Trim lets the expected arguments leave out any surrounding spaces; with no
                // arguments the result is "".
                Assert.Equal(arguments, startInfo.Arguments.Trim());
            }
        }

        [Fact]
        public void Msi_uninstall_cancelled_before_it_starts_does_not_run_msiexec()
        {
            using (var run = Initialized(Start + "UnInstall"))
            {
                // The package has a ProductCode and an .msi file, so the factory gives the MSI
                // uninstall executor.
                InstallExecutor executor = new ExecutorFactory(run.Services).CreateUninstallExecutor(Load("<ProductCode>{0}</ProductCode><InstallFile><FileName>a.msi</FileName></InstallFile>"));

                executor.Cancel();

                // Cancelled before starting, Uninstall returns exit code 1602 and msiexec never
                // writes a line.
                Assert.Equal(1602, Assert.IsType<InstallResult>(executor.Uninstall(string.Empty)).ExitCode);
                Assert.Empty(Logged);
            }
        }

        /// <summary>
        /// The installer runs from where the download put it: Redist\ offline, the product's folder
        /// in the saved downloads with the shell, else the run's temp folder; the file run is the
        /// ExecuteFileName, else the FileName.
        /// </summary>
        [Theory]
        [InlineData("-OnlineMode=Offline", null, "{redist}/setup.exe")]
        [InlineData("-OnlineMode=Online -DownloadPath=/tmp/EvlaRia.Downloads", "run.exe", "/tmp/EvlaRia.Downloads/Sample Product-x64-1.0.0/Redist/run.exe")]
        [InlineData("-OnlineMode=Online", null, "{temp}/Downloads/setup.exe")]
        public void Installer_runs_from_the_download_folder_of_the_run(string arguments, string executeFileName, string expected)
        {
            // The arguments are split on spaces by Initialized, so the download path must have
            // none.
            using (var run = Initialized($"{Start}Install {arguments}"))
            {
                string installFile = executeFileName == null ? "" : $"<ExecuteFileName>{executeFileName}</ExecuteFileName>";
                // The ExecuteFileName element goes right after FileName only when one is given.
                var executor = new ExeProbe(Load(Exe("setup.exe").Replace("</FileName>", "</FileName>" + installFile)), run.Services);

                string temp = run.Services.GetService<IInstallEnvironment>().GetTempDirectory().FullName;
                // Backslashes are turned into '/' so one expected form works on either separator.
                Assert.Equal(expected.Replace("{redist}", ShellRun.RedistDir).Replace("{temp}", temp), executor.FileFullName.Replace('\\', '/'));
            }
        }

        /// <summary>
        /// The installing page's view model, after the start chose the product's components.
        /// </summary>
        private static object Page(ShellRun run, Func<object> create)
        {
            // The installing view models read the selection, so it has to be made before create
            // runs.
            run.Startup.SelectProductComponents();
            return create();
        }

        /// <summary>
        /// Starts the run's view model, does what the test does meanwhile, waits for the context's
        /// completion and returns the result. With no synchronization context (no window) the view
        /// models update in place.
        /// </summary>
        private static IResult Complete(ShellRun run, Func<object> start, Action meanwhile = null)
        {
            // One event serves all three jobs; whichever completion fires sets it.
            var done = new ManualResetEventSlim();
            EventHandler<EventArgs> completed = (sender, e) => done.Set();
            // Subscribing before start means a job that finishes at once still releases the wait.
            run.Context.InstallCompleted += completed;
            run.Context.UninstallCompleted += completed;
            run.Context.ModifyCompleted += completed;
            SynchronizationContext.SetSynchronizationContext(null);
            object viewModel = start();
            meanwhile?.Invoke();
            // A one-minute timeout turns a hung job into a failed assertion instead of a blocked
            // test run.
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "The run did not complete.");
            // Keeps the view model reachable until the job has completed.
            GC.KeepAlive(viewModel);
            return run.Context.Result;
        }

        private static void AssertProduct(ShellRun run, ProductInstallState state, params string[] componentIds)
        {
            var db = run.Services.GetService<InstallationManager>();
            // The product id comes from the run's context, so this works only after Start has
            // loaded the product package.
            string productId = run.Context.ProductPackage.GetPackageId();
            Assert.Equal((int)state, db.ProductRepo.GetProduct(productId).InstallStatus);
            // Order matters: the component ids must match the stored rows in the same sequence,
            // and no ids means no rows.
            Assert.Equal(componentIds, db.ProductComponentRepo.Set.All.Where(c => c.ProductId == productId).Select(c => c.ComponentId));
        }

        /// <summary>
        /// The storage as the Hub leaves it for an installed product with these components.
        /// </summary>
        private static void Record(ShellRun run, params string[] componentIds)
        {
            var db = run.Services.GetService<InstallationManager>();
            string productId = run.Context.ProductPackage.GetPackageId();
            // Version 1.0.0 and Installed status are written directly, with no install having run.
            db.ProductRepo.AddProduct(new ProductEntity { ProductId = productId, Version = new Version(1, 0, 0), InstallStatus = (int)ProductInstallState.Installed });
            db.ProductComponentRepo.AddProductComponent(productId, componentIds);
        }

        /// <summary>
        /// Writes a component package into Data for each install info and the product over them
        /// under the given name; returns the component ids.
        /// </summary>
        private static string[] WriteProduct(string name, params string[] installInfos)
        {
            // One new GUID per install info, in order, so ids[i] matches installInfos[i].
            Guid[] components = installInfos.Select(i => Guid.NewGuid()).ToArray();
            string[] ids = components.Select((id, i) => ShellRun.WritePackage(ShellRun.DataDir, Manifest(id, installInfos[i]))).ToArray();
            // The product's references are concatenated in the same order as the components.
            ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product", string.Concat(components.Select(ShellRun.Ref))), name: name);
            return ids;
        }

        private static string Manifest(Guid id, string installInfo, bool useShell = true)
        {
            // Both Replace calls depend on the exact text of the component template from
            // ShellRun.Manifest; if that text differs, the fragment is left unchanged.
            return ShellRun.Manifest(id, "Component").Replace($"<InstallFile><FileName>{id}.msi</FileName></InstallFile>", installInfo)
                .Replace("<UseShell>true</UseShell>", $"<UseShell>{useShell.ToString().ToLowerInvariant()}</UseShell>");
        }

        private static InstallPackage2 Load(string installInfo, bool useShell = true)
        {
            // No name is passed, so the package is opened below as "<id>.zip" in DataDir.
            string id = ShellRun.WritePackage(ShellRun.DataDir, Manifest(Guid.NewGuid(), installInfo, useShell));
            return new InstallPackage2(new RaldaFen(new FileInfo(Path.Combine(ShellRun.DataDir, id + ".zip"))));
        }

        /// <summary>
        /// A run whose start read its command line and registered its services (no init task).
        /// </summary>
        private static ShellRun Initialized(string commandLine)
        {
            var run = new ShellRun();
            ShellRun.WritePackage(ShellRun.DataDir, ShellRun.Manifest(Guid.NewGuid(), "Product"), name: "Product.zip");
            // The command line is split on single spaces, so no argument value may contain one.
            Assert.True(run.Startup.Initialize(ShellStartup.ParseArguments(commandLine.Split(' '))).Success);
            return run;
        }

        private static string Exe(string fileName, string builder = "", string detections = "")
        {
            // The silent command line "/quiet" is why scripts log lines such as "first.exe
            // /quiet".
            return $"<InstallFile><FileName>{fileName}</FileName><SilentCommandLine>/quiet</SilentCommandLine><Builder>{builder}</Builder></InstallFile><Detections>{detections}</Detections>";
        }

        private static string Size(long size)
        {
            // Size is in bytes on the C:\ location; the uninstall preview adds these values up.
            return $@"<RequiredDiskSpace><Location Location=""C:\"" Size=""{size}"" /></RequiredDiskSpace>";
        }

        private static string Detection(string type, string value)
        {
            return $@"<Detection Type=""{type}"" Value=""{value}"" />";
        }

        /// <summary>
        /// Detects the package as installed while the marker file exists.
        /// </summary>
        private static string Installed(string marker)
        {
            // The detection's target is the marker path; a present file counts as installed and a
            // missing one as not installed.
            return $@"<Detection Type=""Custom"" Path=""{marker}"" Value=""0.0.0.0"" Comparison=""Equal"" />";
        }

        private static string Marker(bool exists)
        {
            // A random name under MachineFolder keeps markers of different tests apart.
            string marker = Path.Combine(TestEntry.MachineFolder, Guid.NewGuid().ToString("N"));
            if (exists)
            {
                File.WriteAllText(marker, string.Empty);
            }

            return marker;
        }

        private static string UninstallKey(string code)
        {
            // In the interpolated string "{{{code}}}" gives the code in braces: a code X ends the
            // key in "\{X}".
            return $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{{{code}}}";
        }

        private static string Message(string type, string data)
        {
            // The XML is single-quoted for the shell, so the data must not itself contain a single
            // quote.
            return $"echo '<InstallMessageData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Type>{type}</Type>{data}</InstallMessageData>'";
        }

        /// <summary>
        /// A stand-in installer: logs "name arguments", runs the given lines, exits with the code.
        /// </summary>
        private static string Script(string path, int exitCode = 0, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The script appends "basename arguments" to the log, runs the extra lines, then exits
            // with the given code; appending keeps the lines of several installers in order.
            File.WriteAllText(path, $"#!/bin/sh\necho \"$(basename \"$0\") $*\" >> '{Log}'\n{string.Join("\n", lines)}\nexit {exitCode}\n");
            // The file must be executable before any executor starts it, so chmod is awaited.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }
    }

    /// <summary>
    /// A package's plug-in: adds an argument before the install and logs after it.
    /// </summary>
    public class ArgumentPlugin : IPlugin, IBeforePackageInstall, IAfterPackageInstall
    {
        public Guid Id => Guid.Empty;

        public string Name => nameof(ArgumentPlugin);

        public string Description => string.Empty;

        public Version Version => new Version(1, 0);

        public IResult BeforeInstall(IInstallConfiguration configuration, ref string installArgument)
        {
            // The text is appended with no space of its own; the silent-install test expects "
            // -FromPlugin" at the very end of the logged line.
            installArgument += "-FromPlugin";
            return ActionResult.SuccessResult;
        }

        public IResult AfterInstall(IInstallConfiguration configuration)
        {
            // Writes to the same file as Log, with a trailing newline so it forms its own line
            // after the installer's.
            File.AppendAllText(Path.Combine(TestEntry.MachineFolder, "installers.log"), "AfterInstall\n");
            return ActionResult.SuccessResult;
        }
    }

    public class ExeProbe : ExeSilentInstallExecutor
    {
        public ExeProbe(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        /// <summary>
        /// Exposes the path the executor would run, as used by the download-folder theory.
        /// </summary>
        public string FileFullName => GetExecuteFileFullName();

        /// <summary>
        /// Exposes how an exit code is judged, without running an installer.
        /// </summary>
        public IResult ResultOf(int exitCode)
        {
            return GetResult(exitCode);
        }
    }

    public class UninstallProbe : UninstallStringExecutor
    {
        public UninstallProbe(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        /// <summary>
        /// Exposes the file name and arguments parsed from the registry's uninstall string.
        /// </summary>
        public ProcessStartInfo StartInfo => GetStartInfo();
    }
}
