/*
 * Display model for a forum post's topic, title, content and author name.
 */
using System.ComponentModel.DataAnnotations;
using DranoVel.Web.Common.Resources;

namespace DranoVel.Web.Common
{
    public class ForumPostwithReply
    {

        /// <summary>
        /// Labels come from Resource keys; Content and UserName carry no display attribute.
        /// </summary>
        [Display(Name = "HEADING_TOPIC", ResourceType = typeof(Resource))]
        public string Topic { get; set; }
        [Display(Name = "LABEL_TITLE", ResourceType = typeof(Resource))]
        public string Title { get; set; }

        #region CommentContents
        public string Content { get; set; }

        public string UserName  { get; set; }

        #endregion

    }
}
