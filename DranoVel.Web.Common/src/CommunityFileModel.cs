/*
 * Holds one file's name and raw byte content, an integer type, and a timestamp kept as text.
 */
namespace DranoVel.Web.Common
{
    public class CommunityFileModel
    {
        public string FileName { get; set; }

        public byte[] FileContent { get; set; }

        public int Type { get; set; }

        public string Timestamp { get; set; }
    }
}
