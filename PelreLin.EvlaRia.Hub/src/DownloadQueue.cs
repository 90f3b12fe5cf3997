using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Web.Model;
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// The install files of a ShellDownloadTask, in download order, with their progress summed over
    /// all files.
    /// </summary>
    public class DownloadQueue : List<DownloadBlob>
    {
        /// <summary>
        /// Set once the install files are being downloaded; progress before that is not counted.
        /// </summary>
        public bool IsHandling { get; set; }

        public long GetTotalLength()
        {
            return this.Sum(b => b.Length);
        }

        /// <summary>
        /// A completed file counts its full length.
        /// </summary>
        public long GetTotalBytesReceived()
        {
            return this.Sum(b => b.IsCompleted ? b.Length : b.BytesReceived);
        }

        /// <summary>
        /// Bytes received over total length, in percent: 100 and 300 bytes, the first done and the
        /// second at 100, gives 50.
        /// </summary>
        public int CalculateProgressPercentage()
        {
            long total = GetTotalLength();
            return total <= 0 ? 0 : (int)(GetTotalBytesReceived() * 100 / total);
        }
    }

    /// <summary>
    /// One install file of a package in a DownloadQueue; its length comes from the server's file
    /// properties.
    /// </summary>
    public class DownloadBlob
    {
        public DownloadBlob(IPackage package, FilePropertiesDto properties)
        {
            Package = package;
            Length = properties.Length;
        }

        public IPackage Package { get; }

        public long Length { get; }

        public long BytesReceived { get; set; }

        public bool IsCompleted { get; set; }
    }
}
