namespace Welririx.UI.Web
{
	using System.Web;
	using System.Web.SessionState;
	using System.ComponentModel;
	using System.Xml.Serialization;
    using Welririx.Core.Prefs;
	using Welririx.UI.Web.Controls;


    /// <summary>
    /// Page-level services shared by hosted applets and controls.
    /// </summary>
    public interface IWelririxPage
    {
        /// <summary>
        /// Gets the current RuntimeMode
        /// </summary>

        Welririx.Core.ConfigurationNew.Derived.Welririx8.Welririx8Config.RuntimeModes RunMode { get; }
        /// <summary>
        /// The signed-in user used for access checks on the page.
        /// </summary>
        Welririx.Core.AccessControl.IAccessUser CurrentUser { get; }

        /// <summary>
        /// Same session object the hosting Web Forms page exposes.
        /// </summary>
        HttpSessionState Session { get; }

        System.Web.HttpRequest Request { get; }

        string ImagePath { get; }

        string BasePath { get; }

        /// <summary>
        ///     Gets / Sets whether the user has made changes to this view.
        /// </summary>
        bool IsClean { get;set; }

        /// <summary>
        /// Width of the view area, in pixels.
        /// </summary>
        int ViewWidth { get; set; }

        int ViewHeight { get; set; }

        /// <summary>
        /// Hidden from the designer because the value comes from the browser at run time.
        /// </summary>
        [Browsable(false)]
        int WindowWidth { get; set; }

        [Browsable(false)]
        int WindowHeight { get; set; }

        /// <summary>
        /// Request context for code that has no direct access to the page.
        /// </summary>
        HttpContext GetContext();

        /// <summary>
        /// Commands collected here are sent to the client when the request ends.
        /// </summary>
        CommandContainer Commands { get; }

        /// <summary>
        /// Drops every queued command, including those added during init.
        /// </summary>
        void ClearAllCommands();

        /// <summary>
        /// Raw state posted back from the client.
        /// </summary>
        string ClientData { get; }
        string ViewPage { get; }
        string ParentViewId { get; }
        string SourceViewId { get; }
        /// <summary>
        /// Identifies this view; ParentViewId and SourceViewId point to the views that opened it.
        /// </summary>
        string ViewId { get; set; }
        /// <summary>
        /// Serialized field values carried between requests.
        /// </summary>
        string DataValues { get; set; }
        string BaseApplets { get; }
        /// <summary>
        /// Moniker of the applet that owns the page.
        /// </summary>
        string PrimaryAppletMoniker { get; }

        /// <summary>
        /// Script manager used to register client scripts for the page.
        /// </summary>
        Welririx.UI.Web.Controls.ScriptManager ScriptMgr { get; }

        /// <summary>
        /// This method is used to add commands at the host page level.
        /// </summary>
        Welririx.Core.Result AddCommand(Welririx.UI.Web.Controls.Command cmd);


        /// <summary>
        /// This method is used to add commands from the host page's OnInit of page.
        /// </summary>
        Welririx.Core.Result AddInitCommand(Welririx.UI.Web.Controls.Command cmd);

        /// <summary>
        ///		Add component--moniker pair to global storage
        /// </summary>
        /// <param name="name">
        ///		Moniker name of the federated component, must be unique
        /// </param>
        Welririx.Core.Result RegisterComponentMoniker(string name, string moniker);

        /// <summary>
        /// Given a relative URI, this function will make it absolute. Handles relative URI's with parameters.
        /// </summary>
        /// <param name="path">The relative URI to make absolute. May be relative to either the virtual or physical path. If it has parameters, they require escaping first.</param>
        /// <returns>An absolute URI.</returns>
        string CreateRelativeUri(params string[] path);

        /// <summary>
        /// This method is used to add to the array of Setup Commands during the OnInit of the page.
        /// </summary>
        Welririx.Core.Result AddSetupCommand(Welririx.UI.Web.Controls.Command cmd);
    }
}
