/*
 * Shows a count badge: each change to Count runs a callback that shows the bdBadge element only
 * when the value is above zero and writes the number into txtNumber.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for Badge.xaml
    /// </summary>
    public partial class Badge : UserControl
    {
        /// <summary>
        /// The default is 0, and WPF does not run the change callback for a default value, so the
        /// badge's first visibility comes from its own element settings until Count is first
        /// changed.
        /// </summary>
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(Badge), new PropertyMetadata(0, new PropertyChangedCallback(Badge.OnBadgeCountChangedCallback)));
        public Badge()
        {
            InitializeComponent();
        }

        public int Count
        {
            get => (int)GetValue(CountProperty);

            set => SetValue(CountProperty, value);
        }

        public static void OnBadgeCountChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Badge ctl)
            {
                int count = (int)e.NewValue;

                ctl.bdBadge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;

                ctl.txtNumber.Content = count;
            }
        }
    }
}
