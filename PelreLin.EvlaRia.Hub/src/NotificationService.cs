using PelreLin.EvlaRia.Hub.Interface;
using System.Windows.Forms;

namespace PelreLin.EvlaRia.Hub
{
    public class NotificationService : INotificationService
    {
        private readonly NotifyIcon notifyIcon;

        public NotificationService(NotifyIcon notifyIcon)
        {
            this.notifyIcon = notifyIcon;
        }

        public void ShowBalloonTip(string text)
        {
            this.ShowBalloonTip(string.Empty, text);
        }

        public void ShowBalloonTip(string title, string text)
        {
            this.ShowBalloonTip(10, title, text, ToolTipIcon.None);
        }

        /// <summary>
        /// Only one balloon shows per icon, so each call overwrites the text, title and icon of the
        /// last one. This overload clears Tag, so a click on this balloon is not taken for one on
        /// an earlier tagged balloon.
        /// </summary>
        public void ShowBalloonTip(int timeout, string title, string text, ToolTipIcon icon)
        {
            this.notifyIcon.Tag = null;
            this.notifyIcon.BalloonTipText = text;
            this.notifyIcon.BalloonTipTitle = title;
            this.notifyIcon.BalloonTipIcon = icon;

            // The timeout is in milliseconds and must not be negative. NotifyIcon also rejects
            // empty text. Newer Windows versions mostly ignore the timeout and use the system
            // display time.
            this.notifyIcon.ShowBalloonTip(timeout);
        }

        public void ShowBalloonTip(int timeout, string title, string text, ToolTipIcon icon, object tag)
        {
            notifyIcon.BalloonTipText = text;
            notifyIcon.BalloonTipTitle = title;
            notifyIcon.BalloonTipIcon = icon;
            // Tag is set before the balloon shows, so a click handler reading it gets this call's
            // data.
            notifyIcon.Tag = tag;
            notifyIcon.ShowBalloonTip(timeout);
        }

        public void ShowBalloonError(string text)
        {
            this.ShowBalloonTip(10, string.Empty, text, ToolTipIcon.Error);
        }

        public void ShowBalloonError(string title, string text)
        {
            this.ShowBalloonTip(10, title, text, ToolTipIcon.Error);
        }

        public void ShowBalloonTip(string title, string text, object tag)
        {
            this.ShowBalloonTip(10, title, text, ToolTipIcon.None, tag);
        }
    }
}
