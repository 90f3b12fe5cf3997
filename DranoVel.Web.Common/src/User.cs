/*
 * Plain data models for users, roles, regions, languages, industries, shared files and
 * subscriptions, with no behaviour of their own. User carries DataAnnotations rules and display
 * labels whose names are looked up as properties on Resources.Resource, so each label key must
 * exist there. The other classes are plain property bags that refer to each other only through
 * matching id values such as UserId and FileId, and some ids are Guid in one class but string in
 * another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DranoVel.Web.Common
{
    /// <summary>
    /// Only this class is marked Serializable; the other models here are not, so they cannot go
    /// through the same binary serialization unless they are marked too.
    /// </summary>
    [Serializable]
    public class User
    {
        public Guid UserId { get; set; }

        /// <summary>
        /// With ResourceType set, Display resolves Name as a public static property of
        /// Resources.Resource; a missing key makes the label lookup throw instead of showing the
        /// raw text.
        /// </summary>
        [Display(Name = "LABEL_EMAIL", ResourceType = typeof(Resources.Resource))]
        public string Email { get; set; }

        /// <summary>
        /// This Required has no resource message, so a failure shows the framework's default text
        /// rather than MSG_REQD.
        /// </summary>
        [Required]
        [Display(Name = "LABEL_GENDER", ResourceType = typeof(Resources.Resource))]
        public string Gender { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only strings, because AllowEmptyStrings is
        /// left false.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources.Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_FNAME", ResourceType = typeof(Resources.Resource))]
        public string FirstName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resources.Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_LNAME", ResourceType = typeof(Resources.Resource))]
        public string LastName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resources.Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_COMNAME", ResourceType = typeof(Resources.Resource))]
        public string CompanyName { get; set; }

        [RegularExpression("(https?:\\/\\/(?:www\\.|(?!www))[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\\.[^\\s]{2,}|www\\.[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\\.[^\\s]{2,}|https?:\\/\\/(?:www\\.|(?!www))[a-zA-Z0-9]+\\.[^\\s]{2,}|www\\.[a-zA-Z0-9]+\\.[^\\s]{2,})",
            ErrorMessageResourceType = typeof(Resources.Resource),
            ErrorMessageResourceName = "MSG_INVALID_URL")]
        [Display(Name = "LABEL_COMURL", ResourceType = typeof(Resources.Resource))]
        public string CompanyUrl { get; set; }


        [Display(Name = "LABEL_INDUSTRY", ResourceType = typeof(Resources.Resource))]
        public string Industry { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resources.Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_PHN", ResourceType = typeof(Resources.Resource))]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// A Guid here, while Regions.RegionID is a string, so matching the two needs a conversion.
        /// </summary>
        public Guid RegionId { get; set; }

        [Display(Name = "LABEL_LANG", ResourceType = typeof(Resources.Resource))]
        public string Language { get; set; }
        [Display(Name = "LABEL_LANG_LAB", ResourceType = typeof(Resources.Resource))]
        public string LanguageLabel { get; set; }

        [Display(Name = "MUT_USR", ResourceType = typeof(Resources.Resource))]
        public string MutUser { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue, not null; the
        /// same holds for CreatedDate and every other DateTime here.
        /// </summary>
        [Display(Name = "MUT_DATE", ResourceType = typeof(Resources.Resource))]
        public DateTime MutDate { get; set; }

        /// <summary>
        /// A Guid here, while UserRole.RoleID and UserRoleModel.RoleID are strings.
        /// </summary>
        public Guid RoleId { get; set; }

        [Display(Name = "LABEL_ROLE", ResourceType = typeof(Resources.Resource))]
        public string RoleName { get; set; }

        [Display(Name = "LABEL_REG", ResourceType = typeof(Resources.Resource))]
        public string RegionName { get; set; }
        [Display(Name = "LABEL_CLOGO", ResourceType = typeof(Resources.Resource))]
        public string LogoUrl { get; set; }

        public byte[] LogoUrlTempLink { get; set; }
        public bool Active { get; set; }

        [Display(Name = "LABEL_FAX", ResourceType = typeof(Resources.Resource))]
        public string FaxNumber { get; set; }

        [Display(Name = "LABEL_ST_ADD", ResourceType = typeof(Resources.Resource))]
        public string StreetAddress { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resources.Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_CITY", ResourceType = typeof(Resources.Resource))]
        public string City { get; set; }

        [Display(Name = "LABEL_STATE", ResourceType = typeof(Resources.Resource))]
        public string State { get; set; }

        [Display(Name = "LABEL_ZIP", ResourceType = typeof(Resources.Resource))]
        public string ZipCode { get; set; }

        [Display(Name = "LABEL_COUNTRY", ResourceType = typeof(Resources.Resource))]
        public string Country { get; set; }

        public string RoleCode { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// This label and the one on MailConsent are literal text, not resource keys, so they are
        /// not localized.
        /// </summary>
        [Display(Name = "Registration Date")]
        [DisplayFormat(DataFormatString = "{0:dd MMM yyyy}")]
        public DateTime CreatedDate { get; set; }

        [Display(Name = "Newsletter")]
        public byte MailConsent { get; set; }
    }

    public class UserFilesModel
    {
        public Guid FileId { get; set; }
        public Guid UserId { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public DateTime TimeStamp { get; set; }
        public string FileExtn { get; set; }
    }

    public class UserRole
    {
        public string RoleID { get; set; }
        public string RoleName { get; set; }
        public string RoleCode { get; set; }
    }

    public class UserRoleModel
    {
        public string RoleID { get; set; }
        public string RoleName { get; set; }
        public string RoleCode { get; set; }
        /// <summary>
        /// Nullable, so roles without a sort order can be told apart from roles with order zero.
        /// </summary>
        public Nullable<int> SortOrder { get; set; }
    }

    public class UserRoleRegion
    {
        /// <summary>
        /// A string here, while User.UserId is a Guid.
        /// </summary>
        public string UserId { get; set; }
        public string Email { get; set; }
        public string RoleName { get; set; }
        public string RegionName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MutUser { get; set; }
    }

    public class Industries
    {
        public int IndustryId { get; set; }
        public string IndustryName { get; set; }
    }

    public class Regions
    {
        public string RegionID { get; set; }
        public string RegionName { get; set; }
    }

    public class Languages
    {

        public int LanguageId { get; set; }
        public string Label { get; set; }

    }

    public class UserSharedFilesModel
    {
        public Guid Id { get; set; }
        public Guid SharedByUserId { get; set; }
        public Guid SharedToUserId { get; set; }
        public Guid FileId { get; set; }   // FileId
        public DateTime TimeStamp { get; set; }
    }

    public class UserSubscription
    {
        public string DocumentType { get; set; }

        [Display(Name = "PROD_NAME", ResourceType = typeof(Resources.Resource))]
        public string ProductName { get; set; }

        [Display(Name = "HEADING_DESC", ResourceType = typeof(Resources.Resource))]
        public string Description { get; set; }

        [Display(Name = "I_DATE", ResourceType = typeof(Resources.Resource))]
        public DateTime IssueDate { get; set; }

        [Display(Name = "LABEL_LANG", ResourceType = typeof(Resources.Resource))]
        public string Language { get; set; }

        [Display(Name = "LABEL_FILE", ResourceType = typeof(Resources.Resource))]
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string ImageSource { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// DataType.Date together with yyyy-MM-dd applied in edit mode gives the value format an
        /// HTML date input expects.
        /// </summary>
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime ExpiryDate { get; set; }

        public Guid UserId { get; set; }
        public int BouquetId { get; set; }
        public bool PayLoad { get; set; }
        public bool IsApplicable { get; set; }
        public DateTime MutDate { get; set; }
        public string MutUser { get; set; }
        public Int16 PayLoadType { get; set; }
    }
    public class DocumentTypeFileDownLoad
    {
        /// <summary>
        /// The lists start as null and must be assigned before anything adds to them or enumerates
        /// them.
        /// </summary>
        [Display(Name = "HEADING_CAT", ResourceType = typeof(Resources.Resource))]
        public List<UserSubscription> CatalogFiles { get; set; }
        [Display(Name = "LABEL_SOFT", ResourceType = typeof(Resources.Resource))]
        public List<UserSubscription> SoftwareFiles { get; set; }
        [Display(Name = "TECH_DOC", ResourceType = typeof(Resources.Resource))]
        public List<UserSubscription> TechicalDocumentFiles { get; set; }
    }

    public class UserValidationModel
    {
        public string UserId { get; set; }
    }
}
