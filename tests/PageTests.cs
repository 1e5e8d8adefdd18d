// Drives the page over HTTP as its users do; the app and the stand-in of the service must be up (./start.sh dotnet test tests).
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// The tests run against the live page and share the src/Web.config file; one test rewrites that
/// file and restores it, and xUnit runs a class's tests one at a time, so the others never see the
/// altered file.
/// </summary>
public class PageTests
{
    const string PageUrl = "http://127.0.0.1:8088/Default.aspx";
    static readonly HttpClient Client = new HttpClient();

    [Fact]
    public async Task OpeningThePageShowsTheAppNameAndOneTextboxPerColumn()
    {
        var page = await Client.GetStringAsync(PageUrl);

        // The app name is the value attribute of the first add element, so reordering that file's
        // entries changes what this test expects; the path climbs four folders up from the test
        // build output.
        var appName = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config"))
            .Descendants("add").First().Attribute("value")!.Value;
        Assert.Contains($"<span id=\"lblAppName\">{appName}</span>", page);
        var textboxes = Regex.Matches(page, "<input type=\"text\" name=\"([^\"]*)\"").Select(m => m.Groups[1].Value);
        // Equal compares the sequences in order, so both the count and the order of the text boxes
        // must match.
        Assert.Equal(new[] { "Age", "Hours per week", "Occupation" }, textboxes);
    }

    [Fact]
    public async Task WhenTheColumnsCantBeReadThePageShowsWhyInPlaceOfTheFields()
    {
        var config = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config");
        var original = File.ReadAllText(config);
        try
        {
            // The app reloads a changed Web.config; the stand-in answers 404 for this metadata URL.
            File.WriteAllText(config, original.Replace("/workspaces/", "/workspace/"));
            const string reason = "<div id=\"divResult\">Failed to connect to REST API endpoint: ";
            var page = await PageOnceItShows(reason);

            Assert.Contains(reason, page);
            Assert.DoesNotContain("<input type=\"text\"", page);
        }
        finally
        {
            File.WriteAllText(config, original);
            // Waiting for the fields to return keeps the later tests from reading the page before
            // the restored settings are reloaded.
            await PageOnceItShows("<input type=\"text\"");
        }
    }

    [Fact]
    public async Task SubmittingShowsTheScoreComputedFromTheValues()
    {
        var result = await Submit("39", "40.5", "Clerk");

        Assert.StartsWith("Result: {\"Id\":\"score00001\",", result);
        Assert.Contains("\"FeatureVector\":{\"Age\":\"39\",\"Hours per week\":\"40.5\",\"Occupation\":\"Clerk\"}", result);
        // The expected 79.5 equals 39 + 40.5.
        Assert.Contains("\"Score\":79.5", result);
    }

    [Fact]
    public async Task ARefusedRequestShowsTheStatusHeadersAndErrorBody()
    {
        var result = await Submit("", "40.5", "Clerk");

        Assert.StartsWith("The request failed with status code: BadRequest", result);
        // Only the header's presence is checked, because its value changes on each request.
        Assert.Contains("Date: ", result);
        Assert.EndsWith("{\"error\":{\"code\":\"BadRequest\",\"message\":\"Column Age must be a number\"}}", result);
    }

    // Reads the page each second, for up to 30 s, until it holds the text; gives the last page read.
    static async Task<string> PageOnceItShows(string text)
    {
        var page = "";
        // An empty page never holds the text, so the first read always happens unless the text is
        // empty, which returns "" at once; after 30 reads the last page is returned either way,
        // and the caller's assertion then fails.
        for (var tries = 0; tries < 30 && !page.Contains(text); tries++)
        {
            await Task.Delay(1000);
            page = await Client.GetStringAsync(PageUrl);
        }
        return page;
    }

    // Posts the page's form back, with its hidden fields, and returns the text of divResult.
    static async Task<string> Submit(string age, string hoursPerWeek, string occupation)
    {
        var page = await Client.GetStringAsync(PageUrl);
        // A missing field yields an empty string, and the pattern only matches when id comes
        // before value.
        string Hidden(string name) => Regex.Match(page, $"id=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value;
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__VIEWSTATE"] = Hidden("__VIEWSTATE"),
            ["__EVENTVALIDATION"] = Hidden("__EVENTVALIDATION"),
            ["Age"] = age,
            ["Hours per week"] = hoursPerWeek,
            ["Occupation"] = occupation,
            ["btnSubmit"] = "Submit",
        });
        var reply = await (await Client.PostAsync(PageUrl, form)).Content.ReadAsStringAsync();
        // The lazy match with Singleline stops at the first closing div even across lines, and
        // HtmlDecode turns encoded quotes back into the raw JSON the tests compare.
        return WebUtility.HtmlDecode(Regex.Match(reply, "<div id=\"divResult\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value);
    }
}
