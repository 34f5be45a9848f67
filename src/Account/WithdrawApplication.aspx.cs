/*
 * Withdrawal page for project owners, which requires the user's payment account, ID number and
 * real name to be filled in first. Without ACTION=RESULT it lists the user's succeeded projects
 * for selection. With it, the page shows the amount and account of the transaction named in the
 * request. Submitting re-checks the project and amount on the server and compares the project's
 * succeeded backs against its earlier refunds and withdrawals. It then stores a pending withdrawal
 * and redirects to the result view of this page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WACommon.Web;
using QuasaLia.WACommon.Log;
using QuasaLia.WADAL.Projects;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Projects;
using QuasaLia.WAModel.Users;
using User = QuasaLia.WAModel.Users.User;

public partial class Account_WithdrawApplication : BasePage
{
    QuasaLia.WADAL.Users.User dalUser = new QuasaLia.WADAL.Users.User();
    QuasaLia.WADAL.Users.UserTransaction dalUserTrans = new QuasaLia.WADAL.Users.UserTransaction();
    QuasaLia.WADAL.Projects.Project dalProject = new QuasaLia.WADAL.Projects.Project();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.CurrentUser.IsAuthenticated)
        {
            Response.Redirect("Login.aspx");
        }
        if (!this.IsPostBack)
        {
            this.Title = "提款 - 星桥";
            User user = this.dalUser.GetModel(this.CurrentUser.UserId);
            // A null or empty value in any of the three fields sends the user to the account
            // settings page before anything is bound.
            if ((user.AlipayAccountNumber == null || user.AlipayAccountNumber.Length <= 0) || ((user.IDNumber == null || user.IDNumber.Length <= 0) || (user.RealName == null || user.RealName.Length <= 0)))
            {
                Response.Redirect("SettingAccount.aspx?MainTab=AccountSettings");
            }

            if (Request["ACTION"] == "RESULT")
            {
                this.Title = "等待审核>>提款>>项目管理 - 星桥";

                if (Request["TransactionID"] != null)
                {

                    ShowTransaction(Request["TransactionID"]);
                }
            }
            else
            {
                BindSucceedProject();
                lblAliPayAccount.Text = user.AlipayAccountNumber;
            }

        }
    }

    private void BindSucceedProject()
    {
        // Only projects owned by the current user with Succeeded status are offered; names are
        // shown and IDs are posted back.
        this.ddlProject.DataSource = this.dalProject.GetModelList("UserID=" + CurrentUser.UserId + " AND Status='" + ProjectStatus.Succeeded.ToString() + "'");
        this.ddlProject.DataTextField = "ProjectName";
        this.ddlProject.DataValueField = "ProjectID";
        this.ddlProject.DataBind();
        // With no such project the submit button is disabled, since nothing can be withdrawn.
        if (this.ddlProject.Items.Count <= 0)
        {
            this.btnSubmitApplication.Enabled = false;
        }
    }

    void ShowTransaction(string transId)
    {
        var model = dalUserTrans.GetModel(transId);

        lblAmount.Text = model.Amount.ToString();
        lblAliPayAccount2.Text = dalUser.GetModel(CurrentUser.UserId).AlipayAccountNumber;

    }

    protected void btnSubmitApplication_Click(object sender, EventArgs e)
    {
        QuasaLia.WADAL.Projects.ProjectBack dalBack = new QuasaLia.WADAL.Projects.ProjectBack();
        int selectedProjectId = int.Parse(ddlProject.SelectedValue);

        // The dropdown value comes from the posted form, so ownership and status are checked again
        // here; finding any matching row sets the flag.
        bool isOwnSucceededProject = false;
        foreach (var project in this.dalProject.GetModelList("ProjectID=" + selectedProjectId + " AND UserID=" + CurrentUser.UserId + " AND Status='" + ProjectStatus.Succeeded.ToString() + "'"))
        {
            isOwnSucceededProject = true;
        }
        if (!isOwnSucceededProject)
        {
            ClientScript.RegisterClientScriptBlock(typeof(Page), "invalidproject", "<script>alert('项目无效！');</script>");
            return;
        }

        decimal withdrawAmount = decimal.Parse(txtWithDrawAmount.Text.Trim());
        if (withdrawAmount <= 0)
        {
            ClientScript.RegisterClientScriptBlock(typeof(Page), "invalidamount", "<script>alert('提款金额无效！');</script>");
            return;
        }

        // Backs are summed only when succeeded, while refund and withdrawal transactions count
        // whatever their status, so a pending withdrawal already lowers the available balance.
        var backs = dalBack.GetModelList("ProjectID=" + selectedProjectId + " AND Status='" + BackStatus.Succeeded + "'");
        var trans = dalUserTrans.GetModelList("ProjectID = " + selectedProjectId + " and (TransactionType = '" + UserTransactionType.ProjectManagementRefund + "' or TransactionType = '" + UserTransactionType.ProjectManagementWithdraw + "')");
        decimal allBacks = 0;
        decimal allTransactions = 0;
        foreach (var item in backs)
        {
            allBacks += item.Amount.Value;
        }
        foreach (var tran in trans)        {
            allTransactions += tran.Amount.Value;
        }
        // The new amount must fit in what remains. For example, backs of 500 with 200 already
        // withdrawn allow up to 300, and 301 is rejected.
        if (allBacks < allTransactions + withdrawAmount)
        {
            ClientScript.RegisterClientScriptBlock(typeof(Page), "noenoughback", "<script>alert('可提取余额不足！');</script>");
            return;
        }
        else
        {
            QuasaLia.WAModel.Users.UserTransaction ut = new QuasaLia.WAModel.Users.UserTransaction();
            ut.Amount = withdrawAmount;
            ut.TransactionCategory = UserTransactionCategory.ProjectManagement.ToString();
            ut.TransactionID = Guid.NewGuid().ToString();
            ut.TransactionType = UserTransactionType.ProjectManagementWithdraw.ToString();
            ut.UserID = CurrentUser.UserId;
            // Project ID and name are taken from the selected item, the same selection validated
            // above.
            ut.ProjectID = Int32.Parse(ddlProject.SelectedItem.Value);
            ut.ProjectName = ddlProject.SelectedItem.Text;
            ut.CreatedBy = CurrentUser.DisplayName;
            ut.CreateTime = DateTime.Now;
            ut.TransactionStatus = UserTransactionStatus.Checking.ToString();
            this.dalUserTrans.Add(ut);
            // Redirecting to the RESULT view with the new ID lets Page_Load show the stored amount
            // instead of re-running the form.
            Response.Redirect("WithDrawApplication.aspx?ACTION=RESULT&TransactionID=" + ut.TransactionID);
        }

    }
}
