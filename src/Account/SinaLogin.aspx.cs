/*
 * Builds a callback to SinaReturnUrl.aspx carrying the encoded ReturnUrl (empty when missing),
 * gets an authorization link for it, saves the token pair in session and redirects there.
 */
using System;
using WACommon.Web;

public partial class Account_SinaLogin : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        oAuthSina oauth = new oAuthSina();
        string callback = new Uri(Request.Url, "SinaReturnUrl.aspx?ReturnUrl=" + Server.UrlEncode(Request["ReturnUrl"] ?? "")).ToString();
        string authorizeUrl = oauth.AuthorizationLinkGet(callback);
        Session["oauth_token"] = oauth.token;
        Session["oauth_token_secret"] = oauth.tokenSecret;
        Response.Redirect(authorizeUrl);
    }
}
