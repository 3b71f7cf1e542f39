<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<script runat="server">
    // Sends the image that ImageCache.SaveImage kept in the session under the query's "n".
    protected override void Render(HtmlTextWriter writer)
    {
        ImageCache.SendCachedImage(this);
    }
</script>
<html><body><form runat="server"></form></body></html>
