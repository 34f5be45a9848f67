/*
 * Lets a signed-in user edit the real name, payment account number and ID number kept on their
 * user record; other visitors are sent to the login page.
 */
using System;
using WACommon.Web;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Users;

public partial class Account_SettingAccount : BasePage
{
    QuasaLia.WADAL.Users.User dalUser = new QuasaLia.WADAL.Users.User();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.CurrentUser.IsAuthenticated)
        {
            Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
            return;
        }
        if (!Page.IsPostBack)
        {
            this.Title ="设置账户 - 星桥";

            var model = dalUser.GetModel(this.CurrentUser.UserId);
            txtRealName.Text = model.RealName;
            txtAliPayAccount.Text = model.AlipayAccountNumber;
            txtIDNo.Text = model.IDNumber;
        }
    }

    protected void btnSaveSetting_Click(object sender, EventArgs e)
    {
        // The stored record is reloaded and only these three fields are replaced, so its other
        // fields are saved back unchanged.
        var model = dalUser.GetModel(CurrentUser.UserId);
        model.RealName = txtRealName.Text.Trim();
        model.IDNumber = txtIDNo.Text.Trim();
        model.AlipayAccountNumber = txtAliPayAccount.Text.Trim();

        dalUser.Update(model);
    }
}
