/*
 * Describes the hub's navigation entry for the application page: its name constant, a relative
 * XAML page URI, a localized caption, and icons for the normal and active states.
 */
using System;

namespace PelreLin.EvlaRia.Hub
{
    public class ApplicationLink : ViewLink
    {
        public override string Name => Interface.HubConsts.HubApplicationLink;

        public override Uri Link => new Uri("./View/Application/ApplicationView.xaml", UriKind.Relative);

        public override string DisplayName => Assets.Resource.ApplicationLinkCaption;

        public override object Image => GetImageResources("AllAppsLinkIcon");

        public override object ActiveImage => GetImageResources("AllAppsLinkActiveIcon");


    }
}
