<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><head><title>AutoComplete</title></head><body><form id="Form1" runat="server">
<ips:EditBox id="NAME" runat="server" Bind="Record.Name" />
<ips:EditBox id="STATUS" runat="server" Bind="Record.Status" />
<ips:EditBox id="TYPE" runat="server" Bind="Record.RecordType" />
<ips:EditBox id="OPENED" runat="server" Bind="Record.Name" FormatType="Date" />
</form></body></html>
