// Stand-in for the outside library WPF.Extension.Library: how ChildWindow.ShowDialog(settings) shows a window.
using System.Windows;

namespace WPF.Extension.Library.Controls
{
    public class ChildWindowSettings
    {
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Shows the window without border and background, with a close button of its own.
        /// </summary>
        public bool IsBackgroundTransparent { get; set; }

        public Style CloseButtonStyle { get; set; }
    }
}
