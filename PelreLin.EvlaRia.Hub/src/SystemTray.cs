/*
 * Creates a visible tray icon from a SystemTrayParameter, wiring in its double-click handler and
 * context menu, or returns null when no parameter is given.
 */
using System.Windows.Forms;

namespace PelreLin.EvlaRia.Hub
{
    public static class SystemTray
    {
        // notifyico
        public static NotifyIcon SetSystemTray(SystemTrayParameter parameter, ContextMenuStrip contextMenu)
        {
            if (parameter != null)
            {
                NotifyIcon notify = new NotifyIcon
                {
                    Visible = true,
                    Icon = parameter.Icon,
                    Text = parameter.MinText,
                    ContextMenuStrip = contextMenu
                };

                // The method keeps no reference, so disposing the icon is left to the caller.
                notify.MouseDoubleClick += parameter.DoubleClick;

                return notify;
            }

            return null;
        }
    }
}
