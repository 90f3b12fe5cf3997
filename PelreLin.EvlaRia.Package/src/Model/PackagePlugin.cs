using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Provides information about a plugin component of a module.
    /// </summary>
    public class PackagePlugin : XmlElement, IPackagePlugin
    {
        /// <summary>
        /// The file name of plugin in install package.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Attempts to parse the specified element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns>Returns true if successful; otherwise, false.</returns>
        public override bool TryParse(XElement element)
        {
            // The base call stores the element and fails only on null, so any Plugin element is
            // accepted.
            if (!base.TryParse(element)) return false;
            // The whole text content is taken as the file name, including any nested text and
            // whitespace; an empty element gives an empty name.
            FileName = element?.Value;
            return true;
        }

    }
}
