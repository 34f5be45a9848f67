/*
 * Checks that a sign-in round trip through the authorize step opens a protected page and lands on
 * a local return address, while a return address on another host lands on the home page instead.
 */
using System.Net;

namespace Account.Tests;

public class SinaTests
{
    /// <summary>Start page -> stand-in's authorize -> SinaReturnUrl, following redirects as a browser does.</summary>
    private static async Task<Page> SignIn(Browser browser, string returnUrl)
    {
        var page = await browser.Get("/Account/SinaLogin.aspx?ReturnUrl=" + Uri.EscapeDataString(returnUrl));
        // Each redirect hop is taken by hand, passing the previous response's Location to the next
        // Get.
        page = await browser.Get(page.Location);
        Assert.Contains("/sina/authorize", page.Url);
        return await browser.Get(page.Location);
    }

    [Fact]
    public async Task The_round_trip_signs_in_and_returns_to_the_local_page()
    {
        var browser = new Browser();
        // Found before sign-in and OK afterwards, on the same Browser instance, shows that the
        // sign-in opened the page.
        Assert.Equal(HttpStatusCode.Found, (await browser.Get("/Account/TopupSuccess.aspx")).Status);
        var page = await SignIn(browser, "/Account/TopupSuccess.aspx");
        Assert.Equal("/Account/TopupSuccess.aspx", page.Target);
        Assert.Equal(HttpStatusCode.OK, (await browser.Get("/Account/TopupSuccess.aspx")).Status);
    }

    [Fact]
    public async Task A_foreign_return_address_goes_home()
    {
        var browser = new Browser();
        var page = await SignIn(browser, "http://other.example/steal");
        Assert.Equal("/Home/Index.aspx", page.Target);
    }
}
