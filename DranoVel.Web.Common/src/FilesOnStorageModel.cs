/*
 * Small request and listing models for stored user files: a copy target, download and delete
 * requests by type and name, and per-user lists of owned and shared files.
 */
using System;

namespace DranoVel.Web.Common
{
    public class AzureCopyModel
    {
        public string Container { get; set; }
        public string FilePath { get; set; }
    }

    public class DownloadFileModel
    {
        public int Type { get; set; }
        /// <summary>
        /// The display label comes from the LABEL_FILE key in Resources.Resource, so it follows the
        /// resource culture.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "LABEL_FILE", ResourceType = typeof(Resources.Resource))]
        public string FileName { get; set; }
    }

    /// <summary>
    /// Adds nothing, so a delete request has exactly the fields of a download request.
    /// </summary>
    public class DeleteFileModel : DownloadFileModel
    {
    }

    /// <summary>
    /// Same fields as FileOnStorage except FileSize.
    /// </summary>
    public class UserFileModel
    {
        public string Container { get; set; }
        public string Parent { get; set; }
        public Uri FileUri { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "LABEL_FILE", ResourceType = typeof(Resources.Resource))]
        public string FileName { get; set; }
        public DateTimeOffset? LastModified { get; set; }
    }

    public class AllUserFiles
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "LABEL_MY_FILE", ResourceType = typeof(Resources.Resource))]
        public System.Collections.Generic.List<UserFileModel> MyFiles { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "LABEL_SHRWTHME", ResourceType = typeof(Resources.Resource))]
        public System.Collections.Generic.List<UserFileModel> SharedWithMeFiles { get; set; }

    }
}
