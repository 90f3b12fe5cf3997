using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for FabButton.xaml
    /// </summary>
    public partial class FabButton : UserControl
    {
        // Using a DependencyProperty as the backing store for FabContent.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty FabContentProperty =
            DependencyProperty.Register("FabContent", typeof(object), typeof(FabButton), new PropertyMetadata(null));

        public FabButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shown centred through a binding in XAML; null leaves the button with no visible content.
        /// </summary>
        public object FabContent
        {
            get => GetValue(FabContentProperty);

            set => SetValue(FabContentProperty, value);
        }
    }
}
