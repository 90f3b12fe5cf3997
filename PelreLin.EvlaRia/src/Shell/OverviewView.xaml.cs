using System.Windows.Controls;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The product, what this run does to it and the disk space it needs.
    /// </summary>
    public partial class OverviewView : UserControl
    {
        public OverviewView()
        {
            InitializeComponent();
            var viewModel = new OverviewViewModel();
            viewModel.Initialize();
            DataContext = viewModel;
        }
    }
}
