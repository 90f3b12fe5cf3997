/*
 * A plain holder for one guide image's path and its shown flag; it raises no change notifications.
 */
namespace PelreLin.EvlaRia.Hub.View.Guide
{
    public class ImageItem
    {
        public string Source { get; set; }

        public bool IsShow { get; set; }

        public ImageItem()
        {
        }
    }
}
