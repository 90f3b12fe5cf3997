using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Hub
{
    public static class SpeedDisplayExtensions
    {
        /// <summary>
        /// A download speed in bytes per second as size per second, e.g. 1536 gives "1.5 KB/s".
        /// </summary>
        public static string GetDisplaySpeedText(this long speed)
        {
            return speed.GetSizeDisplayText() + "/s";
        }
    }
}
