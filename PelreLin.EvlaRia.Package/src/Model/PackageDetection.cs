/*
 * Reads one detection rule from the attributes of a Detection element: a typed Type and Comparison
 * plus optional Path, Name, Value and Version strings. Any error during reading is logged under
 * the method's name and rethrown, so callers such as PackageDetections get the exception rather
 * than a false result.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageDetection : XmlElement, IPackageDetection
    {
        public DetectionType Type { get; private set; }
        public DetectionComparisons Comparison { get; private set; }
        public string Path { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string Version { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element))
            {
                return false;
            }

            if (element == null)
            {
                return false;
            }

            try
            {
                // Each call passes the enum's default value as its second argument.
                Type = element.GetAttribute<DetectionType>("Type", default(DetectionType));
                Comparison = element.GetAttribute<DetectionComparisons>("Comparison", default(DetectionComparisons));

                // Absent attributes leave these strings null.
                Path = element.Attribute("Path")?.Value;
                Name = element.Attribute("Name")?.Value;
                Value = element.Attribute("Value")?.Value;
                Version = element.Attribute("Version")?.Value;

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("PackageDetection.TryParse", ex.Message);
                throw;
            }
        }
    }
}
