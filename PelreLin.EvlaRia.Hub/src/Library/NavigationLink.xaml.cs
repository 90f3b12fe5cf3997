/*
 * Navigation entry control whose icon slot shows one of three icons, chosen by its state. Changes
 * to IsActive or IsHighlight, and the Loaded event, all call UpdateIconStates, where highlight
 * outranks active and the plain LinkIcon is the fallback. Changing LinkIcon, ActiveIcon or
 * HightlightIcon alone does not refresh the slot until the next flag change or load.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for NavigationLink.xaml
    /// </summary>
    public partial class NavigationLink : UserControl
    {
        public NavigationLink()
        {
            InitializeComponent();

            // With both flags left at their default false, no change callback ever fires, so this
            // handler is what first puts LinkIcon into the slot; it also picks up icons assigned
            // after the flags.
            Loaded += NavigationLink_Loaded;
        }

        private void NavigationLink_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateIconStates();
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(NavigationLink), new PropertyMetadata(string.Empty));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(NavigationLink), new PropertyMetadata(false, OnIsActivePropertyChanged));

        public static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RefreshIconStates(d);
        }

        public bool IsHighlight
        {
            get { return (bool)GetValue(IsHighlightProperty); }
            set { SetValue(IsHighlightProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightProperty =
            DependencyProperty.Register("IsHighlight", typeof(bool), typeof(NavigationLink), new PropertyMetadata(false, OnIsHighlightPropertyChanged));

        public static void OnIsHighlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RefreshIconStates(d);
        }

        public object LinkIcon
        {
            get { return GetValue(LinkIconProperty); }
            set { SetValue(LinkIconProperty, value); }
        }

        public static readonly DependencyProperty LinkIconProperty =
            DependencyProperty.Register("LinkIcon", typeof(object), typeof(NavigationLink), new PropertyMetadata(null));

        public object ActiveIcon
        {
            get { return GetValue(ActiveIconProperty); }
            set { SetValue(ActiveIconProperty, value); }
        }

        public static readonly DependencyProperty ActiveIconProperty =
            DependencyProperty.Register("ActiveIcon", typeof(object), typeof(NavigationLink), new PropertyMetadata(null));

        public object HightlightIcon
        {
            get { return GetValue(HightlightIconProperty); }
            set { SetValue(HightlightIconProperty, value); }
        }

        public static readonly DependencyProperty HightlightIconProperty =
            DependencyProperty.Register("HightlightIcon", typeof(object), typeof(NavigationLink), new PropertyMetadata(null));

        /// <summary>
        /// Static callbacks receive the changed object; the type test routes them to that
        /// instance's update.
        /// </summary>
        private static void RefreshIconStates(DependencyObject d)
        {
            if (d is NavigationLink navigationLink)
            {
                navigationLink.UpdateIconStates();
            }
        }

        /// <summary>
        /// Example: IsHighlight true with IsActive true shows HightlightIcon, and both false shows
        /// LinkIcon. A null icon for the chosen state leaves the slot empty rather than falling
        /// back to another icon.
        /// </summary>
        private void UpdateIconStates()
        {
            if (IsHighlight)
            {
                icon.Content = HightlightIcon;
                return;
            }

            if (IsActive)
            {
                icon.Content = ActiveIcon;
                return;
            }

            icon.Content = LinkIcon;
        }
    }
}
