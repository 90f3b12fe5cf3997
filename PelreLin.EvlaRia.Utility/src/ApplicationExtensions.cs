using System.Windows;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Hides and brings back the main window, e.g. while an external installer runs.
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Shows the main window again, out of the tray or the minimized state, and activates it.
        /// </summary>
        public static void Restore(this Application application)
        {
            application?.Dispatcher.Invoke(() =>
            {
                Window window = application.MainWindow;
                if (window == null)
                {
                    return;
                }

                if (!window.IsVisible)
                {
                    window.Show();
                }

                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.Activate();
            });
        }

        public static void Hide(this Application application)
        {
            application?.Dispatcher.Invoke(() => application.MainWindow?.Hide());
        }
    }
}
