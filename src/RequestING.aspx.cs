/*
 * Runs a two-step code check against a remote web service before a payment is passed on. The user
 * first asks the service to create an OTAC for a new reference number, then submits that OTAC to
 * be validated. Page_Load reads the transaction and bank details from the query string and uses
 * IsValidHold to pick which panel is shown. GenerateOTAC and ValidateOTAC each build objINGService
 * when they need it, point it at the bank's URL from GetBankURL and set it up through
 * SetCredentials. A stored record per session user and group holds the reference number and
 * failure count between postbacks, and a successful validation redirects to ProcessSendData.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FT;
using FT.PaymentGateway;
using FT.GenericBL;
using FT.PG.SendRequest;
using System.Net;
using System.Web.Services;
using System.Net.Security;

public class PaymentGateway_RequestING : BasePage, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlInputText txtSelectedProduct;
    protected HtmlInputText txtSelectedBank;
    protected RadioButton rdLien;
    protected RadioButton rdUnlien;
    protected Label lblHoldExpiryDate;
    protected DateTimePickerUC DateTimePickerUC1;
    protected HtmlInputText txtAmount;
    protected Button btnGenerateOTAC;
    protected Button btnBack;
    protected HtmlGenericControl CustArea12;
    protected HtmlGenericControl divReqOTAC;
    protected TextBox txtOTAC;
    protected TextBox txtRefNo;
    protected Button btnSubmit;
    protected HtmlGenericControl divValidateOTAC;
    protected Label lblMessage;
    protected Label lblInfoMsg;
    protected LinkButton lnkAttempts;
    protected HtmlGenericControl divFailedAttempts;
    protected HtmlForm frmRequestING;

    /// <summary>
    /// These four values are read from the query string on every request, first load and postback
    /// alike, so the click handlers can rely on them.
    /// </summary>
    private string strClientId = string.Empty;
    private string strReferenceNo = string.Empty;
    private string strBankId = string.Empty;
    private string strValidHold = string.Empty;
    /// <summary>
    /// The page object is rebuilt for each request, so this is null when each handler starts and is
    /// created again every time.
    /// </summary>
    INGService.OSTMRPCWSIService objINGService;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString != null)
        {
            // TransactionRefNo and UserID must be present, because Trim is called on them with no
            // null check.
            this.strReferenceNo = Request.QueryString["TransactionRefNo"].Trim();
            this.strClientId = Request.QueryString["UserID"].Trim();
            this.strBankId = Request.QueryString["BankID"];
            this.strValidHold = Request.QueryString["IsValidHold"];

            // The form fields are filled only on the first load; on postback the controls keep
            // their posted values.
            if (!this.Page.IsPostBack)
            {
                HtmlGenericControl custarea = null;
                this.txtAmount.Value = Request.QueryString["Amount"];
                this.txtSelectedBank.Value = Request.QueryString["BankName"];
                this.txtSelectedProduct.Value = Request.QueryString["ProductName"];
                this.DateTimePickerUC1.Text = Request.QueryString["ExpiryDate"];
                // The match ignores case, so "hold" and "HOLD" both select rdLien and any other
                // value selects rdUnlien; a missing parameter throws on ToUpper.
                if (Request.QueryString["INGHoldRelease"].ToUpper() == "HOLD")
                {
                    this.rdLien.Checked = true;
                }
                else
                {
                    this.rdUnlien.Checked = true;
                }
                this.txtRefNo.Text = this.strReferenceNo;
                this.lblInfoMsg.Text = MsgManager.GetMsgCodeValue("PG04");

                if (this.FindControl("CustArea12") != null)
                {
                    // The configured disclaimer is assigned as InnerHtml, so it is rendered as
                    // markup, not as encoded text.
                    string strCustContent = PGConfigManager.PG_OTAC_DISCLAIMER;
                    custarea = (HtmlGenericControl)this.FindControl("CustArea12");                    
                    custarea.InnerHtml = strCustContent;
                
                }

                
            }

            // A missing parameter is null, not string.Empty, and Convert.ToBoolean turns null into
            // false; "True" or "false" parse in any case, and any other text throws
            // FormatException.
            bool isValidHold = strValidHold != string.Empty ? Convert.ToBoolean(strValidHold) : false;
            // This runs on postbacks too, before the click handlers, which may then change the
            // panel visibility again.
            if (isValidHold)
            {
                this.divReqOTAC.Style.Add("display", "none");
                this.divValidateOTAC.Style.Add("display", "block");
                this.divFailedAttempts.Style.Add("display", "block");
            }
            else
            {
                this.divReqOTAC.Style.Add("display", "block");
                this.divValidateOTAC.Style.Add("display", "none");
                this.divFailedAttempts.Style.Add("display", "none");
            }
        }
    }

    protected void btnGenerateOTAC_Click(object sender, EventArgs e)
    {
        GenerateOTAC();
    }

    /// <summary>
    /// Asks the service for a new OTAC under a new reference number, and on success replaces the
    /// stored record so that validation starts with zero failures.
    /// </summary>
    private void GenerateOTAC()
    {
        try
        {
            // A new OTAC is about to be issued, so any code typed earlier is cleared.
            txtOTAC.Text = string.Empty;

            if (this.objINGService == null)
            {
                this.objINGService = new INGService.OSTMRPCWSIService();
                if (Request.QueryString != null)
                {
                    this.objINGService.Url = GetBankURL(strBankId);
                }
                // SetCredentials sets Url again to the same value and then attaches the bank's
                // login and the optional proxy.
                SetCredentials(this.objINGService.Url, strBankId);
            }

            // Each generation uses a new reference number, which replaces the one from the query
            // string; if the stored procedure fails, GetTransactionRefNo redirects to Error.aspx.
            strReferenceNo = GetTransactionRefNo();
            INGService.CreateOTACNo objCreateOTAC = new INGService.CreateOTACNo();
            // The application identifier is a fixed literal, and the same one is sent again in
            // ValidateOTAC.
            objCreateOTAC.applicationId = "OBP";
            objCreateOTAC.tradingCustomerId = strClientId;
            objCreateOTAC.referenceNo = strReferenceNo;

            LogWriter.WriteLog("RequestING.aspx", "GenerateOTAC", "ApplicantId-" + objCreateOTAC.applicationId + " - Reference No-" + objCreateOTAC.referenceNo + " - TradingCustomerId-" + objCreateOTAC.tradingCustomerId, "PG");
            INGService.CreateOTACNoResponse objCreateOTACResponse = objINGService.CreateOTACNo(objCreateOTAC);

            if (objCreateOTACResponse != null)
            {
                // The status is trimmed and upper-cased before the compare; the nested @return,
                // OpResult and Status objects are read with no null check, so a missing part ends
                // in the catch block.
                if (objCreateOTACResponse.@return.OpResult.Status.Value.ToUpper().Trim() == "SUCCESS")
                {
                    LogWriter.WriteLog("RequestING.aspx", "GenerateOTAC", "ING GenerateOTAC Response - Status:" + objCreateOTACResponse.@return.OpResult.Status.Value, "PG");

                    // The && means the new record is written only if the delete returned true. If
                    // either call fails, the panels stay as they are and no message is shown.
                    if (DeleteOTACDetails() && AddUpdateOTACDetails(0, strReferenceNo))
                    {
                        this.lblMessage.Text = "";
                        this.divReqOTAC.Style.Add("display", "none");
                        this.divValidateOTAC.Style.Add("display", "block");
                        this.divFailedAttempts.Style.Add("display", "block");
                        this.txtRefNo.Text = strReferenceNo;
                    }
                }
                else
                {
                    this.lblMessage.Text = objCreateOTACResponse.@return.OpResult.ErrorData.Description.Value;
                    LogWriter.WriteLog("RequestING.aspx", "GenerateOTAC", "ING GenerateOTAC Response - Status:" + objCreateOTACResponse.@return.OpResult.Status.Value + " - ErrorCode:" + objCreateOTACResponse.@return.OpResult.ErrorData.Code.Value + " - ErrorData:" + objCreateOTACResponse.@return.OpResult.ErrorData.Description.Value, "PG");
                    // On a service error the reference number is cleared, so the user has to
                    // generate again.
                    this.txtRefNo.Text = string.Empty;
                }
            }
            else
            {
                LogWriter.WriteLog("RequestING.aspx", "GenerateOTAC", "ING GenerateOTAC Response - Response object null", "PG");
                this.lblMessage.Text = "Invalid response"; 
            }

        }
        catch (Exception ex)
        {
            this.lblMessage.Text = "Error occured while generating OTAC";
            ErrorLog.WriteLog("RequestING.aspx.cs", "GenerateOTAC", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        ValidateOTAC();
    }

    /// <summary>
    /// Checks the typed OTAC against the service, using the reference number stored at generation
    /// time. It counts failures and locks the input once the configured limit is passed.
    /// </summary>
    private void ValidateOTAC()
    {
        try
        {
            int nFailureAttempts = 0;
            AllBankResponse objResponse = new AllBankResponse();
            // The record is looked up by the session's UserID and GroupId, not by the UserID in
            // the query string.
            DataTable dt = objResponse.GetOTACDetails(Convert.ToString(Session["UserID"]), Convert.ToString(Session["GroupId"]));
            int nIsValidHold = 0;
            string strTxnRefNo = string.Empty;
            if (dt.Rows.Count > 0)
            {
                // Convert.ToString of DBNull gives an empty string, so a null column reads as 0;
                // for example a null IsValidHold counts the same as a stored 0.
                nIsValidHold = Convert.ToString(dt.Rows[0]["IsValidHold"]) != string.Empty ? Convert.ToInt32(dt.Rows[0]["IsValidHold"]) : 0;
                nFailureAttempts = Convert.ToString(dt.Rows[0]["nFailureAttempts"]) != string.Empty ? Convert.ToInt32(dt.Rows[0]["nFailureAttempts"]) : 0;
                strTxnRefNo = Convert.ToString(dt.Rows[0]["sTxnRefNo"]);
            }
            // The stored reference number overrides whatever is in the text box, and it is the one
            // sent to the service.
            this.txtRefNo.Text = strTxnRefNo;
            // With no stored row, or IsValidHold 0, no OTAC is pending, so the user is sent back
            // to the request panel with message PG01.
            if (nIsValidHold == 0)
            {
                this.lblMessage.Text = MsgManager.GetMsgCodeValue("PG01");
                this.divReqOTAC.Style.Add("display", "block");
                this.divValidateOTAC.Style.Add("display", "none");
                this.divFailedAttempts.Style.Add("display", "none");
                EnableDisableFields(true);
            }
            else
            {
                this.lblMessage.Text = "";
                // The generate button is disabled while a pending OTAC is being validated.
                EnableDisableFields(false);

                if (this.objINGService == null)
                {
                    this.objINGService = new INGService.OSTMRPCWSIService();
                    if (Request.QueryString != null)
                    {
                        this.objINGService.Url = GetBankURL(strBankId);
                    }
                    SetCredentials(this.objINGService.Url, strBankId);
                }
                INGService.ValidateOTACNo objValidateOTAC = new INGService.ValidateOTACNo();

                objValidateOTAC.applicationId = "OBP";
                objValidateOTAC.tradingCustomerId = strClientId;
                objValidateOTAC.referenceNo = this.txtRefNo.Text.Trim();
                objValidateOTAC.OTACNo = this.txtOTAC.Text.Trim();
                // The query string forwarded to ProcessSendData.aspx is built from the current
                // request's own parameters.
                string strQryString = Convert.ToString(Request.QueryString);
                strQryString = strQryString.Replace("&TransactionRefNo=", "&TransactionRefNo=" + this.txtRefNo.Text.Trim());

                LogWriter.WriteLog("RequestING.aspx", "ValidateOTAC", "ApplicantId-" + objValidateOTAC.applicationId + " - Reference No-" + objValidateOTAC.referenceNo + " - TradingCustomerId-" + objValidateOTAC.tradingCustomerId, "PG");
                INGService.ValidateOTACNoResponse objValidateOTACResponse;
                objValidateOTACResponse = this.objINGService.ValidateOTACNo(objValidateOTAC);

                if (objValidateOTACResponse != null)
                {
                    if (objValidateOTACResponse.@return.OpResult.Status.Value.ToUpper().Trim() == "SUCCESS")
                    {
                        // Removing the record before the redirect means a later visit finds no row
                        // and must generate a new OTAC.
                        DeleteOTACDetails();

                        LogWriter.WriteLog("RequestING.aspx", "ValidateOTAC", "ING Validate Response - Status:" + objValidateOTACResponse.@return.OpResult.Status.Value, "PG");
                        Response.Redirect("ProcessSendData.aspx?" + strQryString + "&INGResponse=Y&OTAC=" + this.txtOTAC.Text.Trim());
                    }
                    else
                    {
                        // The stored count goes up by one for each rejected code; for example a
                        // stored 2 is saved as 3 under the same reference number.
                        nFailureAttempts = nFailureAttempts + 1;
                        AddUpdateOTACDetails(nFailureAttempts, objValidateOTAC.referenceNo);
                        this.lblMessage.Text = objValidateOTACResponse.@return.OpResult.ErrorData.Description.Value;

                        LogWriter.WriteLog("RequestING.aspx", "ValidateOTAC", "ING Validate Response - Status:" + objValidateOTACResponse.@return.OpResult.Status.Value + " - ErrorData:" + objValidateOTACResponse.@return.OpResult.ErrorData.Description.Value + " - ErrorCode:" + objValidateOTACResponse.@return.OpResult.ErrorData.Code.Value, "PG");
                    }
                }
                else
                {
                    this.lblMessage.Text = "Invalid response";
                }

                // This check also runs when the response was null, and then it uses the count
                // unchanged. The test is strictly greater, so with a limit of 3 it is the fourth
                // failure (count 4) that locks the form.
                if (nFailureAttempts > PGConfigManager.OTAC_FAILUREATTEMPTS)
                {
                    this.divFailedAttempts.Style.Add("display", "block");
                    this.divReqOTAC.Style.Add("display", "none");
                    this.divValidateOTAC.Style.Add("display", "block");
                    this.lblMessage.Text = MsgManager.GetMsgCodeValue("PG03");
                    // Only lnkAttempts_Click restores the request panel after a lockout.
                    this.txtOTAC.Enabled = false;
                    this.btnSubmit.Enabled = false;
                }
                else
                {
                    this.divReqOTAC.Style.Add("display", "none");
                    this.divValidateOTAC.Style.Add("display", "block");
                    this.divFailedAttempts.Style.Add("display", "block");
                    this.txtOTAC.Enabled = true;
                    this.btnSubmit.Enabled = true;
                }
            }            
        }
        catch (Exception ex)
        {
            this.lblMessage.Text = "Error occured while validating OTAC";

            ErrorLog.WriteLog("RequestING.aspx.cs", "ValidateOTAC", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Returns sBankURL from the first row of the first table. An unknown bank id leaves Rows[0]
    /// missing, which throws, and both callers report that from their catch blocks.
    /// </summary>
    private string GetBankURL(string strBankId)
    {
        int retStatus = 0;
        string strRetMsg = "";
        GenericDBManipulation.DataFetcher objDF = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
        String strRes = "";
        string strSQL = "";

        // A null id becomes an empty string, and single quotes are doubled so the id stays one
        // quoted SQL literal.
        strSQL = "EXEC stp_GetActiveBankDetails '" + (strBankId ?? string.Empty).Replace("'", "''") + "'";
        DataSet dsRes = objDF.ExecuteDataSet(strSQL, ref retStatus, ref strRetMsg);
        // The DataSet is disconnected, so it can still be read after the connection is closed.
        objDF.CloseConnection();

        strRes = dsRes.Tables[0].Rows[0]["sBankURL"].ToString();
        return strRes;

    }

    /// <summary>
    /// Sets up objINGService with the bank's stored login and, when configured, an authenticating
    /// proxy. Nothing is attached when the bank has no credential row.
    /// </summary>
    private void SetCredentials(string strURL, string strBankId)
    {
        this.objINGService.Url = strURL;
        DataTable dt = BankRequest.GetBankCredentials(strBankId);
        if (dt != null && dt.Rows.Count > 0)
        {
            // The password is stored encrypted and is decrypted here just before use.
            string pwd = FT.iNetNet.CommonMethods.Decrypting(Convert.ToString(dt.Rows[0]["sPassword"]));
            System.Net.NetworkCredential myNetworkCredential =
            new System.Net.NetworkCredential(Convert.ToString(dt.Rows[0]["sUserName"]), pwd);
            System.Uri ServiceURI = new System.Uri(objINGService.Url);
            // NetworkCredential.GetCredential returns the same credential whatever URI and scheme
            // are passed, so this user name and password answer any challenge from the service.
            ICredentials credentialCache = myNetworkCredential.GetCredential(ServiceURI, "Basic");
            this.objINGService.Credentials = credentialCache;
            // The callback on ServicePointManager is process-wide and affects every HTTPS
            // connection in the application. Removing it before adding it keeps only one
            // registration however often this method runs.
            System.Net.ServicePointManager.ServerCertificateValidationCallback -= new System.Net.Security.RemoteCertificateValidationCallback(customCertificateValidation);
            System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(customCertificateValidation);
            // A proxy is used only when an IP is configured, and the configured port must parse as
            // an int.
            if (!String.IsNullOrEmpty(PGConfigManager.PG_PROXY_IP.Trim()))
            {
                WebProxy proxyObject = new WebProxy(PGConfigManager.PG_PROXY_IP, Convert.ToInt32(PGConfigManager.PG_PROXY_PORT));
                NetworkCredential networkCredential = new NetworkCredential(PGConfigManager.PG_PROXY_USERNAME, PGConfigManager.PG_PROXY_PWD);
                LogWriter.WriteLog("RequestING.cs", "SetCredentials", "Proxy IP:" + PGConfigManager.PG_PROXY_IP + "Proxy UserName:" + PGConfigManager.PG_PROXY_USERNAME);
                System.Uri uri = new System.Uri(objINGService.Url);
                CredentialCache proxyCredentialCache = new CredentialCache();
                // The same proxy login is stored under the proxy's own address with the Basic
                // scheme.
                proxyCredentialCache.Add(proxyObject.Address, "Basic", networkCredential);
                proxyCredentialCache.Add(uri, "Basic", networkCredential); // Mono asks for a proxy's credentials under the service's URL
                proxyObject.Credentials = proxyCredentialCache;
                objINGService.Proxy = proxyObject;
            }
        }
    }

    protected void btnBack_Click(object sender, EventArgs e)
    {
        if (Session["PGQueryStringParams"] != null)
        {
            // Passing false does not end the request, so the rest of the page lifecycle still runs
            // after the redirect is set.
            Response.Redirect("SendDataPG.aspx?" + Convert.ToString(Session["PGQueryStringParams"]), false);
        }
        else
        {
            Response.Redirect("SendDataPG.aspx", false); 
        }
    }

    /// <summary>
    /// Only the generate button is toggled; the OTAC box and submit button are handled separately
    /// in ValidateOTAC.
    /// </summary>
    private void EnableDisableFields(bool isEnabled)
    {
        this.btnGenerateOTAC.Enabled = isEnabled;
    }

    /// <summary>
    /// Gets a 12-character unique id from the stored procedure. It returns an empty string only on
    /// the failure path, after LogError has started a redirect to Error.aspx.
    /// </summary>
    private string GetTransactionRefNo()
    {
        int length = 12;
        String sSQL = String.Empty;
        String RefNo = String.Empty;
        int retStatus = 0;
        String strRetMsg = "";

        GenericDBManipulation.DataFetcher objDF = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
        sSQL = "Exec stp_GetUniqueID " + length;

        object objRefNo = objDF.ExecuteScalar(sSQL, ref retStatus, ref strRetMsg);
        objDF.CloseConnection();

        if (retStatus != 0)
        {
            LogError(objDF, "RequestING.aspx", "GetTransactionRefNo", strRetMsg, "Error.aspx");
        }
        else
        {
            RefNo = Convert.ToString(objRefNo);
        }

        return RefNo;

    }

    public void LogError(GenericDBManipulation.DataFetcher df, string strPageName, string strMethodName, string strErrMsg, string strRedirectUrl)
    {
        // Callers may have closed this connection already, as GetTransactionRefNo does, so this is
        // a second close.
        df.CloseConnection();
        LogWriter.WriteLog(strPageName, strMethodName, strErrMsg, "PG");
        Response.Redirect(strRedirectUrl);
    }

    /// <summary>
    /// Writes the session user's pending OTAC record with the given failure count and reference
    /// number. It returns false, after logging, if the call throws.
    /// </summary>
    private bool AddUpdateOTACDetails(int nFailureAttempts, string strTxnRefNo)
    {
        bool retVal = false;
        AllBankResponse objResponse = new AllBankResponse();

        try
        {
            retVal = objResponse.AddUpdateOTACDetails(Convert.ToString(Session["UserID"]), Convert.ToString(Session["GroupId"]), nFailureAttempts, strTxnRefNo);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("RequestING.aspx", "AddUpdateOTACDetails", ex.ToString(), "PG");
        }

        return retVal;
    }

    /// <summary>
    /// Removes the session user's pending OTAC record, returning false if the call throws;
    /// GenerateOTAC needs true from this before it writes a new record.
    /// </summary>
    private bool DeleteOTACDetails()
    {
        bool retVal = false;
        AllBankResponse objResponse = new AllBankResponse();

        try
        {
            retVal = objResponse.DeleteOTACDetails(Convert.ToString(Session["UserID"]), Convert.ToString(Session["GroupId"]));
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("RequestING.aspx", "DelteOTACDetails", ex.ToString(), "PG");
        }

        return retVal;
    }

    /// <summary>
    /// Returns to the request panel so the user can generate a new OTAC, for example after a
    /// lockout; the stored failure count stays until the next generation deletes it.
    /// </summary>
    protected void lnkAttempts_Click(object sender, EventArgs e)
    {
        lblMessage.Text = string.Empty;
        divReqOTAC.Style.Add("display", "block");
        divValidateOTAC.Style.Add("display", "none");
        divFailedAttempts.Style.Add("display", "none");
        EnableDisableFields(true);
    }

    /// <summary>
    /// Accepts a server certificate only when there are no SSL policy errors at all, such as a name
    /// mismatch or an untrusted chain.
    /// </summary>
    private static bool customCertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors error)
    {
        return error == SslPolicyErrors.None;
    }
}
