/*
 * Runs registration from the login page. On the first GET, Page_Load saves the referring URL in
 * hidUrl so that the value survives the register postback. btnRegist_Click checks each input in
 * turn and stops at the first failure, showing its text in lblRegMsg. If all checks pass, it
 * stores a new user with an MD5 hash of the password, signs that user in through the session and
 * redirects. The redirect goes back to the saved referrer only when IsLocalUrl accepts it.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuasaLia.WAModel.Users;
using QuasaLia.WACommon.Security;
using System.Web;
using WACommon.Web;


public partial class Account_Login : System.Web.UI.Page
{
    private readonly QuasaLia.WADAL.Users.User _dalUser = new QuasaLia.WADAL.Users.User();
    private readonly MD5Encryptor _encryptor = new MD5Encryptor();

    protected void Page_Load(object sender, EventArgs e)
    {
        Title = "注册|登陆 - ixlenex";
        // The referrer is captured only on the first request; on a postback the referrer would be
        // this page itself.
        if (!IsPostBack)
        {
            if (Request.UrlReferrer != null)
            {
                hidUrl.Value = Request.UrlReferrer.ToString();
            }
        }
    }


    protected void btnRegist_Click(object sender, EventArgs e)
    {
        #region Validation

        // The check runs on the untrimmed text, so a name of only spaces passes here and becomes
        // an empty string after Trim.
        if (string.IsNullOrEmpty(txtDisName.Text))
        {
            lblRegMsg.Text = "用户名不能为空";
            lblRegMsg.Visible = true;
            return;
        }
        string name = txtDisName.Text.Trim();
        if (_dalUser.NickNameExist(name))
        {
            lblRegMsg.Text = "用户名已存在，请选择其他的用户名";
            lblRegMsg.Visible = true;
            return;
        }

        if (string.IsNullOrEmpty(txtEmail.Text))
        {
            lblRegMsg.Text = "邮箱不能为空";
            lblRegMsg.Visible = true;
            return;
        }
        string email = txtEmail.Text.Trim();

        if (_dalUser.EmailExist(email))
        {
            lblRegMsg.Text = "该邮箱已被注册，请填写其他邮箱信息";
            lblRegMsg.Visible = true;
            return;
        }
        if (string.IsNullOrEmpty(txtPwd.Text) || string.IsNullOrEmpty(txtConfirmPwd.Text))
        {
            lblRegMsg.Text = "密码和确认密码不能为空";
            lblRegMsg.Visible = true;
            return;
        }
        string pwd = txtPwd.Text.Trim();
        string confirm = txtConfirmPwd.Text.Trim();
        if (pwd != confirm)
        {
            lblRegMsg.Text = "两次密码输入不一致";
            lblRegMsg.Visible = true;
            return;
        }
        // An empty captcha returns without setting lblRegMsg, so no message is shown for it.
        if (string.IsNullOrEmpty(txtValidCode.Text))
        {
            return;
        }
        string code = txtValidCode.Text.Trim();
        // The captcha is compared case-insensitively with the session value. A missing session
        // entry counts as a mismatch.
        if (Session["validcode"] == null || Session["validcode"].ToString().ToLower() != code.ToLower())
        {
            lblRegMsg.Text = "验证码错误";
            lblRegMsg.Visible = true;
            return;
        }

        #endregion

        User user = new User();

        user.NickName = name;
        user.Email = email;
        user.ContactEmail = email;
        user.Password = _encryptor.MD5HashFromString(pwd);
        user.RegisterTime = DateTime.Now;
        // The homepage address is the registration time as 14 digits: year, month, day, hour,
        // minute, second.
        user.HomepageAddress = DateTime.Now.ToString("yyyyMMddHHmmss");
        user.CommentStataus = true;
        user.MessageStatus = true;

        try
        {
            // Add returns the new user's id, which the session user object below needs.
            user.UserID = _dalUser.Add(user);

            this.Session["User_Session_key"] = new WACommon.Web.SysUser
            {
                UserId = user.UserID,
                UserName = user.NickName,
                DisplayName = user.NickName,
                IsAuthenticated = true,
                HomepageAddress = user.HomepageAddress
            };

            if (hidUrl.Value.Contains(".aspx") && IsLocalUrl(hidUrl.Value))
            {
                // Passing false ends the request without a thread abort, so the catch below is not
                // entered by the redirect.
                Response.Redirect(hidUrl.Value, false);
            }
            else
            {
                Response.Redirect("../Home/Index.aspx");
            }
        }
        catch
        {
            lblRegMsg.Text = "服务器错误，注册失败。";
            lblRegMsg.Visible = true;
        }

    }

    /// <summary>
    /// Resolves url against the current request URL, so a relative path such as "/Home/Index.aspx"
    /// lands on this host and returns true. An absolute URL counts only if it is http or https with
    /// the same host, compared case-insensitively; the port is not compared.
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
