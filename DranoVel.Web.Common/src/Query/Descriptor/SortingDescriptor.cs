/*
 * One sort column, given by name, with its ascending or descending direction.
 */
using System;
using System.ComponentModel;

namespace DranoVel.Web.Common.Query.Descriptor
{
    public class SortingDescriptor
    {
        public String SortMember { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
