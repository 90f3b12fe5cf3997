/*
 * Holds one comment on a community upload: its text, timestamp, author id and name, a logo URL,
 * and profileURL, which holds a byte array.
 */
using System;

namespace DranoVel.Web.Common
{
    public class CommunityComment
    {
        public Guid CommentId { get; set; }

        public string CommentText { get; set; }

        public DateTime TimeStamp { get; set; }

        public Guid UserId { get; set; }

        public string UserName { get; set; }

        public Guid CommunityUploadId { get; set; }

        public byte[] profileURL { get; set; }

        public string LogoUrl { get; set; }
    }
}
