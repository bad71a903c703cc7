/*
 * Integration tests for the OTAC hold and release page. Each test opens the page with a query
 * string and then posts back as a browser would. Open, PostBack and Generate keep the current url
 * and last response html in instance fields. Input, Display, Message and Attribute read controls
 * back out of that html with regular expressions. Expected texts come from web.config through
 * Setting, and sent codes from sms.txt through SentOTAC.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// The OTAC details stand under the session's (empty) UserID and GroupId, shared by all tests: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives RequestING.aspx over HTTP as a browser does, against the site and the OTAC stand-in that start.sh serves.
public class RequestINGTests
{
    /// <summary>
    /// Four levels up from the build output folder: the directory holding src and stubs.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// Redirects are not followed, so tests can assert the 302 status and its Location header.
    /// </summary>
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    private string url;
    private string html;

    /// <summary>
    /// Query("C2001") yields a HOLD request with IsValidHold=false and an empty TransactionRefNo,
    /// which the redirect test fills in by string replacement.
    /// </summary>
    private static string Query(string userId, string holdRelease = "HOLD", string isValidHold = "false") =>
        $"UserID={userId}&BankID=ING&TransactionRefNo=&IsValidHold={isValidHold}&Amount=2500.00&BankName=INGBank&ProductName=FixedDeposit&ExpiryDate=30/06/2027&INGHoldRelease={holdRelease}";

    /// <summary>
    /// First throws when the key is absent, so a renamed setting fails the test at this lookup.
    /// </summary>
    private static string Setting(string key) =>
        XDocument.Load(Path.Combine(Root, "src/web.config")).Descendants("add").First(add => (string)add.Attribute("key") == key).Attribute("value").Value;

    // The OTAC that the stand-in "sent by SMS" for the customer and reference number.
    private static string SentOTAC(string userId, string refNo) =>
        File.ReadLines(Path.Combine(Root, "stubs/App_Data/sms.txt")).Last(line => line.StartsWith(userId + " " + refNo + " ")).Split(' ')[2];

    /// <summary>
    /// The leading space stops name from matching the end of a longer attribute name. A missing
    /// attribute yields an empty string, and HtmlDecode undoes the page's encoding of values.
    /// </summary>
    private static string Attribute(string tag, string name) =>
        WebUtility.HtmlDecode(Regex.Match(tag, $" {name}=\"([^\"]*)\"").Groups[1].Value);

    /// <summary>
    /// The whole first input tag with that id, or an empty string when none exists.
    /// </summary>
    private string Input(string id) => Regex.Match(html, $"<input [^>]*id=\"{id}\"[^>]*>").Value;

    /// <summary>
    /// Matches only when the style attribute directly follows the id.
    /// </summary>
    private string Display(string id) => Regex.Match(html, $"id=\"{id}\" style=\"display:(\\w+);").Groups[1].Value;

    private string Message() => WebUtility.HtmlDecode(Regex.Match(html, "<span id=\"lblMessage\"[^>]*>([^<]*)<").Groups[1].Value);

    private async Task<HttpResponseMessage> Send(HttpRequestMessage request)
    {
        HttpResponseMessage response = await client.SendAsync(request);
        // Every response body, redirects included, becomes the page the helpers inspect next.
        html = await response.Content.ReadAsStringAsync();
        return response;
    }

    private Task<HttpResponseMessage> Open(string query)
    {
        // The url is kept so postbacks return to the same query string, as an ASP.NET form posts
        // to its own address.
        url = "http://127.0.0.1:8080/RequestING.aspx?" + query;
        return Send(new HttpRequestMessage(HttpMethod.Get, url));
    }

    // Posts the form's inputs, the checked radio button and the button clicked, or a link as __EVENTTARGET.
    private Task<HttpResponseMessage> PostBack(string control, string otac = "")
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(html, "<input [^>]*>"))
        {
            string type = Attribute(input.Value, "type");
            // Submit buttons are left out and radio buttons are sent only when checked, as a
            // browser does. Hidden inputs such as the view state go along, which the postback
            // needs.
            if (type != "submit" && (type != "radio" || input.Value.Contains("checked")))
            {
                fields[Attribute(input.Value, "name")] = Attribute(input.Value, "value");
            }
        }
        fields["txtOTAC"] = otac;
        // A link posts back through __EVENTTARGET; a button is identified by its own name=value
        // pair, both set to the control's id here.
        fields[control.StartsWith("lnk") ? "__EVENTTARGET" : control] = control;
        return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(fields) });
    }

    private async Task<string> Generate(string userId)
    {
        await Open(Query(userId));
        await PostBack("btnGenerateOTAC");
        return Attribute(Input("txtRefNo"), "value");
    }

    [Fact]
    public async Task OpeningAHoldShowsItsDetailsAndTheRequestPart()
    {
        await Open(Query("C2001"));
        // Each query field reappears in its text box; the date box's id carries the user control's
        // id as a prefix.
        Assert.Equal("2500.00", Attribute(Input("txtAmount"), "value"));
        Assert.Equal("INGBank", Attribute(Input("txtSelectedBank"), "value"));
        Assert.Equal("FixedDeposit", Attribute(Input("txtSelectedProduct"), "value"));
        Assert.Equal("30/06/2027", Attribute(Input("DateTimePickerUC1_txtDate"), "value"));
        Assert.Contains("checked", Input("rdLien"));
        Assert.DoesNotContain("checked", Input("rdUnlien"));
        Assert.Contains(Setting("PG04"), html);
        Assert.Contains(Setting("PG_OTAC_DISCLAIMER"), html);
        Assert.Equal("block", Display("divReqOTAC"));
        Assert.Equal("none", Display("divValidateOTAC"));
    }

    [Fact]
    public async Task OpeningAValidHoldReleaseShowsTheValidatePart()
    {
        // RELEASE with IsValidHold=true opens straight on validation, failed-attempts area
        // included.
        await Open(Query("C2001", "RELEASE", "true"));
        Assert.Contains("checked", Input("rdUnlien"));
        Assert.Equal("none", Display("divReqOTAC"));
        Assert.Equal("block", Display("divValidateOTAC"));
        Assert.Equal("block", Display("divFailedAttempts"));
    }

    [Fact]
    public async Task BackRedirectsToSendDataPG()
    {
        await Open(Query("C2001"));
        HttpResponseMessage response = await PostBack("btnBack");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("/SendDataPG.aspx", response.Headers.Location.OriginalString);
    }

    [Fact]
    public async Task RequestingANewOTACShowsTheRequestPartAgain()
    {
        // The link posts back through __EVENTTARGET and brings back an enabled generate button.
        await Open(Query("C2001", "HOLD", "true"));
        await PostBack("lnkAttempts");
        Assert.Equal("block", Display("divReqOTAC"));
        Assert.Equal("none", Display("divValidateOTAC"));
        Assert.DoesNotContain("disabled", Input("btnGenerateOTAC"));
    }

    [Fact]
    public async Task GeneratingAnOTACShowsTheValidatePartWithANewReferenceNo()
    {
        string refNo = await Generate("C2002");
        // Two generations for the same customer must give different 12-character references.
        Assert.Equal(12, refNo.Length);
        Assert.NotEqual(refNo, await Generate("C2002"));
        Assert.Equal("none", Display("divReqOTAC"));
        Assert.Equal("block", Display("divValidateOTAC"));
        Assert.Equal("", Message());
    }

    [Fact]
    public async Task GeneratingForNoCustomerShowsTheBankError()
    {
        // An empty UserID gets the bank's error text in lblMessage, and the request part stays
        // visible.
        await Generate("");
        Assert.Equal("Unknown trading customer or reference number", Message());
        Assert.Equal("block", Display("divReqOTAC"));
    }

    [Fact]
    public async Task TheRightOTACRedirectsToProcessSendDataAndIsUsedUp()
    {
        string refNo = await Generate("C2003");
        // SentOTAC takes the last matching sms.txt line and its third field, so a repeated
        // generation still finds the newest code.
        string otac = SentOTAC("C2003", refNo);
        HttpResponseMessage response = await PostBack("btnSubmit", otac);
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        // The redirect repeats the original query with the reference filled in, then adds
        // INGResponse=Y and the OTAC.
        string query = Query("C2003").Replace("TransactionRefNo=", "TransactionRefNo=" + refNo);
        Assert.Equal($"/ProcessSendData.aspx?{query}&INGResponse=Y&OTAC={otac}", response.Headers.Location.OriginalString);

        // The OTAC details went with it: a second submit asks for a new OTAC.
        await Open(Query("C2003", "HOLD", "true"));
        await PostBack("btnSubmit", otac);
        Assert.Equal(Setting("PG01"), Message());
        Assert.Equal("block", Display("divReqOTAC"));
        Assert.Equal("none", Display("divValidateOTAC"));
    }

    [Fact]
    public async Task WrongOTACsAreCountedUntilTheLockOut()
    {
        await Generate("C2004");
        // With the setting at, say, 3, attempts 1 to 3 each report an invalid OTAC with submit
        // still enabled. The 4th shows PG03 and disables both txtOTAC and btnSubmit.
        for (int attempt = 1; attempt <= int.Parse(Setting("OTAC_FAILUREATTEMPTS")); attempt++)
        {
            await PostBack("btnSubmit", "000000x");
            Assert.Equal("The OTAC is not valid", Message());
            Assert.DoesNotContain("disabled", Input("btnSubmit"));
        }
        await PostBack("btnSubmit", "000000x");
        Assert.Equal(Setting("PG03"), Message());
        Assert.Contains("disabled", Input("txtOTAC"));
        Assert.Contains("disabled", Input("btnSubmit"));
    }
}
