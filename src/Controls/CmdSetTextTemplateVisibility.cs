/*
 * Emits a call that looks up a text template control by its id and sets whether it is visible.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;


namespace Welririx.UI.Web.Controls
{
    #region CmdSetTextTemplateVisibility COMMAND

    /// <summary>
    /// Summary description for CmdSetTextTemplateVisibility.
    /// </summary>
    public class CmdSetTextTemplateVisibility : Command, IControlCommand
    {

        private string m_ControlId;
        /// <summary>
        /// Render reads this virtual property, so a subclass can redirect the lookup, while
        /// ControlClientId still returns the stored field.
        /// </summary>
        public virtual string ControlId
        {
            get
            {
                return this.m_ControlId;
            }
        }

        private string m_ClientAlias;

        public bool IsInNavigationBar
        {
            get
            {
                return false;
            }
        }

        private bool m_Visible;

        /// <summary>
        /// Initialize instance of CmdSetTextTemplateVisibility class.
        /// </summary>
        public CmdSetTextTemplateVisibility(string controlId, bool visible)
        {
            m_ControlId = controlId;
            m_Visible = visible;
        }


        /// <summary>
        /// The bool is concatenated into a double-quoted string, so the control receives the text
        /// "True" or "False" rather than a script boolean.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Make sure the control is on the destination page


            writer.Write("cview.getControl(" + JSUtils.Quote(this.ControlId) + ", \"ipsTextTemplate\").setVisible(\""+m_Visible+"\");");

        }


        public string ControlClientId
        {
            get { return m_ControlId; }
        }

        public void SetClientAlias(string alias)
        {
            this.m_ClientAlias = alias;
        }




    }

    #endregion
}
