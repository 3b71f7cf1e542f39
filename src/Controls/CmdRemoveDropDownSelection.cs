/*
 * Writes one client-side statement that removes a single option from an existing drop-down box.
 * The option is named only by its display text, so no value is stored. ControlClientId returns the
 * box id.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Adds the possibility to remove a selection from a dropdownbox without refreshing
    /// the whole dropdownbox
    /// </summary>
    public class CmdRemoveDropDownSelection : Command, IControlCommand
    {
        #region IControlCommand stuffs
        string m_ClientAlias;
        string m_dropDownBox = "";
        string m_dispText = "";
        string m_selValue = "";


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


        public CmdRemoveDropDownSelection(string ddBoxId, string displayText)
        {
            m_dropDownBox = ddBoxId;
            m_dispText = displayText;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The display text goes through JSUtils.Quote and is written with no surrounding
            // quotes. If several options share that text, which ones go is decided by the
            // client-side removeSelectionOption.
            writer.Write("cview.getControl(\"{0}\", \"ipsDropDownbox\").removeSelectionOption({1});", m_dropDownBox, JSUtils.Quote(m_dispText));
        }
    }
}
