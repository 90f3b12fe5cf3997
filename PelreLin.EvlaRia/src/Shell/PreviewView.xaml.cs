/*
 * Page for the uninstall preview. It builds its own PreviewViewModel and takes its caption from
 * the shell texts, ignoring the culture name it is given.
 */
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The installed components an uninstall removes.
    /// </summary>
    public partial class PreviewView : ShellView
    {
        public PreviewView()
        {
            InitializeComponent();
            DataContext = new PreviewViewModel();
        }

        public override string ViewName => ShellConsts.ShellPreviewView;

        public override string GetViewDisplayName(string cultureName)
        {
            return Resources.UnInstallProductCaption;
        }
    }
}
