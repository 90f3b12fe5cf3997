// Stand-in for the outside library WPF.Extension.Library: the host of the current page.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPF.Extension.Library.Controls
{
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(ModernFrame), new PropertyMetadata(null, OnSourceChanged));

        private readonly Dictionary<Uri, object> pages = new Dictionary<Uri, object>();

        /// <summary>
        /// The XAML page shown as the content; each page is loaded once and kept for later visits.
        /// </summary>
        public Uri Source
        {
            get { return (Uri)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var frame = (ModernFrame)d;
            var source = e.NewValue as Uri;
            object page = null;
            if (source != null && !frame.pages.TryGetValue(source, out page))
            {
                page = Application.LoadComponent(source);
                frame.pages[source] = page;
            }

            frame.SetCurrentValue(ContentProperty, page);
        }
    }
}
