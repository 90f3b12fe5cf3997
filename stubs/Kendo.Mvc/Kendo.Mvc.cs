// Stand-in for Telerik's Kendo.Mvc (commercial, not served): the grid request, sort and filter
// descriptors that DranoVel.Web.Common QueryDetailDescriptor reads, with only the members it uses.
using System.Collections.Generic;
using System.ComponentModel;

namespace Kendo.Mvc
{
    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        IsContainedIn,
        DoesNotContain,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty,
        IsNullOrEmpty,
        IsNotNullOrEmpty
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    public interface IFilterDescriptor
    {
    }

    public class FilterDescriptor : IFilterDescriptor
    {
        public string Member { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }

        public IList<IFilterDescriptor> FilterDescriptors { get; set; } = new List<IFilterDescriptor>();
    }

    public class SortDescriptor
    {
        public string Member { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}

namespace Kendo.Mvc.UI
{
    /// <summary>
    /// Grid request as the model binder delivers it: one-based Page, empty lists when nothing is set.
    /// </summary>
    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;

        public int PageSize { get; set; }

        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();

        public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
    }
}

namespace Kendo.Mvc.UI.Fluent
{
    /// <summary>
    /// DranoVel.Web.Common imports this namespace but uses none of its builders; this type only makes it exist.
    /// </summary>
    public class DataSourceFilterDescriptorFactory
    {
    }
}
