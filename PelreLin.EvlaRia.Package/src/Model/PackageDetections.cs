/*
 * Collects PackageDetection rules from the Detection children of a Detections element and exposes
 * them as an enumerable list. A child that fails its own parse is dropped, and an exception from
 * any child is logged and rethrown. IsEmpty is true when the base reports empty or when no rule
 * was kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageDetections : XmlElement, IPackageDetections
    {
        public PackageDetections()
        {
            Detections = new List<IPackageDetection>();
        }

        public IList<IPackageDetection> Detections { get; }

        public override bool IsEmpty()
        {
            if (base.IsEmpty())
            {
                return true;
            }

            return !Detections.Any();
        }

        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element))
            {
                // A failed base check is still reported as success and leaves the list unchanged;
                // IsEmpty then shows callers that nothing was read.
                return true;
            }

            try
            {
                // The null-conditional keeps a null element from throwing here and turns it into a
                // false result.
                var lists = element?.Elements("Detection");
                if (lists == null)
                {
                    return false;
                }

                foreach (var item in lists)
                {
                    var detection = new PackageDetection();
                    if (detection.TryParse(item))
                    {
                        Detections.Add(detection);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("PackageDetections.TryParse", ex.Message);
                throw;
            }
        }

        public IEnumerator<IPackageDetection> GetEnumerator()
        {
            return Detections.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
