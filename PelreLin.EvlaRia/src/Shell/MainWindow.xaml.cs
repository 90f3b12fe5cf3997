/*
 * Drives the page sequence. The install mode picks a two-page step list, views are created on
 * first use and cached by name, and a history stack records each shown page. Next's caption,
 * visibility and enabled state are recomputed on every show, and the shown view's validity events
 * keep it current. Cancel and closing the window share one path: it either ends the app or asks
 * before stopping a running install.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The shell's window: the overview on the left and the pages of this run on the right, one
    /// after another with Next. An install shows the licence and then installs; an uninstall shows
    /// the packages it removes and then removes them; a modify shows the components to add or remove
    /// and then runs the modify page.
    /// </summary>
    public partial class MainWindow : Window, IShellViewManager, IShellNotification
    {
        /// <summary>
        /// Goto accepts only the view names listed here; any other name is ignored.
        /// </summary>
        private readonly Dictionary<string, Func<ShellView>> viewFactories = new Dictionary<string, Func<ShellView>>
        {
            { ShellConsts.ShellLicenseView, () => new LicenseView() },
            { ShellConsts.ShellPreviewView, () => new PreviewView() },
            { ShellConsts.ShellInstallingView, () => new InstallingView() },
            { ShellConsts.ShellUninstallingView, () => new UninstallingView() },
            { ShellConsts.ShellCustomizeView, () => new CustomizeView() },
            { ShellConsts.ShellModifyingView, () => new ModifyingView() },
        };

        /// <summary>
        /// Views stay cached once created, so returning to a page reuses its instance and state.
        /// </summary>
        private readonly Dictionary<string, ShellView> views = new Dictionary<string, ShellView>();
        /// <summary>
        /// The top entry is the current page, and Show pushes on every display, including a return
        /// through Back.
        /// </summary>
        private readonly Stack<string> history = new Stack<string>();
        private readonly InstallContext3 context;
        /// <summary>
        /// Always a choice page followed by its running page, so index Count - 2 is the last page
        /// before the run.
        /// </summary>
        private readonly IList<string> steps;

        public MainWindow()
        {
            InitializeComponent();
            context = ShellServiceProvider.Instance.GetService<IInstallContext>() as InstallContext3;
            Title = context.ProductPackage.GetPackageNameWithCulture(ShellExtensions.UICultureName);
            cancelButton.Content = Assets.Resources.MainViewCancelCaption;

            // Every mode except Uninstall and Modify gets the licence page followed by the
            // installing page.
            switch (context.InstallMode)
            {
                case InstallMode.Uninstall:
                    steps = new[] { ShellConsts.ShellPreviewView, ShellConsts.ShellUninstallingView };
                    break;
                case InstallMode.Modify:
                    steps = new[] { ShellConsts.ShellCustomizeView, ShellConsts.ShellModifyingView };
                    break;
                default:
                    steps = new[] { ShellConsts.ShellLicenseView, ShellConsts.ShellInstallingView };
                    break;
            }

            Goto(steps[0]);
        }

        public string CurrentView => history.Count == 0 ? null : history.Peek();

        public double? TaskBarProgress
        {
            get => TaskbarItemInfo.ProgressValue;
            // A null value sets progress to 0.
            set => TaskbarItemInfo.ProgressValue = value ?? 0;
        }

        public TaskbarItemProgressState? TaskBarProgressState
        {
            get => TaskbarItemInfo.ProgressState;
            // A null value maps to None, which hides the taskbar indicator.
            set => TaskbarItemInfo.ProgressState = value ?? TaskbarItemProgressState.None;
        }

        /// <summary>
        /// True once the packages run: from then on Cancel asks the run to stop.
        /// </summary>
        private bool IsRunning => CurrentView == ShellConsts.ShellInstallingView || CurrentView == ShellConsts.ShellUninstallingView
            || CurrentView == ShellConsts.ShellModifyingView;

        public void Back()
        {
            // Back needs a previous page and is refused once the packages are running.
            if (history.Count > 1 && !IsRunning)
            {
                // Both the current and the previous name are popped, because Show pushes the
                // previous one again. For example, two entries shrink to one and then grow back to
                // one.
                history.Pop();
                Show(history.Pop());
            }
        }

        public void Goto(string viewName)
        {
            // Names without a factory do nothing.
            if (viewFactories.ContainsKey(viewName))
            {
                Show(viewName);
            }
        }

        public void FlashTaskBar()
        {
            FlashWindow(new WindowInteropHelper(this).Handle, true);
        }

        /// <summary>
        /// Closing the window is Cancel, until the run has finished.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Until the app reports the run finished, closing is vetoed and handled like Cancel.
            if (!((App)Application.Current).IsFinished)
            {
                e.Cancel = true;
                CancelButton_Click(this, null);
            }
        }

        private void Show(string viewName)
        {
            // The page being left is unsubscribed, so only the shown page can enable or disable
            // Next.
            if (CurrentView != null && views.TryGetValue(CurrentView, out ShellView current))
            {
                current.IsValidChanged -= View_IsValidChanged;
            }

            if (!views.TryGetValue(viewName, out ShellView view))
            {
                view = viewFactories[viewName]();
                views[viewName] = view;
            }

            history.Push(viewName);
            view.IsValidChanged += View_IsValidChanged;
            viewHost.Content = view;

            // IndexOf returns -1 for a view outside the steps, which never equals Count - 2 (here
            // 0), so such a view gets the plain Next caption.
            int step = steps.IndexOf(viewName);
            nextButton.Visibility = IsRunning ? Visibility.Collapsed : Visibility.Visible;
            // On the first page of two, step 0 equals Count - 2, so Next reads Install, Uninstall
            // or Modify.
            nextButton.Content = step == steps.Count - 2 ? GetRunCaption() : Assets.Resources.MainViewNextCaption;
            // The initial state comes from the page's own validation, and later changes arrive
            // through IsValidChanged.
            nextButton.IsEnabled = view.Validate().Success;
        }

        private string GetRunCaption()
        {
            return context.InstallMode == InstallMode.Uninstall ? Assets.Resources.MainViewUnInstallCaption
                : context.InstallMode == InstallMode.Modify ? Assets.Resources.MainViewModifyCaption : Assets.Resources.MainViewInstallCaption;
        }

        private void View_IsValidChanged(object sender, IsValidChangedEventArgs e)
        {
            nextButton.IsEnabled = e.IsValid;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            int step = steps.IndexOf(CurrentView);
            // The page is validated again before moving on, and the last step or an unknown page
            // stays put.
            if (step >= 0 && step + 1 < steps.Count && views[CurrentView].Validate().Success)
            {
                Goto(steps[step + 1]);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the run starts, Cancel ends the app without asking.
            if (!IsRunning)
            {
                ((App)Application.Current).Cancel();
                return;
            }

            if (MessageBox.Show(Assets.Resources.InstallingCancelConfirmMessage, Assets.Resources.InstallingCancelConfirmCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // After a confirmed cancel the button is disabled so the question is asked once,
                // and the context is told to stop the run.
                cancelButton.IsEnabled = false;
                context.OnInstallCanceled();
            }
        }

        /// <summary>
        /// Win32 call used to flash the window's taskbar button once. A true argument toggles its
        /// highlighted state.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr hWnd, bool invert);
    }
}
