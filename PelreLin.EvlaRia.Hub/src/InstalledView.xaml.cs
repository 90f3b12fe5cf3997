/*
 * Shows the list of installed products. The control creates its view model on first load and
 * refreshes it on every load. The view model rebuilds its collection from ProductManager, leaves
 * out products for which IsEvlaRia is true, and sorts by name, then newest install date. Uninstall
 * and synchronize events run the same rebuild through the dispatcher, and collection changes
 * re-raise HasInstalledProduct.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// InstalledView.xaml 的交互逻辑
    /// </summary>
    public partial class InstalledView : UserControl
    {
        private bool isLoaded = false;

        public InstalledView()
        {
            InitializeComponent();
            Loaded += InstalledView_Loaded;
        }

        private void InstalledView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, because WPF raises it each time the control enters
            // the visual tree, so the flag keeps a single view model and its event subscriptions
            // across loads.
            if (!isLoaded)
            {
                isLoaded = true;
                this.DataContext = new InstalledViewModel();
            }

            // Runs on every load, including the first, so the list matches current installs
            // whenever the page is shown.
            ViewModel.Refresh();
        }


        public InstalledViewModel ViewModel => DataContext as InstalledViewModel;

    }


    public class InstalledViewModel : ViewModelBase, Utility.Interface.ICleanup
    {
        public InstalledViewModel()
        {
            this.InstalledProducts = new System.Collections.ObjectModel.ObservableCollection<InstalledItemViewModel>();
            this.InstalledProducts.CollectionChanged += InstalledProducts_CollectionChanged;
            InstallManager.AfterUnInstall += InstallManager_AfterUninstall;
            ProductManager.SynchronizeCompleted += ProductManager_SynchronizeCompleted;
        }

        public System.Collections.ObjectModel.ObservableCollection<InstalledItemViewModel> InstalledProducts
        {
            get;
            private set;
        }

        public string NoProductCaption => Assets.Resource.InstalledViewNoProductCaption;

        public string EmptyPlaceHolder => Assets.Resource.InstalledViewPlaceholderTip;

        /// <summary>
        /// Navigates to the page registered under the application link name.
        /// </summary>
        public WPF.Extension.Library.Presentation.RelayCommand NavigateInstallCommand => new WPF.Extension.Library.Presentation.RelayCommand((o) =>
        {
            Navigate(HubConsts.HubApplicationLink);
        });

        /// <summary>
        /// Any() is computed on each read and sends no notification, so the CollectionChanged
        /// handler raises the change for it.
        /// </summary>
        public bool HasInstalledProduct => InstalledProducts.Any();


        public void Clear()
        {
            foreach (var product in InstalledProducts)
            {
                product.Clear();
            }
        }

        public override void Refresh()
        {
            // Calls Clear on each existing item before the collection drops it.
            Clear();

            InstalledProducts.Clear();

            // For example, entries A (older), B, A (newer) come out as A (newer), A (older), B.
            foreach (var installedProduct in ProductManager.InstalledProducts.Where(p=> !p.IsEvlaRia()).OrderBy(p => p.ProductName).ThenByDescending(p => p.InstallDate))
            {
                InstalledProducts.Add(new InstalledItemViewModel(installedProduct));
            }

            // Also raises a change for the collection property itself, in addition to the
            // CollectionChanged event that each Add raises.
            OnPropertyChanged(nameof(this.InstalledProducts));

        }

        protected override void NotifyLocalizationUpdate()
        {
            OnPropertyChanged(nameof(EmptyPlaceHolder));
            OnPropertyChanged(nameof(NoProductCaption));
        }

        #region -- Private --
        private void InstalledProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasInstalledProduct));
        }

        private void InstallManager_AfterUninstall(object sender, InstallEventArgs e)
        {
            // The event may arrive off the UI thread, and Invoke runs Refresh on the dispatcher
            // thread, where the bound ObservableCollection must be changed.
            Dispatcher.Invoke(() =>
            {
                Refresh();
            });
        }


        private void ProductManager_SynchronizeCompleted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Refresh();
            });
        }

        #endregion


    }
}
