/*
 * On first load, the page sends anonymous visitors to the login page. For a signed-in user it
 * loads their user record and three message tables: their own messages, proposal messages and
 * project messages. It stores these in properties that the page can read when it renders.
 * GetTargetUserInfo takes an untyped project id, converts it to an int, and asks the user data
 * access object for the other party linked to that project and the current user.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WACommon.Web;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Users;
using QuasaLia.WADAL.Management;

public partial class MessageList : BasePage
{
    #region DAL
    /// <summary>
    /// The data access objects are created once per page instance and shared by BindControls and
    /// GetTargetUserInfo.
    /// </summary>
    public readonly QuasaLia.WADAL.Users.User _dalUser = new QuasaLia.WADAL.Users.User();
    private readonly QuasaLia.WADAL.Users.Message _dalMessage = new QuasaLia.WADAL.Users.Message();
    public readonly Administrators _adminDal = new Administrators();
    #endregion

    /// <summary>
    /// 获取当前用户信息
    /// </summary>
    public QuasaLia.WAModel.Users.User UserInfo
    {
        // BindControls fills this property, so it stays null on postbacks and for anonymous
        // visitors.
        get;
        set;
    }


    /// <summary>
    /// 当前用户的消息列表
    /// </summary>
    public DataTable MyMessageList
    {
        // The setter is private, so only this page assigns the list, in BindControls.
        get;
        private set;
    }

    /// <summary>
    /// 证书消息列表
    /// </summary>
    public DataTable ProposalMessageList
    {
        get;
        private set;
    }

    /// <summary>
    /// 承诺消息列表
    /// </summary>
    public DataTable ProjectMessageList
    {
        get;
        private set;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // 根据站点，当前Tab，以及当前页面命名页面标题
            Title = CurrentUser.DisplayName + ">>信息 - 微天使";

            //添加页面检查登陆，没有登陆跳转到login.aspx
            if (!CurrentUser.IsAuthenticated)
            {
                // The return stops Page_Load before BindControls, so no message data is read for
                // anonymous visitors.
                Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
                return;
            }
            #region 绑定消息列表
            BindControls();
            #endregion
        }
    }

    #region 绑定消息列表

    /// <summary>
    /// 绑定消息列表控件
    /// </summary>
    public void BindControls()
    {
        // All four lookups are keyed by the same CurrentUser.UserId and do not depend on each
        // other, so their order does not matter.
        UserInfo = _dalUser.GetModel(CurrentUser.UserId);

        //我的消息列表
        this.MyMessageList = this._dalMessage.GetFrontMyMessageList(CurrentUser.UserId);

        //证书消息列表
        this.ProposalMessageList = this._dalMessage.GetFrontProposalMessageList(CurrentUser.UserId);

        //承诺消息列表
        this.ProjectMessageList = this._dalMessage.GetFrontProjectMessageList(CurrentUser.UserId);

    }

    /// <summary>
    /// 获取消息对方用户的信息
    /// </summary>
    /// <param name="projectId">项目id</param>
    public QuasaLia.WAModel.Users.User GetTargetUserInfo(object projectId)
    {
        // Convert.ToInt32 maps null to 0 and throws a FormatException on a non-numeric string such
        // as "abc", so a numeric value like "12" becomes 12.
        int intProjectId = Convert.ToInt32(projectId);
        return _dalUser.GetTargetMessageUser(CurrentUser.UserId, intProjectId);
    }

 
    #endregion


}
