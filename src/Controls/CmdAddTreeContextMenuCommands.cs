/*
 * Writes script that attaches context-menu items to one tree node, and can first remove the items
 * the node already has. Commands are gathered in the constructor or through AddCommand. Render
 * turns them into a JSON array holding a single object with the node id and the menu. Both Render
 * overloads write the same statements, and both need Page to implement IWelririxPage, because the
 * menu is built for that page's CurrentUser.
 */
using System.Web.UI;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
    public class CmdAddTreeContextMenuCommands : CmdTreeCommand
    {
        string m_ControlId;
        string m_NodeId;

        protected MenuCommandCollection m_Commands;
        /// <summary>
        /// When true, Render writes a removeAllContextMenuItems call before the add, so the new
        /// items replace the node's existing ones instead of being added to them.
        /// </summary>
        private bool m_DeleteFirst;

        /// <summary>
        /// Copies each given command into a new collection. With no commands passed, the collection
        /// is empty and Render sends an empty array.
        /// </summary>
        public CmdAddTreeContextMenuCommands(string controlId, string nodeId, bool deleteExistingFirst , 
                                                params MenuCommand[] commands) : base(controlId)
        {
            m_ControlId = controlId;
            m_NodeId = nodeId;
            m_DeleteFirst = deleteExistingFirst;
            m_Commands = new MenuCommandCollection();
            foreach (MenuCommand menu in commands)
            {
                m_Commands.Add(menu);
            }
        }

        /// <summary>
        /// Stores the collection passed in rather than building a new one, so later AddCommand
        /// calls add to that collection.
        /// </summary>
        public CmdAddTreeContextMenuCommands(string controlId, string nodeId, bool deleteExistingFirst, 
                                                MenuCommandCollection commands) : base(controlId)
        {
            m_ControlId = controlId;
            m_NodeId = nodeId;
            m_DeleteFirst = deleteExistingFirst;
            m_Commands = commands;
        }

        /// <summary>
        /// Appends a command built from the menu text and the rule id. It must be called before
        /// rendering to appear in the output.
        /// </summary>
        public void AddCommand( string menuText,
                                string ruleId)
        {
            m_Commands.Add(new MenuCommand(menuText,  ruleId));
        }

        /// <summary>
        /// Allow User to add a custom MenuCommand
        /// </summary>
        /// <param name="command">MenuCommand to be added</param>
        public void AddCommand(MenuCommand command)
        {
            m_Commands.Add(command);
        }


        protected override void Render(HtmlTextWriter writer)
        {
            JSONArray jsonTreeMenu = new JSONArray();
            JSONObject jsonNodeId = new JSONObject();

            // The array gets at most one entry. It stays empty when there are no commands, but the
            // add call is still written.
            if (m_Commands.Count > 0)
            {
            

                jsonNodeId = new JSONObject();
                                 
                // The node id is stored in JSON as it is, as the tree keeps it.
                jsonNodeId.Add("nodeId", m_NodeId)
                            .Add("menu", m_Commands.ToJs(((IWelririxPage)Page).CurrentUser));
             
                jsonTreeMenu.Add(jsonNodeId);
            }

            // The removal is written first so that it runs before the add. With two commands and
            // deleteExistingFirst true, the output is a remove call followed by an add whose array
            // holds one object whose menu contains both commands.
            if (m_DeleteFirst)
            {
                writer.Write("cview.getControl(\"{0}\", \"ipsTree\").removeAllContextMenuItems(\"{1}\");", ControlId, JSUtils.EscapeString(m_NodeId));
            }

            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").addContextMenuItems(\"{1}\", {2});",ControlId, JSUtils.EscapeString(m_NodeId), jsonTreeMenu);
        }
        /// <summary>
        /// Writes the same remove and add statements as the other overload, looking the tree up by
        /// ControlId.
        /// </summary>
        public override void Render(HtmlTextWriter writer, string var)
        {
            JSONArray jsonTreeMenu = new JSONArray();
            JSONObject jsonNodeId = new JSONObject();

            if (m_Commands.Count > 0)
            {


                jsonNodeId = new JSONObject();

                jsonNodeId.Add("nodeId", m_NodeId)
                            .Add("menu", m_Commands.ToJs(((IWelririxPage)Page).CurrentUser));

                jsonTreeMenu.Add(jsonNodeId);
            }
             if (m_DeleteFirst)
             {
                 writer.Write("cview.getControl(\"{0}\", \"ipsTree\").removeAllContextMenuItems(\"{1}\");", ControlId, JSUtils.EscapeString(m_NodeId));
             }

             writer.Write("cview.getControl(\"{0}\", \"ipsTree\").addContextMenuItems(\"{1}\", {2});", ControlId, JSUtils.EscapeString(m_NodeId), jsonTreeMenu);
        }
    }
}
