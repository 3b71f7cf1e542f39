<%@ Page Language="C#" Inherits="Welririx.UI.Web.ProcessMessage" %>
<script runat="server">
    // A rule as the browser posts it to CBlock.aspx (apid, monk, method, vid, src, data, args), taken from the
    // query: the applet method runs through VisualApplet.CallEventProc and the answer is the commands' script.
    protected override void OnLoad(EventArgs e)
    {
        string vid = Request.QueryString["vid"];
        DataValues = Request.QueryString["data"];
        Welririx.UI.Web.Storage.LocalStorage.Storage.ViewId = vid;
        var form = new HtmlForm();
        form.Attributes["vid"] = vid;
        form.Attributes["fromMenu"] = Request.QueryString["fromMenu"] ?? "false";
        Controls.Add(form);
        form.Controls.Add(Commands);
        var rule = new Welririx.UI.Web.VisualContext(Request.QueryString["src"], this, null, Request.QueryString["apid"], Request.QueryString["monk"], null, null, vid);
        Welririx.Core.Result r = Welririx.UI.Web.VisualApplet.CallEventProc(rule, Request.QueryString["method"], (Welririx.UI.Web.Events.EventDelegate)null, ReadArguments(Request.QueryString["args"]));
        if (r.HasFailed)
            Welririx.UI.Web.VisualApplet.OpenErrorBox(r, this);
    }
</script>
