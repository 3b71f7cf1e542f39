<%@ Control Language="C#" %>
<ips:Label id="TABLABEL" runat="server" Text="In the tab" />
