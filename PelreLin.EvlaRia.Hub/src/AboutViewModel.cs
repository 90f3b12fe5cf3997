using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using WPF.Extension.Library.Presentation;
using WPF.Extension.Library.Controls;

using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Hub
{
    public class AboutViewModel : ViewModelBase
    {
        #region property
        /// <summary>
        /// The version comes from the assembly that defines this view model, formatted to
        /// VersionExtension.VERSION_FIELDCOUNT fields, with a localized caption and a space in
        /// front.
        /// </summary>
        public string Version => Assets.Resource.AboutViewProductVersionCaption + " " + this.GetType().Assembly.GetName().Version.ToString(VersionExtension.VERSION_FIELDCOUNT);
        public string CopyRightPrefix => string.Format(CultureInfo.CurrentCulture, Assets.Resource.AboutCopyrightMsg, DateTime.Now.Year);
        public string CopyRightSuffix => Assets.Resource.AboutAllRightsReservedMsg;
        public string NavigationLink => @"https://www.vendor.example/";
        public string OfficalWebsiteCaption => Assets.Resource.AboutOfficalWebsiteCaption;
        public string SoftwareProtectionWarning => Assets.Resource.AboutSoftwareProtectionWarningMsg;
        #endregion

        /// <summary>
        /// Raising these two names makes bindings read the resource strings again in the newly
        /// selected language.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();

            this.OnPropertyChanged(nameof(this.OfficalWebsiteCaption));
            this.OnPropertyChanged(nameof(this.SoftwareProtectionWarning));
        }
        /// <summary>
        /// Each get builds a new command whose action passes NavigationLink to Process.Start; the
        /// command parameter is ignored.
        /// </summary>
        public RelayCommand NavigationCmd
        {
            get
            {
                return new RelayCommand(
                o =>
                {
                    Process.Start(this.NavigationLink);
                    return;
                }
                );
            }
        }
    }
}
