// Stand-in for the outside library WPF.Extension.Library: the host of the current page.
using System.Windows.Controls;

namespace WPF.Extension.Library.Controls
{
    public class ModernFrame : ContentControl
    {
    }
}
