/*
 * Handles the OAuth callback from the Sina sign-in. When the request carries oauth_verifier and
 * the session still holds the request token and secret, oAuthSina.AccessTokenGet performs the
 * exchange. The token pair the object then holds is written back to the session. The visitor is
 * signed in as a SysUser with id 0 whose names are the verifier, then redirected to ReturnUrl when
 * IsLocalUrl accepts it, or else to home. Any other request leaves the page as it is.
 */
using System;
using WACommon.Web;

public partial class Account_SinaReturnUrl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        oAuthSina oauth = new oAuthSina();
        if (Request["oauth_verifier"] != null && Session["oauth_token"] != null && Session["oauth_token_secret"] != null)
        {
            oauth.token = Session["oauth_token"].ToString();
            oauth.tokenSecret = Session["oauth_token_secret"].ToString();
            oauth.Verifier = Request["oauth_verifier"];
            oauth.AccessTokenGet();
            Session["oauth_token"] = oauth.token;
            Session["oauth_token_secret"] = oauth.tokenSecret;

            this.Session["User_Session_key"] = new SysUser
            {
                UserId = 0,
                UserName = oauth.Verifier,
                DisplayName = oauth.Verifier,
                IsAuthenticated = true,
                HomepageAddress = oauth.Verifier

            };
            string returnUrl = Request["ReturnUrl"];
            if (IsLocalUrl(returnUrl))
            {
                Response.Redirect(returnUrl);
            }
            else
            {
                Response.Redirect("../Home/Index.aspx");
            }
        }
    }

    /// <summary>
    /// This check matches the login page: relative URLs resolve to this host, and absolute ones
    /// must be http or https on the same host.
    /// </summary>
    private bool IsLocalUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }
        Uri target;
        if (!Uri.TryCreate(Request.Url, url, out target))
        {
            return false;
        }
        return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
            && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
    }
}
