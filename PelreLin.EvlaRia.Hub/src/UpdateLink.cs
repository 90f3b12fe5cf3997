/*
 * Defines the navigation entry for the update page. Besides the normal and active icons, it has a
 * highlight icon and a settable IsHighlight flag that notifies bindings when it changes.
 */
using System;

namespace PelreLin.EvlaRia.Hub
{
    public class UpdateLink : ViewLink
    {
        private bool isNeedHighlight = false;

        public override string Name => Interface.HubConsts.HubUpdateLink;

        public override Uri Link => new Uri("./View/Update/UpdateView.xaml", UriKind.Relative);

        public override string DisplayName => Assets.Resource.UpdateLinkCaption;

        public override object Image => GetImageResources("UpdateLinkIcon");

        public override object ActiveImage => GetImageResources("UpdateLinkActiveIcon");

        public override object HighlightImage => GetImageResources("UpdateLinkHighlightIcon");

        public override bool IsHighlight
        {
            get => isNeedHighlight;
            set
            {
                // The change is raised only when the value differs, so setting true and then true
                // again sends one notification.
                if (isNeedHighlight != value) { 
                    isNeedHighlight = value;
                    OnPropertyChanged(nameof(IsHighlight));
                }
            }
        }
    }

   
}
