/*
 * A map point with coordinates, description, integer value and user id.
 */
namespace DranoVel.Web.Common
{
    public class Marker
    {
        public double Longitude { get; set; }
        public double Latitiude { get; set; }
        public string Description { get; set; }
        public int Value { get; set; }
        public string UserId { get; set; }
        public Marker()
        { }
        /// <summary>
        /// Longitude comes before latitude in the parameter list; value defaults to 1 when omitted.
        /// </summary>
        public Marker(double longitude, double latitude, string description, string userId, int value = 1)
        {
            Latitiude = latitude;
            Longitude = longitude;
            Description = description;
            Value = value;
            UserId = userId;
        }
    }
}
