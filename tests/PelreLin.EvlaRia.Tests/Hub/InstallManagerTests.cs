using System.Threading;
using Microsoft.Win32;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    /// <summary>
    /// InstallManager minimizes and restores the main window (WPF) around each run and its executors start the
    /// shell through code that names WPF and user32, none of which Mono has: the runs are not made here, only the
    /// checks that come before them.
    /// </summary>
    [Collection("Hub")]
    public class InstallManagerTests
    {
        private const string RunOnceKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\RunOnce";
        private readonly HubFixture hub;

        public InstallManagerTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// An install waits for the restart an earlier one asked for, and for a running shell or Windows Installer.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("RunOnce")]
        [InlineData("4887CF2C-E4F5-4034-9900-94258BBB7270")]
        [InlineData(@"Global\_MSIExecute")]
        public void Install_waits_for_a_restart_and_for_other_installations(string blocker)
        {
            Mutex mutex = null;
            try
            {
                if (blocker == "RunOnce")
                    Registry.SetValue(RunOnceKey, "EvlaRia", "resume");
                else if (blocker != null)
                    mutex = new Mutex(true, blocker);

                var result = hub.Get<IInstallManager>().CheckPrecondition();

                Assert.Equal(blocker == null ? null : blocker == "RunOnce" ? Resource.PendingRestartMsg : Resource.AnotherInstallationRunningMsg, result.Message);
                Assert.Equal(blocker == null, result.Success);
            }
            finally
            {
                Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", true)?.DeleteValue("EvlaRia", false);
                mutex?.ReleaseMutex();
                mutex?.Dispose();
            }
        }
    }
}
