/*
 * Lists numeric keys for text entries, exchanged by data contract as TextTypes. Negative members
 * mark absent or unknown text, and positive keys fall in ranges: 100000s for common text, 101000s
 * for event mail and 102000s for registration and account email.
 */
namespace DranoVel.Web.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The explicit contract name keeps the serialized type name fixed, and members go over the
    /// wire by name, so renaming one changes the data.
    /// </summary>
    [DataContract(Name = "TextTypes")]
    [System.Serializable]
    public enum TextTypes
    {
        [EnumMember]
        Empty = -9,
        [EnumMember]
        NoDeclaration = -4,
        [EnumMember]
        NoAnswer = -3,
        /// <summary>
        /// No member is zero, so default(TextTypes) has no name.
        /// </summary>
        [EnumMember]
        Unknown = -1,

        ////Common Text
        [EnumMember]
        UpgradeMembership = 100000,
        /// <summary>
        /// Common text runs consecutively from 100000 to 100006, while InvitationMail starts a
        /// separate block at 100101.
        /// </summary>
        [EnumMember]
        UpgradeAccountToInstaller = 100001,
        [EnumMember]
        RequestInstallerDetails = 100002,
        [EnumMember]
        RequestTaxDetails = 100003,
        [EnumMember]
        ValidationMessage = 100004,
        [EnumMember]
        EmailSupport = 100005,
        [EnumMember]
        UrlSupport = 100006,

        /// <summary>
        /// Invitation mail to users which you can specify the message to the body
        /// </summary>
        [EnumMember]
        InvitationMail = 100101,

        //// Event
        [EnumMember]
        EventMailSalutation = 101001,
        [EnumMember]
        EventMailInnerText = 101002,
        [EnumMember]
        EventMailMainText = 101003,
        [EnumMember]
        DearCustomer = 101004,
        [EnumMember]
        Subject = 101005,
        [EnumMember]
        SendErrorMsg = 101006,
        [EnumMember]
        BestWish = 101007,

        //// User registration
        [EnumMember]
        SubscribeNewsletter = 102001,

        //// Your Account email             
        [EnumMember]
        EmailChangeSuccess = 102002,
        /// <summary>
        /// Account email entries continue the numbering begun by SubscribeNewsletter at 102001
        /// without a gap.
        /// </summary>
        [EnumMember]
        EmailWrong = 102003,
        [EnumMember]
        EmailAlreadyPresent = 102004,
        [EnumMember]
        PendingEmailChangeRequest = 102005,
        [EnumMember]
        EmailWrongPassword = 102006,
        [EnumMember]
        EmailWrongInformation = 102007,
        [EnumMember]
        EmailChangeProblem = 102008,
        [EnumMember]
        EmergencySubject = 102009,
        [EnumMember]
        EmergencyBodyAddition = 102010,
        [EnumMember]
        BessEventText = 102011,
        [EnumMember]
        HistoricalYieldHint = 102012
    }
}
