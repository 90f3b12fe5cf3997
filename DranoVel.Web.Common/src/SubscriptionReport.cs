/*
 * Serializable holder for a single report name.
 */
using System;

namespace DranoVel.Web.Common
{
    [Serializable]
    public class SubscriptionReport
    {
        public string Name { get; set; }
    }
}
