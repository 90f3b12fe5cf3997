/*
 * Help window code-behind; it binds to a new HelpViewModel once InitializeComponent has loaded the
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
            this.DataContext = new HelpViewModel();
        }
    }
}
