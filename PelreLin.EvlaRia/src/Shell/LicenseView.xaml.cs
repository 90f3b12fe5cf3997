/*
 * Shows the license: on the first Loaded event it creates a LicenseViewModel as the data context,
 * and hyperlinks in the view open their target through the system.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Shell.Core;

namespace PelreLin.EvlaRia.Shell
{
    public partial class LicenseView : ShellView
    {
        #region Constructors and Destructors

        public LicenseView()
        {
            InitializeComponent();
            Loaded += LicenseView_Loaded;
        }

        private void LicenseView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded may fire more than once; the flag keeps the existing view model instead of
            // replacing it.
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;
            DataContext = new LicenseViewModel();
        }

        #endregion

        #region Public properties

        public override string ViewName
        {
            get
            {
                return ShellConsts.ShellLicenseView;
            }
        }

        #endregion

        #region Public methods

        public override string GetViewDisplayName(string cultureName)
        {
            return Resources.LicenseViewCaption;
        }

        #endregion

        #region Private Methods

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI string goes to Process.Start, which hands it to whatever the system
            // associates with it.
            Process.Start(e.Uri.ToString());
        }

        #endregion

        #region Private fields

        private bool isLoaded;

        #endregion
    }
}
