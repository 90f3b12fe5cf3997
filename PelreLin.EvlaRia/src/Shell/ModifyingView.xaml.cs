/*
 * Picks this view's view model on its first Loaded event: it fetches the install context from the
 * shell service provider and binds an offline or online modifying view model. It also supplies its
 * view name and a resource caption.
 */
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using System.Windows;
using PelreLin.EvlaRia.Shell.Core;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Interaction logic for ModifyingView.xaml
    /// </summary>
    public partial class ModifyingView : ShellView
    {
        public ModifyingView()
        {
            InitializeComponent();
            this.Loaded += ModifyingView_Loaded;
        }

        /// <summary>
        /// Set on the first Loaded event so later Loaded events leave the existing DataContext
        /// untouched.
        /// </summary>
        private bool isLoaded;

        private void ModifyingView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                return;
            }

            // Once per loadad
            isLoaded = true;

            // Get contenxt
            var context = ShellServiceProvider.Instance.GetService<IInstallContext>();
            if (context == null)
            {
                // With no install context registered, the view keeps no DataContext.
                return;
            }

            // The cast to the shared base type gives the conditional expression one result type.
            this.DataContext = context.IsOfflineInstall ?
                (ModifyingViewModelBase)new OfflineModifyingViewModel() :
                new OnlineModifyingViewModel();
        }

        public override string ViewName => ShellConsts.ShellModifyingView;

        public override string GetViewDisplayName(string cultureName)
        {
            // The caption comes from the resources, whatever cultureName is passed.
            return Resources.ModifyingViewCaption;
        }
    }
}
