<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<script runat="server">
    // The Dashboard control of a user's configuration of the Main dashboard, read from its XML.
    protected void Page_Load(object sender, EventArgs e)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<DASHBOARD name='Main' id='MyMain' title='My dashboard' refresh='5'>" +
                    "<PANEL name='OpenFees' maxrec='1' show='True'><CTRL name='angulargauge' /></PANEL></DASHBOARD>");
        Form.Controls.Add(new Dashboard(new DashboardUserConfig(doc.DocumentElement)) { ID = "DASH" });
    }
</script>
<html><body><form runat="server"></form></body></html>
