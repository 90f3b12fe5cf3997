/*
 * Describes a stored file: DownloadManifest downloads from Uri and checks the Base64 Hash using
 * HashArgorithm.
 */
using System;

namespace PelreLin.EvlaRia.Web.Model
{
    [Serializable]
    public class FilePropertiesDto
    {
        public string Uri { get; set; }
        public string Hash { get; set; }
        public string HashArgorithm { get; set; }
        public long Length { get; set; }
    }
}
