using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    /// <summary>
    /// Interaction logic for MessageBar.xaml
    /// </summary>
    public partial class MessageBar : UserControl
    {
        // Using a DependencyProperty as the backing store for Type.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty TypeProperty = 
            DependencyProperty.Register("Type", typeof(MessageType), typeof(MessageBar), new PropertyMetadata(MessageType.Info));

        // Using a DependencyProperty as the backing store for MessageText.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty MessageTextProperty = 
            DependencyProperty.Register("MessageText", typeof(object), typeof(MessageBar), new PropertyMetadata(null));

        public MessageBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to Info when a bar is created without setting a type.
        /// </summary>
        public MessageType Type { get => (MessageType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }

        /// <summary>
        /// Declared as object but bound to TextBlock.Text, so a non-string value reaches the screen
        /// only through the binding's string conversion.
        /// </summary>
        public object MessageText { get => GetValue(MessageTextProperty); set => SetValue(MessageTextProperty, value); }
    }
}
