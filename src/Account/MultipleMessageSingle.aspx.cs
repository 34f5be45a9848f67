/*
 * Shows a signed-in user's message thread for a project or proposal and posts replies to it.
 * Page_Load sends anonymous users to login, then BindControls picks a thread from the prj,
 * proposal and category query values, fills MessageList and marks each listed message read.
 * btnSubmit_Click reads the same query values to choose a branch and works out the recipient,
 * either from GetMyTargetUser or from the thread's last message. It saves the reply; in the
 * project branch it also emails the target user. Finally it clears the box and rebinds, so the new
 * reply shows and is marked read.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using WACommon.Web;

using QuasaLia.WACommon;

using QuasaLia.WAModel.Users;

using Bingo.Infrastructure.Emails;

public partial class Account_Message : BasePage
{
    private readonly QuasaLia.WADAL.Users.User _dalUser = new QuasaLia.WADAL.Users.User();

    private readonly QuasaLia.WADAL.Users.Message _dalMessage = new QuasaLia.WADAL.Users.Message();

    /// <summary>
    /// UserInfo, MessageList and Category are set by BindControls on each load and again after each
    /// reply.
    /// </summary>
    public User UserInfo { get; private set; }
    public System.Data.DataTable MessageList { get; private set; }

    public string Category { get; private set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.CurrentUser.IsAuthenticated)
        {
            // With the default endResponse the redirect ends the request; the return keeps
            // BindControls from running in any case.
            this.Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
            return;
        }

        BindControls();
    }

    public void BindControls()
    {

        // A prj or proposal of 0 is treated by every branch below as not given.
        int prj = QueryHelper.QueryInt32("prj");
        int proposal = QueryHelper.QueryInt32("proposal");
        string category = QueryHelper.QueryString("category");
        this.Category = category;

        // Order matters here: the proposal-board category must be tested before the plain prj
        // branch, or that thread would be loaded as a project thread.
        if (prj != 0 && category == MessageCategory.提议留言板.ToString())
        {
            this.MessageList = _dalMessage.GetFrontMyMessage(CurrentUser.UserId, prj);
        }
        else if (prj != 0)
        {
            lblApplicationType.Text = "项目申请";
            this.MessageList = _dalMessage.GetFrontProjectMessage(CurrentUser.UserId, prj);
        }
        else if (proposal != 0 || proposal == 0)
        {
            lblApplicationType.Text = "提议申请";
            this.MessageList = _dalMessage.GetFrontProposalMessage(CurrentUser.UserId, proposal);
        }
        else
        {
            throw new HttpException(404, "record not found");
        }

        // An empty thread produces a 404 rather than an empty page.
        if (this.MessageList.Rows.Count == 0)
        {
            throw new HttpException(404, "record not found");
        }

        UserInfo = _dalUser.GetModel(CurrentUser.UserId);


        // Each row is re-read as a model and saved with read status. A thread of N rows costs N
        // reads and N updates.
        foreach (System.Data.DataRow row in MessageList.Rows)
        {


            int msgId = int.Parse(row["MessageID"].ToString());
            Message msg = _dalMessage.GetModel(msgId);


            msg.Status = MessageStatus.已读.ToString();
            _dalMessage.Update(msg);

        }

    }




    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        if (!this.Page.IsValid)
        {
            return;
        }

        int prj = QueryHelper.QueryInt32("prj");
        int proposal = QueryHelper.QueryInt32("proposal");
        string category = QueryHelper.QueryString("category");
        string message;

        // An empty reply shows an error and rebinds, so the thread still renders on the postback.
        if (!string.IsNullOrEmpty(this.txtReply.Text))
        {
            message = this.txtReply.Text.Trim();

        }
        else
        {
            this.lblMsg.Text = "不能回复空信息！";
            this.BindControls();
            return;
        }

        // The target user is looked up from prj before branching. It is the recipient in the
        // proposal-board branch and the email recipient in the project branch.
        int targetUserId = _dalMessage.GetMyTargetUser(CurrentUser.UserId, prj);

        if (prj != 0 && category == MessageCategory.提议留言板.ToString())
        {

            Message msg = new Message();

            msg.From = CurrentUser.UserId;
            msg.To = targetUserId;
            msg.Content = message;
            msg.CreatedTime = DateTime.Now;
            msg.MsgCategory = MessageCategory.提议留言板.ToString();
            msg.ProjectId = prj;
            msg.Status = MessageStatus.未读.ToString();
            msg.CreatedBy = CurrentUser.DisplayName;
            msg.CreatedTime = DateTime.Now;

            try
            {
                _dalMessage.Add(msg);

            }
            catch (Exception ex)
            {
             QuasaLia.WACommon.Log.Logger.WriteErrorLog(ex);
                lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
            }

        }

        else if (proposal != 0)
        {
            // The thread's last message decides who receives the reply. Without one, the form is
            // disabled and the typed text is prefixed with a notice instead of being sent.
            Message msg = _dalMessage.GetLastFrontUserProposalMessage(CurrentUser.UserId, proposal);
            if (msg == null)
            {
                txtReply.Enabled = false;
                btnSubmit.Enabled = false;
                txtReply.Text = "无法发送信息:" + txtReply.Text;
                return;
            }

            int userid = 0;

            // If the last message was a system message, the reply goes to its recipient; otherwise
            // it goes to its sender. For example, a plain message from user 7 makes 7 the
            // recipient.
            if (msg.MsgCategory == MessageCategory.系统留言.ToString())
            {
                userid = msg.To.Value;
            }
            else
            {
                userid = msg.From.Value;
            }

            Message reply = new Message();

            reply.From = CurrentUser.UserId;
            reply.To = userid;
            reply.Content = message;
            // Replies from this page are always stored in the system-message category, whatever
            // the category of the message they answer.
            reply.MsgCategory = MessageCategory.系统留言.ToString();
            reply.ProposalId = proposal;
            reply.Status = MessageStatus.未读.ToString();
            reply.CreatedBy = CurrentUser.DisplayName;
            reply.CreatedTime = DateTime.Now;

            try
            {
                _dalMessage.Add(reply);

            }
            catch (Exception ex)
            {
                QuasaLia.WACommon.Log.Logger.WriteErrorLog(ex);
                lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
            }

        }

        else if (prj != 0)
        {

            Message msg = _dalMessage.GetLastFrontUserProjectMessage(prj, CurrentUser.UserId);
            if (msg == null)
            {
                txtReply.Enabled = false;
                btnSubmit.Enabled = false;
                txtReply.Text = "无法发送信息:" + txtReply.Text;
                return;
            }

            int userid = 0;
            if (msg.MsgCategory == MessageCategory.系统留言.ToString())
            {
                userid = msg.To.Value;
            }
            else
            {
                userid = msg.From.Value;
            }

            Message reply = new Message();

            reply.From = CurrentUser.UserId;
            reply.To = userid;
            reply.Content = message;
            reply.MsgCategory = MessageCategory.系统留言.ToString();
            reply.ProjectId = prj;
            reply.Status = MessageStatus.未读.ToString();
            reply.CreatedBy = CurrentUser.DisplayName;
            reply.CreatedTime = DateTime.Now;

            // saved separates a failed insert from a failed email. Once the reply is stored, mail
            // errors are only logged and no error text is shown.
            bool saved = false;
            try
            {
                _dalMessage.Add(reply);
                saved = true;

                //发送email
                var mail = MailServer.Instance.CreateBingoEmail("no-reply");

                // The email goes to targetUserId, not to the userid worked out from the thread.
                // The ActionK template receives the sender's display name, the reply text and the
                // project id.
                var user = _dalUser.GetModel(targetUserId);
                var mailTo = new System.Net.Mail.MailAddress(user.Email, user.NickName);
                var pNameValues = new Dictionary<string, string>
            {
                {"nickName",CurrentUser.DisplayName},
                {"msgContent",message},
                {"projectId",prj.ToString()}
            };
                mail.Send(mailTo, "ActionK", pNameValues);


            }
            catch (Exception ex)
            {
                QuasaLia.WACommon.Log.Logger.WriteErrorLog(ex);
                if (!saved)
                {
                    lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
                }
            }




        }
        else
        {
            // This is reached only when both prj and proposal are 0.
            throw new HttpException(404, "record not found");
        }



        // The box is cleared before rebinding so the reply just sent is not posted again by
        // mistake.
        txtReply.Text = "";
        BindControls();
    }
}
