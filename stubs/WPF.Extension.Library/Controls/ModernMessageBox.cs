// Stand-in for the outside library WPF.Extension.Library: a message box whose buttons close it with their result.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF.Extension.Library.Presentation;

namespace WPF.Extension.Library.Controls
{
    /// <summary>
    /// The content (the message) is shown above the buttons (template in Themes/Generic.xaml).
    /// </summary>
    public class ModernMessageBox : ChildWindow
    {
        public static readonly DependencyProperty ButtonsProperty =
            DependencyProperty.Register(nameof(Buttons), typeof(IEnumerable<Button>), typeof(ModernMessageBox));

        private readonly Button okButton;
        private readonly Button cancelButton;
        private MessageBoxType type;
        private MessageBoxResult result;

        static ModernMessageBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernMessageBox), new FrameworkPropertyMetadata(typeof(ModernMessageBox)));
        }

        public ModernMessageBox()
        {
            this.CloseCommand = new RelayCommand(o =>
            {
                this.result = (MessageBoxResult)o;
                this.Close(this.result == MessageBoxResult.OK || this.result == MessageBoxResult.Yes);
            });
            this.okButton = this.CreateButton("OK", MessageBoxResult.OK);
            this.cancelButton = this.CreateButton("Cancel", MessageBoxResult.Cancel);
            this.YesButton = this.CreateButton("Yes", MessageBoxResult.Yes);
            this.NoButton = this.CreateButton("No", MessageBoxResult.No);
            this.Type = MessageBoxType.OK;
        }

        public Button YesButton { get; }

        public Button NoButton { get; }

        /// <summary>
        /// Closes the box; the parameter is the MessageBoxResult of the button pressed.
        /// </summary>
        public ICommand CloseCommand { get; }

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)this.GetValue(ButtonsProperty); }
            set { this.SetValue(ButtonsProperty, value); }
        }

        public string Caption
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        /// <summary>
        /// Sets the buttons and the result of closing the box without one (Cancel, else No, else OK).
        /// </summary>
        public MessageBoxType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
                switch (value)
                {
                    case MessageBoxType.OKCancel:
                        this.Buttons = new[] { this.okButton, this.cancelButton };
                        this.result = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxType.YesNoCancel:
                        this.Buttons = new[] { this.YesButton, this.NoButton, this.cancelButton };
                        this.result = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxType.YesNo:
                        this.Buttons = new[] { this.YesButton, this.NoButton };
                        this.result = MessageBoxResult.No;
                        break;
                    default:
                        this.Buttons = new[] { this.okButton };
                        this.result = MessageBoxResult.OK;
                        break;
                }
            }
        }

        public static MessageBoxResult ShowWarning(string caption, string message, MessageBoxButton button = MessageBoxButton.OK, Window owner = null)
        {
            return Show(caption, message, button, owner);
        }

        public static MessageBoxResult ShowInfomation(string caption, string message, MessageBoxButton button = MessageBoxButton.OK, Window owner = null)
        {
            return Show(caption, message, button, owner);
        }

        public static MessageBoxResult ShowError(string caption, string message, MessageBoxButton button = MessageBoxButton.OK, Window owner = null)
        {
            return Show(caption, message, button, owner);
        }

        /// <summary>
        /// Shows the box modally on the UI thread, whichever thread calls.
        /// </summary>
        private static MessageBoxResult Show(string caption, string message, MessageBoxButton button, Window owner)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(caption, message, button, owner));
            }

            var box = new ModernMessageBox
            {
                Caption = caption,
                Type = (MessageBoxType)button,
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 },
                Owner = owner,
            };
            box.ShowDialog();
            return box.result;
        }

        private Button CreateButton(string caption, MessageBoxResult buttonResult)
        {
            return new Button { Content = caption, CommandParameter = buttonResult, Command = this.CloseCommand, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
        }
    }
}
