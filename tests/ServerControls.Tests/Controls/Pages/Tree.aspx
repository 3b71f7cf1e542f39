<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><head><title>Tree</title></head><body><form id="Form1" runat="server">
<ips:Tree id="TREE" runat="server" Text="Records" HasCheckboxes="true" OnClickRuleId="OnNodeClick" OnNeedsChildrenRuleId="OnNodeChildren" style="position:absolute;left:10px;top:20px" width="200px" height="300px">
<ContextMenu><ips:MenuCommand DisplayText="Refresh" ServerRule="OnRefresh" /></ContextMenu>
<RootNode DisplayText="Records" NodeId="Root">
<ContextMenu><ips:MenuCommand DisplayText="New record" ServerRule="OnNew" ViewAccessId="1002" /><ips:MenuCommand DisplayText="Purge" ServerRule="OnPurge" ViewAccessId="1099" /></ContextMenu>
<Children>
<ips:TreeNodeWeb NodeId="Permits/Open" DisplayText="Open permits" IconUrl="permit.gif" ToolTip="Permits still open" HasCheckBox="true" CheckedState="Checked">
<ContextMenu><ips:MenuCommand DisplayText="Close all" ServerRule="OnCloseAll" ServerRuleParameter="permits" /></ContextMenu>
<Children><ips:TreeNodeWeb NodeId="1" DisplayText="Fence at 12 Oak Street" /></Children>
</ips:TreeNodeWeb>
<ips:TreeNodeWeb NodeId="Complaints" DisplayText="Complaints" MightHaveChildren="true" />
</Children>
</RootNode>
</ips:Tree>
</form></body></html>
