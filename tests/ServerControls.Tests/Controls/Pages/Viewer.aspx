<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<html><head><title>Viewer</title></head><body><form id="Form1" runat="server">
<ips:EditBox id="STATUS" runat="server" Bind="Record.STATUS" />
<ips:UserControlContainer id="NOTE" runat="server" Bind="Record.RECORDKEY" AppletMoniker="ServerControls.Tests.Controls.NoteApplet" />
</form></body></html>
