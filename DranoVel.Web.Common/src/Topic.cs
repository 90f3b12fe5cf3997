/*
 * Forum taxonomy and request models: topics, subtopics with per-app flags and a post count, a
 * topic-and-language pair, search criteria and an assignment update keyed by subtopic code and
 * parent id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DranoVel.Web.Common.Resources;

namespace DranoVel.Web.Common
{
    public class Topic
    {
        public Guid TopicId { get; set; }
        [Display(Name = "HEADING_TOPIC", ResourceType = typeof(Resource))]
        public string TopicName { get; set; }
        public string TopicCode { get; set; }
        public string Description { get; set; }

        
    }

    
    
    /// <summary>
    /// Name, MutUser and MutDate take their display labels from Resource keys.
    /// </summary>
    public class SubTopics
    {
        public Guid SubTopicId { get; set; }
        [Display(Name = "SUBTOPIC", ResourceType = typeof(Resource))]
        public string Name { get; set; }
        public string SubTopicCode { get; set; }
        [Display(Name = "MUT_USR", ResourceType = typeof(Resource))]
        public string MutUser { get; set; }
        [Display(Name = "MUT_DATE", ResourceType = typeof(Resource))]
        public DateTime MutDate { get; set; }
        public int Count { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Three separate flags, so one subtopic can apply to any combination of Screen, Designer
        /// and Selector.
        /// </summary>
        public bool IsScreenApplicable { get; set; }
        public bool IsDesignerApplicable { get; set; }
        public bool IsSelectorApplicable { get; set; }
        public int LanguageId { get; set; }
       
    }

    public class TopicModel
    {
        public string Topic { get; set; }
        public int LanguageId { get; set; }
    }

    public class ForumSearch
    {
        public string UserId { get; set; }
        public string Keywords { get; set; }
        public bool IsReply { get; set; }

        /// <summary>
        /// The property name starts in lower case, so serializers that keep member names emit
        /// topicModel.
        /// </summary>
        public TopicModel topicModel { get; set; }

        public string Subtopic { get; set; }
    }

    public class ForumUpdate
    {
        public string SubTopicCode { get; set; }
        /// <summary>
        /// ParentId is a string, matching ForumPost.ParentId.
        /// </summary>
        public string ParentId { get; set; }

        public string AssignedUserEmail { get; set; }

        public string AssignedBy { get; set; }
    }
}
