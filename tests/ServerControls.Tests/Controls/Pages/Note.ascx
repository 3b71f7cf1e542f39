<%@ Control Language="C#" %>
<ips:EditBox id="NOTETEXT" runat="server" Bind="Note.NOTE" />
