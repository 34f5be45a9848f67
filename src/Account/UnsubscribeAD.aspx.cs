/*
 * Page_Load is empty, so this page has no server-side behavior.
 */
using System;

public partial class Account_UnsubscribeAD : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
