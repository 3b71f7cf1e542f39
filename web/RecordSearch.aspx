<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="hwc" Namespace="Welririx.UI.Web.Controls" Assembly="ServerControls" %>
<!DOCTYPE html>
<html>
<head>
<title>Record Search</title>
</head>
<body>
<form id="SearchForm" runat="server">
<hwc:EditBox id="SearchName" runat="server" Bind="Record.NAME" LabelText="Name" LabelOffset="90px" style="position: absolute; left: 10px; top: 10px" width="200px" height="20px" />
<hwc:EditBox id="SearchStatus" runat="server" Bind="Record.STATUS" LabelText="Status" LabelOffset="90px" style="position: absolute; left: 10px; top: 40px" width="120px" height="20px" />
<hwc:SearchRange id="Effective" runat="server" style="position: absolute; left: 10px; top: 70px">
<hwc:EditBox id="EffectiveFrom" runat="server" Bind="RecordType.EFFECTIVEDATE" FormatType="DateAndTime" width="150px" />
<hwc:EditBox id="EffectiveTo" runat="server" Bind="RecordType.EXPIREDATE" FormatType="DateAndTime" width="150px" />
</hwc:SearchRange>
<hwc:Grid id="Results" runat="server" KeyColumn="RECORDKEY" style="position: absolute; left: 10px; top: 100px" width="420px" height="200px">
<Columns>
<hwc:GridColumn ID="RECORDKEY" Bind="RECORDKEY" DisplayName="Key" />
<hwc:GridColumn ID="NAME" Bind="NAME" DisplayName="Name" />
</Columns>
</hwc:Grid>
</form>
</body>
</html>
