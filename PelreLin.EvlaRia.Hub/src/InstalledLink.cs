/*
 * Supplies the navigation entry for the installed-products page: a name constant, the relative
 * view URI, a localized caption, and resource icons for the normal and active states.
 */
using System;

namespace PelreLin.EvlaRia.Hub
{
    public class InstalledLink : ViewLink
    {
        public override string Name => Interface.HubConsts.HubInstalledLink;

        public override Uri Link => new Uri("./View/Installed/InstalledView.xaml", UriKind.Relative);

        public override string DisplayName => Assets.Resource.InstalledLinkCaption;

        public override object Image => GetImageResources("InstalledLinkIcon");

        public override object ActiveImage => GetImageResources("InstalledLinkActiveIcon");
    }
}
