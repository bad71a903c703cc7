<%@ Control Language="C#" Inherits="DateTimePickerUC" %>
<asp:TextBox ID="txtDate" runat="server" />
