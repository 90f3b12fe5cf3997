/*
 * One user's subscription to a document, combining document details with status, expiry, bouquet
 * id and mutation fields.
 */
using System;

namespace DranoVel.Web.Common
{
    public class Subscription
    {
        public string DocumentType { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public DateTime IssueDate { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string ImageSource { get; set; }
        public string Status { get; set; }
        public DateTime ExpiryDate { get; set; }
        public Guid UserId { get; set; }
        public int BouquetId { get; set; }
        public string Version { get; set; }
        public bool PayLoad { get; set; }
        public bool IsApplicable { get; set; }
        /// <summary>
        /// MuteDate is non-nullable and MutUser is a string, unlike BouquetModel's nullable MutDate
        /// and Guid MutUser, so mapping between them needs conversion.
        /// </summary>
        public DateTime MuteDate { get; set; }
        public string MutUser { get; set; }
        public short PayLoadType { get; set; }
    }
}
