/*
 * Data shapes for community content. CommunityModel is the full item record, with counters, review
 * and author fields. CommunityLatestArticleModel is a lighter summary. CommunityArticlesResponse
 * is a list of summaries with a total count. CommunityApprovalModel is an approval view with
 * category, module and author names. CommunityCategoriesList groups full items into three lists.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace DranoVel.Web.Common
{
    public class CommunityModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string IconLink { get; set; }

        public string DownloadFileLink { get; set; }

        public string DownloadFileSize { get; set; }

        public string Price { get; set; }

        public string Image1 { get; set; }

        public string Image2 { get; set; }

        public string Image3 { get; set; }

        public string Image4 { get; set; }

        /// <summary>
        /// [AllowHtml] lets ASP.NET MVC model binding accept markup in this property instead of
        /// rejecting the request during request validation.
        /// </summary>
        [AllowHtml]
        public string Description { get; set; }

        public int Likes { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime MutDate { get; set; }

        public Guid MutUser { get; set; }

        public int Views { get; set; }

        public int Downloads { get; set; }

        public bool IsApproved { get; set; }

        /// <summary>
        /// ReviewedDate and ReviewedBy are nullable, so an item can carry no review data at all.
        /// </summary>
        public DateTime? ReviewedDate { get; set; }

        public Guid? ReviewedBy { get; set; }

        public bool IsActive { get; set; }

        public string CategoryId { get; set; }

        public string CategoryId_multi { get; set; }

        public bool Preferred { get; set; }
        public Int16 PayLoadType { get; set; }
        public string AuthorName { get; set; }

        public string AuthorRoleName { get; set; }

        public string AuthorRegionName { get; set; }
    }

    public class CommunityLatestArticleModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string IconLink { get; set; }

        /// <summary>
        /// Same markup allowance as CommunityModel.Description, so a summary can carry the same
        /// HTML text.
        /// </summary>
        [AllowHtml]
        public string Description { get; set; }
    }

    public class CommunityArticlesResponse
    {
        public List<CommunityLatestArticleModel> Articles { get; set; }

        /// <summary>
        /// TotalCount is stored apart from Articles, so it need not equal Articles.Count; a short
        /// list can report a larger total.
        /// </summary>
        public int TotalCount { get; set; }
    }

    public class CommunityApprovalModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public string SubCategoryName { get; set; }

        public string ModuleName { get; set; }

        public Guid CreatedBy { get; set; }

        public string AuthorName { get; set; }

        public string AuthorRoleName { get; set; }

        public string AuthorRegionName { get; set; }

        public bool IsApproved { get; set; }

        public bool IsActive { get; set; }

        public bool Preferred { get; set; }

        public DateTime? ReviewedDate { get; set; }

        public Guid? ReviewedBy { get; set; }

        public DateTime MutDate { get; set; }

        public Guid MutUser { get; set; }
    }

    /// <summary>
    /// Each list holds full CommunityModel records; the three lists are independent, and any of
    /// them may be null when unset.
    /// </summary>
    public class CommunityCategoriesList
    {
        public List<CommunityModel> ApplicationNote { get; set; }

        public List<CommunityModel> FAQ { get; set; }

        public List<CommunityModel> SuccessStory { get; set; }
    }
}
