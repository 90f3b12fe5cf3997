/*
 * Declares chart time spans, stored as short and counted up from Weekly at zero, and email-consent
 * states with display names.
 */
namespace DranoVel.Web.Common.Helper
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    public enum ChartDurationType : short
    {
        [EnumMember]
        Weekly = 0,
        [EnumMember]
        Monthly,
        [EnumMember]
        Annual,
        [EnumMember]
        Lifetime
    }

    public enum EmailConsent
    {
        [Display(Name = "Not Subscribed")]
        NotSubscribed = 0x0,
        [Display(Name = "Subscribed")]
        Subscribed = 0x1,
        /// <summary>
        /// Shown as "Not Updated"; the values skip from 1 to 5.
        /// </summary>
        [Display(Name = "Not Updated")]
        NotAvailable = 0x5
    }
}
