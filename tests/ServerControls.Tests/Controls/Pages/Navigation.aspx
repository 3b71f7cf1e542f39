<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<html><head><title>Navigation</title></head><body><form id="Form1" runat="server">
<ips:NavigationBar id="NavBar" runat="server"><Items>
<ips:Button id="Tools2" runat="server" ButtonText="Zoom" GroupName="Tools" />
<ips:Button id="Free" runat="server" ButtonText="Free" />
<ips:Button id="Info" runat="server" PredefinedType="Information" />
<ips:Button id="Save" runat="server" PredefinedType="Save" />
<ips:Button id="SaveAgain" runat="server" PredefinedType="Save" ButtonText="Second save" />
<ips:Button id="Cancel" runat="server" PredefinedType="Cancel" />
<ips:Button id="Admin" runat="server" ButtonText="Admin" GroupName="Admin" ViewAccessId="1099" />
<ips:Button id="Tools1" runat="server" ButtonText="Pan" GroupName="tools" />
<ips:Button id="Search" runat="server" PredefinedType="Search" />
<ips:Button id="Next" runat="server" PredefinedType="Next" />
<ips:Button id="Previous" runat="server" PredefinedType="Previous" />
<ips:Button id="Close" runat="server" PredefinedType="Close" />
<ips:Button id="Gap" runat="server" Text="--spacer--" />
</Items></ips:NavigationBar>
</form></body></html>
