<%@ Control Language="C#" Inherits="Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDataWebpart.SiteDataWebpartUserControl" %>
<asp:Label ID="lblError" runat="server" />
<asp:Image ID="imgSiteImage" runat="server" />
<asp:Table ID="tblFields" runat="server" />
<asp:HyperLink ID="lnkSeeFullDetails" runat="server"><asp:Literal ID="litClickToSeeMore" runat="server" /></asp:HyperLink>
