/*
 * Drives each tab of Settings.aspx as a signed-up user. The basic tab covers the profile, the
 * domain rules, web links and photo upload. The account tab covers the contact email, the password
 * change and the embedded widget. The notice tab covers subscriptions, the project list covers
 * cancelling, and the back list is checked last. Each test seeds what its tab needs straight into
 * the database, posts the form back through Browser, and then reads the database, the disk or the
 * page again to see the effect.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Account.Tests;

public class SettingsTests
{
    private const string Page = "/Account/Settings.aspx?tab=";

    [Fact]
    public async Task Basic_tab_saves_the_profile_and_renames_the_users_comments()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // Comment rows under the old nickname, one in each comments table, show that saving the
        // profile also renames the user's comments.
        var comment = Db.Insert("INSERT INTO ProjectComments (ProjectID, UserID, NickName) VALUES (1, @p0, 'old')", id);
        var update = Db.Insert("INSERT INTO UpdateComments (UserID, UserNickName) VALUES (@p0, 'old')", id);
        var nick = Db.Unique("nick");
        var domain = Db.Unique("d");

        var page = await browser.Post(await browser.Get(Page + "basic"), "btnBasic",
            ("txtNickName", nick), ("txtDescription", "第一行\r\n第二行"), ("txtAddress", "北京"), ("txtDomain", domain));

        Assert.Contains(nick, page.Html);
        // The default photo's link must fetch a real JPEG, whose first two bytes are FF D8.
        var photo = Regex.Match(page.Html, "src=\"([^\"]*User_Default_220_220.jpg)\"").Groups[1].Value;
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, (await browser.Bytes(new Uri(new Uri(page.Url), photo).ToString()))[..2]);
        // The CRLF between the two lines of the description is stored as <br/>.
        Assert.Equal("第一行<br/>第二行", Db.Text("SELECT PersonalIntroduce FROM Users WHERE UserID=@p0", id));
        // HomepageAddressEdited becomes 1 once a domain is saved.
        Assert.Equal(domain + "|1|北京", Db.Text("SELECT CONCAT(HomepageAddress, '|', HomepageAddressEdited, '|', Address) FROM Users WHERE UserID=@p0", id));
        Assert.Equal(nick, Db.Text("SELECT NickName FROM ProjectComments WHERE CommentID=@p0", comment));
        Assert.Equal(nick, Db.Text("SELECT UserNickName FROM UpdateComments WHERE CommentID=@p0", update));
    }

    [Fact]
    public async Task The_domain_validator_refuses_each_bad_domain_with_its_message()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        var other = Db.User(Db.Unique("o"));
        // Giving takenDomain1 to another user lets the duplicate check fire.
        Db.Scalar("UPDATE Users SET HomepageAddress='takenDomain1' WHERE UserID=@p0", other);
        var form = await browser.Get(Page + "basic");
        // Each domain breaks one rule: empty, too short (3 letters, under the 4 minimum), a
        // hyphen, owned by another user, or Account, which the page also reports as taken.
        foreach (var (domain, message) in new[] { ("", "个性化域名不能为空!"), ("abc", "个性化域名长度应在4~25之间"),
                     ("ab-cd", "个性化域名只允许由字母和数字组成"), ("takenDomain1", "该个性化域名已被其他用户使用"), ("Account", "该个性化域名已被其他用户使用") })
        {
            var page = await browser.Post(form, "btnBasic", ("txtNickName", "changed"), ("txtDomain", domain));
            Assert.Contains(message, page.Html);
        }
        // None of the refused saves may change the nickname.
        Assert.NotEqual("changed", Db.Text("SELECT NickName FROM Users WHERE UserID=@p0", id));
    }

    [Fact]
    public async Task Web_links_are_added_listed_and_deleted()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // The $ prefix makes Browser fire the add-link button's postback with the typed address.
        var page = await browser.Post(await browser.Get(Page + "basic"), "$lbtnAddUrl", ("txtWebSite", "http://blog.example/me"));
        Assert.Contains("href=\"http://blog.example/me\"", page.Html);
        Assert.Equal("blog.example/me", Db.Text("SELECT Name FROM UserWebURL WHERE UserID=@p0", id));

        // The delete link's control id is read out of its __doPostBack call, where the quote is
        // HTML-encoded as &#39;. The id is then posted back as the event target.
        var delete = Regex.Match(page.Html, "__doPostBack\\(&#39;([^&]*lbtnDel)").Groups[1].Value;
        page = await browser.Post(page, "$" + delete);
        Assert.DoesNotContain("href=\"http://blog.example/me\"", page.Html);
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM UserWebURL WHERE UserID=@p0", id));
    }

    [Fact]
    public async Task A_photo_is_uploaded_with_its_thumbnails_and_deleted()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // Climbs from the test build output to src/uploads/photos, where the uploaded photo and
        // its thumbnails are looked for.
        var dir = Path.Combine(AppContext.BaseDirectory, "../../../../../src/uploads/photos");
        // A file named x.aspx that holds server code must be refused with the 只支持 message, and no
        // .aspx file may reach the upload folder.
        var page = await browser.Post(await browser.Get(Page + "basic"), "btnUploadPhoto", new MultipartFormDataContent { { new StringContent("<%= 1 %>"), "fuPhoto", "x.aspx" } });
        Assert.Contains("只支持", page.Html);
        Assert.Empty(Directory.GetFiles(dir, "*.aspx"));
        // The captcha image serves as a real PNG to upload.
        var upload = new MultipartFormDataContent { { new ByteArrayContent(await browser.Bytes("/Account/ValidCode.ashx")), "fuPhoto", "me.png" } };
        await browser.Post(await browser.Get(Page + "basic"), "btnUploadPhoto", upload);

        var photo = Db.Text("SELECT Photo FROM Users WHERE UserID=@p0", id);
        Assert.StartsWith("../uploads/photos/", photo);
        var file = Path.Combine(dir, Path.GetFileName(photo));
        // Each thumbnail is a PNG whose IHDR width and height sit big-endian at bytes 16-19 and
        // 20-23. Every size here fits in the low two bytes, so 220 reads as 0 * 256 + 220.
        foreach (var size in new[] { 220, 50, 40, 25 })
        {
            var png = File.ReadAllBytes(file.Replace(".png", $"_{size}x{size}.png"));
            Assert.Equal(size, png[19] + png[18] * 256);
            Assert.Equal(size, png[23] + png[22] * 256);
        }

        await browser.Post(await browser.Get(Page + "basic"), "btnDelPho");
        // Deleting empties the Photo column, and both the original file and its 25x25 thumbnail
        // must be gone.
        Assert.Equal("", Db.Text("SELECT Photo FROM Users WHERE UserID=@p0", id));
        Assert.False(File.Exists(file) || File.Exists(file.Replace(".png", "_25x25.png")));
    }

    [Fact]
    public async Task Account_tab_checks_the_passwords_then_changes_them_and_mails_the_user()
    {
        var browser = new Browser();
        var name = Db.Unique("acc");
        var id = await browser.SignUp(name);
        var form = await browser.Get(Page + "account");
        const string embed = "<iframe src=\"http://widget.weibo.example/show?uid=1\"></iframe>";
        // Every save posts the same contact email and embed code along with the three password
        // fields.
        Task<Page> Save(string current, string fresh, string confirm) => browser.Post(form, "btnAccount", ("txtCtEmail", "contact@mail.example"),
            ("txtWeiboShow", embed), ("txtCurPwd", current), ("txtNewPwd", fresh), ("txtConfirm", confirm));

        // An empty contact email with no password change gets the prompt to change one or the
        // other.
        Assert.Contains("请修改联系邮箱或密码", (await browser.Post(form, "btnAccount", ("txtCtEmail", ""))).Html);
        // The order matters. A mismatched confirmation and a wrong current password change
        // nothing; secret1 then becomes new1. The last save with empty new fields must leave new1
        // in place, as the hash check below proves.
        Assert.Contains("两次输入的新密码不一致", (await Save("secret1", "a", "b")).Html);
        Assert.Contains("旧密码输入错误", (await Save("wrong", "new1", "new1")).Html);
        Assert.Equal(HttpStatusCode.OK, (await Save("secret1", "new1", "new1")).Status);
        await Save("new1", "", "");

        // The stored password is the lower-case MD5 hex of new1.
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData("new1"u8)), Db.Text("SELECT Password FROM Users WHERE UserID=@p0", id));
        Assert.Equal("contact@mail.example", Db.Text("SELECT ContactEmail FROM Users WHERE UserID=@p0", id));
        Assert.NotNull(Db.Mail(name + "@mail.example"));
        // The embed code is stored HTML-encoded, and the page shows it in that encoded form.
        Assert.Equal(WebUtility.HtmlEncode(embed), Db.Text("SELECT SinaWeiboShow FROM Users WHERE UserID=@p0", id));

        Db.Scalar("UPDATE Users SET Email='q@mail.example' WHERE UserID=@p0", id);
        var page = await browser.Get(Page + "account");
        Assert.Contains(WebUtility.HtmlEncode(embed), page.Html);
        Assert.Contains("登录名：*@mail.example", page.Html);
    }

    [Fact]
    public async Task Notice_tab_saves_project_subscriptions_and_site_news()
    {
        var browser = new Browser();
        var name = Db.Unique("not");
        var id = await browser.SignUp(name);
        // A project owned by user 1 and backed by this user, so it appears in the notice tab's
        // subscription list.
        var project = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (1, '订阅的项目', 'Running')");
        Db.Scalar("INSERT INTO ProjectBack (ProjectID, UserID, Amount, Status) VALUES (@p0, @p1, 10, 'Running')", project, id);
        var page = await browser.Get(Page + "notice");
        Assert.Contains("订阅的项目", page.Html);

        // cblList$0 is the first box of the list, posted with the project id, and chbReceiveNews
        // posted as on ticks the site news box.
        await browser.Post(page, "btnSubscribe", ("cblList$0", project.ToString()), ("chbReceiveNews", "on"));
        page = await browser.Get(Page + "notice");
        Assert.Matches("id=\"cblList_0\"[^>]*checked", page.Html);
        Assert.Matches("id=\"chbReceiveNews\"[^>]*checked", page.Html);
        // Site news is tracked as one SubscribeAD row for the user's email.
        Assert.Equal(1, Db.Int("SELECT COUNT(*) FROM SubscribeAD WHERE Email=@p0", name + "@mail.example"));

        // Null values drop both boxes from the post, as a browser leaves out unchecked boxes, so
        // this unsubscribes from both.
        await browser.Post(page, "btnSubscribe", ("cblList$0", null), ("chbReceiveNews", null));
        Assert.DoesNotContain("checked", (await browser.Get(Page + "notice")).Html);
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM SubscribeAD WHERE Email=@p0", name + "@mail.example"));
    }

    [Fact]
    public async Task Cancelling_the_running_project_refunds_and_tells_each_backer()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // A creation code for this user that stays valid for one more day, so the project list
        // must show the create link with an href.
        Db.Scalar("INSERT INTO ProjectCreationCode VALUES (@p0, @p1, NOW() + INTERVAL 1 DAY, 0)", Db.Unique("c"), id);
        // The project name and the cancel message both carry HTML tags, so the message sent to the
        // backer can be checked for encoding.
        var project = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (@p0, '<b>要取消的项目', 'Running')", id);
        var backerBrowser = new Browser();
        var backer = await backerBrowser.SignUp();
        var back = Db.Insert("INSERT INTO ProjectBack (ProjectID, UserID, Amount, Status) VALUES (@p0, @p1, 50, 'Running')", project, backer);
        var page = await browser.Get(Page + "projectlist");
        Assert.Matches("id=\"hylCreate\"[^>]*href=", page.Html);

        page = await browser.Post(page, "btnCancelProject", ("txtMessageContent", "<i>抱歉</i>"));
        Assert.Equal("Cancelled", Db.Text("SELECT Status FROM Project WHERE ProjectID=@p0", project));
        Assert.Equal("Cancelled", Db.Text("SELECT Status FROM ProjectBack WHERE BackID=@p0", back));
        // Cancelling returns the 50 to the backer's balance and logs it as a ProjectPay
        // transaction with status Success.
        Assert.Equal(50m, Convert.ToDecimal(Db.Scalar("SELECT Balance FROM Users WHERE UserID=@p0", backer)));
        Assert.Equal("50.00|ProjectPay|Success", Db.Text("SELECT CONCAT(Amount, '|', TransactionType, '|', TransactionStatus) FROM UserTransaction WHERE UserID=@p0", backer));
        var message = Db.Text("SELECT Content FROM Message WHERE `To`=@p0 AND ProjectId=@p1", backer, project);
        Assert.Contains("<p>&lt;i&gt;抱歉", message);
        Assert.Contains("资助的&lt;b&gt;要取消的项目", message);
        // The message links the project by an absolute URL built on the site address.
        Assert.Contains("http://127.0.0.1:8080/project/projectdetail.aspx?ProjectID=" + project, message);
        // Once the project is cancelled, its edit link no longer has an href.
        Assert.DoesNotMatch("id=\"[^\"]*hylEditProject\"[^>]*href", page.Html);
        // The backer sees one unread message until opening the project thread marks it read.
        Assert.Contains("未读1条", (await backerBrowser.Get("/Account/MessageList.aspx")).Html);
        await backerBrowser.Get("/Account/MultipleMessageSingle.aspx?prj=" + project);
        Assert.Contains("未读0条", (await backerBrowser.Get("/Account/MessageList.aspx")).Html);
    }

    [Fact]
    public async Task Back_list_lets_only_live_backs_of_running_projects_be_managed()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // Both backs are for a running project. Only the Running one gets a manage link, yet the
        // heading counts both.
        var running = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (1, '进行中', 'Running')");
        var live = Db.Insert("INSERT INTO ProjectBack (ProjectID, UserID, Amount, Status) VALUES (@p0, @p1, 5, 'Running')", running, id);
        var done = Db.Insert("INSERT INTO ProjectBack (ProjectID, UserID, Amount, Status) VALUES (@p0, @p1, 5, 'Cancelled')", running, id);
        var page = await browser.Get(Page + "backlist");
        Assert.Contains("BackProject.aspx?BackID=" + live + "\"", page.Html);
        Assert.DoesNotContain("BackProject.aspx?BackID=" + done + "\"", page.Html);
        Assert.Contains("支持的项目（2）", page.Html);
    }
}
