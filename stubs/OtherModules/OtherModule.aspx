<%-- Stand-in: the one window page of the other modules' applets (stubs/OtherModules), titled with what the applet was
     handed: the rows a lookup offers to pick from (the page posts Pick with the grid's state, or Answer). --%>
<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="hwc" Namespace="Welririx.UI.Web.Controls" Assembly="ServerControls" %>
<!DOCTYPE html>
<html>
<body>
<form id="OtherModuleForm" runat="server">
<hwc:Grid id="Found" runat="server" />
</form>
</body>
</html>
