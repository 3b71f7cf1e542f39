using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Collects tree commands and renders them together, preceded by the shared menu command cache
    /// </summary>
    public class CmdMultipleTreeCommands : Command
    {
        IDictionary m_List;
        MenuCommandCache m_MenuCommandCache;

        public CmdMultipleTreeCommands()
        {
            // Commands are grouped by target tree id; Hashtable gives no ordering between trees,
            // but commands for one tree keep their add order.
            m_List = new Hashtable();

            m_MenuCommandCache = new MenuCommandCache();
        }


        public void Add(CmdTreeCommand cmd)
        {
            string targetControl = cmd.ControlId;
            IList list = m_List[targetControl] as IList;

            if (list == null)
            {
                m_List[targetControl] = list = new ArrayList();
            }

            list.Add(cmd);

            // Adding as a child control puts the command in the control tree so its page and life
            // cycle are set up.
            Controls.Add(cmd);

            // Must run after adding so menu commands go to the shared cache, which is written out
            // before any node script.
            cmd.UseMenuCommandCache(m_MenuCommandCache); // needed for ADD commands
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // output menu command cache first
            foreach(MenuCommand menu in m_MenuCommandCache)
            {
                // Cached menus are declared first because later node scripts refer to them by
                // prefix plus cache id.
                writer.WriteLine("var {2}{0} = {1};", menu.CacheId, menu.ToJs(), m_MenuCommandCache.JsIdPrefix);
            }

            foreach (System.Collections.DictionaryEntry de in m_List)
            {
                string targetId = (string)de.Key;
                IList lstCommand = de.Value as IList;
                writer.WriteLine("var temp = cview.getControl(\"{0}\", \"ipsTree\");", targetId);
                
                foreach (CmdTreeCommand cmd in lstCommand)
                {
                    // Every command receives the same variable name, which holds the tree.
                    cmd.Render(writer, "temp");
                }
            }
        }
    }
}
