// Stand-in for the outside library WPF.Extension.Library: the buttons a ModernMessageBox shows (values as MessageBoxButton).
namespace WPF.Extension.Library.Controls
{
    public enum MessageBoxType
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }
}
