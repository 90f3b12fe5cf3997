/*
 * AppModel describes one reported app event, while AppUsageModel and AppEventModel hold the same
 * filter set (a date range, roles, regions, app and version) for querying usage, the latter adding
 * an AppEvent value.
 */
using System;
using System.Net.NetworkInformation;

namespace DranoVel.Web.Common
{
    public class AppModel
    {
        /// <summary>
        /// Nullable, as are Latitude and Longitude, so an event may arrive without a user or a
        /// position.
        /// </summary>
        public Guid? UserId { get; set; }
        public DateTime Timestamp { get; set; }
        public short AppId { get; set; }
        public string Version { get; set; }
        public string IpAddress { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public Helper.AppEvent AppEvent { get; set; }

    }
    public class AppUsageModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Roles { get; set; }
        public string Regions { get; set; }
        public int AppId { get; set; }
        public string Version { get; set; }
    }

    public class AppEventModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Roles { get; set; }
        public string Regions { get; set; }
        public int AppId { get; set; }
        public Helper.AppEvent AppEvent { get; set; }
        public string Version { get; set; }
    }
}
