using Microsoft.Win32;
using PelreLin.EvlaRia.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Operating system helpers: Explorer, drives, temporary folders, start-up registration,
    /// running installers and windows.
    /// </summary>
    public static class WindowsOperation
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// Windows Installer holds this mutex while an installation runs.
        /// </summary>
        private const string MsiExecuteMutex = @"Global\_MSIExecute";

        private const long BytesPerGB = 1024L * 1024 * 1024;

        /// <summary>
        /// explorer.exe in the Windows folder; opens folders, files and URLs given to it.
        /// </summary>
        public static string ExplorerPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");

        /// <summary>
        /// Opens Explorer on the folder that holds the path, with the path selected.
        /// </summary>
        public static void OpenAndSelectFolder(string path)
        {
            Process.Start(ExplorerPath, $"/select,\"{path}\"");
        }

        /// <summary>
        /// Free space of the drive in whole gigabytes (rounded down); 0 when the drive cannot be
        /// read.
        /// </summary>
        public static int GetDriveTotalFreeSpaceGBSize(string driveRoot)
        {
            try
            {
                return (int)(new DriveInfo(driveRoot).TotalFreeSpace / BytesPerGB);
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                LogService.Warn(nameof(GetDriveTotalFreeSpaceGBSize), ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Root of the ready fixed drive with the most free space, for large temporary downloads;
        /// the root of the temporary folder when there is none.
        /// </summary>
        public static string RetrieveLargestDiskDriverPath()
        {
            var drive = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .OrderByDescending(d => d.AvailableFreeSpace)
                .FirstOrDefault();
            return drive?.RootDirectory.FullName ?? Path.GetPathRoot(Path.GetTempPath());
        }

        /// <summary>
        /// A new, not yet created folder path under %TEMP%\EvlaRia.
        /// </summary>
        public static string GetEvlaRiaRandomTempFolder()
        {
            return Path.Combine(Path.GetTempPath(), "EvlaRia", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Deletes the folder and its content, trying up to retryCount times a second apart
        /// while files are still in use; a folder that cannot be deleted is left and logged.
        /// </summary>
        public static void DeleteFolder(string path, int retryCount)
        {
            for (int attempt = 1; Directory.Exists(path); attempt++)
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    if (attempt >= retryCount)
                    {
                        LogService.Warn(nameof(DeleteFolder), $"Cannot delete {path}: {ex.Message}");
                        return;
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// The Downloads folder of the user profile.
        /// </summary>
        public static string GetUserProfileDownloadPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>
        /// Adds (enable) or removes the command under valueName in the current user's Run key.
        /// </summary>
        public static void SetRunAtStartup(string valueName, string command, bool enable)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (enable)
                {
                    key.SetValue(valueName, command);
                }
                else
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        /// <summary>
        /// True when the current user's Run key holds exactly this command under valueName.
        /// </summary>
        public static bool IsAppRunAtStartupExist(string valueName, string command)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return string.Equals(key?.GetValue(valueName) as string, command, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// True when a RunOnce key (current user or machine) holds valueName, i.e. an installation
        /// waits for a restart to finish.
        /// </summary>
        public static bool HasRunOnceRecord(string valueName)
        {
            return new[] { Registry.CurrentUser, Registry.LocalMachine }.Any(hive =>
            {
                using (var key = hive.OpenSubKey(RunOnceKey))
                {
                    return key?.GetValue(valueName) != null;
                }
            });
        }

        /// <summary>
        /// True when no Windows Installer installation is running.
        /// </summary>
        public static bool IsMsiExecFree()
        {
            return !IsMutexExisting(MsiExecuteMutex);
        }

        /// <summary>
        /// True when some process holds a mutex of this name.
        /// </summary>
        public static bool IsMutexExisting(string name)
        {
            try
            {
                if (Mutex.TryOpenExisting(name, out Mutex mutex))
                {
                    mutex.Dispose();
                    return true;
                }

                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // It exists, but belongs to a user this process may not open.
                return true;
            }
        }

        public static bool IsRunAsAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Starts the program with the rights of the desktop shell (Explorer), i.e. not elevated
        /// when this process is, in the program's folder. False when that cannot be done.
        /// </summary>
        public static bool LaunchApplication(string exePath, string arguments)
        {
            IntPtr shellProcess = IntPtr.Zero, shellToken = IntPtr.Zero, primaryToken = IntPtr.Zero;
            try
            {
                IntPtr shellWindow = NativeMethods.GetShellWindow();
                if (shellWindow == IntPtr.Zero)
                {
                    return false;
                }

                NativeMethods.GetWindowThreadProcessId(shellWindow, out uint shellProcessId);
                shellProcess = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_INFORMATION, false, shellProcessId);
                if (shellProcess == IntPtr.Zero
                    || !NativeMethods.OpenProcessToken(shellProcess, NativeMethods.TOKEN_DUPLICATE, out shellToken)
                    || !NativeMethods.DuplicateTokenEx(shellToken, NativeMethods.TOKEN_PRIMARY_ACCESS, IntPtr.Zero,
                        NativeMethods.SecurityImpersonation, NativeMethods.TokenPrimary, out primaryToken))
                {
                    return false;
                }

                var startupInfo = new NativeMethods.STARTUPINFO { cb = Marshal.SizeOf(typeof(NativeMethods.STARTUPINFO)) };
                // The command line goes in a buffer because CreateProcessWithTokenW may write to it.
                if (!NativeMethods.CreateProcessWithTokenW(primaryToken, 0, exePath, new StringBuilder($"\"{exePath}\" {arguments}"), 0, IntPtr.Zero,
                    Path.GetDirectoryName(exePath), ref startupInfo, out NativeMethods.PROCESS_INFORMATION processInfo))
                {
                    LogService.Warn(nameof(LaunchApplication), $"CreateProcessWithTokenW error {Marshal.GetLastWin32Error()}");
                    return false;
                }

                NativeMethods.CloseHandle(processInfo.hProcess);
                NativeMethods.CloseHandle(processInfo.hThread);
                return true;
            }
            catch (Exception ex)
            {
                LogService.Warn(nameof(LaunchApplication), ex.Message);
                return false;
            }
            finally
            {
                foreach (var handle in new[] { primaryToken, shellToken, shellProcess }.Where(h => h != IntPtr.Zero))
                {
                    NativeMethods.CloseHandle(handle);
                }
            }
        }

        /// <summary>
        /// Brings the top-level window with this title to the front, restoring it when minimized.
        /// </summary>
        public static void ShowActiveWindow(string windowTitle)
        {
            IntPtr window = NativeMethods.FindWindow(null, windowTitle);
            if (window == IntPtr.Zero)
            {
                return;
            }

            NativeMethods.ShowWindow(window, NativeMethods.IsIconic(window) ? NativeMethods.SW_RESTORE : NativeMethods.SW_SHOW);
            NativeMethods.SetForegroundWindow(window);
        }

        private static class NativeMethods
        {
            public const uint PROCESS_QUERY_INFORMATION = 0x0400;
            public const uint TOKEN_DUPLICATE = 0x0002;

            /// <summary>
            /// TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE | TOKEN_QUERY | TOKEN_ADJUST_DEFAULT |
            /// TOKEN_ADJUST_SESSIONID: the rights CreateProcessWithTokenW needs.
            /// </summary>
            public const uint TOKEN_PRIMARY_ACCESS = 0x018B;
            public const int SecurityImpersonation = 2;
            public const int TokenPrimary = 1;
            public const int SW_SHOW = 5;
            public const int SW_RESTORE = 9;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct STARTUPINFO
            {
                public int cb;
                public string lpReserved, lpDesktop, lpTitle;
                public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
                public short wShowWindow, cbReserved2;
                public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct PROCESS_INFORMATION
            {
                public IntPtr hProcess, hThread;
                public int dwProcessId, dwThreadId;
            }

            [DllImport("user32.dll")]
            public static extern IntPtr GetShellWindow();

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr FindWindow(string className, string windowName);

            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

            [DllImport("user32.dll")]
            public static extern bool IsIconic(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);

            [DllImport("kernel32.dll")]
            public static extern bool CloseHandle(IntPtr handle);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes,
                int impersonationLevel, int tokenType, out IntPtr newToken);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool CreateProcessWithTokenW(IntPtr token, int logonFlags, string applicationName,
                StringBuilder commandLine, int creationFlags, IntPtr environment, string currentDirectory,
                ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
        }
    }
}
