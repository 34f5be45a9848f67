/*
 * On first load, the page sets the top-up title and sends anonymous visitors to the login page
 * with MainTab=AccountSettings. The pay button takes the user to DetailList.aspx with the same
 * MainTab value, where their charge records are listed. CurrentTab accepts a "tab" query value
 * only if it names one of five known tabs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WACommon.Web;
using QuasaLia.WAModel.Users;

/// <summary>
/// 账户资金
/// </summary>
public partial class Topup : BasePage
{
    private QuasaLia.WADAL.Users.UserTransaction transDAL = new QuasaLia.WADAL.Users.UserTransaction();
    private QuasaLia.WADAL.Users.User userDAL = new QuasaLia.WADAL.Users.User();
    public QuasaLia.WADAL.Projects.ProjectCreationCode pccDAL = new QuasaLia.WADAL.Projects.ProjectCreationCode();
    public QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();


    /// <summary>
    /// 当前Tab名称
    /// </summary>
    public string CurrentTab
    {
        get
        {
            // An exact match such as "notice" is returned unchanged, while "Notice", an empty
            // value or anything unknown yields "basic".
            string tab = QueryHelper.QueryString("tab");
            string[] tabs = new string[] { "basic", "account", "notice", "projectlist", "backlist" };
            foreach (string t in tabs)
            {
                if (t == tab) return tab;
            }
            return tabs[0];
        }
    }

    /// <summary>
    /// 页面Load事件
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The title and the sign-in check run only on the first request, not on postbacks such as
        // the pay button.
        if (!IsPostBack)
        {
            // 根据站点，当前Tab，以及当前页面命名页面标题
            Title = "充值>>承诺管理 - 微天使";

            // Anonymous visitors are sent to the login page with MainTab=AccountSettings.
            if (!CurrentUser.IsAuthenticated)
            {
                Response.Redirect("~/account/login.aspx?MainTab=AccountSettings");
            }
        }
    }

    /// <summary>
    /// 已完成充值
    /// </summary>
    protected void btnPay_Click(object sender, EventArgs e)
    {
        //转到 CurrentTab=DetailList 页面
        Response.Redirect("DetailList.aspx?MainTab=AccountSettings");
        Title = "充值成功>>充值>>承诺管理 - 微天使";
    }
}
