using System;
using System.IO.Compression;
using System.Linq;

namespace PelreLin.EvlaRia.Utility
{
    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// True when every entry of the archive passes <see cref="ValidateZipArchiveEntry"/>.
        /// </summary>
        public static bool ValidateZipArchive(this ZipArchive archive)
        {
            return archive != null && archive.Entries.All(e => e.ValidateZipArchiveEntry());
        }

        /// <summary>
        /// True when the entry name stays inside the folder it is extracted to: not rooted, no
        /// drive or stream name, no ".." segment.
        /// </summary>
        public static bool ValidateZipArchiveEntry(this ZipArchiveEntry entry)
        {
            if (entry == null) return false;

            var name = entry.FullName.Replace('\\', '/');
            if (name.StartsWith("/", StringComparison.Ordinal) || name.Contains(":")) return false;

            return name.Split('/').All(segment => segment != "..");
        }
    }
}
