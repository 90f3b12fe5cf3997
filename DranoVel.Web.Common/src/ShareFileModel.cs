/*
 * Describes sharing one file from a sender to another user identified by guid, email and name.
 */
using System.ComponentModel.DataAnnotations;
using DranoVel.Web.Common.Resources;

namespace DranoVel.Web.Common
{
    public class ShareFileModel
    {
        [Display(Name = "LABEL_FILE", ResourceType = typeof(Resource))]
        public string FileName { get; set; }
        public string SenderUserName { get; set; }
        /// <summary>
        /// User guids are held as strings, not Guid.
        /// </summary>
        public string SenderUserGuid { get; set; }
        public string SharedWithUserGuid { get; set; }
        public string SharedWithUserEmail { get; set; }
        public string SharedWithUserName { get; set; }
    }
}
