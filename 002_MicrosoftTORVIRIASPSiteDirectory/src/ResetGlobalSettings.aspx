<%@ Page Language="C#" Inherits="Microsoft.TORVIRIA.SPSiteDirectory2010.ResetGlobalSettings" %>
<html>
<head><title>Reset Global Settings</title></head>
<body>
<form runat="server">
<p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
<p>Resetting removes the farm-wide Site Directory settings.</p>
<p><asp:Button ID="OKButton" runat="server" Text="OK" OnClick="OKButton_OnClick" /></p>
</form>
</body>
</html>
