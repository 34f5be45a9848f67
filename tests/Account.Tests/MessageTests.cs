/*
 * Tests the message centre and the thread page against seeded data. Seed signs a user up and adds
 * a partner who owns two projects. It then puts three unread messages from that partner into the
 * user's inbox, one per thread kind: a proposal board keyed by prj plus category, a proposal keyed
 * by its id, and a plain project keyed by prj. The tests check that the list links each thread and
 * that opening a thread marks it read. They also check that each reply lands with the right
 * category and ids and mails the partner, and that an empty reply or an empty thread is refused.
 */
using System.Net;

namespace Account.Tests;

public class MessageTests
{
    private const string Thread = "/Account/MultipleMessageSingle.aspx";

    /// <summary>A signed-in user with one board, one proposal and one project message from a partner.</summary>
    private static async Task<(Browser Browser, int Me, string Partner, int PartnerId, int Board, int Proposal, int Project)> Seed()
    {
        var browser = new Browser();
        var me = await browser.SignUp();
        var partner = Db.Unique("p");
        var partnerId = Db.User(partner);
        var board = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (@p0, '留言板项目', 'Running')", partnerId);
        var project = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status) VALUES (@p0, '消息项目', 'Running')", partnerId);
        // No proposal row is inserted; the id only fills ProposalId on the message. Drawing it at
        // random makes a clash with earlier runs unlikely.
        var proposal = Random.Shared.Next(1000, 1000000);
        const string insert = "INSERT INTO Message (`From`, `To`, Title, Content, MsgCategory, ProjectId, ProposalId, Status, CreatedTime) VALUES (@p0, @p1, @p2, '你好', @p3, @p4, @p5, '未读', NOW())";
        // Arguments map in order to from, to, title, category, project and proposal. The id that a
        // kind of thread does not use goes in as null.
        Db.Scalar(insert, partnerId, me, "", "提议留言板", board, null);
        Db.Scalar(insert, partnerId, me, "提议标题", "Message", null, proposal);
        Db.Scalar(insert, partnerId, me, "", "Message", project, null);
        return (browser, me, partner, partnerId, board, proposal, project);
    }

    [Fact]
    public async Task The_message_centre_lists_each_kind_with_its_thread_link_and_partner()
    {
        var s = await Seed();
        var page = await s.Browser.Get("/Account/MessageList.aspx");
        // The rendered link shows its & as &amp;. The closing quote in the next two checks proves
        // that those links carry no further query.
        Assert.Contains($"MultipleMessageSingle.aspx?prj={s.Board}&amp;category=提议留言板", page.Html);
        Assert.Contains($"MultipleMessageSingle.aspx?proposal={s.Proposal}\"", page.Html);
        Assert.Contains($"MultipleMessageSingle.aspx?prj={s.Project}\"", page.Html);
        Assert.Contains("对方：" + s.Partner, page.Html);
        // A fresh browser has no session, so it is sent to the login page.
        Assert.Equal("/Account/Login.aspx?MainTab=UserLogin", (await new Browser().Get("/Account/MessageList.aspx")).Target);
    }

    [Fact]
    public async Task Opening_a_thread_marks_it_read_and_each_kind_of_reply_reaches_the_partner()
    {
        var s = await Seed();
        async Task Reply(string query, string text) => await s.Browser.Post(await s.Browser.Get(Thread + query), "btnSubmit", ("txtReply", text));
        // Reads the user's reply with this text as To|category|project|proposal, with NULL ids as
        // empty strings. For example, a project reply to partner 12 in project 34 reads
        // 12|系统留言|34|.
        string Sent(string text) => Db.Text("SELECT CONCAT(`To`, '|', MsgCategory, '|', IFNULL(ProjectId, ''), '|', IFNULL(ProposalId, '')) FROM Message WHERE `From`=@p0 AND Content=@p1", s.Me, text);

        Assert.Contains("你好", (await s.Browser.Get(Thread + "?prj=" + s.Project)).Html);
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM Message WHERE ProjectId=@p0 AND Status='未读'", s.Project));

        await Reply("?prj=" + s.Project, "项目回复");
        // Replies in a plain project or proposal thread are stored as 系统留言. A board reply keeps
        // the 提议留言板 category.
        Assert.Equal($"{s.PartnerId}|系统留言|{s.Project}|", Sent("项目回复"));
        Assert.NotNull(Db.Mail(s.Partner + "@mail.example"));
        await Reply($"?prj={s.Board}&category=提议留言板", "留言板回复");
        Assert.Equal($"{s.PartnerId}|提议留言板|{s.Board}|", Sent("留言板回复"));
        await Reply("?proposal=" + s.Proposal, "提议回复");
        Assert.Equal($"{s.PartnerId}|系统留言||{s.Proposal}", Sent("提议回复"));
    }

    [Fact]
    public async Task An_empty_reply_adds_nothing_and_an_empty_thread_is_not_found()
    {
        var s = await Seed();
        var page = await s.Browser.Post(await s.Browser.Get(Thread + "?prj=" + s.Project), "btnSubmit", ("txtReply", ""));
        Assert.Contains("请输入回复内容", page.Html);
        Assert.Equal(0, Db.Int("SELECT COUNT(*) FROM Message WHERE `From`=@p0", s.Me));
        // A thread id with no messages at all answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await s.Browser.Get(Thread + "?prj=99999999")).Status);
    }
}
