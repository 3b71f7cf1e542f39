/*
 * Writes one client-side statement that removes every item from the drop-down box with the given
 * client id. ControlClientId returns that id, and IsInNavigationBar is always false.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Command to clear (remove all items from) a dropdownbox.
    /// </summary>
    public class CmdClearDropDownBox : Command, IControlCommand
    {
        #region IControlCommand Members
        string m_ClientAlias;
        string m_dropDownBox = "";

        public string ControlClientId
        {
            get { return m_dropDownBox; }
        }

        public void SetClientAlias(string alias)
        {
            m_ClientAlias = alias;
        }

        public bool IsInNavigationBar
        {
            get
            {
                return false;
            }
        }
        #endregion

        public CmdClearDropDownBox(string ddBoxId)
        {
            m_dropDownBox = ddBoxId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The id is inserted into the double-quoted literal unescaped, so it must not contain
            // quote characters.
            writer.Write("cview.getControl(\"{0}\", \"ipsDropDownbox\").removeAll();", m_dropDownBox);
        }
    }
}
