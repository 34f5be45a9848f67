/*
 * Lets a user set a new password through a reset link whose key query value names a PasswordReset
 * record. On the first load, ValidResetInfo swaps the form for a message when the key is missing
 * or unknown, the record is flagged expired, or it is older than 24 hours. btnSubmit_Click repeats
 * every one of these checks on postback rather than trusting the first load. When both password
 * fields match, the user found by the record's email gets an MD5 hash of the new password and the
 * record is flagged expired, so the link works once. A confirmation mail is then sent, and a mail
 * failure is only logged.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using WACommon.Web;
using QuasaLia.WACommon.Security;
using QuasaLia.WADAL.Users;
using QuasaLia.WADAL.Projects;
using Bingo.Infrastructure.Emails;
using System.Net.Mail;
using System.Collections.Generic;
using Bingo.Infrastructure.Logs;

public partial class Account_ResetPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ValidResetInfo();
        }

    }

    public void ValidResetInfo()
    {
        string key = QueryHelper.QueryString("key");

        if (string.IsNullOrEmpty(key))
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "无效链接或该链接已经过期！";
            return;
        }
        PasswordReset dalMod = new PasswordReset();

        var mod = dalMod.GetModel(key);

        if (mod == null)
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "无效的链接！";
            return;
        }

        // The link lasts 24 hours from ApplyDate. For example, a request made 25 hours after
        // applying gives TotalHours 25, which is over 24, so the form is hidden.
        if (mod.IsExpired.Value || (DateTime.Now - mod.ApplyDate.Value).TotalHours > 24)
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "该链接已经过期！";
        }




    }


    /// <summary>
    /// If either password field is empty, the handler returns without showing any message.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        string password;
        if (!string.IsNullOrEmpty(this.txtPassword.Text))
        {
            password = this.txtPassword.Text.Trim();
        }
        else
        {
            return;
        }

        string repeatpassword;
        if (!string.IsNullOrEmpty(this.txtPwdConfirm.Text))
        {
            repeatpassword = this.txtPwdConfirm.Text.Trim();
        }
        else
        {
            return;
        }

        string key = QueryHelper.QueryString("key");

        if (string.IsNullOrEmpty(key))
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "无效链接或该链接已经过期！";
            return;
        }
        PasswordReset dalMod = new PasswordReset();

        var mod = dalMod.GetModel(key);

        if (mod == null)
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "无效的链接！";
            return;
        }

        // The checks are repeated because the key may have been used or aged past 24 hours since
        // the form was shown.
        if (mod.IsExpired.Value || (DateTime.Now - mod.ApplyDate.Value).TotalHours > 24)
        {
            panMessage.Visible = true;
            panResetForm.Visible = false;
            litMessage.Text = "该链接已经过期！";
            return;
        }

        // If the two passwords differ, nothing is saved and no message is shown.
        if (password == repeatpassword)
        {
            User dal = new User();
            if (mod != null)
            {
                var u = dal.GetUserByEmail(mod.ResetEmail);
                if (u != null)
                {
                    MD5Encryptor encryptor = new MD5Encryptor();

                    u.Password = encryptor.MD5HashFromString(password);

                    dal.Update(u);
                }
                else
                {
                    panMessage.Visible = true;
                    panResetForm.Visible = false;
                    litMessage.Text = "无效的链接！";
                    return;
                }

                // The record is flagged only after the user update succeeds. If that update
                // throws, the link stays usable.
                mod.IsExpired = true;
                dalMod.Update(mod);

                var mail = MailServer.Instance.CreateBingoEmail("no-reply");
                var mailTo = new System.Net.Mail.MailAddress(u.Email, u.NickName);
                var pNameValues = new Dictionary<string, string>
            {
                {"nickName",u.NickName}
                
            };
                // The password has already changed at this point, so a mail failure is logged and
                // the success panel is still shown.
                try
                {
                    mail.Send(mailTo, "ActionP", pNameValues);
                }
                catch(Exception ex)
                {
                    Logger.WriteErrorLog(ex);
                }

                panMessage.Visible = false;
                panResetForm.Visible = false;
                panRedirect.Visible = true;
            }

        }
    }
}
