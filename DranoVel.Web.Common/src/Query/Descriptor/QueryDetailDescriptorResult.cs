/*
 * Result of a grid query: the page number, the filtered total, and the page rows as JSON text.
 */
using System;

namespace DranoVel.Web.Common.Query.Descriptor
{
    [Serializable]
    public class QueryDetailDescriptorResult
    {
        public int Page { get; set; }

        public int Total { get; set; }

        public string SerializedData { get; set; }
    }
}
