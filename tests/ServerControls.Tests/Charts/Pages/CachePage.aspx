<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Import Namespace="System.Drawing" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<script runat="server">
    // Keeps a 120 x 80 red image with ImageCache and writes the URL that sends it.
    protected override void Render(HtmlTextWriter writer)
    {
        Bitmap image = new Bitmap(120, 80);
        using (Graphics g = Graphics.FromImage(image))
            g.Clear(Color.Red);
        writer.Write(ImageCache.SaveImage(this, image));
    }
</script>
