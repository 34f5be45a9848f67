/*
 * Drives the site over HTTP the way a person with a browser would. Browser keeps one cookie
 * container, so a sign-up carries into later requests. It never follows redirects, so tests can
 * read the Location of a 302. It posts Web Forms pages back by scraping every field of the last
 * HTML it got, hidden ones such as view state included. Db reaches the site's MySQL database
 * directly to seed rows and read results, binding arguments by position. The assembly attribute
 * below turns off parallel runs, so tests that share the one site and database run one at a time.
 */
global using Xunit;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Account.Tests;

/// <summary>A page as the browser got it.</summary>
public record Page(string Url, HttpStatusCode Status, string Html, string Location)
{
    public bool Has(string text) => Html.Contains(text);

    /// <summary>Path and query that a redirect points to.</summary>
    public string Target => Location == null ? null : new Uri(new Uri(Url), Location).PathAndQuery;
}

/// <summary>A browser with cookies that posts Web Forms pages back as a person would.</summary>
public class Browser
{
    public const string Site = "http://127.0.0.1:8080";
    /// <summary>
    /// A 302 comes back as a Page whose Location the tests check, instead of being followed.
    /// Cookies persist only within one Browser, so a new Browser always starts signed out.
    /// </summary>
    private readonly HttpClient _client = new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

    /// <summary>
    /// The optional referrer goes out as the Referer header. The login tests use it to choose where
    /// registration sends the user.
    /// </summary>
    public async Task<Page> Get(string url, string referrer = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Absolute(url));
        if (referrer != null) request.Headers.Referrer = new Uri(referrer);
        return await Send(request);
    }

    public Task<byte[]> Bytes(string url) => _client.GetByteArrayAsync(Absolute(url));

    /// <summary>Posts the page's form back with its current values, the given fields and the named button.</summary>
    public Task<Page> Post(Page page, string button, params (string Name, string Value)[] fields) => Submit(page, "form1", button, fields);

    /// <summary>Posts the form with the given id.</summary>
    public Task<Page> Submit(Page page, string form, string button, params (string Name, string Value)[] fields) =>
        Send(page, form, button, new MultipartFormDataContent(), fields);

    /// <summary>Posts the page's form back with files already in the content.</summary>
    public Task<Page> Post(Page page, string button, MultipartFormDataContent content) => Send(page, "form1", button, content);

    /// <summary>
    /// Starts from every field in the page's HTML and lets the given fields override them. It then
    /// marks the button: a name beginning with $ is posted as __EVENTTARGET with an empty
    /// __EVENTARGUMENT, as a link button's postback is. Any other name is sent as a field with the
    /// dummy value x. For example, "$lbtnAddUrl" posts __EVENTTARGET=lbtnAddUrl. A field set to
    /// null is left out of the post, which is how a test unchecks a box.
    /// </summary>
    private Task<Page> Send(Page page, string form, string button, MultipartFormDataContent content, params (string Name, string Value)[] fields)
    {
        var values = FormValues(page.Html);
        foreach (var (name, value) in fields) values[name] = value;
        if (button.StartsWith("$"))
        {
            values["__EVENTTARGET"] = button[1..];
            values["__EVENTARGUMENT"] = "";
        }
        else values[button] = "x";
        foreach (var pair in values.Where(p => p.Value != null)) content.Add(new StringContent(pair.Value), pair.Key);
        // The form's action is resolved against the page's own URL, so a relative action posts
        // within the same folder.
        return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(page.Url), Action(page, form))) { Content = content });
    }

    /// <summary>
    /// Page keeps the URL that was requested, not the redirect target, so Page.Target can resolve a
    /// relative Location against it.
    /// </summary>
    private async Task<Page> Send(HttpRequestMessage request)
    {
        var response = await _client.SendAsync(request);
        return new Page(request.RequestUri.ToString(), response.StatusCode, await response.Content.ReadAsStringAsync(),
            response.Headers.Location?.ToString());
    }

    /// <summary>
    /// Only matches when action comes before id inside the form tag. With no match the action is
    /// empty, and resolving an empty action gives back the page URL itself.
    /// </summary>
    private static string Action(Page page, string form) =>
        WebUtility.HtmlDecode(Regex.Match(page.Html, "<form[^>]*action=\"([^\"]*)\"[^>]*id=\"" + form + "\"").Groups[1].Value);

    /// <summary>
    /// Any url starting with http is kept as it is; any other is appended to Site, so paths must
    /// begin with a slash.
    /// </summary>
    private static string Absolute(string url) => url.StartsWith("http") ? url : Site + url;

    /// <summary>What a browser would send of the form: inputs, checked boxes, selected options, text areas.</summary>
    private static Dictionary<string, string> FormValues(string html)
    {
        // A later field with the same name overwrites an earlier one. Submit, image and file
        // inputs are skipped, so the only button sent is the one Send names. A checkbox or radio
        // is sent only when its tag contains checked, and then with its value, or on if it has
        // none. A textarea loses its leading line break, as browsers drop it.
        var values = new Dictionary<string, string>();
        string Attr(string tag, string name) => Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"") is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
        {
            var type = Attr(m.Value, "type");
            var name = Attr(m.Value, "name");
            if (name == null || type is "submit" or "image" or "file") continue;
            if (type is "checkbox" or "radio") { if (m.Value.Contains("checked")) values[name] = Attr(m.Value, "value") ?? "on"; }
            else values[name] = Attr(m.Value, "value") ?? "";
        }
        foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
        foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var option = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"");
            if (option.Success) values[m.Groups[1].Value] = option.Groups[1].Success ? option.Groups[1].Value : option.Groups[2].Value;
        }
        return values;
    }

    /// <summary>Reads the captcha image with tesseract.</summary>
    public async Task<string> Captcha(string url = "/Account/ValidCode.ashx")
    {
        // Downloads the image through this browser's cookies, the same session as the form it goes
        // with, and saves it as a temp png. Tesseract reads it as a single line restricted to
        // digits. The trimmed output is returned as it is, even when it is misread.
        var file = Path.GetTempFileName() + ".png";
        await File.WriteAllBytesAsync(file, await Bytes(url));
        var tesseract = Process.Start(new ProcessStartInfo("tesseract", $"{file} stdout --psm 7 -c tessedit_char_whitelist=0123456789")
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var text = await tesseract.StandardOutput.ReadToEndAsync();
        await tesseract.WaitForExitAsync();
        return text.Trim();
    }

    /// <summary>Fills a registration form and posts it, reading a new captcha while the page answers 验证码错误.</summary>
    public async Task<Page> Register(string page, string name, string email, string password = "secret1", string referrer = null)
    {
        // Each try fetches a fresh form and a new captcha. The loop stops on any answer without
        // the captcha error, or after the sixth try (i == 5), whatever that answer says.
        for (var i = 0; ; i++)
        {
            var form = await Get(page, referrer);
            var result = await Post(form, "btnRegist", ("txtDisName", name), ("txtEmail", email), ("txtPwd", password),
                ("txtConfirmPwd", password), ("txtValidCode", await Captcha()));
            if (!result.Has("验证码错误") || i == 5) return result;
        }
    }

    /// <summary>A new signed-in user; returns its id.</summary>
    public async Task<int> SignUp(string name = null)
    {
        // A default name from Db.Unique keeps repeated runs from colliding with earlier users.
        // Registration must answer 302 Found, and the id is then read back by nickname.
        name ??= Db.Unique("u");
        var page = await Register("/Account/Login.aspx", name, name + "@mail.example");
        Assert.Equal(HttpStatusCode.Found, page.Status);
        return Db.Int("SELECT UserID FROM Users WHERE NickName=@p0", name);
    }
}

