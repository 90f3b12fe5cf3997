/*
 * Flat record of one event report: heartbeat, device and optional user ids, user and company
 * details, the app and its version, location, timestamp, event fields, and device hardware and OS
 * details.
 */
using System;

namespace DranoVel.Web.Common
{
    public class SoftwareAnalyticsModel
    {
        public Guid HeartbeatId { get; set; }

        public string APIVersion { get; set; }

        public Guid DeviceId { get; set; }

        /// <summary>
        /// UserId, Latitude and Longitude are nullable, so a record can carry no user or no
        /// coordinates.
        /// </summary>
        public Guid? UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string CompanyName { get; set; }

        public string Role { get; set; }

        public string Application { get; set; }

        public short AppId { get; set; }

        public string Country { get; set; }

        public string Region { get; set; }

        public string Version { get; set; }

        public DateTime TimeStamp { get; set; }

        public string IpAddress { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        /// <summary>
        /// Event text and the integer AppEvent are separate fields; nothing here ties one to the
        /// other.
        /// </summary>
        public string Event { get; set; }

        public int AppEvent { get; set; }

        #region Device Details

        public string DeviceName { get; set; }

        public string Processor { get; set; }

        /// <summary>
        /// RAM and the Windows fields are held as free text rather than as numbers.
        /// </summary>
        public string RAM { get; set; }

        public string WindowsEdition { get; set; }

        public string WindowsVersion { get; set; }

        public string OSBuild { get; set; }

        #endregion Device Details
    }
}
