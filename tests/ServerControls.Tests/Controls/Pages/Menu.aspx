<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><head><title>Menu</title></head><body><form id="Form1" runat="server">
<ips:Menu id="MENU" runat="server" />
</form></body></html>
