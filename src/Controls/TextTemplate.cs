/*
 * A web control that writes a text template into a DIV. Tokens in braces are replaced with labels
 * from the Labels collection or with images, and any labels the template did not use are appended
 * at the end. Each render also adds a command bag to the page that describes the position, minimum
 * size and line-breaking options. Labels are added to the control tree on load. Rendering works on
 * a clone of the label collection so that each label is written at most once. Runtime and designer
 * rendering share one routine; only the designer path skips the access check and shows image
 * tokens as text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for TextTemplate.
	/// </summary>
	[ParseChildren(true), PersistChildren(false)]
	[ControlBuilder(typeof(TextTemplateControlBuilder))]
	[Designer(typeof(TextTemplateDesigner))]
	public class TextTemplate : WebControl
	{
		public const string ElementName = "TEXTTEMPLATE";

		private bool m_AllowVerticalExpansion = true;
		private bool m_AllowInternalLineBreak = true;
		private bool m_bPrint = true;
		private LabelCollection m_LabelCollection;
		private string m_Template;
		private int m_ViewAccessId;
		
		public TextTemplate()
			: base()
		{
			// The label collection is created with this control as its owner.
			m_LabelCollection = new LabelCollection(this);
			
			Width = new Unit(100.0, UnitType.Pixel);
			Height = new Unit(20.0, UnitType.Pixel);
		}

		#region Properties

		[Category("Access Control"), Description("The access id required to view this control.  If zero, no access checking is done.")]
		public int ViewAccessId
		{
			get{return m_ViewAccessId;}
			set{m_ViewAccessId = value;}
		}

		[Category("Appearance"), Description("Whether to allow the control to grow vertically to accomodate text.")]
		public bool AllowVerticalExpansion
		{
			get {return m_AllowVerticalExpansion;}
			set {m_AllowVerticalExpansion = value;}
		}

		[Category("Appearance"), Description("Whether to allow line breaks in the text template.  If false a text template will consist of one line ending with an ellipsis")]
		public bool AllowInternalLineBreak
		{
			get {return m_AllowInternalLineBreak;}
			set {m_AllowInternalLineBreak = value;}
		}

		[Category("Value"), Description("The text to display.  Use {#} to include a embed a label inside the text, where # is the index of the label in the Labels collection.  Use {{ as a literal left brace.")]
		public string Template
		{
			get {return m_Template;}
			set {m_Template = value;}
		}

		[Category("Value")]
		[NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public LabelCollection Labels
		{
			get {return m_LabelCollection;}
		}

		[Category("Printing"), Description("Whether to include this label in the printout")]
		public bool IncludeInPrint
		{
			get {return m_bPrint;}
			set {m_bPrint = value;}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adds each label that is not null to Controls, skipping any already there, so repeated
		/// loads do not add duplicates.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			for(int i=0; i<m_LabelCollection.Count; i++)
			{
				if(m_LabelCollection[i] != null && !Controls.Contains(m_LabelCollection[i]))
				{
					Controls.Add(m_LabelCollection[i]);
				}
			} 
		}

		#endregion

		#region Overrides
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			RenderInternal(writer, false);
		}

		/// <summary>
		/// Designer entry point: it writes the same output, but skips the access check and shows
		/// image tokens as text.
		/// </summary>
		internal void RenderDesigner(HtmlTextWriter writer)
		{
			RenderInternal(writer, true);
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Any exception thrown inside this method is caught below, and its text is written,
		/// escaped, into the output instead of being raised.
		/// </summary>
		protected void RenderInternal(HtmlTextWriter writer, bool inDesigner)
		{
			try
			{
				// Options are added to the bag only when they differ from their defaults: noBreaks
				// only when line breaks are disallowed, and print only when the control is
				// excluded from printing.
				ControlBag bag = new ControlBag("ipsTextTemplate");
				bag.Add("position", Style["POSITION"], true, "");
				bag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true, "");
				bag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true, "");
				bag.Add("min-width", Width.ToString(), true, "");
				bag.Add("min-height", Height.ToString(), true, "");
				bag.Add("allowVertical", m_AllowVerticalExpansion, true, "");
				bag.Add("id", this.ClientID, true, "");
				if(!AllowInternalLineBreak)
				{
					bag.Add("noBreaks", true, true, "");
				}
				if(!m_bPrint)
				{
					bag.Add("print", false, true, "");
				}
				// Page must implement IWelririxPage, otherwise the cast fails and the outer catch
				// writes the exception text.
				IWelririxPage p = (IWelririxPage)Page;
				p.Commands.Add(bag);


				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
				writer.RenderBeginTag(HtmlTextWriterTag.Div);

				//clone the labels collection so we can keep track 
				//of which labels have been written
				LabelCollection labelsToRender = m_LabelCollection.Clone();

				//write the template out
				if(!inDesigner && !AccessUtils.HasRight(this, m_ViewAccessId))
				{
					// The field itself is cleared, not a copy. No template text is written, and
					// every label falls through to the loop for unplaced labels after this one.
					m_Template = "";
				}

				// Splitting on both braces loses track of which brace separated each piece; the
				// offset n below recovers it from the original template.
				string[] split;
				if(m_Template != null)
					split = m_Template.Split('{', '}');
				else
					split = new string[0];

				// n is the offset in m_Template of the brace that came before split[i]. For
				// "a{0}b" the pieces are a, 0 and b, and n is -1, then 1 (the {), then 3 (the }).
				int n = -1;
				bool bPotentialLabel = false;
				for(int i=0; i<split.Length; i++)
				{
					if(n==-1)
					{
						// Text before the first brace is written escaped.
						writer.Write( HtmlUtils.EscapeText(split[i], false) );
					}
					else if(m_Template[n] == '{')
					{
						if(bPotentialLabel)//see {{'s with no stinkin labels
						{
							writer.Write("{");
							// Text between two opening braces, as in "{x{y}": the first brace and
							// x are written as literals, and the second brace stays open as the
							// possible label.
							if(split[i-1].Length > 0)
							{
								bPotentialLabel=true;
								writer.Write(HtmlUtils.EscapeText(split[i-1], false));
							}
							else//the case of {{}
							{
								// Adjacent braces, as in "a{{b": the empty piece between them
								// marks an escaped brace, so one { is written followed by b,
								// giving a{b.
								bPotentialLabel=false;
								writer.Write(HtmlUtils.EscapeText(split[i], false));
							}
						}
						else
						{
							bPotentialLabel = true;
						}
					}
					else if(m_Template[n] == '}')
					{
						if(bPotentialLabel)
						{
							bool bWroteLabel = false;

							string strEmbedded = split[i-1];
							// A token starting with img:, in any case, becomes an image whose src
							// is the page's ImagePath followed by the rest of the token;
							// {img:x.gif} gives ImagePath plus x.gif.
							if(strEmbedded.ToLower().StartsWith("img:"))
							{
								if(inDesigner)
								{
									writer.Write(HtmlUtils.EscapeText("<img>"), false);
									bWroteLabel = true;
								}
								else
								{
									string strPath = ((IWelririxPage)Page).ImagePath + strEmbedded.Substring(4);
									writer.AddAttribute(HtmlTextWriterAttribute.Src, strPath);
									writer.RenderBeginTag(HtmlTextWriterTag.Img);
									writer.RenderEndTag();
									bWroteLabel = true;
								}
							}
							else
							{
								//get the label by index.
								try
								{
									// A token that is not a number throws FormatException, which
									// is caught below so the token is written back as literal
									// text. A number too large for int throws OverflowException,
									// which reaches the outer catch.
									int nLabelIndex = int.Parse(split[i-1]);
									Label label = labelsToRender[nLabelIndex];

									if(label!=null)
									{
										label.RenderInsideTextTemplate(writer, this, false, inDesigner);
										// Clearing this slot in the clone marks the label as
										// placed, so a second {0} finds null and is written as
										// literal text, and the loop for unplaced labels skips it.
										labelsToRender[nLabelIndex] = null;
										bWroteLabel=true;
									}
								}
								catch(FormatException){}
							}

							// A token that could not be resolved is written back with its braces,
							// so {abc} stays {abc}.
							if(!bWroteLabel)
							{
								writer.Write("{");
								writer.Write(HtmlUtils.EscapeText(split[i-1], false));
								writer.Write("}");
							}
						}
						else
						{
							// A closing brace with no open brace before it is written as a
							// literal.
							writer.Write("}");
						}

						bPotentialLabel = false;
						writer.Write( HtmlUtils.EscapeText(split[i], false) );
					}

					// Moves n past this piece and the single brace that ended it.
					n += (split[i].Length + 1);
				}

				// An opening brace that is never closed is written back with its text.
				if(bPotentialLabel)
				{
					writer.Write("{");
					writer.Write(HtmlUtils.EscapeText(split[split.Length-1], false));
				}

				//print out labels that weren't placed in the body of the text template
				for(int i=0; i<m_LabelCollection.Count; i++)
				{
					if(labelsToRender[i]!=null)
					{
						// Labels not placed in the template are written after the template text,
						// with true passed as the third argument, where labels inside the template
						// pass false.
						labelsToRender[i].RenderInsideTextTemplate(writer, this, true, inDesigner);
					}
				}
	
				writer.RenderEndTag();
			}
			catch(Exception e)
			{
				// Any failure, from the command bag to a label's rendering, becomes escaped
				// exception text in the page.
				writer.Write( HtmlUtils.EscapeText(e.ToString(), false) );
			}
		}

		#endregion
	}
}
