using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to enable or disable the HTML of
	///	specified button
	/// </summary>
	public class CmdSetInternalButtonDisabled : Command
	{
		private string m_internalBtnId;
		private bool m_disabled;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="internalButtonId">id of the Internal Button to modify.</param>
        /// <param name="disabled">The enabled/disabled state of the button.</param>
        public CmdSetInternalButtonDisabled(string internalButtonId, bool disabled)
        {
            m_internalBtnId = internalButtonId;
            m_disabled = disabled;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="navBarId">Use other constructor.  This parameter has become obsolete.</param>
        /// <param name="internalButtonId">id of the Internal Button to modify.</param>
        /// <param name="disabled">The enabled/disabled state of the button.</param>
		[Obsolete("Use CmdSetInternalButtonDisabled (string, bool)")]
		public CmdSetInternalButtonDisabled(string navBarId, string internalButtonId, bool disabled)
			: this(internalButtonId, disabled)
		{
		}

		/// <summary>
		/// Send client script.
		/// </summary>
		/// <param name="writer">HTML text writer.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// A null button id writes nothing.
			if (m_internalBtnId != null)
			{   
				// Does nothing on the client when this view has no navigation bar. "{{" is a
				// literal brace under string.Format, and WriteLine below writes its matching "}",
				// so these three writes must stay together.
				writer.Write( "var navi=GetNaviBar( '{0}');if(navi){{", ViewId );
				// The state is sent as quoted bool.ToString text, "True" or "False" with a capital
				// letter, not a script boolean.
				writer.Write("navi.disableButton({0},{1});",
					JSUtils.Quote(m_internalBtnId), JSUtils.Quote(m_disabled.ToString()));
				writer.WriteLine("}");
			}
		}
	}

    /// <summary>
    /// Implements a external javascript to push to the browser
    /// </summary>
    public class CmdSetInternalButtonVisible : Command
    {
        private string m_internalBtnId;
        private bool m_visible;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="internalButtonId">id of the Internal Button to modify.</param>
        /// <param name="visible">The visible state of the button.</param>
        public CmdSetInternalButtonVisible(string internalButtonId, bool visible)
        {
            m_internalBtnId = internalButtonId;
            m_visible = visible;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="navBarId">Use other constructor.  This parameter has become obsolete.</param>
        /// <param name="internalButtonId">id of the Internal Button to modify.</param>
        /// <param name="visible">The visible state of the button.</param>
		[Obsolete("Use CmdSetInternalButtonVisible (string, bool)")]
		public CmdSetInternalButtonVisible(string navBarId, string internalButtonId, bool visible)
			: this(internalButtonId, visible)
		{
		}
		
        /// <summary>
        /// Send client script.
        /// </summary>
        /// <param name="writer">HTML text writer.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // A null button id writes nothing.
            if (m_internalBtnId != null)
            {   
                // Same guard as the disabled command. The brace opened here is closed by the
                // WriteLine below.
                writer.Write("var navi=GetNaviBar( '{0}');if(navi){{", ViewId);
                // Visibility is sent as the quoted text "True" or "False", not a script boolean.
                writer.Write("navi.makeButtonVisible({0},{1});",
                    JSUtils.Quote(m_internalBtnId), JSUtils.Quote(m_visible.ToString()));
                writer.WriteLine("}");
            }
        }
    }

    /// <summary>
    /// Implements a external javascript to push to the browser
    /// </summary>
    public class CmdSetInternalButtonAlternateState : Command
    {
        private string m_vid;
        private string m_btnId;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        private bool m_alt = true;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="vid">Id (view Id) of View</param>
        /// <param name="btn">id of the Internal Button to modify.</param>
        /// <param name="state">The alternate state of the button.</param>
        public CmdSetInternalButtonAlternateState(string vid, string btn, bool state)
        {
            m_vid = vid;
            m_btnId = btn;
            m_alt = state;
        }

        /// <summary>
        /// Send client script.
        /// </summary>
        /// <param name="writer">HTML text writer.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Uses the view id given to the constructor, not ViewId. The state is written as a
            // lowercase, unquoted true or false.
            writer.Write("cview.setBtnAlternateMode(\"{0}\",\"{1}\",{2});",
                HttpUtility.JavaScriptStringEncode(m_vid), HttpUtility.JavaScriptStringEncode(m_btnId), m_alt.ToString().ToLower());
        }
    }
}
