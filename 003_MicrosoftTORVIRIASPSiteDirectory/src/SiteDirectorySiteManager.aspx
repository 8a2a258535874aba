<%@ Page Language="C#" Inherits="Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDirectorySiteManager" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Site Directory Manager</title></head>
<body>
<form runat="server">
<p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
<p>Status: <asp:Label ID="SiteDirectoryStatusLabel" runat="server" /></p>
<p>Web application: <SharePoint:WebApplicationSelector ID="WebAppSelector" runat="server" OnContextChange="WebAppSelector_OnContextChange" /> <asp:Label ID="SiteDirectoryWebAppLabel" runat="server" /></p>
<p>Site collection: <asp:DropDownList ID="SiteDirectorySiteCollection" runat="server" /></p>
<p><asp:Button ID="OKButton" runat="server" Text="OK" OnClick="OKButton_OnClick" /> <asp:Button ID="DisableButton" runat="server" Text="Disable" OnClick="DisableButton_OnClick" /></p>
</form>
</body>
</html>
