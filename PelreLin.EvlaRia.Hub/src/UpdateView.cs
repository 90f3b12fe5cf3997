/*
 * Creates the update list's view model when the control first loads. The model is initialised
 * before it becomes the DataContext and is then refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Hub.Assets;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        private bool isLoaded = false;

        public UpdateView()
        {
            this.InitializeComponent();
            this.Loaded += this.UpdateView_Loaded;
        }

        private async void UpdateView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.isLoaded)
            {
                // The flag is set before the await, so a second Loaded event during initialisation
                // does not create another model.
                this.isLoaded = true;
                var viewModel = new UpdateViewModel();
                
                await viewModel.InitializeAsync();
                this.DataContext = viewModel;
                viewModel.Refresh();
            }
        }
    }
}
