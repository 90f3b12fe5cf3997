/*
 * Holds the icon, tooltip text and double-click handler that SystemTray.SetSystemTray copies onto
 * a NotifyIcon; all three can change after construction.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelreLin.EvlaRia.Hub
{
    public class SystemTrayParameter
    {
        public SystemTrayParameter(Icon icon, string minText, MouseEventHandler doubleClick)
        {
            this.Icon = icon;
            this.MinText = minText;
            this.DoubleClick = doubleClick;
        }

        public Icon Icon { get; set; }

        public string MinText { get; set; }

        public MouseEventHandler DoubleClick { get; set; }
    }
}
