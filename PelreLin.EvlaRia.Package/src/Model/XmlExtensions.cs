/*
 * Reads a typed attribute value from an `XElement`, falling back to a default when the element is
 * null or the attribute is missing or blank.
 */
using System;
using System.Xml.Linq;
namespace PelreLin.EvlaRia.Package.Model
{
    public static class XmlExtensions
    {
        public static T GetAttribute<T>(this XElement element, string attribute, T defaultValue = default(T), Func<string, T> converter = null)
        {
            if (element == null)
            {
                return defaultValue;
            }

            XAttribute attr = element.Attribute(attribute);
            if (string.IsNullOrWhiteSpace(attr?.Value))
            {
                return defaultValue;
            }

            // Enum types always go through `Enum.Parse`, which matches names case-sensitively and
            // throws on an unknown name. Any supplied converter is ignored in this case.
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), attr.Value);
            }

            if (converter == null)
            {
                // Without a converter, `Convert.ChangeType` parses with the current culture and
                // throws on text that doesn't fit `T`, e.g. "yes" for a bool.
                return (T)Convert.ChangeType(attr.Value, typeof(T));
            }

            return converter(attr.Value);
        }
    }
}
