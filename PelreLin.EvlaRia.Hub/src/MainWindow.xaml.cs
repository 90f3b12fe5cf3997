/*
 * Main shell window that sets up a system tray icon, an optional first-run image guide and the
 * main view model when it loads, then applies a startup window state taken from the "WindowState"
 * application argument. While the tray is enabled, closing the window only minimizes it and hides
 * it from the taskbar. Activating the window shows it in the taskbar again. The tray context menu
 * is rebuilt each time it opens, so its Settings item stays disabled for as long as the guide is
 * open. On application exit the tray icon is hidden and disposed.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Hub.View.Guide;
using PelreLin.EvlaRia.Utility;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelreLin.EvlaRia.Hub
{
    public partial class MainWindow : WPF.Extension.Library.Controls.ShellWindow
    {
        /// <summary>
        /// Created in InitializeSystemTray during Loaded, and disposed and set to null in
        /// ApplicationExit.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Read once here. If Application.Current is not an App, this is null, string.Equals
        /// returns false, and the window stays in its normal state.
        /// </summary>
        private readonly string windowState;
        /// <summary>
        /// True from just before the guide dialog opens until its ChildWindowClosed handler runs,
        /// and read when the tray menu items are built.
        /// </summary>
        private bool isGuideWindowOpened;

        public MainWindow()
        {
            this.InitializeComponent();
            this.Loaded += this.MainWindow_Loaded;
            this.Activated += this.MainWindow_Activated;
            // Subscribed on the application rather than the window, so the tray icon is cleaned up
            // when the application exits, even while this window is only hidden in the tray.
            Application.Current.Exit += this.ApplicationExit;
            this.windowState = (Application.Current as App)?.GetArgument("WindowState", "Normal");
            this.InitializePopupPlacement();
        }

        private void InitializePopupPlacement()
        {
            // The offset is relative to the target's top-left corner. For a 200-high popup it is
            // 120 - 200 = -80, so the popup's bottom lands 120 below the target's top. A popup 100
            // high gets an offset of 0. WPF tries the right-side placement first and falls back to
            // the left side, where the popup's right edge meets the target's left edge.
            this.popupFAQ.CustomPopupPlacementCallback += (size, targetSize, offset) =>
            {
                // Calculate the vertical offset, if the popup height is greater than 120
                var verticalOffset = 0d;
                if (size.Height > 120)
                {
                    verticalOffset = 120 - size.Height;
                }

                // Try to show the popup on the right, if there is not enough space there use the left
                return new[]
                {
                    new CustomPopupPlacement(new Point(targetSize.Width, verticalOffset), PopupPrimaryAxis.Horizontal),
                    new CustomPopupPlacement(new Point( -size.Width, verticalOffset ), PopupPrimaryAxis.Horizontal),
                };
            };
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Undoes ShowInTaskbar = false, which OnClosing and ApplyStartupWindowState set when
            // they send the window to the tray.
            this.ShowInTaskbar = true;
        }

        public MainViewModel ViewModel => this.DataContext as MainViewModel;

        /// <summary>
        /// The tray is set up first, so the notification service is registered before the view
        /// model exists. The guide is shown before DataContext is assigned, so ViewModel is still
        /// null while the guide is open.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeSystemTray();
            this.InitializeWindowState();

            this.ShowInstructionMaskWindow();

            var viewModel = new MainViewModel();
            this.DataContext = viewModel;

            // Ensure the view model is initialized asynchronously without blocking the UI updates
            await viewModel.InitializeAsync().ConfigureAwait(true);
            viewModel.Refresh();

            // Runs last, so a window started minimized leaves the taskbar only after
            // initialization has finished.
            this.ApplyStartupWindowState();
        }


        private void FAQPopSub_Opened(object sender, EventArgs e)
        {
            this.AdjustPopupPosition(sender);
        }

        private void AdjustPopupPosition(object sender)
        {
            // Deferred to ContextIdle, so the popup has been opened and laid out before its screen
            // position and ActualHeight are measured.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow == null)
                {
                    return;
                }

                var popup = sender as Popup;
                var popupContent = popup.Child as FrameworkElement;
                if (popupContent == null)
                {
                    return;
                }

                // Ensure the layout has been updated
                popupContent.UpdateLayout();

                // Get the position of the Popup relative to the screen
                var popupScreenPosition = popup.PointToScreen(new Point(0, 0));

                // Calculate the position of the Popup relative to the window
                var popupWindowPosition = mainWindow.PointFromScreen(popupScreenPosition);

                // Calculate the space needed by the Popup
                var neededSpace = popupWindowPosition.Y + popupContent.ActualHeight - mainWindow.ActualHeight;

                // If the Popup is below the bottom of the window, move it up
                if (neededSpace > 0)
                {
                    // Example: the popup's top is at Y = 400 in window coordinates, its content is
                    // 300 high, and the window is 600 high, so 400 + 300 - 600 = 100 and the popup
                    // moves up by 100.
                    popup.VerticalOffset = -neededSpace;
                }
                else
                {
                    // Reset so that an upward shift from an earlier opening does not carry over
                    // when the popup now fits.
                    popup.VerticalOffset = 0;
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void ShowInstructionMaskWindow()
        {
            // GuideViewModel.IsChecked writes the inverse of this setting, so ticking the guide's
            // check box stops the guide from appearing on later startups.
            if (!Hub.Properties.Settings.Default.IsGuideShowNextTime)
            {
                return;
            }

            // The guide is sized to 80% of the main window's current actual size.
            var window = new ImageGuideWindow(this);
            window.ChildWindowClosed += this.ImageGuideWindow_ChildWindowClosed;
            var setting = new WPF.Extension.Library.Controls.ChildWindowSettings()
            {
                Width = this.ActualWidth * 0.8,
                Height = this.ActualHeight * 0.8,
                IsBackgroundTransparent = true,
                CloseButtonStyle = window.CloseButtonStyle,
            };
            // Set before ShowDialog, which may block until the guide closes; ChildWindowClosed
            // clears it.
            this.isGuideWindowOpened = true;
            window.ShowDialog(setting);
        }

        private void ImageGuideWindow_ChildWindowClosed(object sender, EventArgs e)
        {
            this.isGuideWindowOpened = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A null argument returns without calling the base handler.
            if (e is null)
            {
                return;
            }

            // Cancelling the close keeps the window and the tray icon alive; the window leaves the
            // taskbar until it is next activated.
            if (this.ViewModel != null && this.ViewModel.IsEnableSystemTray())
            {
                e.Cancel = true;
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;

                return;
            }

            base.OnClosing(e);
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            // Setting Visible to false before Dispose takes the icon out of the tray. Setting the
            // field to null makes a second call do nothing.
            if (this.notifyIcon is object)
            {
                this.notifyIcon.Visible = false;
                this.notifyIcon.Dispose();
                this.notifyIcon = null;
            }
        }

        private void InitializeSystemTray()
        {
            // The tray icon is the icon associated with this assembly's file on disk.
            var tip = Interface.HubConsts.EvlaRiaTitle;
            var systemTrayParameter = new SystemTrayParameter(
            System.Drawing.Icon.ExtractAssociatedIcon(typeof(MainWindow).Assembly.Location),
            tip,
            this.NotifyIcon_MouseDoubleClick);

            this.notifyIcon = SystemTray.SetSystemTray(systemTrayParameter, this.CreateContextMenu());
            this.notifyIcon.BalloonTipClicked += this.NotifyIcon_BalloonTipClicked;
            // Other code reaches the tray balloons through the INotificationService registered
            // here with the shared service provider.
            var service = new NotificationService(this.notifyIcon);
            ServiceProvider.Instance.AddService<INotificationService>(service);
        }

        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            var clickedIcon = sender as System.Windows.Forms.NotifyIcon;
            // Only a balloon whose icon Tag matches the upgrade tag (ignoring case) is handled.
            // The window is restored and the first UpdateLink is selected, or null if there is
            // none.
            if (clickedIcon is object
                && clickedIcon.Tag is object
                && clickedIcon.Tag.ToString().Equals(HubConsts.BalloonTipUpgradeTag, StringComparison.CurrentCultureIgnoreCase))
            {
                Application.Current.Restore();
                this.ViewModel.SelectedLink = this.ViewModel.Links.FirstOrDefault(l => l is UpdateLink);
            }
        }

        private System.Windows.Forms.ContextMenuStrip CreateContextMenu()
        {
            var contextMenu = new System.Windows.Forms.ContextMenuStrip
            {
                Name = "EvlaRiaSystemTrayContextMenu"
            };
            // Items are added once here and rebuilt in Opening, so the enabled state of the
            // Settings item reflects isGuideWindowOpened at the moment the menu opens.
            contextMenu.Opening += this.ContextMenu_Opening;
            this.AddContextMenuItems(contextMenu);

            return contextMenu;
        }

        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            var contextMenu = sender as System.Windows.Forms.ContextMenuStrip;
            if (contextMenu is null || contextMenu.Items is null)
            {
                return;
            }

            // The menu is cleared first, so rebuilding it on every opening does not duplicate the
            // items.
            contextMenu.Items.Clear();
            this.AddContextMenuItems(contextMenu);
        }

        private void AddContextMenuItems(System.Windows.Forms.ToolStrip contextMenu)
        {
            var settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem(Hub.Assets.Resource.NotifyIconMenuSettingsCaption);
            settingsMenuItem.Click += this.SettingsMenuItem_Click;
            // Disabled while the guide dialog is open.
            settingsMenuItem.Enabled = !this.isGuideWindowOpened;

            var openMenuItem = new System.Windows.Forms.ToolStripMenuItem(Hub.Assets.Resource.NotifyIconMenuOpenCaption);
            openMenuItem.Click += this.OpenMenuItem_Click;

            var exitMenuItem = new System.Windows.Forms.ToolStripMenuItem(Hub.Assets.Resource.NotifyIconMenuExitCaption);
            exitMenuItem.Click += this.ExitMenuItem_Click;

            contextMenu.Items.Add(settingsMenuItem);
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(openMenuItem);
            contextMenu.Items.Add(exitMenuItem);
        }

        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Application.Current.Restore();
        }

        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            Application.Current.Restore();
            this.ViewModel.OpenSettingsView();
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            // Shutdown raises Application.Exit, which runs ApplicationExit and removes the tray
            // icon.
            Application.Current.Shutdown();
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// The first of two steps: at load the window is minimized but stays in the taskbar. Only
        /// the exact, case-sensitive value "Minimized" applies.
        /// </summary>
        private void InitializeWindowState()
        {
            if (string.Equals(this.windowState, "Minimized", StringComparison.Ordinal))
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// The second step, after the view model has been initialized: the minimized window is also
        /// removed from the taskbar, leaving only the tray icon.
        /// </summary>
        private void ApplyStartupWindowState()
        {
            if (string.Equals(this.windowState, "Minimized", StringComparison.Ordinal))
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }

        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Ignore keyboard events on the TreeView
            e.Handled = true;
        }
    }
}
