using System.Collections.Generic;
using System.Windows;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Setup.exe: shows the help for /? or /help; otherwise loads the product, runs the init task
    /// and the plug-ins' OnInit, then shows the main window, or with /quiet runs the packages
    /// without one, and exits with the result's exit code (15608 when cancelled).
    /// </summary>
    public partial class App : Application
    {
        private Dictionary<string, string> arguments = new Dictionary<string, string>();
        private ShellStartup startup;
        private bool isCanceled;
        private bool isFinished;

        /// <summary>
        /// A switch's value by its key with the dash, e.g. "-ReleaseNotes"; a flag gives "".
        /// </summary>
        public string GetArgument(string key, string defaultValue)
        {
            return arguments.TryGetValue(key, out string value) ? value : defaultValue;
        }

        internal bool IsFinished => isFinished;

        /// <summary>
        /// Ends the run before anything was installed, as cancelled.
        /// </summary>
        internal void Cancel()
        {
            isCanceled = true;
            Finish(null);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            arguments = ShellStartup.ParseArguments(e.Args);
            if (ShellStartup.IsHelp(arguments))
            {
                new HelpWindow().ShowDialog();
                Shutdown();
                return;
            }

            startup = new ShellStartup(ShellServiceProvider.Instance);
            IResult result = startup.Initialize(arguments);
            if (result.Success)
            {
                result = await startup.RunAsync();
            }

            if (!result.Success)
            {
                Finish(result);
                return;
            }

            InstallContext4 context = startup.Context;
            context.InstallCanceled += (sender, args) => isCanceled = true;
            context.InstallCompleted += (sender, args) => Finish(context.Result);
            context.UninstallCompleted += (sender, args) => Finish(context.Result);
            context.ModifyCompleted += (sender, args) => Finish(context.Result);

            if (context.IsSilentInstallMode)
            {
                startup.RunSilently();
                return;
            }

            // The overview lists the chosen packages, so it is created before they are chosen.
            var window = new MainWindow();
            ShellServiceProvider.Instance.AddService<IShellViewManager>(window);
            ShellServiceProvider.Instance.AddService<IShellNotification>(window);
            MainWindow = window;
            startup.SelectProductComponents();
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            (ShellServiceProvider.Instance.GetService<IPluginManager>() as PluginManager)?.OnExit();
            ShellServiceProvider.Instance.GetService<IInstallEnvironment>()?.Clear();
            base.OnExit(e);
        }

        /// <summary>
        /// Shows the outcome (unless silent) and exits with its code; only the first call counts.
        /// </summary>
        private void Finish(IResult result)
        {
            Dispatcher.Invoke(() =>
            {
                if (isFinished)
                {
                    return;
                }

                isFinished = true;
                int exitCode = isCanceled ? ShellStartup.CancelExitCode : ShellStartup.GetExitCode(result);
                bool isSilent = startup?.Context?.IsSilentInstallMode ?? false;
                if (!isSilent && result != null)
                {
                    string caption = (result as ActionResult)?.Caption
                        ?? (result.Success ? Assets.Resources.ResultInstallSuccessTitle : Assets.Resources.ResultInstallFailTitle);
                    MessageBox.Show(string.IsNullOrEmpty(result.Message) ? caption : result.Message, caption);
                }

                Shutdown(exitCode);
            });
        }
    }
}
