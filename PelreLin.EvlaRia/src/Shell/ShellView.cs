using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// A page the main window hosts. It is valid unless its view model reports an error through
    /// IDataErrorInfo.Error, and tells when that changes, so the window can enable Next.
    /// </summary>
    public abstract class ShellView : UserControl, IShellView
    {
        protected ShellView()
        {
            DataContextChanged += ShellView_DataContextChanged;
        }

        public abstract string ViewName { get; }

        /// <summary>
        /// In the pages' code Resources names the shell's texts, not the element's resource
        /// dictionary (still there as base.Resources).
        /// </summary>
        protected new class Resources : Assets.Resources
        {
        }

        public Control Control => this;

        public event EventHandler<IsValidChangedEventArgs> IsValidChanged;

        public abstract string GetViewDisplayName(string cultureName);

        public virtual IResult Validate()
        {
            string error = (DataContext as IDataErrorInfo)?.Error;
            return string.IsNullOrEmpty(error) ? ActionResult.SuccessResult : ActionResult.FromError(error);
        }

        private void ShellView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged oldViewModel)
            {
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            if (e.NewValue is INotifyPropertyChanged newViewModel)
            {
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            ViewModel_PropertyChanged(this, null);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsValidChanged?.Invoke(this, new IsValidChangedEventArgs(Validate().Success));
        }
    }
}
