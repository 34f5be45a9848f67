/*
 * Exercises registration on Login.aspx. A good form stores the user and leaves the browser signed
 * in. The Referer decides the redirect: a page on this site is returned to, and another host sends
 * the user to the home page. Each invalid field gets its own message, and no row is written.
 */
using System.Net;

namespace Account.Tests;

public class LoginTests
{
    [Fact]
    public async Task Registering_stores_the_user_signs_in_and_goes_back_to_the_local_page()
    {
        var browser = new Browser();
        var name = Db.Unique("reg");
        var page = await browser.Register("/Account/Login.aspx", name, name + "@mail.example", "pass123",
            referrer: Browser.Site + "/Account/Settings.aspx?tab=account");

        Assert.Equal(HttpStatusCode.Found, page.Status);
        Assert.Equal("/Account/Settings.aspx?tab=account", page.Target);
        // The Password column must hold this fixed 32-character value for pass123, so the column
        // does not keep the plain text.
        Assert.Equal("32c61cb8a9347f3a080bbea277105c6b", Db.Text("SELECT Password FROM Users WHERE NickName=@p0", name));
        Assert.Equal(name + "@mail.example", Db.Text("SELECT ContactEmail FROM Users WHERE NickName=@p0", name));
        // MySQL's AND yields 1 only when both flags are nonzero, so one query checks that both are
        // switched on for a new user.
        Assert.Equal(1, Db.Int("SELECT CommentStataus AND MessageStatus FROM Users WHERE NickName=@p0", name));
        // TopupSuccess redirects visitors without a session to login, so an OK here shows that
        // registration left this browser signed in.
        Assert.Equal(HttpStatusCode.OK, (await browser.Get("/Account/TopupSuccess.aspx")).Status);
    }

    [Fact]
    public async Task A_foreign_referrer_goes_to_the_home_page()
    {
        var name = Db.Unique("ref");
        var page = await new Browser().Register("/Account/Login.aspx", name, name + "@mail.example", referrer: "http://other.example/x.aspx");
        Assert.Equal("/Home/Index.aspx", page.Target);
    }

    [Fact]
    public async Task Each_check_of_the_form_answers_with_its_message()
    {
        var browser = new Browser();
        var taken = Db.Unique("taken");
        await browser.SignUp(taken);
        // The form comes from a second, signed-out browser, but every post goes through the
        // signed-up browser and reuses that one form's fields.
        var form = await new Browser().Get("/Account/Login.aspx");
        // The captcha code defaults to 0. Every case but the last therefore relies on its field
        // check running before the captcha check, or it would only show the captcha error.
        async Task<string> Message(string name, string email, string pwd, string confirm, string code = "0")
        {
            var page = await browser.Post(form, "btnRegist", ("txtDisName", name), ("txtEmail", email), ("txtPwd", pwd),
                ("txtConfirmPwd", confirm), ("txtValidCode", code));
            return page.Html;
        }
        var fresh = Db.Unique("n");
        Assert.Contains("用户名不能为空", await Message("", "a@b.c", "p", "p"));
        Assert.Contains("用户名已存在，请选择其他的用户名", await Message(taken, "a@b.c", "p", "p"));
        Assert.Contains("邮箱不能为空", await Message(fresh, "", "p", "p"));
        Assert.Contains("该邮箱已被注册，请填写其他邮箱信息", await Message(fresh, taken + "@mail.example", "p", "p"));
        Assert.Contains("密码和确认密码不能为空", await Message(fresh, fresh + "@b.c", "p", ""));
        Assert.Contains("两次密码输入不一致", await Message(fresh, fresh + "@b.c", "p", "q"));
        Assert.Contains("验证码错误", await Message(fresh, fresh + "@b.c", "p", "p", "99999"));
        // None of the refused posts may have created the fresh user.
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM Users WHERE NickName=@p0", fresh));
    }
}
