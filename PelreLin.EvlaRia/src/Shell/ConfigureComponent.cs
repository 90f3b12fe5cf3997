using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// A package as an item of the component list: its texts, its size and whether it is chosen.
    /// </summary>
    public class ConfigureComponent : WPF.Extension.Library.Presentation.ViewModelBase
    {
        protected readonly IPackage package;
        protected readonly IPackageCollection packageProvider;
        protected bool isSelected;
        private bool isVisible;

        public ConfigureComponent(IPackage package, IPackageCollection packageProvider)
        {
            this.package = package;
            this.packageProvider = packageProvider;
            this.isVisible = package.IsVisible;
        }

        public IPackage Package => package;

        public string Name => package.GetPackageNameWithCulture(ShellExtensions.UICultureName);

        public string Description => package.Manifest.Metadata.GetDescriptionByCulture(ShellExtensions.UICultureName);

        public string Tooltip => package.IsCritical ? Resources.ComponentsRequiredTooltip : Description;

        public StatusIcon ItemStatus => IsSelected ? StatusIcon.OK : StatusIcon.Init;

        /// <summary>
        /// A shared package (of type Package) serves the components that depend on it and is not
        /// offered on its own.
        /// </summary>
        public bool IsShared => string.Equals(package.Manifest.Metadata.Type, PackageType.Package.ToString(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The item that stands for this package in the list; a package stands for itself.
        /// </summary>
        public ConfigureComponent RelatedComponent => this;

        /// <summary>
        /// The disk space the package asks for.
        /// </summary>
        public virtual string Size
        {
            get
            {
                long size = package.Manifest.InstallInfo?.RequiredDiskSpace?.GetTotalSize() ?? 0;
                return size == 0 ? Resources.AppEmptySize : size.GetSizeDisplayText();
            }
        }

        public virtual bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected), nameof(ItemStatus));
                }
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
