/*
 * Builds design-time HTML by having the TextTemplate render itself through RenderDesigner into an
 * in-memory writer and returning the captured text.
 */
using System.Web.UI;
using System.Web.UI.Design;
using System.Design;
using System.IO;

namespace Welririx.UI.Web.Controls
{
	#region TextTemplateDesigner
	
	/// <summary>
	/// Fills the Designer area with the control generated in design-time HTML text.
	/// </summary>
	public class TextTemplateDesigner : ControlDesigner
	{
		#region Methods, Properties and Indexers

		public override string GetDesignTimeHtml()
		{
			// If the component is not a TextTemplate, this yields null and the next call throws.
			TextTemplate l_textTemplate = this.Component as TextTemplate;
			
			StringWriter l_stringWriter = new StringWriter();
			HtmlTextWriter l_writer = new HtmlTextWriter( l_stringWriter );
			
			l_textTemplate.RenderDesigner( l_writer );
			// Closing the writers first flushes the output before the buffer is read.
			l_writer.Close();
			l_stringWriter.Close();
			return l_stringWriter.GetStringBuilder().ToString();
		}

		#endregion
	}

	#endregion
}
