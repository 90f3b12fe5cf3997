/*
 * Describes one stored file: its container, parent, URI, name, optional last-modified time and
 * size as a long.
 */
using System;

namespace DranoVel.Web.Common
{
    public class FileOnStorage
    {
        public string Container { get; set; }
        public string Parent { get; set; }
        public Uri FileUri { get; set; }
        public string FileName { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public long FileSize { get; set; }
    }
}
