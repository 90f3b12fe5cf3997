// Stand-in for the outside library WPF.Extension.Library: a text box (plain TextBox here).
using System.Windows.Controls;

namespace WPF.Extension.Library.Controls
{
    public class ValidationTextBox : TextBox
    {
    }
}
