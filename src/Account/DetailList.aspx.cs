/*
 * On first load, the page sets its title and fills a grid with the current user's transaction
 * records whose category is Charge, read through the user-transaction data access object.
 * CurrentTab reads the "tab" query value and accepts it only if it names one of five known tabs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WACommon.Web;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Users;

/// <summary>
/// 账户资金
/// </summary>
public partial class Account_DetailList : BasePage
{
    /// <summary>
    /// 当前Tab名称
    /// </summary>
    public string CurrentTab
    {
        get
        {
            // The raw query value comes back only on an exact, case-sensitive match, so "account"
            // is kept, while "Account" or any other non-matching value falls back to "basic".
            string tab = QueryHelper.QueryString("tab");
            string[] tabs = new string[] { "basic", "account", "notice", "projectlist", "backlist" };
            foreach (string t in tabs)
            {
                if (t == tab) return tab;
            }
            return tabs[0];
        }
    }
    
    //个人账户改动记录
    private QuasaLia.WADAL.Users.UserTransaction dalUserTrans = new QuasaLia.WADAL.Users.UserTransaction();
    public QuasaLia.WADAL.Projects.ProjectCreationCode pccDAL = new QuasaLia.WADAL.Projects.ProjectCreationCode();
    public QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();

    /// <summary>
    /// 页面Load事件
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Binding runs only on the initial request, so postbacks do not query the transactions
        // again.
        if (!IsPostBack)
        {
            // 根据站点，当前Tab，以及当前页面命名页面标题
            Title = "查看明细>>承诺管理 - 微天使";

            //绑定个人账户改动记录
            BindUserPersonalTransactionDetail();
        }
    }

    /// <summary>
    /// 绑定个人账户改动记录
    /// </summary>
    private void BindUserPersonalTransactionDetail()
    {
        //个人账户改动记录
        gvUserTransactionList.DataSource = dalUserTrans.GetList(string.Format("UserID={0} AND TransactionCategory='{1}'", CurrentUser.UserId, UserTransactionCategory.Charge.ToString())).Tables[0];
        // The filter joins the user's id with the Charge enum name, so other categories never
        // reach the grid, which binds to the first table of the returned set.
        gvUserTransactionList.DataBind();
    }
}
