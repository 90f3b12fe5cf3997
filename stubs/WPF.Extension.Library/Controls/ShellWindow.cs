// Stand-in for the outside library WPF.Extension.Library: the main window base; child windows open over it.
using System.Windows;

namespace WPF.Extension.Library.Controls
{
    public class ShellWindow : Window
    {
    }
}
