using System;
using System.Collections;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	#region TextTemplateControlBuilder 
	
	/// <summary>
	/// ControlBuilder is called whenever the ParserAdaptor runs across and inner control.
	/// This method checks to see if the type if a Label and if so places it in the
	/// collection.
	/// </summary>
	public class TextTemplateControlBuilder : ControlBuilder
	{
		#region Methods, Properties, and Indexers

		/// <summary>Called by ParserAdaptor when it see a inner control. This method checks to if it
		/// is a Label and if so places it in the collection.</summary>
		public override Type GetChildControlType(string tagName, IDictionary attributes)
		{
			// The tag match ignores case because of lowercasing. Any other tag returns null.
			if (tagName.ToLower() == "label")
			{
				return typeof(Label);
			}
			if (tagName.ToLower() == "labels")
			{
				return typeof(LabelCollection);
			}
			// Unrecognised tags yield no child type here.
			return null;
		}

		/// <summary>Literal strings within the body of the control tag are ignored.</summary>
		public override void AppendLiteralString(string s)
		{

		}

		#endregion
	}

	#endregion
}
