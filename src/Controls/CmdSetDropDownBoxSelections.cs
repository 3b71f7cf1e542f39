/*
 * Writes one statement that replaces all selection options of a drop-down box with the items
 * gathered through AddSelection. The whole list is sent in one setSelectionOptions call.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Command to replace the selection options of a dropdownbox.
    /// </summary>
    public class CmdSetDropDownBoxSelections : Command, IControlCommand
    {
        #region IControlCommand stuffs
        DropDownItemCollection m_Items;
        string m_Id;
        string m_ClientAlias;

        public CmdSetDropDownBoxSelections(string id)
        {
            m_Items = new DropDownItemCollection();
            m_Id = id;
        }

        /// <summary>
        /// Each item is built from the display text and the value, with an empty string as its
        /// third argument. Items keep the order in which they were added.
        /// </summary>
        public void AddSelection(string displayText, string value)
        {
            m_Items.Add(new DropDownItem(displayText, value, string.Empty));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The items are serialized with GetJSON. If AddSelection was never called, the JSON of
            // an empty collection is sent, and that replaces the existing options.
            writer.Write("cview.getControl(\"{0}\", \"ipsDropDownbox\").setSelectionOptions({1});", m_Id, m_Items.GetJSON());
        }


        public string ControlClientId
        {
            get { return m_Id; }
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
    }
}
