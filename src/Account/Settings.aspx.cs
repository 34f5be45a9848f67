/*
 * Serves the account settings page, whose five tabs are picked by the "tab" query value: basic
 * profile, account (contact email, password, weibo), notices, the user's own projects and the
 * user's pledges. Page_Load sends anonymous users to the login page, and on the first request it
 * binds only the current tab's data. Each button handler reloads the user record through the user
 * DAL, applies the form values, saves the record and rebinds. Counts and the uploaded photo path
 * are kept across postbacks in ViewState. Cancelling a running project sets it to Cancelled, then
 * messages, records a transaction for and refunds each open pledge.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using QuasaLia.WADAL;
using WACommon.Web;
using QuasaLia.WAModel.Users;
using QuasaLia.WAModel.Projects;
using QuasaLia.WACommon;
using System.Collections.Generic;
using System.Text;
using QuasaLia.WAModel.Management;
using Bingo.Infrastructure.Emails;
using System.Net.Mail;
using Bingo.Infrastructure.Logs;
using QuasaLia.WAModel.Common;
using System.Text.RegularExpressions;
using System.IO;
using QuasaLia.WACommon.Security;

/// <summary>
/// 账户设置页面
/// </summary>
public partial class Account_Settings : WACommon.Web.BasePage
{
    #region 变量
    /// <summary>
    /// 用户上传的头像允许的几种规格
    /// </summary>
    private readonly string[] USER_PHOTO_RESOLUTION = new string[] { "220x220", "50x50", "40x40", "25x25" };

    /// <summary>
    /// 项目数据访问层
    /// </summary>
    public QuasaLia.WADAL.Projects.Project projectDAL = new QuasaLia.WADAL.Projects.Project();

    /// <summary>
    /// 项目创建码数据访问层
    /// </summary>
    public QuasaLia.WADAL.Projects.ProjectCreationCode pccDAL = new QuasaLia.WADAL.Projects.ProjectCreationCode();

    /// <summary>
    /// 项目支持数据访问层
    /// </summary>
    private QuasaLia.WADAL.Projects.ProjectBack backDAL = new QuasaLia.WADAL.Projects.ProjectBack();

    /// <summary>
    /// 资金流水
    /// </summary>
    private QuasaLia.WADAL.Users.UserTransaction transDAL = new QuasaLia.WADAL.Users.UserTransaction();

    /// <summary>
    /// 用户数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Users.User userDal = new QuasaLia.WADAL.Users.User();

    /// <summary>
    /// 用户个性化域名
    /// </summary>
    private readonly QuasaLia.WADAL.Users.UserWebURL webUrlDal = new QuasaLia.WADAL.Users.UserWebURL();

    /// <summary>
    /// 消息数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Users.Message messageDal = new QuasaLia.WADAL.Users.Message();

    /// <summary>
    /// 订阅数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Management.Subscribe subscribeDal = new QuasaLia.WADAL.Management.Subscribe();

    /// <summary>
    /// 项目订阅数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Projects.ProjectNoticeSubscribe noticeSubscribeDAL = new QuasaLia.WADAL.Projects.ProjectNoticeSubscribe();

    /// <summary>
    /// 订阅网站提醒数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Common.SubscribeAD subscribeADDal = new QuasaLia.WADAL.Common.SubscribeAD();

    /// <summary>
    /// 项目评论数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Projects.ProjectComments dalProjectComments = new QuasaLia.WADAL.Projects.ProjectComments();

    /// <summary>
    /// 项目动态评论数据访问层
    /// </summary>
    private readonly QuasaLia.WADAL.Projects.UpdateComments dalUpdateComments = new QuasaLia.WADAL.Projects.UpdateComments();

    #endregion

    #region 属性
    /// <summary>
    /// 当前TAB
    /// </summary>
    public string CurrentTab
    {
        // Returns the query value only when it exactly matches one of the five known tabs, and the
        // match is case-sensitive. An empty, unknown or differently cased value such as "Basic"
        // falls back to "basic".
        get
        {
            string tab = QueryHelper.QueryString("tab");
            string[] tabs = new string[] { "basic", "account", "notice", "projectlist", "backlist" };

            foreach (string t in tabs)
            {
                if (t == tab)
                    return tab;
            }

            return tabs[0];
        }
    }

    /// <summary>
    /// 当前登录用户信息
    /// </summary>
    public User CurrentUserInfo { get; set; }
    #endregion

    #region 属性

    /// <summary>
    /// 发起的项目数量
    /// </summary>
    public int ProjectCount
    {
        // Kept in ViewState so the value set by BindProjectList survives postbacks. It reads 0
        // before any binding, and the stored int is parsed back through its string form.
        get
        {
            if (ViewState["ProjectCount"] != null)
            {
                return int.Parse(ViewState["ProjectCount"].ToString());
            }

            return 0;
        }

        set
        {
            ViewState["ProjectCount"] = value;
        }
    }

    /// <summary>
    /// Number of pledge rows bound by BindBackList, kept in ViewState the same way as ProjectCount.
    /// It is 0 until that method runs.
    /// </summary>
    public int BackCount
    {
        get
        {
            if (ViewState["BackCount"] != null)
            {
                return int.Parse(ViewState["BackCount"].ToString());
            }

            return 0;
        }

        set
        {
            ViewState["BackCount"] = value;
        }
    }

    /// <summary>
    /// 当前用户的登录名,将Email中@前的部分用*号隐藏
    /// </summary>
    public string UserLoginName
    {
        // Needs CurrentUserInfo to be loaded and Email to contain '@'. The part before '@' is
        // masked by length: 1 char becomes "*", 2 to 4 chars keep their first and last char, and
        // longer parts have four central chars replaced.
        get
        {
            string loginName = CurrentUserInfo.Email;
            string firstEmailPart = loginName.Substring(0, loginName.IndexOf('@'));
            string secondEmailPart = loginName.Substring(loginName.IndexOf('@'));
            if (firstEmailPart.Length <= 4 && firstEmailPart.Length > 1)
            {
                string middle = firstEmailPart[0].ToString();
                for (int i = 0; i < firstEmailPart.Length - 1; i++)
                {
                    middle += "*";
                }
                middle += firstEmailPart[firstEmailPart.Length - 1];
                return middle + secondEmailPart;
            }
            else if (firstEmailPart.Length == 1)
            {
                return "*" + secondEmailPart;
            }
            else
            {
                int startIndex = (int)Math.Ceiling(((double)firstEmailPart.Length - 4) / 2);
                return loginName.Substring(0, startIndex) + "****" + loginName.Substring(startIndex + 4);
            }
        }
    }

    #endregion

    #region 方法
    /// <summary>
    /// Anonymous visitors are redirected to the login page before any data is read, and the return
    /// keeps the rest of the method from running.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        #region 如果没有登录转到登录页面
        if (!CurrentUser.IsAuthenticated)
        {
            Response.Redirect("../account/login.aspx");

            return;
        }
        #endregion

        // Binding happens only on the first request. On postback the controls keep their state
        // from ViewState, and each button handler rebinds what it changes.
        if (!IsPostBack)
        {
            #region 如果是查看发起项目就显示发起的项目列表
            // The project list tab also runs InitPage, which enables or disables the
            // create-project link before the list is bound.
            if (CurrentTab == "projectlist")
            {
                this.Title = "项目管理 - 微天使";
                InitPage();
                BindProjectList();
            }
            #endregion
            #region 如果是基本设置就调用基本设置的方法
            else if (CurrentTab == "basic")
            {
                this.Title = "个人账户管理 - 微天使";
                BindBasicUserInfo();
            }
            #endregion
            #region 如果是账号设置就调用账号设置的方法
            else if (CurrentTab == "account")
            {
                this.Title = "账号设置 - 微天使";
                BindAccountUserInfo();
            }
            #endregion
            #region 如果是通知设置标签选项,就调用通知设置的方法
            else if (CurrentTab == "notice")
            {
                this.Title = "通知设置 - 微天使";
                BindNoticeUserInfo();
            }
            #endregion
            #region 如果是承诺列表标签选项,就调用承诺列表的方法
            else if (CurrentTab == "backlist")
            {
                this.Title = "承诺管理 - 微天使";
                BindBackList();
            }
            #endregion
        }
    }

    /// <summary>
    /// 绑定承诺列表
    /// </summary>
    private void BindBackList()
    {
        // Loads the current user's pledges. The row count is stored through BackCount before the
        // grid is bound, and gvBackList_RowDataBound then decides per row whether the manage link
        // is usable.
        DataTable backList = backDAL.GetBackListByUser(CurrentUser.UserId);
        BackCount = backList.Rows.Count;
        gvBackList.DataSource = backList;
        gvBackList.DataBind();
    }

    /// <summary>
    /// 绑定用户通知信息
    /// </summary>
    private void BindNoticeUserInfo()
    {
        // CurrentUserInfo is an ordinary property that does not survive postbacks, so every binder
        // and handler reloads it from the user DAL.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        //绑定参与过的项目列表
        DataTable noticeProject = projectDAL.GetProjectSubscribe(CurrentUserInfo.UserID);
        cblList.DataSource = noticeProject;
        cblList.DataBind();
        //选择已经订阅的项目
        foreach (ListItem li in cblList.Items)
        {
            foreach (DataRow dr in noticeProject.Rows)
            {
                // A project checkbox is ticked when its value equals the row's BackProjectId and
                // the row's IsSubscribe text is exactly "true". Every list item is compared
                // against every row.
                if (li.Value == dr["BackProjectId"].ToString() && dr["IsSubscribe"].ToString() == "true")
                {
                    li.Selected = true;
                }
            }
        }
        //选择是否订阅微天使新消息
        chbReceiveNews.Checked = CurrentUserInfo.ADReceiver;
    }

    /// <summary>
    /// 绑定账号信息
    /// </summary>
    private void BindAccountUserInfo()
    {
        // The password boxes are left empty. Only the contact email and the weibo text are
        // prefilled.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        txtCtEmail.Text = CurrentUserInfo.ContactEmail;
        // The weibo text is stored HTML-encoded by btnAccount_Click, so it is decoded here for
        // editing.
        txtWeiboShow.Text = Server.HtmlDecode(CurrentUserInfo.SinaWeiboShow);
    }

    /// <summary>
    /// 绑定基本信息
    /// </summary>
    public void BindBasicUserInfo()
    {
        // When no user record is found, nothing is bound and the form keeps its markup defaults.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        if (CurrentUserInfo == null)
        {
            return;
        }
        txtNickName.Text = CurrentUserInfo.NickName;
        // Line breaks are stored as "<br/>" by btnBasic_Click, so they are turned back into "\r\n"
        // for the multi-line textbox.
        txtDescription.Text = CurrentUserInfo.PersonalIntroduce.Replace("<br/>", "\r\n");
        txtAddress.Text = CurrentUserInfo.Address;
        txtDomain.Text = CurrentUserInfo.HomepageAddress;
        // Once the homepage address has been changed (btnBasic_Click sets the flag), the domain
        // box is disabled, so the address can be changed only once from this page.
        if (CurrentUserInfo.HomepageAddressEdited == true)
        {
            txtDomain.Enabled = false;
        }
        // With a stored photo, that photo is shown and deletion is offered. Otherwise a default
        // 220x220 image is shown and the delete button is hidden.
        if (!string.IsNullOrEmpty(CurrentUserInfo.Photo))
        {
            imgPhoto.ImageUrl = CurrentUserInfo.Photo;
            btnDelPho.Visible = true;
        }
        else
        {
            imgPhoto.ImageUrl = "../images/User_Default_220_220.jpg";
            btnDelPho.Visible = false;
        }
        //绑定用户的个性化域名
        BindWebUrlList();
    }

    /// <summary>
    /// 绑定用户的个性化域名
    /// </summary>
    private void BindWebUrlList()
    {
        // The DAL filter is built as text from the current user id. The repeater shows every
        // personal URL the user owns.
        DataTable weburl = webUrlDal.GetList("UserId=" + CurrentUser.UserId).Tables[0];
        repWebList.DataSource = weburl;
        repWebList.DataBind();
    }

    /// <summary>
    /// 检查是否可以发起项目
    /// </summary>
    private void InitPage()
    {
        //已经有创建码并且在有效期内,且未使用
        if (pccDAL.GetList("UserID=" + CurrentUser.UserId + " AND ExpiredDate>='" + DateTime.Now + "' AND IsUsed=0").Tables[0].Rows.Count > 0)
        {
            // The create link is usable only when at least one creation code for this user has
            // ExpiredDate not earlier than now and IsUsed = 0. The CSS class switches together
            // with the Enabled state.
            hylCreate.Enabled = true;
            hylCreate.CssClass = "crate_projcet";
        }
        else
        {
            hylCreate.Enabled = false;
            hylCreate.CssClass = "crate_projcet_disabled";
        }
    }

    /// <summary>
    /// 绑定用户发起的项目列表
    /// </summary>
    private void BindProjectList()
    {
        // Binds the user's projects and stores their count in ViewState through ProjectCount.
        DataTable dtProject = projectDAL.QueryProjectListByUser(CurrentUser.UserId);

        ProjectCount = dtProject.Rows.Count;

        gvProjectList.DataSource = dtProject;
        gvProjectList.DataBind();

        foreach (DataRow dr in dtProject.Rows)
        {
            // Each row needs an extra GetModel call to read the project's Status. The last Running
            // project in row order fills the label and the hidden ID used by
            // btnCancelProject_Click. When none is running, neither control is set here.
            Project project = projectDAL.GetModel(int.Parse(dr["ProjectID"].ToString()));

            if (project.Status == ProjectStatus.Running.ToString())
            {
                lblProjectNameForCancel.Text = project.ProjectName;
                hdRunningProjectID.Value = project.ProjectID.ToString();
            }
        }
    }

    /// <summary>
    /// 发起的项目列表
    /// </summary>
    protected void gvProjectList_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Only data rows are handled, so header and footer rows are skipped. The project is loaded
        // through the row's DataKey to read its Status.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            int projectID = int.Parse(gvProjectList.DataKeys[e.Row.RowIndex].Value.ToString());
            Project project = projectDAL.GetModel(projectID);

            HyperLink hylEditProject = (HyperLink)e.Row.FindControl("hylEditProject");
            HyperLink hylUpdateProject = (HyperLink)e.Row.FindControl("hylUpdateProject");
            HyperLink hylMaintainProject = (HyperLink)e.Row.FindControl("hylMaintainProject");
            LinkButton lbtnCancelProject = (LinkButton)e.Row.FindControl("lbtnCancelProject");

            // All three links carry MainTab=AccountSettings and the ProjectID, so the target pages
            // can identify the project and the calling tab.
            hylEditProject.NavigateUrl = "~/Project/EditProject.aspx?MainTab=AccountSettings&ProjectID=" + project.ProjectID;
            hylUpdateProject.NavigateUrl = "~/Project/UpdateProject.aspx?MainTab=AccountSettings&ProjectID=" + project.ProjectID;
            hylMaintainProject.NavigateUrl = "~/Project/MaintainProject.aspx?MainTab=AccountSettings&ProjectID=" + project.ProjectID;

            // WaitPublish disables edit, update and maintain but leaves cancel enabled.
            if (ProjectStatus.WaitPublish.ToString() == project.Status)
            {
                hylEditProject.Enabled = false;
                hylUpdateProject.Enabled = false;
                hylMaintainProject.Enabled = false;
            }

            // Finished states (Expired, Cancelled, SurpassEnd, EndEnough) disable edit and cancel,
            // while update and maintain stay enabled.
            if (ProjectStatus.Expired.ToString() == project.Status
                    || ProjectStatus.Cancelled.ToString() == project.Status
                    || ProjectStatus.SurpassEnd.ToString() == project.Status
                    || ProjectStatus.EndEnough.ToString() == project.Status)
            {
                hylEditProject.Enabled = false;
                lbtnCancelProject.Enabled = false;
            }

            //驳回的项目不让编辑置为不可用
            if (ProjectStatus.Returned.ToString() == project.Status)
            {
                // Returned is the only state that disables all four actions.
                hylEditProject.Enabled = false;
                hylUpdateProject.Enabled = false;
                hylMaintainProject.Enabled = false;
                lbtnCancelProject.Enabled = false;
            }
            //初始化状态置为更新不可用
            if (ProjectStatus.Initial.ToString() == project.Status)
            {
                // Initial keeps edit and cancel but blocks update and maintain. The four checks
                // compare against distinct status names, so at most one of them applies to a row.
                hylUpdateProject.Enabled = false;
                hylMaintainProject.Enabled = false;
            }
        }
    }

    /// <summary>
    /// 添加个性域名
    /// </summary>
    protected void lbtnAddUrl_Click(object sender, EventArgs e)
    {
        //单击时触发
        string weburlName;
        string weburl;
        //用户如果没有输入个性化域名,则不进行任何的操作
        if (!string.IsNullOrEmpty(txtWebSite.Text))
        {
            weburlName = txtWebSite.Text.Trim();
            if (weburlName.StartsWith("http://"))
            {
                weburlName = weburlName.Substring(7);
            }
            //处理URL,避免URL用户重复添加网址
            weburl = "http://" + weburlName;
        }
        else
        {
            return;
        }
        UserWebURL urlWeb = new UserWebURL()
        {
            UserID = CurrentUser.UserId,
            URL = weburl,
            Name = weburlName
        };

        // The URL is saved and the repeater rebound, so the new entry appears on the same
        // postback.
        webUrlDal.Add(urlWeb);
        BindWebUrlList();
    }

    /// <summary>
    /// 删除个性化域名
    /// </summary>
    protected void repWebList_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        //删除个性化域名
        if (e.CommandName == "del")
        {
            // CommandArgument carries the URL record id. The record is deleted by that id and the
            // list rebound.
            int id = Convert.ToInt32(e.CommandArgument);
            webUrlDal.Delete(id);
            //删除了个性化域名之后重新绑定个性化域名
            BindWebUrlList();
        }
    }

    /// <summary>
    /// 确定按钮
    /// </summary>
    protected void btnBasic_Click(object sender, EventArgs e)
    {
        // IsValid includes cvDomain_ServerValidate, so an invalid domain stops the whole save.
        if (!Page.IsValid)
        {
            return;
        }

        string nickName = string.Empty;
        if (!string.IsNullOrEmpty(txtNickName.Text))
        {
            nickName = txtNickName.Text.Trim();
        }
        string address = string.Empty;
        if (!string.IsNullOrEmpty(txtAddress.Text))
        {
            address = txtAddress.Text.Trim();
        }
        string description = string.Empty;
        if (!string.IsNullOrEmpty(txtDescription.Text))
        {
            description = txtDescription.Text.Trim().Replace("\r\n", "<br/>");
        }
        string domain = string.Empty;
        if (!string.IsNullOrEmpty(txtDomain.Text))
        {
            domain = txtDomain.Text.Trim();
        }
        // The record is re-read on the postback, because CurrentUserInfo does not persist between
        // requests.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        if (CurrentUserInfo != null)
        {
            // A changed domain sets HomepageAddressEdited. BindBasicUserInfo then disables the
            // domain box for later edits.
            if (CurrentUserInfo.HomepageAddress != domain)
            {
                CurrentUserInfo.HomepageAddressEdited = true;
            }
            CurrentUserInfo.HomepageAddress = domain;
            CurrentUserInfo.PersonalIntroduce = description;
            CurrentUserInfo.NickName = nickName;
            CurrentUserInfo.Address = address;
            userDal.Update(CurrentUserInfo);

            // Nicknames are copied onto each project comment and each update comment written by
            // this user. Both loops do one GetModel and one Update per comment, so a rename is
            // reflected in old comments.
            DataTable dtComments = dalProjectComments.GetList("comment.UserID=" + CurrentUserInfo.UserID).Tables[0];
            foreach (DataRow dr in dtComments.Rows)
            {
                ProjectComments comment = dalProjectComments.GetModel(int.Parse(dr["CommentID"].ToString()));
                comment.NickName = CurrentUserInfo.NickName;
                dalProjectComments.Update(comment);
            }

            DataTable dtUpdateComments = dalUpdateComments.GetList("u.UserID=" + CurrentUserInfo.UserID).Tables[0];
            foreach (DataRow dr in dtUpdateComments.Rows)
            {
                UpdateComments updateComment = dalUpdateComments.GetModel(int.Parse(dr["CommentID"].ToString()));
                updateComment.UserNickName = CurrentUserInfo.NickName;
                dalUpdateComments.Update(updateComment);
            }
            // Keeps the logged-in user object in step with the saved homepage address before the
            // form is rebound.
            CurrentUser.HomepageAddress = domain;   
            BindBasicUserInfo();
        }
    }

    /// <summary>
    /// 用户可以添加的域名要求，要求不能与系统和已有的域名重复
    /// </summary>
    /// <param name="source">验证控件</param>
    /// <param name="args">域名值</param>
    protected void cvDomain_ServerValidate(object source, ServerValidateEventArgs args)
    {
        // The checks run in order: not empty, 4 to 25 chars, letters and digits only, not used by
        // another user, not equal to a top-level folder of the site. The first failing check sets
        // its own message and stops.
        string domain = string.Empty;

        if (!string.IsNullOrEmpty(args.Value))
        {
            domain = args.Value.Trim();
        }
        else
        {
            cvDomain.ErrorMessage = "个性化域名不能为空!";
            args.IsValid = false;
            return;
        }

        // The length is checked before the regex so that the length message wins. For example,
        // "abc" fails here, while "ab-cd" passes this check and fails the regex.
        if (domain.Length < 4 || domain.Length > 25)
        {
            cvDomain.ErrorMessage = "个性化域名长度应在4~25之间";
            args.IsValid = false;
            return;
        }

        Regex regLimit = new Regex("^[a-zA-Z0-9]{4,25}$");

        if (!regLimit.IsMatch(domain))
        {
            cvDomain.ErrorMessage = "个性化域名只允许由字母和数字组成";
            args.IsValid = false;
            return;
        }

        // An address already owned by the current user (matched by display name) is allowed, so
        // re-saving an unchanged domain passes.
        string userName = userDal.GetUserNameByHomepageAddress(domain);
        if (!string.IsNullOrEmpty(userName) && userName != CurrentUser.DisplayName)
        {
            cvDomain.ErrorMessage = "该个性化域名已被其他用户使用";
            args.IsValid = false;
            return;
        }

        // Folder names are compared ignoring case, so a domain such as "account" is rejected when
        // a folder "Account" exists under the site root.
        string webpath = Server.MapPath("~");
        foreach (string s in Directory.GetDirectories(webpath))
        {
            DirectoryInfo di = new DirectoryInfo(s);

            if (string.Compare(domain, di.Name, true) == 0)
            {
                cvDomain.ErrorMessage = "该个性化域名已被其他用户使用";
                args.IsValid = false;
                return;
            }
        }

        args.IsValid = true;
    }

    /// <summary>
    /// 产生图片文件名
    /// </summary>
    private string GenerateFileName(string oldName)
    {
        // The name is the current time to the millisecond ("yyyyMMddHHmmssfff") plus the original
        // extension with its case kept. Two uploads within the same millisecond produce the same
        // name.
        string extension = Path.GetExtension(oldName);

        return string.Format("{0}{1}", DateTime.Now.ToString("yyyyMMddHHmmssfff"), extension);
    }

    /// <summary>
    /// 删除用户照片
    /// </summary>
    protected void btnDelPho_Click(object sender, EventArgs e)
    {
        // The record is read before DeletePhoto is called, so the old Photo path is still
        // available for removing the files.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        userDal.DeletePhoto(CurrentUser.UserId);
        // Photo holds a relative path such as "../uploads/photos/<name>" as set by
        // btnUploadPhoto_Click. It is mapped to a disk path here.
        string path = Server.MapPath(CurrentUserInfo.Photo); //获得用户服务器路径
        if (System.IO.File.Exists(path))
        {
            //删除用户头像
            System.IO.File.Delete(path);

            //以下是删除剩下的几种分辨率图像
            string generalFileName = path.Substring(0, path.LastIndexOf('.'));  //去掉用户服务器路径的图片扩展名,即得到文件名的前半部分
            string extension = path.Substring(path.LastIndexOf('.')); // 得到文件名的后半部分
            // Removes the thumbnails btnUploadPhoto_Click created, for example "x.jpg" gives
            // "x_220x220.jpg", "x_50x50.jpg", "x_40x40.jpg" and "x_25x25.jpg". They are only
            // removed when the main file exists.
            foreach (string resolution in USER_PHOTO_RESOLUTION)
            {
                string fileName = string.Format("{0}_{1}{2}", generalFileName, resolution, extension);
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
            }
        }
        // Rebinding shows the default image and hides the delete button, provided the record's
        // Photo is now empty.
        BindBasicUserInfo();
    }

    /// <summary>
    /// 确定按钮于账号设置上
    /// </summary>
    protected void btnAccount_Click(object sender, EventArgs e)
    {
        // Every field is trimmed. Nothing is saved unless either a contact email or the current
        // password is entered.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);

        string newEmail = "";
        if (!string.IsNullOrEmpty(txtCtEmail.Text))
        {
            newEmail = txtCtEmail.Text.Trim();
        }
        string curPwd = "";
        if (!string.IsNullOrEmpty(txtCurPwd.Text))
        {
            curPwd = txtCurPwd.Text.Trim();
        }
        string newPwd = "";
        if (!string.IsNullOrEmpty(txtNewPwd.Text))
        {
            newPwd = txtNewPwd.Text.Trim();
        }
        string confirmPwd = "";
        if (!string.IsNullOrEmpty(txtConfirm.Text))
        {
            confirmPwd = txtConfirm.Text.Trim();
        }
        // With both the contact email and the current password empty, only a prompt is shown and
        // nothing is saved.
        if (newEmail == "" && curPwd == "")
        {
            lblAccountMsg.Text = "请修改联系邮箱或密码";
            return;
        }
        //微博
        string weibo = "";
        if (!string.IsNullOrEmpty(txtWeiboShow.Text))
        {
            weibo = txtWeiboShow.Text.Trim();
        }
        // The password branch runs only when the current password is given. New and confirm must
        // match, the current password's MD5 hash must equal the stored hash, and the stored hash
        // is replaced only when a new password is entered.
        if (!string.IsNullOrEmpty(curPwd))
        {
            if (newPwd != confirmPwd)
            {
                lblAccountMsg.Text = "两次输入的新密码不一致";
                return;
            }
            //修改密码
            MD5Encryptor encryptor = new MD5Encryptor();
            string hashPassword = encryptor.MD5HashFromString(curPwd);
            if (hashPassword != CurrentUserInfo.Password)
            {
                lblAccountMsg.Text = "旧密码输入错误";
                return;
            }
            if (newPwd != "")
            {
                hashPassword = encryptor.MD5HashFromString(newPwd);
                CurrentUserInfo.Password = hashPassword;
            }
        }
        // The contact email is always overwritten. If the box was cleared, the stored value
        // becomes empty.
        CurrentUserInfo.ContactEmail = newEmail;
        // The weibo text is HTML-encoded on save and decoded again in BindAccountUserInfo.
        CurrentUserInfo.SinaWeiboShow = Server.HtmlEncode(weibo);
        userDal.Update(CurrentUserInfo);

        //发送账号设置通知邮件
        BingoEmail bgEmail = MailServer.Instance.CreateBingoEmail("no-reply");
        MailAddress mailTo = new MailAddress(CurrentUserInfo.Email, CurrentUserInfo.NickName);
        Dictionary<string, string> nameValueCollection = new Dictionary<string, string>();
        nameValueCollection.Add("nickName", CurrentUserInfo.NickName);
        try
        {
            bgEmail.Send(mailTo, "ActionP", nameValueCollection);
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
        }
    }

    /// <summary>
    /// 确定按钮于通知设置上
    /// </summary>
    protected void btnSubscribe_Click(object sender, EventArgs e)
    {
        // The same steps run whether or not the box is ticked: every site-news subscription for
        // the login email is deleted. When ticked, exactly one Normal row is then added, which
        // keeps a single row per email, and ADReceiver on the user record is set to match the box.
        CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
        //订阅微天使新消息
        if (chbReceiveNews.Checked)
        {
            //订阅微天使AD，先删除该Email所有订阅，再新增一条
            subscribeADDal.Delete(CurrentUserInfo.Email);
            SubscribeAD sub = new SubscribeAD();
            sub.CreateTime = DateTime.Now;
            sub.Email = CurrentUserInfo.Email;
            sub.Status = SubscribeStatus.Normal.ToString();
            subscribeADDal.Add(sub);
            CurrentUserInfo.ADReceiver = true;
            userDal.Update(CurrentUserInfo);
        }
        else
        {
            //退订微天使AD
            subscribeADDal.Delete(CurrentUserInfo.Email);
            CurrentUserInfo.ADReceiver = false;
            userDal.Update(CurrentUserInfo);
        }

        //获取选中的复选框
        string checkedValue = "";
        // Ticked project IDs are joined with trailing commas, then the last comma is cut and the
        // text is split. For example, ticking 3 and 7 gives "3,7," then "3,7" then ["3","7"].
        foreach (ListItem li in cblList.Items)
        {
            if (li.Selected)
            {
                checkedValue = checkedValue + li.Value + ",";
            }
        }
        //保存用户订阅的项目，一个也没有勾选时不再接受任何项目的提醒
        string[] projectIds = new string[0];
        if (checkedValue != "")
        {
            checkedValue = checkedValue.Substring(0, checkedValue.Length - 1);
            projectIds = checkedValue.Split(',');
        }
        // When nothing is ticked an empty array is passed, which the comment above treats as
        // unsubscribing from all project notices.
        noticeSubscribeDAL.UpdateProjectNoticeSubscribe(projectIds, CurrentUserInfo.UserID);
    }

    /// <summary>
    /// 绑定承诺列表
    /// </summary>
    protected void gvBackList_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // The manage link is enabled only while the project is Running and the pledge is Running
        // or TargetAccomplished. In every other case it is disabled and its CSS class cleared.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            int backID = int.Parse(gvBackList.DataKeys[e.Row.RowIndex].Value.ToString());
            HyperLink hylManageBack = e.Row.FindControl("hylManageBack") as HyperLink;

            hylManageBack.Text = "管理承诺";
            hylManageBack.NavigateUrl = "../Project/BackProject.aspx?BackID=" + backID;
            ProjectBack back = backDAL.GetModel(backID);

            if (projectDAL.GetModel(back.ProjectID.Value).Status == ProjectStatus.Running.ToString())
            {
                if (back.Status == BackStatus.Running.ToString() || back.Status == BackStatus.TargetAccomplished.ToString())
                {
                    hylManageBack.Enabled = true;
                }
                else
                {
                    hylManageBack.Enabled = false;
                    hylManageBack.CssClass = "";
                }
            }
            else
            {
                hylManageBack.Enabled = false;
                hylManageBack.CssClass = "";
            }
        }
    }

    /// <summary>
    /// 照片确定按钮事件
    /// </summary>
    protected void btnUploadPhoto_Click(object sender, EventArgs e)
    {
        // An empty file name does nothing. Otherwise the steps run in order: extension check
        // (case-insensitive), name generation, size check, save to uploads/photos, thumbnails,
        // then the user record update.
        string serverFileName = "";
        if (fuPhoto.FileName != "")
        {
            if (!Regex.IsMatch(Path.GetExtension(fuPhoto.FileName), @"^\.(jpg|jpeg|png|gif|bmp)$", RegexOptions.IgnoreCase))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(Page), "photo", "<script>alert('只支持jpg、jpeg、png、gif、bmp格式的图片！');</script>");

                return;
            }
            string fileName = GenerateFileName(fuPhoto.FileName);
            serverFileName = "../uploads/photos/" + fileName;
            PhotoFileName = serverFileName;//记录图片名称
            string newFileName = Server.MapPath("~/uploads/photos/") + fileName;
            // 5242880 bytes is 5 × 1024 × 1024. A file of exactly that size or larger is rejected
            // with an alert.
            if (fuPhoto.PostedFile.ContentLength >= 5242880)//只支持5M的图片
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(Page), "photo", "<script>alert('图片不能超过5M！');</script>");

                return;
            }
            fuPhoto.SaveAs(newFileName);//保存图片与服务器,上面只按扩展名限制了图片的类型

            //生成不同分辨率的用户头像
            string generalFileName = newFileName.Substring(0, newFileName.LastIndexOf('.'));//取出图片的普通名称,将扩展名去掉
            string extension = newFileName.Substring(newFileName.LastIndexOf('.'));//取出图片的扩展名
            // One thumbnail is made per entry in USER_PHOTO_RESOLUTION, named "<name>_<WxH><ext>"
            // with mode "HW". These are the same names btnDelPho_Click deletes.
            foreach (string resolution in USER_PHOTO_RESOLUTION)
            {
                WACommon.ImageOperator.MakeThumbnail(newFileName, string.Format("{0}_{1}{2}", generalFileName, resolution, extension), resolution, "HW");//调用方法生成图片    
            }

            // PhotoFileName was just set to a non-empty path, so the record is reloaded before
            // Photo is overwritten and saved.
            if (!string.IsNullOrEmpty(PhotoFileName))
            {
                //修改图片后 改变图片路径
                CurrentUserInfo = userDal.GetModel(CurrentUser.UserId);
            }
            CurrentUserInfo.Photo = PhotoFileName;

            userDal.Update(CurrentUserInfo);
            imgPhoto.ImageUrl = CurrentUserInfo.Photo;
            btnDelPho.Visible = true;
        }
    }

    /// <summary>
    /// The relative path of the latest upload, kept in ViewState. It reads an empty string until an
    /// upload sets it.
    /// </summary>
    public string PhotoFileName
    {
        get
        {
            if (ViewState["PhotoFileName"] != null)
            {
                return ViewState["PhotoFileName"].ToString();
            }

            return string.Empty;
        }

        set
        {
            ViewState["PhotoFileName"] = value;
        }
    }

    /// <summary>
    /// 用户中心取消项目
    /// </summary>
    protected void btnCancelProject_Click(object sender, EventArgs e)
    {
        // The project ID comes from the hidden field filled by BindProjectList. Nothing happens if
        // the ID is not a number, the project is missing, or the current user does not own it.
        int projectID = 0;
        if (!int.TryParse(hdRunningProjectID.Value, out projectID))
        {
            return;
        }

        Project project = projectDAL.GetModel(projectID);
        if (project == null || project.UserID != CurrentUser.UserId)
        {
            return;
        }
        // The project is saved as Cancelled before its pledges are processed.
        project.Status = ProjectStatus.Cancelled.ToString();

        projectDAL.Update(project);

        // Only pledges in TargetAccomplished or Running are handled. Each one gets a message, a
        // ProjectPay transaction for its full amount, status Cancelled, and a balance refund to
        // the backer.
        foreach (ProjectBack back in backDAL.GetModelList("ProjectID=" + project.ProjectID + " and (Status='" + BackStatus.TargetAccomplished.ToString() + "' or Status='" + BackStatus.Running.ToString() + "')"))
        {
            Message message = new Message();
            // The message body includes the text the owner typed into txtMessageContent.
            message.Content = GetCancelMessageContent(back, project);
            message.CreatedBy = CurrentUser.DisplayName;
            message.CreatedTime = DateTime.Now;
            message.From = project.UserID;
            message.To = back.UserID;
            message.MsgCategory = MessageCategory.Message.ToString();
            message.ProjectId = project.ProjectID;
            message.Status = MessageStatus.Sent.ToString();
            message.Title = project.ProjectName;
            messageDal.Add(message);

            //记录资金流水
            UserTransaction trans = new UserTransaction();
            trans.Amount = back.Amount.Value;
            trans.CreatedBy = CurrentUser.DisplayName;
            trans.CreateTime = DateTime.Now;
            trans.ProjectID = project.ProjectID;
            trans.ProjectName = project.ProjectName;
            trans.Remark = "用户"+project.UserID+"取消了项目"+project.ProjectName;
            trans.TransactionCategory = UserTransactionCategory.Project.ToString();
            trans.TransactionID = System.Guid.NewGuid().ToString();
            trans.TransactionStatus = UserTransactionStatus.Success.ToString();
            trans.TransactionType = UserTransactionType.ProjectPay.ToString();
            trans.UserID = back.UserID.Value;
            transDAL.Add(trans);

            back.Status = BackStatus.Cancelled.ToString();//更新项目支持者的状态
            backDAL.Update(back);

            //退款
            User user = userDal.GetModel(back.UserID.Value);
            // The backer is reloaded for each pledge, so two pledges of 100 by one backer with a
            // balance of 50 leave the balance at 250.
            user.Balance = user.Balance + back.Amount.Value;
            userDal.Update(user);
        }

        // Rebinding shows the Cancelled status, which disables the edit and cancel actions for
        // that row.
        BindProjectList();
    }

    /// <summary>
    /// 取消项目消息内容
    /// </summary>
    /// <param name="back">项目支持者用户支持的记录</param>
    /// <param name="project">项目信息</param>
    private string GetCancelMessageContent(ProjectBack back, Project project)
    {
        // Builds the HTML message body. The project name, the creator's nickname and the typed
        // message are HTML-encoded.
        User projectCreator = userDal.GetModel(project.UserID);
        StringBuilder stb = new StringBuilder();
        stb.Append("<p>很遗憾！</p>");
        stb.Append("<p>您所承诺资助的" + Server.HtmlEncode(project.ProjectName) + "项目由创建者"
                + Server.HtmlEncode(projectCreator.NickName) + "取消了该项目的资助。 </p>");
        stb.Append("<p>您的承诺金额已经被自动退回到您的账户。您无需做任何操作。 </p>");
        stb.Append("<br/>");
        stb.Append("<p>" + Server.HtmlEncode(projectCreator.NickName) + " 说： </p>");
        stb.Append("<p>" + Server.HtmlEncode(txtMessageContent.Text.Trim()) + "</p>");
        stb.Append("<br/>");
        stb.Append("<br/>");
        stb.Append("<br/>");
        // The link's href is built from the "WASite" app setting plus the project detail path. The
        // visible link text is a fixed string that also carries the ProjectID.
        stb.Append("<p><a href='" + System.Configuration.ConfigurationManager.AppSettings["WASite"].ToString() + "/project/projectdetail.aspx?ProjectID=" + back.ProjectID + "'>http://www.site.example/project/projectdetail.aspx?ProjectID=" + back.ProjectID + "</a></p>");

        return stb.ToString();
    }
    #endregion
}
