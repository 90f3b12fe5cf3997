/*
 * Handles the settings dialog's events. Cancel just closes the dialog, while Save first asks a
 * SettingsViewModel DataContext to save. Number boxes accept only digit input, and the download
 * path is checked when its box loses focus.
 */
using PelreLin.EvlaRia.Hub.Assets;
using WPF.Extension.Library.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ChildWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingsViewModel)?.SaveSettings();
            Close(true);
        }

        private void txtNumberValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit character matches, so "12a" is rejected while "12" passes. Setting
            // Handled to true drops the typed text.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtDownloadPath_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingsViewModel)?.VerifyAndResetPathString();
        }
    }
}
