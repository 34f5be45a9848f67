/*
 * Registration page reached from a project link. On first load it remembers the referring URL,
 * reads a numeric ProjectID from the request and fills labels with that project's name, category,
 * location and owner nickname. The ID is kept in view state so it is still known when the
 * registration button posts back. btnRegist_Click checks the form in a fixed order and stops at
 * the first failure with a message in lblRegMsg. On success it stores the new user, puts a
 * signed-in SysUser into session and redirects to the project's back page with the same ProjectID.
 */
using System;
using System.Web;
using WACommon.Web;
using QuasaLia.WACommon.Log;
using QuasaLia.WACommon.Security;
using QuasaLia.WADAL.Common;
using QuasaLia.WADAL.Projects;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Projects;
using User = QuasaLia.WAModel.Users.User;
using Project = QuasaLia.WAModel.Projects.Project;


public partial class Account_LoginFromBack : System.Web.UI.Page
{
    /// <summary>
    /// Used for the registration checks and the insert; userDAL below serves the owner lookup in
    /// Page_Load.
    /// </summary>
    private readonly QuasaLia.WADAL.Users.User _dalUser = new QuasaLia.WADAL.Users.User();
    private readonly MD5Encryptor _encryptor = new MD5Encryptor();
    private QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();
    private Location locDAL = new Location();
    private QuasaLia.WADAL.Users.User userDAL = new QuasaLia.WADAL.Users.User();
    /// <summary>
    /// Survives postbacks through view state and reads as 0 when no valid ID was ever parsed, so
    /// the later redirect then carries ProjectID=0.
    /// </summary>
    public int ProjectID
    {
        get
        {
            if (ViewState["ProjectID"] != null)
            {
                return int.Parse(ViewState["ProjectID"].ToString());
            }
            else
            {
                return 0;
            }
        }
        set
        {
            ViewState["ProjectID"] = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            this.Title = "注册|登陆 - 星桥";

            // Stored on first load only, so later postbacks keep the original referrer rather than
            // this page itself.
            if (Request.UrlReferrer != null)
            {
                hidUrl.Value = Request.UrlReferrer.ToString();
            }

            if (Request["ProjectID"] != null)
            {
                try
                {
                    int id = 0;
                    if (int.TryParse(Request["ProjectID"], out id))
                    {
                        // Assigned before the lookups, so the ID is kept even if loading the
                        // project details below fails.
                        ProjectID = id;

                        Project project = projectDAL.GetModel(id);
                        User user = userDAL.GetModel(project.UserID);

                        lblProjectAddr.Text = locDAL.GetLocationByCityID(project.CityCode);
                        lblProjectCategoryDesc.Text = project.CategoryDesc;
                        lblProjectName.Text = project.ProjectName;
                        lblProjectOwner.Text = user.NickName;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while loading the details is only logged; the page still renders
                    // with whichever labels were set before it.
                    Logger.WriteErrorLog(ex);
                }

            }

        }

    }
    protected void btnRegist_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtDisName.Text))
        {
            lblRegMsg.Text = "用户名不能为空";
            lblRegMsg.Visible = true;
            return;
        }
        // Emptiness is tested on the raw text, while the uniqueness check and the stored nickname
        // use the trimmed value.
        string tempDisName = txtDisName.Text.Trim();
        if (_dalUser.NickNameExist(tempDisName))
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
        string tempEmail = txtEmail.Text.Trim();

        if (_dalUser.EmailExist(tempEmail))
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
        string tempPwd = txtPwd.Text.Trim();
        string tempConfirmPwd = txtConfirmPwd.Text.Trim();

        if (tempPwd != tempConfirmPwd)
        {
            lblRegMsg.Text = "两次密码输入不一致";
            lblRegMsg.Visible = true;
            return;
        }

        // An empty code ends the handler silently, with no message shown.
        if (string.IsNullOrEmpty(txtValidCode.Text))
        {
            return;
        }

        string tempValidCode = txtValidCode.Text.Trim();
        // Compared case-insensitively with the code kept in session; a missing session code counts
        // as a mismatch.
        if (Session["validcode"] == null || Session["validcode"].ToString().ToLower() != tempValidCode.ToLower())
        {
            lblRegMsg.Text = "验证码错误";
            lblRegMsg.Visible = true;
            return;
        }

        User user = new User();
        user.NickName = tempDisName;
        user.Email = tempEmail;
        user.ContactEmail = tempEmail;
        user.Password = _encryptor.MD5HashFromString(tempPwd);
        user.RegisterTime = DateTime.Now;
        // A 14-digit yyyyMMddHHmmss timestamp serves as the homepage address, so two registrations
        // in the same second produce the same string.
        user.HomepageAddress = DateTime.Now.ToString("yyyyMMddHHmmss");

        user.CommentStataus = true;
        user.MessageStatus = true;
        try
        {
            // The ID returned by the insert is written back so the session user refers to the
            // stored row.
            user.UserID = _dalUser.Add(user);
            //设置session
            HttpContext.Current.Session["User_Session_key"] = new SysUser()
            {
                UserId = user.UserID,
                UserName = user.NickName,
                DisplayName = user.NickName,
                IsAuthenticated = true,
                HomepageAddress = user.HomepageAddress
            };

            // Passing false does not end the response, so no thread-abort exception is raised
            // inside this try and the catch below is not entered after a successful registration.
            Response.Redirect("../Project/BackProject.aspx?ProjectID=" + ProjectID, false);
        }
        catch
        {
            lblRegMsg.Text = "服务器错误，注册失败。";
            lblRegMsg.Visible = true;
        }

    }


}
