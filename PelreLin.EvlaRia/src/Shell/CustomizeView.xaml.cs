/*
 * Hosts the modify page. It creates its own view model as data context and gives the window its
 * view name and a caption taken from resources.
 */
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The components a modify adds or removes.
    /// </summary>
    public partial class CustomizeView : ShellView
    {
        public CustomizeView()
        {
            InitializeComponent();
            // Building the view model also builds its component list and the first package
            // arrangement, so both exist once the view does.
            DataContext = new CustomizeViewModel();
        }

        public override string ViewName => ShellConsts.ShellCustomizeView;

        public override string GetViewDisplayName(string cultureName)
        {
            return Resources.ComponentsViewCaption;
        }
    }
}
