/*
 * Writes one client-side statement that sets the selected value of the drop-down box with the
 * given id. ControlClientId returns that id, and IsInNavigationBar is always false.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Command to set the selected value of a dropdownbox.
    /// </summary>
    public class CmdSetDropDownBoxSelectedValue : Command, IControlCommand
    {
        #region IControlCommand Members
        string m_SelectedValue;
        string m_Id;
        string m_ClientAlias;

        public CmdSetDropDownBoxSelectedValue(string id, string selectedValue)
        {
            m_SelectedValue = selectedValue;
            m_Id = id;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A null selected value is sent as an empty string, so the script always receives a
            // string literal. Otherwise the value is escaped for the double quotes around it.
            writer.Write("cview.getControl(\"{0}\", \"ipsDropDownbox\").setSelectedValue(\"{1}\");", m_Id, JSUtils.EscapeString(m_SelectedValue ?? string.Empty));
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
