/*
 * Covers the money pages. It checks saving payout details, withdrawals against a successful
 * project's backed total, and refund requests. It also checks which list shows each kind of
 * transaction, the top-up path, and a few pages that only need to open. Owner seeds a signed-in
 * user with payout details and a Succeeded project with three backs, which the withdrawal amounts
 * below are sized against.
 */
using System.Net;

namespace Account.Tests;

public class MoneyTests
{
    [Fact]
    public async Task Payout_details_are_shown_and_saved()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        var form = await browser.Get("/Account/SettingAccount.aspx");
        // Posting the same form from a browser with no session redirects to login instead of
        // saving.
        Assert.Equal("/Account/Login.aspx?MainTab=UserLogin", (await new Browser().Post(form, "btnSaveSetting")).Target);
        await browser.Post(form, "btnSaveSetting",
            ("txtRealName", "张三"), ("txtAliPayAccount", "pay@mail.example"), ("txtIDNo", "110101199001011234"));
        Assert.Equal("张三|pay@mail.example|110101199001011234", Db.Text("SELECT CONCAT(RealName, '|', AlipayAccountNumber, '|', IDNumber) FROM Users WHERE UserID=@p0", id));
        Assert.Contains("pay@mail.example", (await browser.Get("/Account/SettingAccount.aspx")).Html);
    }

    private static async Task<(Browser, int, int)> Owner()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // Payout details are set directly, because without them the withdraw page redirects to
        // SettingAccount.
        Db.Scalar("UPDATE Users SET RealName='李四', AlipayAccountNumber='li@pay.example', IDNumber='1' WHERE UserID=@p0", id);
        var project = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (@p0, '成功的项目', 'Succeeded')", id);
        // Backs of 100 and 50 succeeded and 70 was cancelled, so 150 is available to withdraw.
        Db.Scalar("INSERT INTO ProjectBack (ProjectID, UserID, Amount, Status) VALUES (@p0, 1, 100, 'Succeeded'), (@p0, 1, 50, 'Succeeded'), (@p0, 1, 70, 'Cancelled')", project);
        return (browser, id, project);
    }

    [Fact]
    public async Task Withdrawals_are_stored_shown_and_count_against_the_available_sum()
    {
        var (browser, id, project) = await Owner();
        var form = await browser.Get("/Account/WithdrawApplication.aspx");
        Assert.Contains("li@pay.example", form.Html);
        // Each withdrawal reposts the first form, with the project picked in the dropdown by its
        // id.
        Task<Page> Withdraw(string amount) => browser.Post(form, "btnSubmitApplication", ("ddlProject", project.ToString()), ("txtWithDrawAmount", amount));
        var page = await Withdraw("120");

        // A stored withdrawal redirects to its result page, which is named by the TransactionID.
        Assert.StartsWith("/Account/WithDrawApplication.aspx?ACTION=RESULT&TransactionID=", page.Target);
        // The amount is stored with two decimals, and the row starts in Checking with the
        // project's name.
        Assert.Equal("120.00|ProjectManagementWithdraw|Checking|成功的项目", Db.Text("SELECT CONCAT(Amount, '|', TransactionType, '|', TransactionStatus, '|', ProjectName) FROM UserTransaction WHERE UserID=@p0", id));
        page = await browser.Get(page.Target);
        Assert.Matches("lblAmount\">120.00<", page.Html);
        Assert.Matches("lblAliPayAccount2\">li@pay.example<", page.Html);

        // 120 + 30 uses up the 150 available, so even 1 more is refused with an alert.
        Assert.Matches("lblAmount\">30.00<", (await browser.Get((await Withdraw("30")).Target)).Html);
        Assert.Contains("alert('可提取余额不足！')", (await Withdraw("1")).Html);
        var list = await browser.Get("/Account/UserProjectTransactionDetail.aspx");
        Assert.True(list.Has(">120.00<") && list.Has(">30.00<"));
        Assert.Equal(2, Db.Int("SELECT COUNT(*) FROM UserTransaction WHERE UserID=@p0", id));
    }

    [Fact]
    public async Task A_withdraw_is_refused_without_payout_details_and_past_the_available_sum()
    {
        var browser = new Browser();
        await browser.SignUp();
        Assert.StartsWith("/Account/SettingAccount.aspx", (await browser.Get("/Account/WithdrawApplication.aspx")).Target);

        var (owner, id, project) = await Owner();
        var form = await owner.Get("/Account/WithdrawApplication.aspx");
        // A post without a session is redirected to login, and the count at the end shows that it
        // stored nothing.
        Assert.Equal("/Account/Login.aspx", (await new Browser().Post(form, "btnSubmitApplication", ("txtWithDrawAmount", "1"))).Target);
        // Zero is invalid, and 150.01 is one cent over the 150 of succeeded backs.
        Assert.Contains("alert('提款金额无效！')", (await owner.Post(form, "btnSubmitApplication", ("txtWithDrawAmount", "0"))).Html);
        Assert.Contains("alert('可提取余额不足！')", (await owner.Post(form, "btnSubmitApplication", ("txtWithDrawAmount", "150.01"))).Html);
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM UserTransaction WHERE UserID=@p0", id));
    }

    [Fact]
    public async Task A_refund_request_is_stored_shown_and_listed_apart_from_project_transactions()
    {
        var browser = new Browser();
        var id = await browser.SignUp();
        // A project withdrawal is seeded so that the lists below can be told apart: one shows
        // project transactions, the other the general details.
        Db.Scalar("INSERT INTO UserTransaction (TransactionID, UserID, Amount, TransactionCategory, TransactionType, TransactionStatus, Remark) "
            + "VALUES (UUID(), @p0, 1, 'ProjectManagement', 'ProjectManagementWithdraw', 'Checking', '项目提款')", id);
        var form = await browser.Get("/Account/Refund.aspx");
        Assert.Equal("/Account/Login.aspx", (await new Browser().Post(form, "btnReturnMoney", ("txtMoney", "9"))).Target);
        // The result page echoes 35.5 as typed, while the database stores 35.50 with the Alipay
        // account in the remark.
        var page = await browser.Post(form, "btnReturnMoney", ("txtMoney", "35.5"), ("txtAlipay", "ls@alipay.example"));
        Assert.Contains("等待审核", page.Html);
        Assert.Matches("lblMoney\">35.5<", page.Html);
        Assert.Equal("35.50|Charge|Refund|Checking|支付宝账号：ls@alipay.example", Db.Text("SELECT CONCAT(Amount, '|', TransactionCategory, '|', TransactionType, '|', TransactionStatus, '|', Remark) FROM UserTransaction WHERE UserID=@p0 AND TransactionType='Refund'", id));

        var projects = await browser.Get("/Account/UserProjectTransactionDetail.aspx");
        var details = await browser.Get("/Account/DetailList.aspx");
        // The project list shows the seeded withdrawal but not the refund. DetailList shows the
        // refund but not the withdrawal.
        Assert.True(projects.Has("项目提款") && !projects.Has("支付宝账号"));
        Assert.Matches("<td>35.50</td><td>Checking</td><td>支付宝账号：ls@alipay.example</td>", details.Html);
        Assert.Contains("<td>Refund</td>", details.Html);
        Assert.DoesNotContain("项目提款", details.Html);
    }

    [Fact]
    public async Task Top_up_goes_through_its_pages_only_when_signed_in()
    {
        var visitor = new Browser();
        // Each page redirects a visitor to its own login target. The comparison is case-sensitive,
        // so the lower-case /account/ paths must match exactly as written.
        Assert.Equal("/account/login.aspx?MainTab=AccountSettings", (await visitor.Get("/Account/Topup.aspx")).Target);
        Assert.Equal("/account/login.aspx?returnUrl=/account/TopupToward.aspx", (await visitor.Get("/Account/TopupToward.aspx")).Target);
        Assert.Equal("/account/login.aspx", (await visitor.Get("/Account/TopupSuccess.aspx")).Target);

        var browser = new Browser();
        await browser.SignUp();
        var topup = await browser.Get("/Account/Topup.aspx");
        // The top-up page posts a form with id topup, not form1, with the amount 100 in a hidden
        // field and the button named pay.
        var toward = await browser.Submit(topup, "topup", "pay", ("hidMoney", "100"));
        Assert.Equal("/Account/topupsuccess.aspx", toward.Target);
        Assert.Contains("充值成功", (await browser.Get(toward.Target)).Html);
        // btnPay on the original top-up page redirects to DetailList instead.
        Assert.Equal("/Account/DetailList.aspx?MainTab=AccountSettings", (await browser.Post(topup, "btnPay")).Target);
    }

    [Fact]
    public async Task The_plain_pages_open()
    {
        // Each page gets a new browser, so these must open without signing in.
        foreach (var page in new[] { "Alipay_Return", "RefundDetail", "UnsubscribeAD" })
            Assert.Equal(HttpStatusCode.OK, (await new Browser().Get($"/Account/{page}.aspx")).Status);
    }
}
