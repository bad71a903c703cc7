<%@ Page Language="C#" Src="RequestING.aspx.cs" Inherits="PaymentGateway_RequestING" %>
<%@ Register TagPrefix="uc1" TagName="DateTimePickerUC" Src="DateTimePickerUC.ascx" %>
<!DOCTYPE html>
<html>
<head>
    <title>ING One-Time Authorisation Code</title>
</head>
<body>
    <form id="frmRequestING" runat="server">
        <p>Amount: <input type="text" id="txtAmount" runat="server" readonly="readonly" /></p>
        <p>Bank: <input type="text" id="txtSelectedBank" runat="server" readonly="readonly" /></p>
        <p>Product: <input type="text" id="txtSelectedProduct" runat="server" readonly="readonly" /></p>
        <p>
            <asp:RadioButton ID="rdLien" runat="server" GroupName="HoldRelease" Text="Lien" />
            <asp:RadioButton ID="rdUnlien" runat="server" GroupName="HoldRelease" Text="Unlien" />
        </p>
        <p><asp:Label ID="lblHoldExpiryDate" runat="server" Text="Hold expiry date:" /> <uc1:DateTimePickerUC ID="DateTimePickerUC1" runat="server" /></p>
        <p><asp:Label ID="lblInfoMsg" runat="server" /></p>
        <div id="divReqOTAC" runat="server">
            <asp:Button ID="btnGenerateOTAC" runat="server" Text="Generate OTAC" OnClick="btnGenerateOTAC_Click" />
        </div>
        <div id="divValidateOTAC" runat="server">
            <p>Reference No: <asp:TextBox ID="txtRefNo" runat="server" ReadOnly="true" /></p>
            <p>OTAC: <asp:TextBox ID="txtOTAC" runat="server" /> <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" /></p>
        </div>
        <div id="divFailedAttempts" runat="server">
            <asp:LinkButton ID="lnkAttempts" runat="server" Text="Request a new OTAC" OnClick="lnkAttempts_Click" />
        </div>
        <p><asp:Label ID="lblMessage" runat="server" ForeColor="Red" /></p>
        <div id="CustArea12" runat="server"></div>
        <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
    </form>
</body>
</html>
