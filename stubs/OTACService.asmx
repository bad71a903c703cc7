<%@ WebService Language="C#" Class="OTACService" %>
// Stand-in for ING's OTAC web service, which can't be had here: it answers the proxy INGService.OSTMRPCWSIService.
// Global.asax asks for the HTTP Basic credentials of web.config. An OTAC is issued per (tradingCustomerId, referenceNo)
// and "sent by SMS" as a line "tradingCustomerId referenceNo OTAC" appended to App_Data/sms.txt.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using INGService;

[WebService(Namespace = OSTMRPCWSIService.Namespace)]
[SoapDocumentService(Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare, RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
public class OTACService : WebService
{
    private static readonly Dictionary<string, string> dictOTAC = new Dictionary<string, string>();

    [WebMethod]
    [return: XmlElement("CreateOTACNoResponse", Namespace = OSTMRPCWSIService.Namespace)]
    public CreateOTACNoResponse CreateOTACNo([XmlElement(Namespace = OSTMRPCWSIService.Namespace)] CreateOTACNo CreateOTACNo)
    {
        if (string.IsNullOrEmpty(CreateOTACNo.tradingCustomerId) || string.IsNullOrEmpty(CreateOTACNo.referenceNo))
        {
            return new CreateOTACNoResponse { @return = Result("OTAC01", "Unknown trading customer or reference number") };
        }
        byte[] random = new byte[4];
        RandomNumberGenerator.Create().GetBytes(random);
        string strOTAC = (System.BitConverter.ToUInt32(random, 0) % 1000000).ToString("D6");
        lock (dictOTAC)
        {
            dictOTAC[CreateOTACNo.tradingCustomerId + " " + CreateOTACNo.referenceNo] = strOTAC;
            string strSmsFile = Server.MapPath("~/App_Data/sms.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(strSmsFile));
            File.AppendAllText(strSmsFile, CreateOTACNo.tradingCustomerId + " " + CreateOTACNo.referenceNo + " " + strOTAC + "\n");
        }
        return new CreateOTACNoResponse { @return = Result(null, null) };
    }

    [WebMethod]
    [return: XmlElement("ValidateOTACNoResponse", Namespace = OSTMRPCWSIService.Namespace)]
    public ValidateOTACNoResponse ValidateOTACNo([XmlElement(Namespace = OSTMRPCWSIService.Namespace)] ValidateOTACNo ValidateOTACNo)
    {
        string strKey = ValidateOTACNo.tradingCustomerId + " " + ValidateOTACNo.referenceNo;
        string strOTAC;
        lock (dictOTAC)
        {
            if (!dictOTAC.TryGetValue(strKey, out strOTAC))
            {
                return new ValidateOTACNoResponse { @return = Result("OTAC02", "No OTAC was issued for this reference number") };
            }
            if (strOTAC != ValidateOTACNo.OTACNo)
            {
                return new ValidateOTACNoResponse { @return = Result("OTAC03", "The OTAC is not valid") };
            }
            dictOTAC.Remove(strKey);
        }
        return new ValidateOTACNoResponse { @return = Result(null, null) };
    }

    // SUCCESS without an error code, else FAILURE with the error's code and description.
    private static OTACResult Result(string strCode, string strDescription)
    {
        OpResult objOpResult = new OpResult { Status = new TextValue { Value = strCode == null ? "SUCCESS" : "FAILURE" } };
        if (strCode != null)
        {
            objOpResult.ErrorData = new ErrorData { Code = new TextValue { Value = strCode }, Description = new TextValue { Value = strDescription } };
        }
        return new OTACResult { OpResult = objOpResult };
    }
}
