<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<%@ Register TagPrefix="hwc" Namespace="Welririx.UI.Web.Controls" Assembly="ServerControls" %>
<!DOCTYPE html>
<html>
<head>
<title>Record</title>
</head>
<body>
<form id="RecordForm" runat="server">
<hwc:NavigationBar id="NavBar" runat="server">
<Items>
<hwc:Button id="CloseButton" runat="server" PredefinedType="Close" />
</Items>
</hwc:NavigationBar>
<hwc:GroupBox id="RecordGroup" runat="server" GroupBoxTitle="Record" style="position: absolute; left: 8px; top: 40px" width="440px" height="130px">
<hwc:EditBox id="NAME" runat="server" Bind="Record.NAME" LabelText="Name" LabelOffset="90px" style="position: absolute; left: 10px; top: 30px" width="200px" height="20px" />
<hwc:EditBox id="STATUS" runat="server" Bind="Record.STATUS" LabelText="Status" LabelOffset="90px" style="position: absolute; left: 10px; top: 60px" width="120px" height="20px" />
<hwc:EditBox id="AMOUNT" runat="server" Bind="Record.AMOUNT" LabelText="Amount" LabelOffset="90px" style="position: absolute; left: 10px; top: 90px" width="120px" height="20px" />
</hwc:GroupBox>
</form>
</body>
</html>
