// Stand-ins for the other modules' windows that VisualApplet opens by moniker: Welririx.Login.LoginApplet (session
// lost, DefaultLogOffRule; a sign-in service, not rebuilt), Welririx.CRM.SearchKnowledgeBaseApplet
// (DefaultKnowledgeBaseRule), Welririx.Core.GridRearrangeApplet (GridRearrange; answers GridRearrangeClosed with the grid
// state handed) and Welririx.Admin.ContentManager.ContentManagerApplet (LaunchContentManager).
using Welririx.Core;
using Welririx.Stubs.OtherModules;
using Welririx.UI.Web.Controls;

namespace Welririx.Login
{
    public class LoginApplet : StandInApplet
    {
        public override Result InitView()
        {
            return Open("Sign in", null);
        }
    }
}

namespace Welririx.CRM
{
    public class SearchKnowledgeBaseApplet : StandInApplet
    {
        public override Result InitView()
        {
            return Open("Knowledge base", null);
        }
    }
}

namespace Welririx.Core
{
    public class GridRearrangeApplet : StandInApplet
    {
        public Result InitView(GridState state)
        {
            return Open("Rearrange", new object[] { state }, state.ID);
        }
    }
}

namespace Welririx.Admin.ContentManager
{
    public class ContentManagerApplet : StandInApplet
    {
        public Result InitView(string appletMoniker, string tabCaption, string tabName)
        {
            return Open("Content manager", null, appletMoniker, tabCaption, tabName);
        }
    }
}
