// Plain stand-in for Sina Weibo's OAuth 1.0 server (a sign-in service, not rebuilt), served as the /sina
// application of the site's fastcgi server. request_token issues a fresh token pair, authorize sends the
// visitor back to the callback with that token and a fresh verifier, access_token trades a token and
// verifier it issued for a fresh token pair and refuses everything else. Signatures are not checked.
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Web;

public class SinaOAuthStandIn : IHttpHandler
{
    /// <summary>request token -> verifier ("" until authorized)</summary>
    private static readonly ConcurrentDictionary<string, string> _issued = new ConcurrentDictionary<string, string>();

    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string step = VirtualPathUtility.GetFileName(context.Request.Path);
        if (step == "request_token")
        {
            string token = Fresh();
            _issued[token] = "";
            Answer(context, token);
        }
        else if (step == "authorize")
        {
            string token = context.Request["oauth_token"];
            if (token == null || !_issued.ContainsKey(token))
            {
                Refuse(context);
                return;
            }
            string verifier = Fresh().Substring(0, 8);
            _issued[token] = verifier;
            string callback = context.Request["oauth_callback"];
            context.Response.Redirect(callback + (callback.Contains("?") ? "&" : "?") + "oauth_token=" + token + "&oauth_verifier=" + verifier);
        }
        else if (step == "access_token")
        {
            string header = context.Request.Headers["Authorization"] ?? "";
            string token = Param(header, "oauth_token");
            string verifier;
            if (token == null || !_issued.TryGetValue(token, out verifier) || verifier == "" || verifier != Param(header, "oauth_verifier")
                || !_issued.TryRemove(token, out verifier))
            {
                Refuse(context);
                return;
            }
            Answer(context, Fresh());
        }
        else
        {
            Refuse(context);
        }
    }

    private static string Fresh()
    {
        return Guid.NewGuid().ToString("N");
    }

    private static string Param(string header, string name)
    {
        Match m = Regex.Match(header, "\\b" + name + "=\"([^\"]*)\"");
        return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value) : null;
    }

    private static void Answer(HttpContext context, string token)
    {
        context.Response.ContentType = "application/x-www-form-urlencoded";
        context.Response.Write("oauth_token=" + token + "&oauth_token_secret=" + Fresh());
    }

    private static void Refuse(HttpContext context)
    {
        context.Response.StatusCode = 401;
        context.Response.Write("invalid token");
    }
}
