// Stand-in for the outside library WPF.Extension.Library: base class of view models.
using System.ComponentModel;

namespace WPF.Extension.Library.Presentation
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each name given.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Overridden to refresh the localized texts; the app-level bases call it when the culture changes.
        /// </summary>
        protected virtual void NotifyLocalizationUpdate()
        {
        }
    }
}
