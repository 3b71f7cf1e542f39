<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<html><head><title>Asset</title></head><body><form id="Form1" runat="server">
<ips:AssetControl id="acAsset" runat="server" AssetListID="*" LabelText="Asset" LabelOffset="80px" width="400px" height="30px" />
</form></body></html>
