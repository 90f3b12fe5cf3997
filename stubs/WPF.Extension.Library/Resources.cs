// Stand-in for the outside library WPF.Extension.Library: the culture of the library's own strings.
using System.Globalization;

namespace WPF.Extension.Library
{
    /// <summary>
    /// The culture the library's strings follow. The stand-in has English captions only, so the
    /// value is kept for the callers that set it.
    /// </summary>
    public class Resources
    {
        public static CultureInfo Culture { get; set; }
    }
}
