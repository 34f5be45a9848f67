/*
 * Lists the signed-in user's project-management transactions in a grid on first load; visitors who
 * are not signed in are sent to login.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using WACommon.Web;
using QuasaLia.WACommon.Log;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Users;

public partial class Account_UserProjectTransactionDetail : BasePage
{

    QuasaLia.WADAL.Users.UserTransaction dalUserTrans = new QuasaLia.WADAL.Users.UserTransaction();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            this.Title = "查看明细 - 星桥";

            if (!this.CurrentUser.IsAuthenticated)
            {
                Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
            }

            BindUserProjectTransactionDetail();
        }
    }

    private void BindUserProjectTransactionDetail()
    {
        // Filters by the current user's ID and the ProjectManagement category, and binds the first
        // table of the returned data set.
        this.gvUserTransactionList.DataSource = this.dalUserTrans.GetList("UserID=" + this.CurrentUser.UserId + " AND TransactionCategory='" + UserTransactionCategory.ProjectManagement.ToString() + "'").Tables[0];
        this.gvUserTransactionList.DataBind();
    }
}
