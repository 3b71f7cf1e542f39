/*
 * A search control that treats two EditBoxes as the lower and upper bound of a range: index 0 is
 * the "from" box and index 1 is the "to" box. The boxes come from parsed child markup through the
 * control builder and AddParsedSubObject. When no boxes are parsed, CreateChildControls creates a
 * default pair. At render time the control writes only an empty div. It queues a ControlBag with
 * the layout numbers and each box's options on the page's Commands, so client script builds the
 * visible UI. Moniker and Bind map to the first box only. The designer collection editor neither
 * removes boxes nor creates new ones.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using Welririx.Core;
using static Welririx.Core.ServerApplication;

namespace Welririx.UI.Web.Controls
{
	#region Attributes

	// ParseChildren(false) makes inner tags parse as child controls. The builder maps tags ending
	// in EditBox to EditBox and drops literal text, and AddParsedSubObject stores the results.
	[TypeConverter(typeof(SearchRangeConverter))]
	[ControlBuilder(typeof(SearchRangeControlBuilder))]
	[ToolboxData("<{0}:SearchRange runat=server></{0}:SearchRange>")]
	[Designer(typeof(SearchRangeDesigner))]
	[ParseChildren(false)]
	[DefaultProperty("Items")]
	#endregion

	#region Control Declaration

	/// <summary>
	/// This control encompasses a set of EditBoxes that are used to 
	/// search for records with date fields in between two given values. 
	/// This control simply sends back to the server the date from one 
	/// EditBox control and the date from another EditBox control. 
	/// </summary>
	public class SearchRange : WebControl, ISearchableControl, IBinding, IContainerControl
	{
		/// <summary>
		/// Tag-style name for this control type; SearchGridLayout declares a matching constant for
		/// its own type.
		/// </summary>
		public const string ElementName = "SEARCHRANGE";
		#region Private Variables

		/// <summary>
		/// Order carries meaning: [0] is the from bound and [1] is the to bound. OnPreRender,
		/// Render and SetInitialValue index both without checking Count, so they need at least two
		/// boxes.
		/// </summary>
		private EditBoxCollection m_EditBoxes = new EditBoxCollection();
		/// <summary>
		/// Comparison operators for the two bounds. Render copies them into each box's
		/// RangeOperation, so changes made before rendering take effect.
		/// </summary>
		private string m_FromOperation = ">=";
		private string m_ToOperation = "<=";
		/// <summary>
		/// Visible is kept in a separate field and is also passed on to base.Visible.
		/// </summary>
		private bool m_Visible = true;
		
		#endregion
		
		#region Default Constructor

		public SearchRange() : base()
		{
			// The control is absolutely positioned by default; Render also sends position
			// "absolute" in the bag regardless of this style.
			Height = new Unit("25px");
			Width = new Unit("450px");
			Style["POSITION"] = "absolute";
		}

		#endregion
		
		#region Properties

		[Category("Appearance"), Description ("Whether the control is visible upon initial render")]
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}

			set
			{
				// Both the private field and the base property get the value.
				m_Visible = value;
				base.Visible = value;
			}
		}

		[Description ("The child edit boxes"), NotifyParentProperty (true), PersistenceMode (PersistenceMode.InnerProperty), DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
		public EditBox this[int index]
		{
			get
			{
				return m_EditBoxes[index];
			}
		}

		[Description ("EditBoxes contained within the search range"), NotifyParentProperty (true), PersistenceMode (PersistenceMode.InnerProperty), DesignerSerializationVisibility (DesignerSerializationVisibility.Content), Editor ("Welririx.UI.Web.Controls.SearchRangeCollectionEditor", "System.Drawing.Design.UITypeEditor")]
		public EditBoxCollection Items
		{
			get
			{
				return m_EditBoxes;
			}
		}

		[Description("Sql operation to perform for the from control")]
		public string FromControlOperation
		{
			get
			{
				return this.m_FromOperation;
			}

			set
			{
				m_FromOperation = value;
			}
		}

		[Description("Sql operation to perform for the to control")]
		public string ToControlOperation
		{
			get
			{
				return this.m_ToOperation;
			}

			set
			{
				m_ToOperation = value;
			}
		}
		
		public bool DisableAutoComplete
		{
		    get
		    {
		        // Always false for this control, so autocomplete is never switched off through
		        // this member.
		        return false;
		    }
		}

		#endregion

		#region Unavailable Properites\Mehtods

		#region BackColor

		/// <summary>
		/// Uses new instead of override, so the hiding applies only when code accesses the control
		/// as SearchRange. Through a WebControl reference, the base member is used without the
		/// Obsolete warning.
		/// </summary>
		[Obsolete("This Property is not available for this control"), Bindable(false), Browsable(false)]
		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}

			set
			{
				base.BackColor = value;
			}
		}

		#endregion

		#region BorderColor

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new Color BorderColor
		{
			get
			{
				return base.BorderColor;
			}

			set
			{
				base.BorderColor = value;
			}
		}

		#endregion

		#region ForeColor

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}

			set
			{
				base.ForeColor = value;
			}
		}

		#endregion
		
		#region CssClass

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new string CssClass
		{
			get
			{
				return base.CssClass;
			}

			set
			{
				base.CssClass = value;
			}
		}

		#endregion

		#region BorderWidth

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new Unit BorderWidth
		{
			get
			{
				return base.BorderWidth;
			}

			set
			{
				base.BorderWidth = value;
			}
		}

		#endregion

		#region BorderStyle

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}

			set
			{
				base.BorderStyle = value;
			}
		}

		#endregion


		#region Font

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new FontInfo Font
		{
			get
			{
				return base.Font;
			}
		}

		#endregion

		#region AccessKey

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new string AccessKey
		{
			get
			{
				return base.AccessKey;
			}

			set
			{
				base.AccessKey = value;
			}
		}

		#endregion

		#region EnableViewState

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new bool EnableViewState
		{
			get
			{
				return base.EnableViewState;
			}

			set
			{
				base.EnableViewState = value;
			}
		}

		#endregion

		#region TabIndex

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new short TabIndex
		{
			get
			{
				return base.TabIndex;
			}

			set
			{
				base.TabIndex = value;
			}
		}

		#endregion

		#region Enabled

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new virtual bool Enabled
		{
			// Declared new virtual, so subclasses can override this hiding member while the base
			// Enabled stays separate.
			get
			{
				return base.Enabled;
			}

			set
			{
				base.Enabled = value;
			}
		}

		#endregion

		#region ToolTip

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public new string ToolTip
		{
			get
			{
				return base.ToolTip;
			}

			set
			{
				base.ToolTip = value;
			}
		}

		#endregion
		
		#region FromDate
		
		[Bindable(false), Browsable(false)]
		public string FromDate
		{
			get
			{
				string result = "";
				
				// Returns "" unless there are at least two boxes, even though only the first box's
				// text is read.
				if(this.Items != null && this.Items.Count >= 2)
				{
					result = this.Items[0].Text;
				}
				
				return result;
			}
		}
		
		#endregion

		#region ToDate
		
		[Bindable(false), Browsable(false)]
		public string ToDate
		{
			get
			{
				string result = "";
				
				// Same two-box guard as FromDate, then the second box's text is returned.
				if(this.Items != null && this.Items.Count >= 2)
				{
					result = this.Items[1].Text;
				}
				
				return result;
			}
		}
		
		#endregion

		#endregion
		
		
		[Description ("Whether the control will render on one or two lines")]
		public bool MultiLine { get; set; }


		#region Child Controls

		/// <summary>
		/// Only EditBox objects are kept, and they are only added to the collection here. They join
		/// Controls later, in CreateChildControls. Any other parsed object is dropped.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			if (obj is EditBox)
			{
				m_EditBoxes.Add((EditBox)obj);
			}
		}

		/// <summary>
		/// Builds children during Init, when a Page is present, so parsed boxes are in the control
		/// tree before later lifecycle stages run.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (this.Page != null && !this.ChildControlsCreated)
			{
				this.CreateChildControls();
			}
		}

		protected override void CreateChildControls()
		{
			// With no parsed boxes, the default pair is only stored and the method returns before
			// adding them to Controls or setting ChildControlsCreated. OnPreRender then sees the
			// flag still false and calls this method again. Count is 2 by then, so the pair is
			// added through the else branch and the flag is set.
			if (m_EditBoxes.Count == 0)
			{
				CreateRangeFields();
				return;
			}
			else
			{
				System.Collections.IEnumerator selectEnum = m_EditBoxes.GetEnumerator();
				
				// Adds the boxes to Controls in collection order, so the from box comes before the
				// to box.
				while (selectEnum.MoveNext())
				{
					this.Controls.Add((EditBox)(selectEnum.Current));
				}
			}
			this.ChildControlsCreated = true;
		}

		private void CreateRangeFields()
		{
			EditBox eb = new EditBox();

			// IDs are built from this control's ClientID. For example, ClientID "sr1" gives
			// "sr1FromRangeBox" and "sr1ToRangeBox". Each default box is 200px wide.
			eb.ID      = this.ClientID + "FromRangeBox";
			eb.Width   = Unit.Pixel(200);
			eb.LabelText = "From";
			
			m_EditBoxes.Add(eb);

			eb         = new EditBox();
			eb.ID      = this.ClientID + "ToRangeBox";
			eb.Width   = Unit.Pixel(200);
			eb.LabelText = "To";
			
			m_EditBoxes.Add(eb);
		}

		/// <value>
		/// It is expected that the client-side will properly position and size
		/// the control based on the positional and the with attributes specified.
		/// </value>
		protected override void OnPreRender(EventArgs e)
		{
			if (!this.ChildControlsCreated)
			{
				this.CreateChildControls();
			}
			base.OnPreRender(e);
			
			// Widens the control when the boxes do not fit. Two 200px boxes total 400, which fits
			// the default 450, so Width is unchanged. Two 250px boxes total 500, which is more
			// than 450, so Width becomes 506: the sum plus a 6px gap.
			Unit eb1Width = this.Items[0].Width;

			if ((eb1Width.Value + this.Items[1].Width.Value) > this.Width.Value)
			{
				this.Width = new Unit(this.Items[0].Width.Value + this.Items[1].Width.Value + 6.0);
			}
		}
		
		/// <summary>
		/// Virtual so subclasses can send a different client-side control type in place of
		/// "ipsSearchRange".
		/// </summary>
		protected virtual ControlBag getControlBag()
		{
			return new ControlBag ("ipsSearchRange");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// If either box lacks access, nothing is output: no div and no queued command.
			if (!(m_EditBoxes[0].HasAccess && m_EditBoxes[1].HasAccess))
			{
				return;
			}

			// True only when both boxes are formatted as Date or DateAndTime. This decides the
			// extra width and the quick-date button.
			bool dates = (this.Items[0].FormatType == EditBox.TextFormats.Date 
                        || this.Items[0].FormatType == EditBox.TextFormats.DateAndTime) 
                        && (this.Items[1].FormatType == EditBox.TextFormats.Date 
                        || this.Items[1].FormatType == EditBox.TextFormats.DateAndTime);
			
			// Pushed into the boxes just before their options are collected below, so the
			// operators and flags appear in those options.
			m_EditBoxes[0].RangeOperation = this.m_FromOperation;

			m_EditBoxes[0].SuppressValuePostBack = true;

			m_EditBoxes[1].RangeOperation = this.m_ToOperation;

			m_EditBoxes[1].SuppressValuePostBack = true;

			// Expects to run on an IWelririxPage; the bag and the view ID are taken from it.
			IWelririxPage page = this.Page as IWelririxPage;
			ControlBag bag = getControlBag ();

			JSONArray textBoxes = new JSONArray();

			bag.Add ("id", this.ClientID);
			// Throws when the page is not an IWelririxPage, because the cast above then yields
			// null.
			string viewId = page.ViewId;
			bag.Add ("vid", viewId);

			// Only the width sent to the client grows. For example, Width 450 with date boxes
			// sends 481, while this.Width stays 450.
			double width = Width.Value;

			if (dates)
			{
				width += 31;// the size of the quickdate button
			}

			// With Width 450 and a 200px first box, the second box gets 250 and starts at a margin
			// of 205, a 5px gap after the first box.
			double secondBoxWidth = this.Width.Value - this.Items[0].Width.Value;
			double startingMargin = this.Items[0].Width.Value + 5;

			// shift by three pixels to keep the main canvas from
			// being covered by the shadows
			if (this.Style["LEFT"] != null)
			{
				// The style must be an integer pixel value or Convert.ToInt32 throws. For example,
				// "100px" becomes 100 + 3 = 103, and "10%" or "10.5px" fails.
				int left = Convert.ToInt32 (this.Style["LEFT"].Replace ("px", "")) + 3;
				bag.Add ("left", ServerControlUtils.AddPixels (Convert.ToString (left)));
			}

			// shift by three pixels to keep the main canvas from
			// being covered by the shadows
			if (this.Style["TOP"] != null)
			{
				int top = Convert.ToInt32 (this.Style["TOP"].Replace ("px", ""))  + 3;
				bag.Add ("top", ServerControlUtils.AddPixels (Convert.ToString (top)));
			}

			bag.Add ("position", "absolute");
			bag.Add ("width", width);
			bag.Add ("leftWidth", this.Items[0].Width.Value);
			bag.Add ("marginLeft", startingMargin);
			bag.Add ("rightWidth", secondBoxWidth);
			
			// Collected in order from, then to, so the client's textBoxes array matches the Items
			// indexes.
			ControlBag controlBag = this.Items[0].GetControl (page);
			textBoxes.Add (controlBag.Options);
			controlBag = this.Items[1].GetControl (page);
			textBoxes.Add (controlBag.Options);
			bag.Add ("textBoxes", textBoxes);

			if (this.Items[0].Visible && this.Items[1].Visible)
			{
			    // The quick-date button appears only when both boxes are visible, both hold dates,
			    // and the first box passes its right and license checks. Its script passes both
			    // box client IDs to the view's dual quick-date handler.
			    if (dates
			        && AccessUtils.HasRight (this.Items [0], this.Items[0].ViewAccessId)
			        && AccessUtils.HasLicense (this.Items [0], this.Items[0].ViewLicenseRequired))
                {
                    Button quickDates = new Button();
                    quickDates.Page = this.Page;
                    quickDates.TooltipText      = "Display Quick Dates";
                    quickDates.ButtonCssClass = "quickDates";
                    quickDates.JavaScriptRule = "GetView('" + viewId + "').showDualQuickDates('" 
                          + this.Items[0].ClientID + "', '" + this.Items[1].ClientID + "', e);";
                    quickDates.Width = new Unit (24, UnitType.Pixel);
                    quickDates.Height = new Unit (23, UnitType.Pixel); // to block the border of the edit box

                    // Uses Width without the 31px added above. For example, Width 450 places the
                    // button at a 452 margin.
                    double buttonMargin = this.Width.Value + 2;
                    bag.Add ("buttonMargin", buttonMargin);

                    controlBag = quickDates.GetControl (page);
                    bag.Add ("button", controlBag.Options);
                }
            }

			// An empty placeholder div whose ID the client script uses to build the control in
			// place.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			writer.RenderEndTag();

			// Queued last, after every key including the optional button has been added to the
			// bag.
			page.Commands.Add (bag);
		}
		#endregion

		#region ISearchableControl Members

		public string Moniker
		{
			get
			{
				// Reads and writes only the first box; with no boxes the getter returns an empty
				// string and the setter does nothing.
				if (this.Items.Count > 0)
					return this.m_EditBoxes[0].Moniker;
				else
					return String.Empty;
			}
			set
			{
				if (this.Items.Count > 0)
					m_EditBoxes[0].Moniker = value;
			}
		}

		public string Bind
		{
			get
			{
				// Same first-box rule as Moniker: the to box's binding is not exposed here.
				if (m_EditBoxes.Count > 0)
					return m_EditBoxes[0].Bind;
				else
					return String.Empty;
			}
			set
			{
				if (m_EditBoxes.Count > 0)
					m_EditBoxes[0].Bind = value;
			}
		}

		public string SearchPrefix
		{
			get { return "SearchRange_"; }
		}

		public System.Collections.Generic.IList<CmdSetControlValue> SetInitialValue (Welririx.Core.Data.IDOperativeByCommonID op)
		{
			// Takes at most the first command from each box, so the list holds 0 to 2 entries,
			// with from before to.
			System.Collections.Generic.List<CmdSetControlValue> results = new System.Collections.Generic.List<CmdSetControlValue> ();;
			System.Collections.Generic.IList<CmdSetControlValue> fromSets = this.Items[0].SetInitialValue (op);
			if (null != fromSets && fromSets.Count > 0)
			{
				results.Add (fromSets[0]);
			}

			System.Collections.Generic.IList<CmdSetControlValue> toSets = this.Items[1].SetInitialValue (op);
			if (null != toSets && toSets.Count > 0)
			{
				results.Add (toSets[0]);
			}
			return results;
		}

		public Welririx.Core.Result Initialize ()
		{
			// Nothing to prepare; it always reports success.
			return Result.Success;
		}

		#endregion
	}

	#endregion

	#region Child Collections

	[Description("The set of properties to be edited with CollectionEditor.")]
	[ Editor( typeof( SearchRangeCollectionEditor ), typeof( System.Drawing.Design.UITypeEditor ) ) ]
	public class EditBoxCollection : System.Collections.CollectionBase, IStateManager
	{
		/// <summary>
		/// Set by TrackViewState, but SaveViewState and LoadViewState do not consult it.
		/// </summary>
		private bool m_Track = false;
		
		public EditBox this[int index]
		{
			get
			{
				return (EditBox)(this.List[index]);
			}

			set
			{
				List[index] = value;
			}
		}

		public bool IsTrackingViewState
		{
			get
			{
				return this.m_Track;
			}
		}

		public void TrackViewState()
		{
			this.m_Track = true;
		}

		public void LoadViewState (object state)
		{
			// Replaces all current boxes. The state must be an IList whose items are EditBox
			// instances, or the foreach cast throws.
			this.List.Clear();
			
			foreach (EditBox eb in (System.Collections.IList)state)
			{
				this.List.Add(eb);
			}
		}

		public object SaveViewState()
		{
			// Returns the live inner list itself, so later changes to the collection also appear
			// in the saved object.
			return this.List;
		}

		public int Add(EditBox eb)
		{
			return List.Add(eb);
		}

		public void Remove (EditBox eb)
		{
			List.Remove (eb);
		}
	}
	#endregion

	#region ControlBuilder

	public class SearchRangeControlBuilder : ControlBuilder
	{
		public override Type GetChildControlType(string tagName, System.Collections.IDictionary attributes)
		{
			// The suffix match is case-sensitive. For example, "ctl:EditBox" maps to EditBox,
			// while "ctl:editbox" falls through to null.
			if (tagName.EndsWith("EditBox"))
			{
				return typeof(EditBox);
			}
			return null;
		}

		/// <summary>
		/// Forces the element text to be ignored by the ControlBuilder.
		/// </summary>
		public override void AppendLiteralString(string s)
		{

		}
	}

	#endregion

	#region Collection Editor

	public class SearchRangeCollectionEditor : System.ComponentModel.Design.CollectionEditor
	{
		public SearchRangeCollectionEditor(Type type) : base(type)
		{
		}

		protected override bool CanRemoveInstance( object value )
		{
			// Always false, so the designer editor never removes a box.
			return false;
		}

		protected override object CreateInstance( Type itemType )
		{
			// Returns no instance, so the editor cannot supply new boxes.
			return null;
		}
	}

	#endregion
}
