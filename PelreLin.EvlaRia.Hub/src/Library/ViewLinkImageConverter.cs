using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace PelreLin.EvlaRia.Hub.Library
{
    public class ViewLinkImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No image name (null or not yet set) shows no image; a name that is not in the
            // resources fails when the image loads.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return null;
            }

            return new BitmapImage(new Uri(string.Format("pack://application:,,,/Assets/Images/{0}", value)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
