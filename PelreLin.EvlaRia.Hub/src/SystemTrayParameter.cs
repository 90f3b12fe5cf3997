using System.Drawing;
using System.Windows.Forms;

namespace PelreLin.EvlaRia.Hub
{
    public class SystemTrayParameter
    {
        public SystemTrayParameter(Icon icon, string minText, MouseEventHandler dbClick)
        {
            this.Icon = icon;
            this.MinText = minText;
            this.DoubleClick = dbClick;
        }

        public Icon Icon { get; set; }

        public string MinText { get; set; }

        public MouseEventHandler DoubleClick { get; set; }
    }
}
