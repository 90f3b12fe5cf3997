/*
 * Carries one component record from the references and component-info queries, deserialized by
 * Newtonsoft from WebResult data. Hash and HashArgorithm describe a checksum, and ReleaseDate is
 * parsed into a DateTime.
 */
using System;

namespace PelreLin.EvlaRia.Web.Model
{
    [Serializable]
    public class ComponentDto
    {
        public string Name { get; set; }
        public string CategoryId { get; set; }
        public string Platform { get; set; }
        public string Arch { get; set; }
        public string Version { get; set; }
        public int Type { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string PackageId { get; set; }
        public bool Visible { get; set; }
        public int VersionStatus { get; set; }
        public string Hash { get; set; }
        public string HashArgorithm { get; set; }
    }
}
