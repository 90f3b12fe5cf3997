/*
 * Child window for the about dialog: it loads its XAML and binds to a new AboutViewModel once the
 * window has loaded.
 */
using System.Windows;
using System.Windows.Controls;

using WPF.Extension.Library.Controls;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AboutWindow : ChildWindow
    {
        public AboutWindow()
            : base()
        {
            InitializeComponent();
            this.Loaded += AboutWindow_Loaded;
        }

        #region event handler
        /// <summary>
        /// Each Loaded event assigns a new view model instance, replacing any earlier one.
        /// </summary>
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new AboutViewModel();
        }
        #endregion
    }
}
