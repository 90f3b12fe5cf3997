/*
 * Pairs a source container and file path with a destination container and path.
 */
namespace DranoVel.Web.Common
{
    public class AzureMoveModel
    {
        public string SrcContainer { get; set; }
        public string SrcFilePath { get; set; }
        public string DstContainer { get; set; }
        public string DstFilePath { get; set; }
    }
}
