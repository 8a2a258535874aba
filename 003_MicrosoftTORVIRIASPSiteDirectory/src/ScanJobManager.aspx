<%@ Page Language="C#" Inherits="Microsoft.TORVIRIA.SPSiteDirectory2010.ScanJobManager" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Scan Job</title></head>
<body>
<form runat="server">
<p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
<p>Web application: <SharePoint:WebApplicationSelector ID="WebAppSelector" runat="server" OnContextChange="WebAppSelector_OnContextChange" /></p>
<p>Status: <asp:Label ID="WebAppStatus" runat="server" /></p>
<p>Schedule: <SharePoint:SchedulePicker ID="JobSchedule" runat="server" /></p>
<p>Owners: <asp:CheckBox ID="UseSiteOwnersGroup" runat="server" Text="Owners group" /> <asp:CheckBox ID="UseManageWebPermission" runat="server" Text="Manage Web permission" /> <asp:CheckBox ID="UseSiteCollectionAdministrators" runat="server" Text="Site collection administrators" /></p>
<p>Excluded site URLs, one per line: <asp:TextBox ID="ExclusionURLs" runat="server" TextMode="MultiLine" /></p>
<p><asp:Button ID="OKButton" runat="server" Text="OK" OnClick="OKButton_OnClick" /> <asp:Button ID="DisableButton" runat="server" Text="Disable" OnClick="DisableButton_OnClick" /></p>
</form>
</body>
</html>
