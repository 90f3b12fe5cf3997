/*
 * Abstract base for a navigable view entry, giving a name, a link, a display name and optional
 * images. It also offers a highlight flag and a NoteCount that raises change notifications.
 * Subclasses can look up images by resource key, and the display name is raised again when the
 * language changes.
 */
using System;
using System.Windows;

namespace PelreLin.EvlaRia.Hub
{
    public abstract class ViewLink : ViewModelBase
    {
        /// <summary>
        /// Writing this field directly skips the NoteCount change notification.
        /// </summary>
        protected int noteCount = 0;

        public abstract string Name { get; }

        public abstract Uri Link { get; }

        public abstract string DisplayName { get; }

        public virtual object Image { get; }
        public virtual object ActiveImage { get; }
        public virtual object HighlightImage { get; }

        public virtual bool IsHighlight { get; set; } = false;

        public int NoteCount
        {
            get
            {
                return this.noteCount;
            }
            set
            {
                if (noteCount != value)
                {
                    noteCount = value;
                    this.OnPropertyChanged("NoteCount");
                }
            }
        }

        protected override void NotifyLocalizationUpdate()
        {
            this.OnPropertyChanged("DisplayName");
        }

        protected object GetImageResources(string resourceKey)
        {
            // TryFindResource returns null when the key is not found, rather than throwing.
            return Application.Current.TryFindResource(resourceKey);
        }
    }
}
