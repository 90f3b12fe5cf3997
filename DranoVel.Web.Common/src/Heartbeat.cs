/*
 * Bundles an AppModel event with a string-keyed map of platform details.
 */
using System.Collections.Generic;

namespace DranoVel.Web.Common
{
    public class Heartbeat
    {
        public AppModel AppData { get; set; }
        public Dictionary<string,string> PlatformData { get; set; }
    }
}
