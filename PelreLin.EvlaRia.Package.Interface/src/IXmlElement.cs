using System.Xml.Linq;

namespace PelreLin.EvlaRia.Package.Interface
{
    /// <summary>
    /// A part of the manifest that is read from one xml element.
    /// </summary>
    public interface IXmlElement
    {
        /// <summary>
        /// Gets the element this part was parsed from.
        /// </summary>
        XElement Xml { get; }

        /// <summary>
        /// Parses the element; returns true if successful.
        /// </summary>
        bool TryParse(XElement element);

        /// <summary>
        /// Returns true if the part holds no content.
        /// </summary>
        bool IsEmpty();
    }
}
