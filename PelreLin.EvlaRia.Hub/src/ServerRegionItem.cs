/*
 * Pairs a server region type with display text, which ToString returns.
 */
namespace PelreLin.EvlaRia.Hub
{
    public class ServerRegionItem
    {
        public ServerRegionType Type { get; set; }

        public string DisplayValue { get; set; }

        override public string ToString()
        {
            return DisplayValue;
        }
    }
}
