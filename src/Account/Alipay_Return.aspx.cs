/*
 * Page with an empty load handler, so no server code runs on request.
 */
using System;
using WACommon.Web;

public partial class Account_Alipay_Return : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
