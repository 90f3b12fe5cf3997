/*
 * Records one user's like of a community upload, with its own id and timestamp.
 */
using System;

namespace DranoVel.Web.Common
{
    public class CommunityLike
    {
        public Guid Id { get; set; }

        public Guid CommunityUploadId { get; set; }

        public Guid UserId { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
