/*
 * Sends anonymous visitors to login with a return path to this page. Signed-in visitors whose
 * request carries a non-empty hidMoney value go on to the top-up success page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using WACommon.Web;

public partial class Account_TopupToward : BasePage
{

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CurrentUser.IsAuthenticated)
        {
            Response.Redirect("~/account/login.aspx?returnUrl=/account/TopupToward.aspx");
        }
        else
        {
            // Request[...] searches the query string, form, cookies and server variables, so
            // hidMoney from any of these counts.
            if (!string.IsNullOrEmpty(Request["hidMoney"]))
            {
                Response.Redirect("topupsuccess.aspx");
            }
        }
    }
}
