using System;
using System.IO;
using System.Linq;
using PelreLin.EvlaRia.Hub;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Web.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    /// <summary>
    /// A running download reports progress and completion through Dispatcher.Invoke, which Mono's WindowsBase lacks
    /// (Invoke(Action)) or never returns from (cross-thread Invoke): the transfer is not run here, only the choice of
    /// task and what the Hub finds of a download on disk.
    /// </summary>
    [Collection("Hub")]
    public class DownloadManagerTests
    {
        private readonly HubFixture hub;
        private readonly IDownloadManager2 downloads;

        public DownloadManagerTests(HubFixture hub)
        {
            this.hub = hub;
            downloads = hub.Get<IDownloadManager2>();
        }

        /// <summary>
        /// The task the factory picks, and the file it leaves to run: the shell, or the install file it downloads.
        /// </summary>
        [Theory]
        [InlineData("Studio", typeof(ShellDownloadTask), "Setup.exe")]
        [InlineData("Tool", typeof(SingleProductDownloadTask), "ToolSetup.exe")]
        [InlineData("ToolPatch", typeof(SinglePatchDownloadTask), "ToolFix.msp")]
        public void Factory_picks_the_task_of_the_package(string product, Type expected, string executionFile)
        {
            var id = product == "Studio" ? hub.Studio20 : product == "Tool" ? hub.Tool : hub.ToolPatch;
            var task = DownloadTaskFactory.CreateDownloadTask(hub.Get<IPackageProvider>().GetPackage(id), hub.Services);
            Assert.IsType(expected, task);
            task.DownloadDirectory = new DirectoryInfo(hub.DownloadFolder);
            Assert.Equal(Path.Combine(hub.DownloadFolder, executionFile), task.ExecutionFile.FullName);
        }

        /// <summary>
        /// The folder a download goes to (and the open-folder command opens) is found again: a shell image by its
        /// Setup.exe, a plain product by its install file; a ".download" file marks a download to resume. Once found,
        /// an install can run offline from it.
        /// </summary>
        [Fact]
        public void Downloaded_files_are_found_for_install_and_resume()
        {
            var install = hub.Get<IInstallManager>();
            var studio = Path.Combine(hub.DownloadLocation, "Studio-x64-2.0.0");
            Assert.Equal(studio, downloads.GetDownloadDirectoryPath(hub.Get<IPackageProvider>().GetPackage(hub.Studio20)));
            Assert.False(install.IsDownloadedFilesSupportInstall(hub.Studio20));
            Directory.CreateDirectory(studio);
            File.WriteAllText(Path.Combine(studio, "Setup.exe"), "shell");
            Assert.Equal("shell", File.ReadAllText(downloads.GetDownloadedInstallation(hub.Studio20).FullName));
            Assert.True(install.IsDownloadedFilesSupportInstall(hub.Studio20));

            var tool = hub.Get<IProductManager>().Products.Single(p => p.GetProductId() == hub.Tool);
            var folder = Directory.CreateDirectory(downloads.GetDownloadDirectoryPath(tool)).FullName;
            File.WriteAllText(Path.Combine(folder, "ToolSetup.exe.download"), "part");
            Assert.True(downloads.IsResumeDownload(tool));
            Assert.False(downloads.IsProductDownloaded(tool));
            Assert.False(install.IsDownloadedFilesSupportInstall(hub.Tool));

            File.Move(Path.Combine(folder, "ToolSetup.exe.download"), Path.Combine(folder, "ToolSetup.exe"));
            Assert.True(downloads.IsProductDownloaded(tool));
            Assert.False(downloads.IsResumeDownload(tool));
            Assert.True(install.IsDownloadedFilesSupportInstall(hub.Tool));
        }

        /// <summary>
        /// Progress of a shell image is the bytes of all its install files (100 and 300 bytes), a finished file
        /// counting whole.
        /// </summary>
        [Theory]
        [InlineData(20, true, 0, 25)]
        [InlineData(20, false, 0, 5)]
        public void Shell_image_progress_counts_all_install_files(long firstReceived, bool firstDone, long secondReceived, int percent)
        {
            var queue = new DownloadQueue
            {
                new DownloadBlob(null, new FilePropertiesDto { Length = 100 }) { BytesReceived = firstReceived, IsCompleted = firstDone },
                new DownloadBlob(null, new FilePropertiesDto { Length = 300 }) { BytesReceived = secondReceived }
            };

            Assert.Equal(percent, queue.CalculateProgressPercentage());
            Assert.Equal(400, queue.GetTotalLength());
        }
    }
}
