/*
 * Writes one client-side script statement that appends an option to an existing drop-down box, so
 * the box is not rebuilt. The constructor captures the box's client id, the display text and the
 * value. ControlClientId returns that same id, and Render writes all three into the script.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Adds the possibility to add a selection to a dropdownbox without refreshing
    /// the whole dropdownbox
    /// </summary>
    public class CmdAddDropDownSelection : Command, IControlCommand
    {
        #region IControlCommand Members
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

        public CmdAddDropDownSelection(string ddBoxId, string displayText, string selectionValue)
        {
            m_dropDownBox = ddBoxId;
            m_dispText = displayText;
            m_selValue = selectionValue;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The text and the value go through JSUtils.Quote and are written with no surrounding
            // quotes. The box id is placed inside a double-quoted literal exactly as given.
            writer.Write("cview.getControl(\"{0}\", \"ipsDropDownbox\").addSelectionOption({1},{2});", m_dropDownBox, JSUtils.Quote(m_dispText), JSUtils.Quote(m_selValue));
        }
    }
}
