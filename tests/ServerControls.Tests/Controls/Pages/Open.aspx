<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<script runat="server">
    // Creates an instance of the moniker's applet (InitView with the arguments, as the browser's first rule does)
    // and writes its id.
    protected override void OnLoad(EventArgs e)
    {
        string apid = null;
        Welririx.Core.Result r = Welririx.UI.Web.VisualApplet.CallEventProc(ref apid, Request.QueryString["monk"], "InitView", null, null, this, null,
            Welririx.UI.Web.ProcessMessage.ReadArguments(Request.QueryString["args"]));
        Response.Write(r.HasFailed ? r.ToString() : apid);
        Response.End();
    }
</script>
