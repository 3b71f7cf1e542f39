<%@ Page Language="C#" Inherits="ServerControls.Tests.Help.HelpedPage" %>
<html><head><title>Helped</title></head><body><form id="Form1" runat="server">
<ips:NavigationBar id="NavBar" runat="server"><Items><ips:Button id="CloseButton" runat="server" PredefinedType="Close" /></Items></ips:NavigationBar>
</form></body></html>
