/*
 * Builds a yes/no message box in which both buttons run the base close command, fills in the
 * caption and message, and adds a check box that callers read through IsNotReminderAgain. Creating
 * an instance sets the shared static IsOpen flag.
 */
using PelreLin.EvlaRia.Hub.Assets;
using System.Windows.Controls;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub.Library
{
    public partial class ModernMessageBoxEx : ModernMessageBox
    {
        public ModernMessageBoxEx(string caption, string message)
        {
            this.InitializeComponent();

            this.Initialize(caption, message);

            IsOpen = true;
        }
        /// <summary>
        /// Static, so every instance shares it, and only the constructor above writes it.
        /// </summary>
        public static bool IsOpen { get; set; } = false;

        private void Initialize(string caption, string message)
        {
            var buttons = new Button[] { this.YesButton, this.NoButton };
            foreach (var button in buttons)
            {
                button.Command = this.CloseCommand;
            }

            this.Buttons = buttons;

            this.Type = MessageBoxType.YesNo;
            this.Caption = caption;
            this.txtMessage.Content = message;
            this.checkBtn.Content = Resource.ApplicationNotShowReminderAgainMsg;
        }

        public bool? IsNotReminderAgain => this.checkBtn.IsChecked;
    }
}
