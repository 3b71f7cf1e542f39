using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Writes script that adds module settings commands to the client view.
    /// </summary>
    public class CmdAddModuleSettingsCommands : CmdAddTreeContextMenuCommands
    {
        /// <summary>
        /// Controls and node ids are left empty; only the view id is used when rendering.
        /// </summary>
        public CmdAddModuleSettingsCommands(params MenuCommand[] commands)
            :base(string.Empty, string.Empty, false, commands)
        {
        }

        /// <summary>
        /// The control id, node id and delete flag passed here are ignored and the base gets empty
        /// values instead.
        /// </summary>
        public CmdAddModuleSettingsCommands(string controlId, string nodeId, bool deleteExistingFirst, MenuCommandCollection commands)
            : base(string.Empty, string.Empty, false, commands) { }

        public void AddCommand(string menuText, string ruleId)
        {
            m_Commands.Add(new MenuCommand(menuText, ruleId));
        }
        public void AddCommand(MenuCommand command)
        {
            m_Commands.Add(command);
        }

        public bool HasCommands
        {
            get
            {
                return (m_Commands.Count > 0);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // With no commands nothing is written, so no empty settings menu is added to the view.
            if (m_Commands.Count > 0)
            {
                // The page must implement IWelririxPage, since the current user is needed to build
                // the menu script.
                writer.WriteLine("window.GetView('{0}').addModuleSettings({1});", this.ViewId, m_Commands.ToJs(((IWelririxPage)this.Page).CurrentUser));
            }
        }
    }
}
