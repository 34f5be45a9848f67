/*
 * Checks the reset link page. A fresh, unused key lets the user set a new password, which is
 * stored as its MD5 hex; the key is then marked expired and the user is mailed. A missing key, an
 * unknown key or a 25-hour-old key each gets its own refusal, and the old key's page shows no
 * password form.
 */
namespace Account.Tests;

public class ResetPasswordTests
{
    [Fact]
    public async Task A_valid_key_sets_the_new_password_once_and_mails_the_user()
    {
        var name = Db.Unique("reset");
        Db.User(name);
        var key = Db.Unique("k");
        // Values go in by column position: key, email, creation time, and an expired flag of 0.
        Db.Scalar("INSERT INTO PasswordReset VALUES (@p0, @p1, NOW(), 0)", key, name + "@mail.example");
        var browser = new Browser();
        var page = await browser.Get("/Account/ResetPassword.aspx?key=" + key);
        page = await browser.Post(page, "btnSubmit", ("txtPassword", "newpass1"), ("txtPwdConfirm", "newpass1"));

        Assert.Contains("密码已修改", page.Html);
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData("newpass1"u8)), Db.Text("SELECT Password FROM Users WHERE NickName=@p0", name));
        Assert.Equal(1, Db.Int("SELECT IsExpired FROM PasswordReset WHERE ResetKey=@p0", key));
        Assert.NotNull(Db.Mail(name + "@mail.example"));
        Assert.Contains("该链接已经过期！", (await browser.Get("/Account/ResetPassword.aspx?key=" + key)).Html);
    }

    [Fact]
    public async Task Missing_unknown_and_old_keys_are_refused()
    {
        var old = Db.Unique("k");
        // Created 25 hours ago and never used, yet still refused as expired.
        Db.Scalar("INSERT INTO PasswordReset VALUES (@p0, 'x@mail.example', NOW() - INTERVAL 25 HOUR, 0)", old);
        var browser = new Browser();
        Assert.Contains("无效链接或该链接已经过期！", (await browser.Get("/Account/ResetPassword.aspx")).Html);
        Assert.Contains("无效的链接！", (await browser.Get("/Account/ResetPassword.aspx?key=nosuchkey")).Html);
        var page = await browser.Get("/Account/ResetPassword.aspx?key=" + old);
        Assert.Contains("该链接已经过期！", page.Html);
        Assert.DoesNotContain("txtPassword", page.Html);
    }
}
