using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for EmptyContentBox.xaml
    /// </summary>
    public partial class EmptyContentBox : UserControl
    {
        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty TextProperty = 
            DependencyProperty.Register("Text", typeof(string), typeof(EmptyContentBox), new PropertyMetadata(string.Empty));

        // Using a DependencyProperty as the backing store for PlaceHolderContent.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty PlaceHolderContentProperty =
            DependencyProperty.Register("PlaceHolderContent", typeof(object), typeof(EmptyContentBox), new PropertyMetadata(null, new PropertyChangedCallback(OnPlaceHolderContentChangedCallback)));

        public EmptyContentBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound in XAML below the placeholder and wrapped, so long text grows the box downward.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public object PlaceHolderContent { get => GetValue(PlaceHolderContentProperty); set => SetValue(PlaceHolderContentProperty, value); }

        /// <summary>
        /// Content is pushed into the control here rather than bound, so only changes reach it. The
        /// default null leaves the placeholder area empty.
        /// </summary>
        public static void OnPlaceHolderContentChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is EmptyContentBox ctl))
            {
                return;
            }

            // Assigning null clears whatever placeholder was shown before.
            ctl.placeHolderControl.Content = e.NewValue;
        }
    }
}
