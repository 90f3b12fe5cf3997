/*
 * Hosts the download list in a child window, creating a fresh DownloadViewModel each time the
 * window loads and clearing it on unload, so its subscriptions to the download manager and its
 * tasks are released.
 */
using System.Windows;
using System.Windows.Controls;
using PelreLin.EvlaRia.Utility;
using WPF.Extension.Library.Controls;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Interaction logic for DownloadView.xaml
    /// </summary>
    public partial class DownloadView : ChildWindow
    {
        public DownloadView()
        {
            InitializeComponent();
            Loaded += DownloadView_Loaded;
            Unloaded += DownloadView_Unloaded;
            Title = Assets.Resource.DownloadWindowTitle;
        }

        private void DownloadView_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load builds a new view model; the previous one was cleared in the Unloaded
            // handler.
            DataContext = new DownloadViewModel();
        }

        private void DownloadView_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as DownloadViewModel)?.Clear();
        }
    }
}
