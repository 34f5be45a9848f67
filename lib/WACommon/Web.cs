/*
 * Gives pages the logged-in user and typed access to the query string. SysUser is the serializable
 * user record kept in session, BasePage reads it back through CurrentUser, and QueryHelper reads
 * values from the current request. Both rely on an active HTTP request.
 */
using System;
using System.Web;

namespace WACommon.Web
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    [Serializable]
    public class SysUser
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public bool IsAuthenticated { get; set; }
        public string HomepageAddress { get; set; }
    }

    /// <summary>
    /// 页面基类
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// Session中的登录用户，没有登录时为未验证的用户
        /// </summary>
        public SysUser CurrentUser
        {
            get
            {
                // A missing entry and an object of another type both yield a fresh SysUser with
                // empty names, UserId 0 and IsAuthenticated false. It is a new object on each
                // call, so changes made to it are not kept in session.
                return Session["User_Session_key"] as SysUser ?? new SysUser { DisplayName = "", UserName = "" };
            }
        }
    }

    /// <summary>
    /// 读取QueryString
    /// </summary>
    public static class QueryHelper
    {
        public static string QueryString(string name)
        {
            return HttpContext.Current.Request.QueryString[name];
        }

        /// <summary>
        /// 没有或不是数字时返回0
        /// </summary>
        public static int QueryInt32(string name)
        {
            int value;
            // "12" gives 12 and "-3" gives -3, while "abc", "" or a missing key all give 0, so 0
            // cannot tell a missing value from a real zero.
            return int.TryParse(QueryString(name), out value) ? value : 0;
        }
    }
}
