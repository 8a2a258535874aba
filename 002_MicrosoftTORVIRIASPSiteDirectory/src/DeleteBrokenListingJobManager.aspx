<%@ Page Language="C#" Inherits="Microsoft.TORVIRIA.SPSiteDirectory2010.DeleteBrokenListingJobManager" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Delete Broken Listings Job</title></head>
<body>
<form runat="server">
<p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
<p>Status: <asp:Label ID="WebAppStatus" runat="server" /></p>
<p>Schedule: <SharePoint:SchedulePicker ID="JobSchedule" runat="server" /></p>
<p>Scans before a listing is deleted: <asp:DropDownList ID="DeleteBrokenListingNumberScans" runat="server"><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem></asp:DropDownList></p>
<p><asp:Button ID="OKButton" runat="server" Text="OK" OnClick="OKButton_OnClick" /> <asp:Button ID="DisableButton" runat="server" Text="Disable" OnClick="DisableButton_OnClick" /></p>
</form>
</body>
</html>
