/*
 * One forum post submission: topic, title, content, parent id, author, region, language and
 * attachments.
 */
using System;
using System.Collections.Generic;

namespace DranoVel.Web.Common
{
    public class ForumPost
    {
        public string Topic { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ParentId { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// A single Attachment with AttachmentName sits beside the parallel Attachments and
        /// AttachmentNames lists; nothing here keeps the lists the same length.
        /// </summary>
        public byte[] Attachment { get; set; }
        public string AttachmentName { get; set; }
        public List<string> AttachmentNames { get; set; }
        public List<byte[]> Attachments { get; set; }
        public string UserRegion { get; set; }
        public int LanguageId { get; set; }
    }

  
}
