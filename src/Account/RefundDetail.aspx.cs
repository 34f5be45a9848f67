/*
 * Page with an empty load handler, so no server-side logic runs on request.
 */
using System;
using WACommon.Web;
using QuasaLia.WACommon.Log;
using QuasaLia.WADAL.Projects;
using QuasaLia.WAModel.Projects;

public partial class Account_RefundDetail : BasePage
{

    protected void Page_Load(object sender, EventArgs e)
    {
    }

}
