/*
 * Describes one extra filter on a named property; QueryDetailDescriptor translates only the In and
 * NotIn kinds, and the other two kinds raise NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace DranoVel.Web.Common.Query.Descriptor
{
    [Serializable]
    public class CustomFilterDescriptor
    {
        /// <summary>
        /// Selects the list that is read: PredicatePropertyCompareIn for In and
        /// PredicatePropertyCompareNotIn for NotIn.
        /// </summary>
        public CustomFilterDescriptorPredicate PredicateCategoryType { get; set; }

        public string PredicatePropertyName { get; set; }

        public List<string> PredicatePropertyCompareIn { get; set; }

        public List<string> PredicatePropertyCompareNotIn { get; set; }

        public List<string> PredicatePropertyCompareGreaterThan { get; set; }

        public List<string> PredicatePropertyCompareIsLesserThan { get; set; }
    }
}
