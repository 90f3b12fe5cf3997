// Stand-in for the outside library WPF.Extension.Library: a dialog window owned by the window the user is on.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Extension.Library.Controls
{
    public class ChildWindow : Window
    {
        private bool isModal;
        private bool isClosed;

        /// <summary>
        /// Raised when the window has closed, however it was shown.
        /// </summary>
        public event EventHandler ChildWindowClosed;

        /// <summary>
        /// Modal, over the active window of the application.
        /// </summary>
        public new bool? ShowDialog()
        {
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != this);
            if (this.Owner == null && owner != null)
            {
                this.Owner = owner;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            this.isModal = true;
            return base.ShowDialog();
        }

        /// <summary>
        /// Shows the window over the shell window, sized by the settings, and returns at once: the
        /// shell window takes no input until ChildWindowClosed.
        /// </summary>
        public void ShowDialog(ChildWindowSettings settings)
        {
            this.Width = settings.Width;
            this.Height = settings.Height;
            if (settings.IsBackgroundTransparent)
            {
                this.WindowStyle = WindowStyle.None;
                this.AllowsTransparency = true;
                this.Background = Brushes.Transparent;

                var closeButton = new Button { Content = "\u2715", Style = settings.CloseButtonStyle, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
                closeButton.Click += (s, e) => this.Close(false);
                var content = this.Content as UIElement;
                this.Content = null;
                var grid = new Grid();
                if (content != null)
                {
                    grid.Children.Add(content);
                }

                grid.Children.Add(closeButton);
                this.Content = grid;
            }

            var shell = Application.Current?.Windows.OfType<ShellWindow>().FirstOrDefault(w => w.IsVisible);
            if (shell != null)
            {
                this.Owner = shell;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                shell.IsEnabled = false;
                this.Closed += (s, e) => shell.IsEnabled = true;
            }

            this.Show();
        }

        /// <summary>
        /// Ends a modal window with the given result; any other just closes. A closed window stays closed
        /// (the close button may have a handler of its own as well).
        /// </summary>
        public void Close(bool dialogResult)
        {
            if (this.isClosed)
            {
                return;
            }

            if (this.isModal)
            {
                this.DialogResult = dialogResult;
            }
            else
            {
                this.Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.isClosed = true;
            this.ChildWindowClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
