/*
 * Writes an arbitrary script string as it is given. CommandContainer picks out the
 * view-independent subclass and writes it before any per-view grouping, and the close-delegate
 * subclass always writes RunCloseDelegate();.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdRenderScript.
	/// </summary>
	/// <filepath>Display\ClientControls\code\Utilities\Controls\CmdRenderScript.cs</filepath>
	public class CmdRenderScript : Command, IQuickStringCommand, IPageDependantCommand
	{
		protected Page m_Page;

		public Page DependentPage
		{
			get { return m_Page; }
			set { m_Page = value; }
		}

		// here for debug window.
		private string m_Script;

		/// <summary>
		/// Render reads the same field, so setting Script after construction changes what is
		/// written.
		/// </summary>
		public string Script
		{
			get
			{
				return m_Script;
			}
			set
			{
				m_Script = value;
			}
		}

		public CmdRenderScript(string script)
		{
			m_Script = script;
		}

		/// <summary>
		/// No escaping is applied here, so the text must already be valid script.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine(m_Script);
		}
	}
	/// <summary>
	/// Summary description for CmdRenderViewIndependentScript.
	/// </summary>
	/// <filepath>Display\ClientControls\code\Utilities\Controls\CmdRenderViewIndependentScript.cs</filepath>
	public class CmdRenderViewIndependentScript : CmdRenderScript, IViewIndependent
	{
		public CmdRenderViewIndependentScript(string script) : base(script)
		{
		}
	}
	/// <summary>
	/// Summary description for CmdRunCloseDelegate.
	/// </summary>
	/// <filepath>Display\ClientControls\code\Utilities\Controls\CmdRunCloseDelegate.cs</filepath>
	public class CmdRunCloseDelegate : CmdRenderScript
	{
		public CmdRunCloseDelegate():base("RunCloseDelegate();")
		{
		}
	}
}
