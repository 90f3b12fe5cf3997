using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// The DriveSpace class collects the aggregate drive space information
    /// for each unique drive encountered while scanning available sources 
    /// for software product components.
    /// </summary>
    public class PackageRequiredLocationInfo : XmlElement, IPackageRequiredLocationInfo
    {
        public string Location { get; protected set; }

        public long Size { get; protected set; }

        /// <summary>
        /// Attempts to parse the specified DriveSpace element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The DriveSpace element to parse.</param>
        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element)) return false;

            // Location is optional and becomes null when absent.
            Location = element.Attribute(nameof(Location))?.Value;
            // Size is required: a missing or non-numeric attribute returns false.
            long size;
            if (!long.TryParse(element.Attribute(nameof(Size))?.Value, out size)) return false;
            Size = size;
            return true;
        }

    }

    /// <summary>
    /// The DriveSpace class collects the aggregate drive space information
    /// for each unique drive encountered while scanning available sources 
    /// for software product components.
    /// </summary>
    public class PackageRequiredLocationInfo2 : PackageRequiredLocationInfo, IPackageRequiredLocationInfo2
    {
        public long ActualSize { get; protected set; }

        /// <summary>
        /// Attempts to parse the specified DriveSpace element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The DriveSpace element to parse.</param>
        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element)) return false;

            // Repeats what the base parse already set; the values are the same.
            Location = element.Attribute(nameof(Location))?.Value;
            Size = long.Parse(element.Attribute(nameof(Size))?.Value);
            var actualSize = element.Attribute(nameof(ActualSize));
            // A missing, blank or non-numeric ActualSize falls back to Size, for example Size 500
            // gives ActualSize 500.
            if (string.IsNullOrWhiteSpace(actualSize?.Value))
            {
                ActualSize = Size;
            }
            else
            {
                long size;
                ActualSize = long.TryParse(actualSize?.Value, out size) ? size : Size;
            }
            return true;
        }
    }
}
