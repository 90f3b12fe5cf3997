/*
 * Holds the bindable settings for a main button (caption, command, command parameter, enabled
 * flag) and for an optional extension object. Only HasExtension has behaviour here: its change
 * callback switches between showing btnMainSingle by itself and showing buttonGroupPanel. Nothing
 * in this class reads the other properties. They only store values for whatever binds to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for ButtonGroup.xaml
    /// </summary>
    public partial class ButtonGroup : UserControl
    {
        /// <summary>
        /// Defaults to true, so the main button counts as enabled unless a caller sets this to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsMainButtonEnabledProperty =
            DependencyProperty.Register("IsMainButtonEnabled", typeof(bool), typeof(ButtonGroup), new PropertyMetadata(true));

        public static readonly DependencyProperty MainButtonCaptionProperty =
            DependencyProperty.Register("MainButtonCaption", typeof(string), typeof(ButtonGroup), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MainButtonCommandProperty =
            DependencyProperty.Register("MainButtonCommand", typeof(ICommand), typeof(ButtonGroup), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonGroup), new PropertyMetadata(null));

        /// <summary>
        /// The callback runs only on a real value change. At the false default, it does not run on
        /// construction, so the starting visibility of btnMainSingle and buttonGroupPanel comes
        /// from those elements themselves.
        /// </summary>
        public static readonly DependencyProperty HasExtensionProperty =
            DependencyProperty.Register("HasExtension", typeof(bool), typeof(ButtonGroup), new PropertyMetadata(false, new PropertyChangedCallback(ButtonGroup.OnHasExtensionChangedCallback)));

        public static readonly DependencyProperty ExtensionProperty =
            DependencyProperty.Register("Extension", typeof(object), typeof(ButtonGroup), new PropertyMetadata(null));
        public ButtonGroup()
        {
            InitializeComponent();
        }

        public bool IsMainButtonEnabled
        {
            get => (bool)GetValue(IsMainButtonEnabledProperty); set => SetValue(IsMainButtonEnabledProperty, value);
        }

        public string MainButtonCaption
        {
            get => (string)GetValue(MainButtonCaptionProperty);

            set => SetValue(MainButtonCaptionProperty, value);
        }

        public ICommand MainButtonCommand
        {
            get => (ICommand)GetValue(MainButtonCommandProperty);

            set => SetValue(MainButtonCommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);

            set => SetValue(CommandParameterProperty, value);
        }

        public bool HasExtension
        {
            get => (bool)GetValue(HasExtensionProperty);

            set => SetValue(HasExtensionProperty, value);
        }

        public static void OnHasExtensionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Returns without doing anything if the changed object is not a ButtonGroup, so the
            // casts to named child elements below never run on a foreign object.
            if (!(d is ButtonGroup ctl))
            {
                return;
            }

            // The direct bool cast is valid because the property is registered as bool. Each
            // branch sets both elements, so after any change exactly one of btnMainSingle and
            // buttonGroupPanel is visible.
            if((bool)e.NewValue == true)
            {
                ctl.btnMainSingle.Visibility = Visibility.Collapsed;
                ctl.buttonGroupPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ctl.btnMainSingle.Visibility = Visibility.Visible;
                ctl.buttonGroupPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stored with no change callback, so a new value does not change visibility. Showing the
        /// extension area depends only on HasExtension.
        /// </summary>
        public object Extension
        {
            get => GetValue(ExtensionProperty);

            set => SetValue(ExtensionProperty, value);
        }
    }
}
