/*
 * Checks the two landing pages that lead to sign-up. LoginFromBack shows the project named by
 * ProjectID and, after registering, redirects to backing it; with an unknown id it still renders
 * the form. LoginFromShare redirects to the proposal page. Each registration uses a fresh nickname
 * and must leave exactly one Users row.
 */
using System.Net;

namespace Account.Tests;

public class LoginFromTests
{
    [Fact]
    public async Task LoginFromBack_shows_the_project_and_registers_on_to_backing_it()
    {
        var owner = Db.Unique("owner");
        var ownerId = Db.User(owner);
        // INSERT IGNORE skips the city row when an earlier run already added it, so the project's
        // CityCode can resolve to the name the page must show.
        Db.Scalar("INSERT IGNORE INTO Location VALUES ('0571', '杭州')");
        var projectId = Db.Insert("INSERT INTO Project (UserID, ProjectName, Status, CityCode, CategoryDesc) VALUES (@p0, '山区图书馆', 'Running', '0571', '公益')", ownerId);
        var browser = new Browser();
        var page = await browser.Get("/Account/LoginFromBack.aspx?ProjectID=" + projectId);
        foreach (var text in new[] { "山区图书馆", "公益", "杭州", owner }) Assert.Contains(text, page.Html);

        var name = Db.Unique("backer");
        page = await browser.Register("/Account/LoginFromBack.aspx?ProjectID=" + projectId, name, name + "@mail.example");
        Assert.Equal("/Project/BackProject.aspx?ProjectID=" + projectId, page.Target);
        Assert.Equal(1, Db.Int("SELECT COUNT(*) FROM Users WHERE NickName=@p0", name));
    }

    [Fact]
    public async Task LoginFromBack_with_an_unknown_project_still_shows_the_form()
    {
        // An id that no seeded project is expected to have.
        var page = await new Browser().Get("/Account/LoginFromBack.aspx?ProjectID=987654");
        Assert.Equal(HttpStatusCode.OK, page.Status);
        Assert.Contains("btnRegist", page.Html);
    }

    [Fact]
    public async Task LoginFromShare_registers_on_to_the_proposal_page()
    {
        var name = Db.Unique("share");
        var page = await new Browser().Register("/Account/LoginFromShare.aspx", name, name + "@mail.example");
        Assert.Equal("/Project/BeforeProposal.aspx", page.Target);
        Assert.Equal(1, Db.Int("SELECT COUNT(*) FROM Users WHERE NickName=@p0", name));
    }
}
