/*
 * Plain records for projects, backings and comments, plus status enums. Property names must equal
 * column names, because DbHelperMySQL maps query columns onto them and binds @Name placeholders
 * from them by exact name.
 */
using System;

namespace QuasaLia.WAModel.Projects
{
    /// <summary>
    /// 项目
    /// </summary>
    [Serializable]
    public class Project
    {
        public int ProjectID { get; set; }
        public int UserID { get; set; }
        public string ProjectName { get; set; }
        public string Status { get; set; }
        public string CityCode { get; set; }
        public string CategoryDesc { get; set; }
    }

    /// <summary>
    /// 项目支持
    /// </summary>
    [Serializable]
    public class ProjectBack
    {
        public int BackID { get; set; }
        /// <summary>
        /// Nullable properties stay null when the column is NULL, while non-nullable ones such as
        /// BackID keep 0.
        /// </summary>
        public int? ProjectID { get; set; }
        public int? UserID { get; set; }
        public decimal? Amount { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// 项目评论
    /// </summary>
    [Serializable]
    public class ProjectComments
    {
        public int CommentID { get; set; }
        public int UserID { get; set; }
        public string NickName { get; set; }
    }

    /// <summary>
    /// 项目动态评论
    /// </summary>
    [Serializable]
    public class UpdateComments
    {
        public int CommentID { get; set; }
        public int UserID { get; set; }
        public string UserNickName { get; set; }
    }

    /// <summary>
    /// Members take the values 0 to 8 in declaration order, so inserting one in the middle shifts
    /// the values of all later members.
    /// </summary>
    public enum ProjectStatus { Initial, WaitPublish, Running, Succeeded, Expired, Cancelled, Returned, SurpassEnd, EndEnough }

    public enum BackStatus { Running, TargetAccomplished, Succeeded, Cancelled }
}
