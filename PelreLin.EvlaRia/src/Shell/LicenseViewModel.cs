using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The product's licence agreements, as links to their files in the extracted package, and the
    /// user's acceptance; until it is given the page reports an error, so Next stays disabled.
    /// </summary>
    public class LicenseViewModel : ViewModelBase, IDataErrorInfo
    {
        private bool isAccepted;

        public LicenseViewModel()
        {
            string culture = ShellExtensions.UICultureName;
            string tempDirectory = InstallEnv.GetTempDirectory().FullName;
            Licenses = (productManifest?.Licenses?.Licenses ?? Enumerable.Empty<Package.Interface.IPackageLicense>())
                .Select(l => new KeyValuePair<string, Uri>(
                    l.GetDisplayName(culture),
                    new Uri(InstallContext.ProductPackage.GetFile(tempDirectory, l.GetPath(culture)).FullName)))
                .ToList();
        }

        public string Caption => Resources.MainLicenseAgreementMsg;

        public string AcceptCaption => Resources.LicenseAcceptCaption;

        /// <summary>
        /// Display name and file of each agreement.
        /// </summary>
        public IList<KeyValuePair<string, Uri>> Licenses { get; }

        public bool IsAccepted
        {
            get => isAccepted;
            set
            {
                isAccepted = value;
                OnPropertyChanged(nameof(IsAccepted));
            }
        }

        public string Error => IsAccepted ? null : Resources.MainLicenseAgreementMsg;

        public string this[string columnName] => null;

        protected override void NotifyLocalizationUpdate()
        {
            OnPropertyChanged(nameof(Caption), nameof(AcceptCaption));
        }
    }
}
