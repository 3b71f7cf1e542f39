<%@ Application Language="C#" %>
<%@ Import Namespace="Welririx.Core" %>
<%@ Import Namespace="Welririx.UI.Web" %>
<%@ Import Namespace="Welririx.UI.Web.Storage" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        ServerApplication.Initialize(Server.MapPath("~/"));
        LocalStorage.Storage.ApplicationStart();
    }

    void Application_End(object sender, EventArgs e)
    {
        LocalStorage.Storage.ApplicationEnd();
    }

    void Application_BeginRequest(object sender, EventArgs e)
    {
        LocalStorage.Storage.RequestStart();
    }

    void Application_EndRequest(object sender, EventArgs e)
    {
        LocalStorage.Storage.RequestEnd();
    }

    void Session_Start(object sender, EventArgs e)
    {
        bool signedIn;
        Result result = PageUtils.AttemptAutoLogin(Session, out signedIn);
        if (result.HasFailed)
            ServerApplication.LogEntry("Global.Session_Start", result.Severity, (int)result.Code, result.Description);
    }
</script>
