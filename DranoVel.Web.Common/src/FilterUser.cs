/*
 * User record with a Guid id, an email and a first and last name; the display labels and
 * required-field messages come from the Resource class by key.
 */
using System;
using System.CodeDom;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using DranoVel.Web.Common.Query.Descriptor;
using DranoVel.Web.Common.Resources;

namespace DranoVel.Web.Common
{
    public class FilterUser
    {
        public Guid UserId { get; set; }

        [Display(Name = "LABEL_EMAIL", ResourceType = typeof(Resource))]
        public string Email { get; set; }

        /// <summary>
        /// [Required] makes MVC validation fail when the first name is missing or empty, showing
        /// the MSG_REQD resource text; LastName has the same check and Email has none.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_FNAME", ResourceType = typeof(Resource))]
        public string FirstName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "MSG_REQD")]
        [Display(Name = "LABEL_LNAME", ResourceType = typeof(Resource))]
        public string LastName { get; set; }

    }
}
