/*
 * A download record stored in the Download table. State holds a DownloadState value as an int, and
 * the start and end times are written as 's'-format text.
 */
using System;

namespace PelreLin.EvlaRia.Storage
{
    public class DownloadEntity : AuditableEntity
    {
        public string ProductId { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public bool IsDownloaded { get; set; }

        public string Status { get; set; }

        public int State { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
