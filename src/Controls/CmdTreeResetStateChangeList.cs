using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Used to tell server what state changes (due to events) are needed
    /// </summary>
    public class CmdTreeResetStateChangeList : CmdTreeCommand
    {
        string m_ControlId;
        public CmdTreeResetStateChangeList(string controlId) :base(controlId)
        {
            m_ControlId = controlId;
        }

        /// <summary>
        /// Both overloads write nothing, so this command has no client effect.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            
        }
        public override void Render(HtmlTextWriter writer, string var)
        {

        }
    }
}
