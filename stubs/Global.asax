<%@ Application Language="C#" %>
<script runat="server">
    // The OTAC stand-in answers only requests with its HTTP Basic credentials, and challenges the others.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        string strExpected = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
            System.Configuration.ConfigurationManager.AppSettings["OTAC_USER"] + ":" + System.Configuration.ConfigurationManager.AppSettings["OTAC_PASSWORD"]));
        if (Request.Headers["Authorization"] != strExpected)
        {
            Response.StatusCode = 401;
            Response.AddHeader("WWW-Authenticate", "Basic realm=\"OTAC\"");
            CompleteRequest();
        }
    }
</script>
