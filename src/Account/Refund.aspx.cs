/*
 * Refund request page for signed-in users. Submitting records a pending refund transaction for the
 * entered amount, with the entered payment account text in its remark. It then hides the
 * application panel and shows the result panel, echoing both values.
 */
using System;
using WACommon.Web;
using QuasaLia.WADAL.Projects;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Projects;
using QuasaLia.WAModel.Users;
using User = QuasaLia.WAModel.Users.User;

public partial class Account_Refund : BasePage
{

    QuasaLia.WADAL.Users.User dalUser = new QuasaLia.WADAL.Users.User();
    QuasaLia.WADAL.Users.UserTransaction dalUserTrans = new QuasaLia.WADAL.Users.UserTransaction();

    public QuasaLia.WADAL.Projects.ProjectCreationCode pccDAL = new QuasaLia.WADAL.Projects.ProjectCreationCode();
    public QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();

    /// <summary>
    /// Returns the tab query value only when it is one of the five known names; anything else,
    /// including no value, falls back to "basic". For example, tab=notice gives "notice" and
    /// tab=other gives "basic".
    /// </summary>
    public string CurrentTab
    {
        get
        {
            string tabName = QueryHelper.QueryString("tab");

            string[] tabs = new string[] { "basic", "account", "notice", "projectlist", "backlist" };
            foreach (string tab in tabs)
            {
                if (tab == tabName)
                {
                    return tabName;
                }


            }
            return tabs[0];

        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.CurrentUser.IsAuthenticated)
        {
            Response.Redirect("Login.aspx");

        }
        if (!Page.IsPostBack)
        {
            this.Title = "退回>>承诺管理 - 星桥";
        }

    }

    protected void btnReturnMoney_Click(object sender, EventArgs e)
    {
        QuasaLia.WAModel.Users.UserTransaction uTrans = new QuasaLia.WAModel.Users.UserTransaction();
        // decimal.Parse throws on text that is not a number, so such input ends the handler before
        // anything is stored.
        uTrans.Amount = decimal.Parse(txtMoney.Text.Trim());
        uTrans.TransactionCategory = UserTransactionCategory.Charge.ToString();
        uTrans.TransactionID = Guid.NewGuid().ToString();
        uTrans.TransactionType = UserTransactionType.Refund.ToString();
        uTrans.UserID = CurrentUser.UserId;
        uTrans.CreatedBy = CurrentUser.DisplayName;
        uTrans.CreateTime = DateTime.Now;
        uTrans.TransactionStatus = UserTransactionStatus.Checking.ToString();
        uTrans.Remark = "支付宝账号：" + txtAlipay.Text;
        this.dalUserTrans.Add(uTrans);

        // The panels swap only after Add returns, so the result view is not shown if storing
        // fails.
        this.pnlRefundResult.Visible = true;
        this.pnlRefundApplication.Visible = false;
        this.lblAlipay.Text = this.txtAlipay.Text;
        this.lblMoney.Text = this.txtMoney.Text;
        this.Title = "等待审核>>退回>>承诺管理 - 星桥";
    }
}
