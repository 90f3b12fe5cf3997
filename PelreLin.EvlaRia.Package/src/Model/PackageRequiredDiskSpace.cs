using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// The DriveSpaceCollection class contains a collection of 
    /// <see cref="Package.Interface.IPackageRequiredLocationInfo"/> elements. There will only be one DriveSpace element
    /// that represents the drive space information collected for each unique drive that was encountered 
    /// while scanning available sources for software components.
    /// </summary>
    public class PackageRequiredDiskSpace : XmlElement, IPackageRequiredDiskSpace
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageRequiredDiskSpace"/> class.
        /// </summary>
        public PackageRequiredDiskSpace()
        {
            Locations = new List<IPackageRequiredLocationInfo>();
        }

        public IList<IPackageRequiredLocationInfo> Locations { get; }

        /// <summary>
        /// Gets a value indicating whether this instance contains any data.
        /// </summary>
        /// <returns>A value indicating whether this instance contains any data.</returns>
        public override bool IsEmpty()
        {
            if (base.IsEmpty()) return true;

            return !Locations.Any();
        }

        /// <summary>
        /// Attempts to parse the specified DriveSpaceCollection element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The DriveSpaceCollection element to parse.</param>
        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element)) return false;

            foreach (var driveSpace in element.Elements("Location"))
            {
                // Each Location is parsed as the extended type, so ActualSize is available to
                // PackageRequiredDiskSpace2.
                var space = new PackageRequiredLocationInfo2();
                if (space.TryParse(driveSpace))
                {
                    // The list is never cleared, so parsing twice accumulates locations.
                    Locations.Add(space);
                }
            }
            return true;
        }

        /// <summary>
        /// Calculate the total size needed
        /// </summary>
        public long GetTotalSize()
        {
            // Aggregate without a seed throws on an empty sequence, hence the early return of 0.
            if (!Locations.Any()) return 0;

            // The sum is unchecked: for example sizes 100 and 250 give 350, but values near
            // long.MaxValue wrap to negative.
            return Locations.Select(i => i.Size).Aggregate((a, b) => a + b);
        }
    }

    public class PackageRequiredDiskSpace2 : PackageRequiredDiskSpace, IPackageRequiredDiskSpace2
    {
        /// <summary>
        /// Calculate the total actual size needed
        /// </summary>
        public long GetTotalActualSize()
        {
            if (!Locations.Any()) return 0;

            // Only extended entries are summed; if none is of that type, Aggregate throws even
            // though Locations is not empty.
            return Locations.OfType<IPackageRequiredLocationInfo2>().Select(i => i.ActualSize).Aggregate((a, b) => a + b);
        }
    }
}
