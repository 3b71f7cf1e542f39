using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Base class for retrieving (re-using) a previously built agency applet to be displayed in the window context.
    /// </summary>
	public class CmdSwapAgencyView : CmdSwapView
	{
		/// <summary>
		/// No URL is passed, since the applet already built is reused instead of being loaded
		/// again.
		/// </summary>
		public CmdSwapAgencyView(string dest, string moniker, string appid) : base (dest, null, moniker, appid)
		{
		}

        /// <summary>
		/// Use to load a single agency extension to the applet
		/// </summary>
		/// <remarks>
		/// This will call LoadAgencyContents on the AgencyExtensionContainer.
		/// </remarks>
		public Result LoadAgencyContents(AgencyExtensionContainer aec)
		{
			Result result = Result.Success;
			try
			{
				// add a control to take the load
				m_Control = new System.Web.UI.Control();
				// Each extension goes in its own wrapper control, added to this command before the
				// extension is attached.
				this.Controls.Add(m_Control);
				
				m_Control.Controls.Add(aec);
				result = aec.LoadAgencyContents();
			}
			catch(Exception ex)
			{
				// Any exception replaces whatever result was gathered so far with one error
				// result.
				result = new Result(0,ResultSeverity.Error,"Unexpected error while swapping in agency contents", ex);
			}
			return result;
		}

		/// <summary>
		/// Use to load a set of agency extensions to the applet
		/// </summary>
		/// <remarks>
		/// This will call LoadAgencyContents on the AgencyExtensionContainer.
		/// </remarks>
		public Result LoadAgencyContents(ArrayList aecAL)
		{
			Result result = Result.Success;
			try
			{
				// Every item must be an AgencyExtensionContainer; any other type throws during the
				// cast and ends the loop through the catch.
				foreach(object o in aecAL)
				{
					AgencyExtensionContainer aec = (AgencyExtensionContainer)o;
				    // add a control to take the load
					m_Control = new System.Web.UI.Control();
					// m_Control ends up pointing to the last wrapper; the earlier ones stay in
					// Controls.
					this.Controls.Add(m_Control);
				
					m_Control.Controls.Add(aec);
					// Results are added together so a failure in one extension is kept while the
					// others still load.
					result += aec.LoadAgencyContents();					
				}
			}
			catch(Exception ex)
			{
				result = new Result(0,ResultSeverity.Error,"Unexpected error while swapping in agency contents", ex);
			}
			return result;
		}
	}
}
