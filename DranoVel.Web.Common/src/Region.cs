/*
 * Holds a region id, display name and currency as strings.
 */
namespace DranoVel.Web.Common
{
    public class Region
    {
        public string RegionID { get; set; }
        public string RegionName { get; set; }
        public string Currency { get; set; }
    }
}
