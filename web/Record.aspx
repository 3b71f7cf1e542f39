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
<hwc:Button id="PreviousButton" runat="server" PredefinedType="Previous" ClickRuleId="InfoPreviousButtonClicked" />
<hwc:Button id="NextButton" runat="server" PredefinedType="Next" ClickRuleId="InfoNextButtonClicked" />
</Items>
</hwc:NavigationBar>
<hwc:GroupBox id="RecordGroup" runat="server" GroupBoxTitle="Record" style="position: absolute; left: 8px; top: 40px" width="440px" height="130px">
<hwc:EditBox id="NAME" runat="server" Bind="Record.NAME" LabelText="Name" LabelOffset="90px" style="position: absolute; left: 10px; top: 30px" width="200px" height="20px" />
<hwc:EditBox id="STATUS" runat="server" Bind="Record.STATUS" LabelText="Status" LabelOffset="90px" style="position: absolute; left: 10px; top: 60px" width="120px" height="20px" />
<hwc:EditBox id="AMOUNT" runat="server" Bind="Record.AMOUNT" LabelText="Amount" LabelOffset="90px" style="position: absolute; left: 10px; top: 90px" width="120px" height="20px" />
<hwc:EditBox id="OPENDATE" runat="server" Bind="Record.OPENDATE" LabelText="Opened" FormatType="Date" LabelOffset="90px" style="position: absolute; left: 220px; top: 60px" width="100px" height="20px" />
<hwc:DropDownBox id="RECORDTYPE" runat="server" Bind="Record.RECORDTYPE" LabelText="Type" LabelOffset="50px" style="position: absolute; left: 220px; top: 90px" width="150px" height="20px">
<Items>
<hwc:DropDownItem Text="Permit" Value="1" />
<hwc:DropDownItem Text="Complaint" Value="2" />
</Items>
</hwc:DropDownBox>
</hwc:GroupBox>
<hwc:Label id="DESCRIPTION" runat="server" Bind="Record.DESCRIPTION" style="position: absolute; left: 8px; top: 180px" width="440px" height="20px" />
<hwc:GroupArea id="NotesArea" runat="server" GroupBoxTitle="Notes" style="position: absolute; left: 8px; top: 210px" width="440px" height="200px">
<hwc:Grid id="NotesGrid" runat="server" Bind="Record.RecordNoteCollection" style="position: absolute; left: 10px; top: 30px" width="420px" height="150px">
<Columns>
<hwc:GridColumn ID="NOTE" Bind="NOTE" DisplayName="Note" />
<hwc:GridColumn ID="DISPLAYORDER" Bind="DISPLAYORDER" DisplayName="Order" />
</Columns>
</hwc:Grid>
</hwc:GroupArea>
<hwc:Tree id="RecordTree" runat="server" Text="Records" style="position: absolute; left: 460px; top: 40px" width="200px" height="370px">
<RootNode DisplayText="Records">
<Children>
<hwc:TreeNodeWeb DisplayText="Permits" />
<hwc:TreeNodeWeb DisplayText="Complaints" />
</Children>
</RootNode>
</hwc:Tree>
<hwc:AttachmentsCtl id="ATTACH" runat="server" Bind="Record.Attachments" ViewAccessId="1010" AddAccessId="1010" DeleteAccessId="1010" style="position: absolute; left: 8px; top: 420px"></hwc:AttachmentsCtl>
</form>
</body>
</html>
