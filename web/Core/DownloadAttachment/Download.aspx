<%@ Page Language="C#" EnableViewState="false" EnableSessionState="ReadOnly" %>
<script runat="server">
    // Sends the bytes that CmdDownloadAttachment left in the session under sessionKey, with their content type and
    // file name; showOpenDialog=True asks the browser to save them rather than show them.
    void Page_Load(object sender, EventArgs e)
    {
        byte[] data = Session[Request.QueryString["sessionKey"] ?? ""] as byte[];
        if (data == null)
        {
            Response.StatusCode = 404;
            Response.End();
            return;
        }
        string fileName = Request.QueryString["fileName"] ?? "";
        bool save = string.Equals(Request.QueryString["showOpenDialog"], "True", StringComparison.OrdinalIgnoreCase);
        Response.Clear();
        Response.ContentType = string.IsNullOrEmpty(Request.QueryString["contentType"]) ? "application/octet-stream" : Request.QueryString["contentType"];
        Response.AddHeader("Content-Disposition", (save ? "attachment" : "inline") + "; filename=\"" + fileName.Replace("\"", "") + "\"");
        Response.BinaryWrite(data);
        Response.End();
    }
</script>
