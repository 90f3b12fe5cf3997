/*
 * A child window that hosts the image guide. On Loaded it builds a GuideViewModel as its
 * DataContext. The close button and a failure while building the view model both close the window
 * with a dialog result of true.
 */
using PelreLin.EvlaRia.Logger;
using System;
using System.Windows;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub.View.Guide
{
    public partial class ImageGuideWindow : ChildWindow
    {
        public ImageGuideWindow(Window window)
        {
            this.InitializeComponent();
            this.Loaded += this.ImageGuideWindow_Loaded;
        }

        public Style CloseButtonStyle
        {
            get
            {
                return (Style)this.Resources["CloseButtonStyle"];
            }
        }

        private void ImageGuideWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Building the view model reads the guide folder from disk. Any exception is
                // logged at debug level and the guide closes instead of staying open without
                // content.
                this.DataContext = new GuideViewModel();
            }
            catch (Exception ex)
            {
                LogService.Debug(nameof(this.ImageGuideWindow_Loaded), ex.ToString());
                this.Close(dialogResult: true);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close(dialogResult: true);
        }
    }
}
