/*
 * Holds one record tied to a community upload and a user, with IP address, latitude and longitude,
 * timestamp and browser text.
 */
using System;

namespace DranoVel.Web.Common
{
    public class CommunityAnalytics
    {
        public Guid Id { get; set; }

        public Guid CommunityUploadId { get; set; }

        public Guid UserId { get; set; }

        public string IpAddress { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Browser { get; set; }
    }
}
