/*
 * Models for app rating parameters, a user's score on one parameter, per-parameter summaries and
 * per-user response details.
 */
using System;

namespace DranoVel.Web.Common
{
    public class RatingParam
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public short AppId { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class UserRating
    {
        public Guid ParameterId { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// Rating is float here, decimal in RatingSummary and nullable int in ParamReponseDetails,
        /// so converting between them can round or lose values.
        /// </summary>
        public float Rating { get; set; }
        public short AppId { get; set; }
        public string Comments { get; set; }
    }
    public class RatingSummary
    {
        public string ParamName { get; set; }
        /// <summary>
        /// ParamId is a string here while RatingParam.Id and UserRating.ParameterId are Guid.
        /// </summary>
        public string ParamId { get; set; }
        public decimal Rating { get; set; }
    }
    [Serializable]
    public class ParamReponseDetails
    {
        public string ParamName { get; set; }
        public int? Rating { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public DateTime MutDate { get; set; }
        public short AppId { get; set; }
        public string Comments { get; set; }
    }
}
