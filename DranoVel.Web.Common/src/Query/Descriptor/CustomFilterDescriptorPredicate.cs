using System;

namespace DranoVel.Web.Common.Query.Descriptor
{
    /// <summary>
    /// Predicate kinds for CustomFilterDescriptor; the SQL builder only supports In and NotIn and
    /// throws for the others.
    /// </summary>
    [Serializable]
    public enum CustomFilterDescriptorPredicate
    {
        /// <summary>
        /// The custom filter descriptor predicate type in.
        /// </summary>
        PredicateType_In = 0,

        /// <summary>
        /// The custom filter descriptor predicate type not in.
        /// </summary>
        PredicateType_NotIn = 1,

        /// <summary>
        /// The custom filter descriptor predicate type greater than.
        /// </summary>
        PredicateType_GreaterThan = 2,

        /// <summary>
        /// The custom filter descriptor predicate type lesser than.
        /// </summary>
        PredicateType_LesserThan = 3
    }
}
