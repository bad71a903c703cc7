/*
 * A SOAP client for the CreateOTACNo and ValidateOTACNo operations, built on
 * SoapHttpClientProtocol. Each call writes its request object as the message body element in the
 * urn:OSTMRPCWSIService namespace. The reply is read into a response whose return element carries
 * an OpResult with a status and an optional error code and description.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// Proxy of ING's OTAC web service (document/literal, bare parameters).
namespace INGService
{
    [WebServiceBinding(Name = "OSTMRPCWSIServiceBinding", Namespace = OSTMRPCWSIService.Namespace)]
    public class OSTMRPCWSIService : SoapHttpClientProtocol
    {
        public const string Namespace = "urn:OSTMRPCWSIService";

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateOTACNoResponse", Namespace = Namespace)]
        public CreateOTACNoResponse CreateOTACNo([XmlElement(Namespace = Namespace)] CreateOTACNo CreateOTACNo)
        {
            // Invoke returns the reply's values in an array; with a single bare return, the
            // response object is its only element.
            return (CreateOTACNoResponse)this.Invoke("CreateOTACNo", new object[] { CreateOTACNo })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ValidateOTACNoResponse", Namespace = Namespace)]
        public ValidateOTACNoResponse ValidateOTACNo([XmlElement(Namespace = Namespace)] ValidateOTACNo ValidateOTACNo)
        {
            return (ValidateOTACNoResponse)this.Invoke("ValidateOTACNo", new object[] { ValidateOTACNo })[0];
        }
    }

    public class CreateOTACNo
    {
        /// <summary>
        /// XmlSerializer writes these public fields as child elements named after them.
        /// </summary>
        public string applicationId;
        public string tradingCustomerId;
        public string referenceNo;
    }

    public class ValidateOTACNo
    {
        public string applicationId;
        public string tradingCustomerId;
        public string referenceNo;
        public string OTACNo;
    }

    public class CreateOTACNoResponse
    {
        /// <summary>
        /// The @ only escapes the C# keyword; the XML element is named return.
        /// </summary>
        public OTACResult @return;
    }

    public class ValidateOTACNoResponse
    {
        public OTACResult @return;
    }

    public class OTACResult
    {
        public OpResult OpResult;
    }

    public class OpResult
    {
        public TextValue Status;
        public ErrorData ErrorData;
    }

    public class ErrorData
    {
        public TextValue Code;
        public TextValue Description;
    }

    public class TextValue
    {
        /// <summary>
        /// XmlText maps the element's text content to Value, so &lt;Status&gt;x&lt;/Status&gt; is
        /// read as Value = "x".
        /// </summary>
        [XmlText]
        public string Value;
    }
}
