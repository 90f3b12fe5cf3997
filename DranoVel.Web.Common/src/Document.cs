/*
 * Pairs a document name with its raw byte content in memory.
 */
namespace DranoVel.Web.Common
{
    public class Document
    {
        public string DocumentName { get; set; }
        public byte[] DocumentContent { get; set; }
    }
}