/// <summary>The site's database.</summary>
public static class Db
{
    private const string Connection = "Server=127.0.0.1;Port=3306;Database=wa;User ID=wa;Password=wa-local-pass;CharSet=utf8mb4";

    /// <summary>
    /// The prefix plus the first 10 hex digits of a new GUID, for example "u" followed by 10
    /// characters.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    public static object Scalar(string sql, params object[] args)
    {
        using var conn = new MySqlConnection(Connection);
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        // Arguments bind by position: args[0] to @p0, args[1] to @p1, and so on, so the SQL must
        // use those names.
        for (var i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
        return cmd.ExecuteScalar();
    }

    public static int Int(string sql, params object[] args) => Convert.ToInt32(Scalar(sql, args));

    public static string Text(string sql, params object[] args) => Convert.ToString(Scalar(sql, args));

    /// <summary>A user that another part of the site made; returns its id.</summary>
    public static int User(string name) =>
        Insert("INSERT INTO Users (NickName, Email, Password, RegisterTime) VALUES (@p0, @p1, 'x', NOW())", name, name + "@mail.example");

    /// <summary>The mail written to the pickup folder for this address.</summary>
    public static string Mail(string address) =>
        Directory.GetFiles("/tmp/wa-mail").Select(File.ReadAllText).LastOrDefault(m => m.Contains(address));

    /// <summary>Runs an INSERT and returns the new id.</summary>
    public static int Insert(string sql, params object[] args) => Int(sql + "; SELECT LAST_INSERT_ID()", args);
}
