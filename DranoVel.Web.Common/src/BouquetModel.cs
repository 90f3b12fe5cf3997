/*
 * One downloadable document or release entry, with product, type, language, file location, issue
 * date, version and mutation details; the download view models group lists of it by product
 * family.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace DranoVel.Web.Common
{
   public class BouquetModel
    {
        public int FileId { get; set; }
        public int? Bouquet { get; set; }
        /// <summary>
        /// ProductName, Description and FileName carry [Required], so MVC model validation fails
        /// when any of them is null or empty.
        /// </summary>
        [Required(ErrorMessage = "Name/Model is required")]
        public string ProductName { get; set; } // DocumentMgmtRelease
        public string DocumentType { get; set; } // DocumentMgmtRelease
        [Required]
        public string Description { get; set; }
        public string Language { get; set; } // DocumentMgmtRelease
        public int LanguageId { get; set; } // DocumentMgmtRelease
        [Required]
        [Display(Name = "File Name")]
        public string FileName { get; set; } // DocumentMgmtRelease
        public string FilePath { get; set; }
        public string ImageSource { get; set; }
        /// <summary>
        /// DataType.Date makes MVC editors and display templates render IssueDate as a date only.
        /// </summary>
        [DataType(DataType.Date)]
        public DateTime IssueDate { get; set; } // DocumentMgmtRelease
        public bool PayLoad { get; set; }
        public string Version { get; set; } // DocumentMgmtRelease
        public DateTime? MutDate { get; set; } // DocumentMgmtRelease
        public Guid? MutUser { get; set; } // DocumentMgmtRelease
        /// <summary>
        /// Active is a short, kept apart from the IsActivateOrDelete flag below.
        /// </summary>
        public short Active { get; set; } // DocumentMgmtRelease
        public short PayLoadType { get; set; } // DocumentMgmtRelease
        public short ApplicationType { get; set; } // DocumentMgmtRelease

        public bool IsActivateOrDelete { get; set; }
        public short DisplayOrder { get; set; }
    }
}
