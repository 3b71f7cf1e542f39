/*
 * Gives each distinct menu command a small integer id, so that equal commands share one id.
 * StoreAndGetId looks a command up by MenuCommand's own Equals and GetHashCode. It stores a new
 * command under the next id and stamps the existing id onto an equal duplicate. Enumeration yields
 * the first stored instances.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Welririx.UI.Web.Controls
{
    public class MenuCommandCache : IEnumerable
    {
        private IDictionary m_Commands;
        public MenuCommandCache()
        {
            m_Commands = new HybridDictionary();
        }
        public int StoreAndGetId(MenuCommand command)
        {
            MenuCommand cmd = m_Commands[command] as MenuCommand;
            if (cmd == null)
            {
                cmd = command;
                // Ids follow insertion order: the first new command gets 0, the next gets 1, and
                // so on.
                command.SetCacheId(m_Commands.Count);
                m_Commands[cmd] = cmd;
            }
            else
            {
                command.SetCacheId(cmd.CacheId);
            }
            return cmd.CacheId;
        }
        public string JsIdPrefix
        {
            get
            {
                return m_JsIdPrefix;
            }
            set
            {
                m_JsIdPrefix = value;
            }
        }
        private string m_JsIdPrefix = "c";
        public IEnumerator GetEnumerator()
        {
            return (m_Commands.Values.GetEnumerator());
        }
    }
}
