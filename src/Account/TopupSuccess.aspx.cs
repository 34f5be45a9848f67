/*
 * Page whose only server logic sends visitors who are not signed in to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WACommon.Web;
using QuasaLia.WACommon.Security;
using QuasaLia.WACommon.Log;
using QuasaLia.WADAL.Users;
using QuasaLia.WADAL.Projects;
using QuasaLia.WADAL.Common;
using QuasaLia.WAModel.Users;

public partial class Account_TopupSuccess : BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.CurrentUser.IsAuthenticated)
        {
            // Redirect ends the response by default, so nothing after it runs for such visitors.
            Response.Redirect("~/account/login.aspx");
        }
    }
}
