/*
 * An upload request with file name, raw bytes, integer type and an overwrite flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DranoVel.Web.Common.Resources;

namespace DranoVel.Web.Common
{
    public class UploadFileModel
    {
        [Display(Name = "LABEL_FILE", ResourceType = typeof(Resource))]
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Defaults to false unless set.
        /// </summary>
        public  bool FileOverwrite { get; set; }
    }
}
