/*
 * Page for uninstall progress. Creating it creates an UninstallingViewModel, whose constructor
 * starts the install task at once. Its caption ignores the culture name argument.
 */
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The progress of an uninstall.
    /// </summary>
    public partial class UninstallingView : ShellView
    {
        public UninstallingView()
        {
            InitializeComponent();
            DataContext = new UninstallingViewModel();
        }

        public override string ViewName => ShellConsts.ShellUninstallingView;

        public override string GetViewDisplayName(string cultureName)
        {
            return Resources.UnInstallingViewCaption;
        }
    }
}
