namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Collections;

	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using System.ComponentModel;

	/// <summary>
	/// Base class for areas that contain other controls.
	/// </summary>
	public abstract class Area : Panel
	{
		/// <summary>
		/// Writes the master div.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="bag">Bag.</param>
		/// <param name="vid">Vid.</param>
		/// <param name="followBottomEdge">Follow bottom edge.</param>
		/// <param name="followRightEdge">Follow right edge.</param>
		/// <param name="expands">If set to <c>true</c> expands.</param>
		/// <param name="headerTitle">Header title.</param>
		/// <param name="disableOverflowX">If set to <c>true</c> disable overflow x.</param>
		/// <param name="applyIE8Hack">If set to <c>true</c> apply IE 8 hack.</param>
		protected void WriteMasterDiv(HtmlTextWriter writer, ControlBag bag, string vid, bool followBottomEdge, bool followRightEdge,
		                              bool expands, string headerTitle, bool disableOverflowX, bool applyIE8Hack)
		{
			if (followBottomEdge)
				bag.Add("followsBottomEdge", true);

			if (followRightEdge)
				bag.Add("followsRightEdge", true);

			// The trimmed value is written back into the style, so both the client bag and any
			// later render see the position without surrounding whitespace.
			if (!string.IsNullOrWhiteSpace(this.Style["POSITION"]))
				this.Style["POSITION"] = this.Style["POSITION"].Trim();
			
			bag.Add("id", this.ClientID, true)
				.Add("position", this.Style["POSITION"], true)
				.Add("left", ServerControlUtils.AddPixels(this.Style["LEFT"]), true)
				.Add("top", ServerControlUtils.AddPixels(this.Style["TOP"]), true)
				.Add("vid", vid, true)
				.Add("disableOverflow", disableOverflowX, true)
				.Add("expands", expands, true);

			// An explicit Height or Width takes precedence over the inline style value. Either one
			// reaches the client only as a minimum size, not a fixed one.
			if (!this.Height.IsEmpty)
				bag.Add("min-height", this.Height.ToString(), true);
			else if (!String.IsNullOrEmpty(this.Style["HEIGHT"]))
				bag.Add("min-height", this.Style["HEIGHT"], true);

			if (!this.Width.IsEmpty)
				bag.Add("min-width", this.Width.ToString(), true);
			else if (!String.IsNullOrEmpty(this.Style["WIDTH"]))
				bag.Add("min-width", this.Style["WIDTH"], true);

			if (!string.IsNullOrWhiteSpace(headerTitle))
				bag.Add("headerTitle", headerTitle, true);

			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			// The master div is left open here. The caller writes the title, table and children
			// into it and must close it with its own RenderEndTag.
			writer.RenderBeginTag(HtmlTextWriterTag.Div); // begin master div
		}

		/// <summary>
		/// Writes a table cell with an indention and the given control.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="child">Child.</param>
		protected virtual void WriteChildItem(HtmlTextWriter writer, Control child)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			writer.AddAttribute("class", "ChildItemIndention");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();

			// An empty grid cell gets a non-breaking space.
			if (child != null)
				child.RenderControl(writer);
			else
				writer.Write("&nbsp;");

			writer.RenderEndTag();
		}

		/// <summary>
		/// Writes a table containing rows and columns of controls. Controls that 
		/// are not positioned will be placed at the end
		/// </summary>
		/// <param name="clientID">Client ID of the parent container.</param>
		/// <param name="writer">HtmlTextWriter to write to.</param>
		/// <param name="controls">The collection of controls to render.</param>
		protected virtual void WriteChildControlTable(string clientID, HtmlTextWriter writer, TableLayoutControlCollection controls)
		{
			// The table id is derived from the container's client id, so it is unique per
			// container.
			string sTableId = clientID + "_ControlTable";
			
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "1px");
			writer.AddAttribute("cellPadding", "0px");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, sTableId);
			writer.RenderBeginTag(HtmlTextWriterTag.Table); // Table

			for (int iRow = 0; iRow < controls.RowCount; iRow++)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				for (int iCol = 0; iCol < controls.ColumnCount; iCol++)
				{
					// Every column but the last is given 1px so it shrinks to its content. The
					// last column takes the remaining width.
					if (iCol < (controls.ColumnCount - 1))
					{// for all controls, restrict the width.
						writer.AddAttribute(HtmlTextWriterAttribute.Width, "1px");
					}
					else
					{// but last (right most) control takes up the rest.
						writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
					}

					// now try to get a control at this position
					Control child = controls.GetAtPosition(iCol, iRow);
					// now pass to WriteChildItem to render it in a td.
					WriteChildItem(writer, child);
				}
				writer.RenderEndTag();
			}

			writer.RenderEndTag();
		}

		/// <summary>
		/// Returns a value that is true when the given controls should generate markup
		/// </summary>
		/// <param name="controls">A list of controls for which to check, if applicable, whether they're visible</param>
		/// <remarks>This method is marked as protected because it relies on distinguishing positioned from unpositioned controls. </remarks>
		protected bool HasControls(TableLayoutControlCollection controls)
		{
			// This is true when the grid has at least one cell, or when any unpositioned child is
			// not a LiteralControl. Literal-only content counts as empty.
			bool bResult = (controls.RowCount > 0 && controls.ColumnCount > 0);
			if (!bResult)
			{
				foreach (Control c in controls)
				{
					if (controls.GetPositionOf(c) == null && !(c is LiteralControl))
					{
						bResult = true;
						break;
					}
				}
			}
			return bResult;
		}
	}

	/// <summary>
	/// Acts as a container for controls on the page
	/// </summary>
	[ToolboxData("<{0}:GroupArea style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:GroupArea>")]
	public class GroupArea : Area, IContainerControl
	{
		/// <summary>
		/// The element name for this control
		/// </summary>
		public const string ElementName = "GROUPAREA";

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupArea" /> class.
		/// </summary>
		public GroupArea()
			: base()
		{
			// m_Controls must exist before the Controls collection is first created, because
			// CreateControlCollection returns this field.
			m_Controls = new TableLayoutControlCollection(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupArea" /> class.
		/// </summary>
		/// <param name="sTitle">The text to display in the title bar</param>
		/// <param name="sIconUrl">The image to display in the title bar</param>
		public GroupArea(string sTitle, string sIconUrl)
			: this()
		{
			m_sIconUrl = sIconUrl;
			m_sTitle = sTitle;
		}

		/// <summary>
		/// Gets or sets the text to display in the title bar
		/// </summary>
		[Category("Appearance")]
		public string Title
		{
			get { return m_sTitle; }
			set { m_sTitle = value; }
		}

		/// <summary>
		/// Gets or sets the icon to display in the title bar
		/// </summary>
		[Category("Appearance")]
		public string IconUrl
		{
			get { return m_sIconUrl; }
			set { m_sIconUrl = value; }
		}

		/// <summary>
		/// Gets or sets whether to increment the dynamically-determined column
		/// in which to place the controls.
		/// </summary>
		[Category("Layout")]
		public bool IndentAutoLayout
		{
			get { return m_bIndentAutoLayout; }
			set { m_bIndentAutoLayout = value; }
		}

		/// <summary>
		/// returns the collection of positioned controls that this contains.
		/// </summary>
		[Browsable(false)]	// use the InnerHtml property of the panel to add controls
		public TableLayoutControlCollection PositionedControls
		{
			get { return m_Controls; }
		}

		/// <summary>
		/// Gets or sets whether to render positioning information for the
		/// right edge.
		/// This property is ignored if <see cref="AutoLayout" /> is enabled.
		/// </summary>
		[Category("Layout")]
		public bool FollowsRightEdge
		{
			get { return m_bFollowsRightEdge; }
			set { m_bFollowsRightEdge = value; }
		}

		/// <summary>
		/// Gets or sets whether to render positioning information for the
		/// bottom edge.
		/// This property is ignored if <see cref="AutoLayout" /> is enabled.
		/// </summary>
		[Category("Layout")]
		public bool FollowsBottomEdge
		{
			get { return m_bFollowsBottomEdge; }
			set { m_bFollowsBottomEdge = value; }
		}

		/// <summary>
		/// Gets or sets whether this group should expand when its contents exceeds its visible area
		/// </summary>
		/// <remarks>This property is ignored if the control follows both the right edge and the bottom edge</remarks>
		[Category("Layout")]
		public bool Expands
		{
			get { return m_bExpands; }
			set { m_bExpands = value; }
		}

		/// <summary>
		/// Gets or sets whether this control should expand to include controls wider than the control's innate width
		/// </summary>
		[Category("Layout")]
		public bool DisableHorizontalOverflow
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets whether to draw lines on the edges of the
		/// auto generated tables
		/// </summary>
		[Category("Debug")]
		public bool DebugShowTableLines
		{
			get { return m_bDebugMode; }
			set { m_bDebugMode = value; }
		}

		/// <summary>
		/// Controls the level of automation for laying out the controls in the container
		/// </summary>
		[Category("Layout")]
		public AutoLayoutStyle LayoutStyle
		{
			get { return m_eLayoutStyle; }
			set { m_eLayoutStyle = value; }
		}

		/// <summary>
		/// Gets or sets whether whether labels of edit boxes and combos are made
		/// wide enough to have their editable boxes line up
		/// </summary>
		[Category("Layout")]
		public bool AlignEditBoxSizes
		{
			get { return m_bAlignEditBoxSizes; }
			set { m_bAlignEditBoxSizes = value; }
		}

		/// <summary>
		/// Override of Panel.Render. Most of what it does is so that the browser will know
		/// where you wanted your controls
		/// </summary>
		/// <param name="writer">The writer to render to</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// do the auto-layout thing
			DoAutoLayout();

			// set the control positions
			this.SetPositionedControlProperties();

			bool bHasControls = HasControls(m_Controls);

			// emit the body
			ControlBag bag = new ControlBag("ipsGroupArea");
			((IWelririxPage)this.Page).Commands.Add(bag);

			// The result of HasControls is passed as the applyIE8Hack argument.
			WriteMasterDiv(writer, bag, ((IWelririxPage)this.Page).ViewId, this.FollowsBottomEdge, this.FollowsRightEdge,
			               m_bExpands, m_sTitle, DisableHorizontalOverflow, bHasControls);

			//We need the markup to be manipulated by the layout engine
			if (m_eLayoutStyle != AutoLayoutStyle.Absolute)
			{
				// Height and Width are cleared only after WriteMasterDiv has copied them into the
				// bag as min-height and min-width. Doing this earlier would drop those values.
				// Absolute layout keeps its fixed size.
				this.Height = Unit.Empty;
				this.Width = Unit.Empty;
			}

			// add title
			if (!string.IsNullOrEmpty(m_sTitle))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dorverenLightFieldSet");
				writer.RenderBeginTag(HtmlTextWriterTag.Span); //tile wrapper

				writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dorverenFieldSetLabel");
				writer.RenderBeginTag(HtmlTextWriterTag.Div); //title

				// The title is escaped before being written as text.
				writer.Write(HtmlUtils.EscapeText(m_sTitle));
				writer.RenderEndTag(); // title

				writer.RenderEndTag(); //tile wrapper
			}

			// iterate through the child controls
			WriteChildControlTable(this.ClientID, writer, m_Controls);

			// Render any controls with no position in the innerHTML before closing the body
			foreach (Control c in m_Controls)
			{
				// Unpositioned controls, including those that GuessPositions could not place, are
				// rendered after the table but still inside the master div.
				if (m_Controls.GetPositionOf(c) == null)
					c.RenderControl(writer);
			}

			// close body
			writer.RenderEndTag();
		}

		/// <summary>
		/// Overrides the base implementation by returns the positional container instead
		/// </summary>
		/// <returns>The controls collection</returns>
		protected override ControlCollection CreateControlCollection()
		{
			// Controls and PositionedControls are the same collection, so anything added through
			// Controls gets table positioning.
			return m_Controls;
		}


		/// <summary>
		/// Does the auto layout based on <see cref="LayoutStyle" />
		/// </summary>
		private void DoAutoLayout()
		{
			// do the autolayout thing
			switch (m_eLayoutStyle)
			{
				case AutoLayoutStyle.Table:
					// Only Table layout guesses positions. Dynamic layout requires every
					// non-literal child to be positioned already and throws otherwise. Absolute
					// layout leaves children as they are.
					GuessPositions();
					break;
				case AutoLayoutStyle.Dynamic:
					// if there are any unpositioned controls, throw an exception
					foreach (Control c in m_Controls.UnpositionedControls)
					{
						if (!(c is LiteralControl))
							throw new InvalidOperationException(string.Format(
								"A control of type {0} did not have its position set.", c.GetType().FullName));
					}
					break;
				case AutoLayoutStyle.Absolute:
				default:
					break;
			}

			// do align editboxsizes if so
			if (this.m_bAlignEditBoxSizes)
				DoAlignEditBoxSizes();
		}

		/// <summary>
		/// Makes all editbox control widths uniform on each row of the auto-generated table.
		/// </summary>
		private void DoAlignEditBoxSizes()
		{
			// iterate through the rows
			for (int iRow = 0; iRow < m_Controls.RowCount; iRow++)
			{
				// The widest label and the widest box part are each taken across the row, then
				// every edit box in that row is set to both. For example, offsets 80 and 100 with
				// widths 200 and 180 give maxLbl 100 and maxNonLbl max(120, 80) = 120, so both
				// boxes become offset 100 and width 220. Unit values are cast to int, which
				// truncates fractions.
				int maxLblOffset = 0;
				int maxNonLblWidth = 0;

				// iterate through the columns
				for (int iColumn = 0; iColumn < m_Controls.ColumnCount; iColumn++)
				{
					// These are the same (first, second) arguments used in the write-back loop
					// below, so both loops visit the same controls.
					var ctrl = m_Controls.GetAtPosition(iColumn, iRow) as EditBox;
					// if not an editbox, we can't do anything
					if (ctrl != null)
					{
						int width = (int)ctrl.Width.Value;
						int lblOffset = (int)ctrl.LabelOffset.Value;
						maxLblOffset = System.Math.Max(maxLblOffset, lblOffset);
						maxNonLblWidth = System.Math.Max(maxNonLblWidth, width - lblOffset);
					}
				}

				// iterate through the columns
				for (int iColumn = 0; iColumn < m_Controls.ColumnCount; iColumn++)
				{
					var ctrl = m_Controls.GetAtPosition(iColumn, iRow) as EditBox;
					// if not an editbox, we can't do anything
					if (ctrl != null)
					{
						ctrl.LabelOffset = new Unit(maxLblOffset);
						ctrl.Width = new Unit(maxLblOffset + maxNonLblWidth);
					}
				}
			}
		}

		/// <summary>
		/// Calculates the positions of the controls if not explicitly set and will add them to
		/// the collection of positioned controls
		/// </summary>
		private void GuessPositions()
		{
			// Only controls with no position take part. Their LEFT and TOP styles are read twice,
			// once here to build the grid and again below to place each control.
			WebControl[] rgctrls = m_Controls.UnpositionedControls;
			ArrayList xcoords = new ArrayList();
			ArrayList ycoords = new ArrayList();

			foreach (WebControl ctrl in rgctrls)
			{
				// sure this is a bit rough, but whatever
				string sLeft = ctrl.Style["LEFT"];
				Unit uLeft = Unit.Parse(sLeft);
				xcoords.Add((int)uLeft.Value);

				string sTop = ctrl.Style["TOP"];
				Unit uTop = Unit.Parse(sTop);
				ycoords.Add((int)uTop.Value);
			}

			xcoords.Sort();
			ycoords.Sort();

			// Fuzz the values
			ArrayList gridxs = new ArrayList();
			// The start value sits far below any real coordinate, so the smallest coordinate
			// always becomes the first grid line. A new line is added only when a value is more
			// than 25 beyond the last line added, not the last value seen. For example, xs 10, 30,
			// 50 give lines 10 and 50, and xs 10, 20, 40, 70 give 10, 40 and 70.
			int prev = -100000;
			foreach (int x in xcoords)
			{
				// gridfuzzlimit is a constant that determines how bad the auto layout sucks.
				// a sane value is somewhere around 25-35.
				if (x - prev > 25)
				{
					gridxs.Add(x);
					prev = x;
				}
			}

			ArrayList gridys = new ArrayList();
			prev = -100000;
			foreach (int y in ycoords)
			{
				// gridfuzzlimit is a constant that determines how bad the auto layout sucks.
				// a sane value is somewhere around 25-35.
				if (y - prev > 25)
				{
					gridys.Add(y);
					prev = y;
				}
			}

			// now go through and assign rows and columns to all of the controls
			foreach (WebControl ctrl in rgctrls)
			{
				string sLeft = ctrl.Style["LEFT"];
				Unit uLeft = Unit.Parse(sLeft);
				int xPos = (int)uLeft.Value;

				string sTop = ctrl.Style["TOP"];
				Unit uTop = Unit.Parse(sTop);
				int yPos = (int)uTop.Value;

				// This finds the largest grid line that is not greater than the coordinate. The
				// loop cannot run below index 0, because the first line is the minimum of the same
				// coordinates. The x grid picks the first index and the y grid picks the second.
				int row = gridxs.Count - 1;
				while ((int)gridxs[row] > xPos)
				{
					row--;
				}
				int col = gridys.Count - 1;
				while ((int)gridys[col] > yPos)
				{
					col--;
				}

				// This shifts every guessed control one step along the first index, which leaves
				// the first slot free.
				if (m_bIndentAutoLayout)
				{
					// this is a hack to make indention work
					row++;
				}

				// When two controls fall into the same cell, only the first one gets the position.
				// Later ones stay unpositioned and are rendered after the table.
				if (m_Controls.GetAtPosition(row, col) == null)
				{
					// set the position and insert the control back into the collection
					m_Controls.SetPosition(ctrl, row, col);
				}
			}
		}

		/// <summary>
		///  Sets the position related properties of positioned controls to their correct values
		///  This should be done before anything is rendered.
		/// </summary>
		private void SetPositionedControlProperties()
		{
			// This runs before any markup is written, so the style changes below are in place when
			// each child renders.
			foreach (Control child in this.m_Controls)
			{
				if (m_Controls.GetPositionOf(child) != null)
				{
					// if webcontrol, make it position relative so it doesn't have to specify an absolute
					// position. If it does, this will be overrided.
					if (child is WebControl)
					{
						((WebControl)child).Style["POSITION"] = "relative";
						((WebControl)child).Style["TOP"] = "0px";
						((WebControl)child).Style["LEFT"] = "0px";
					}

					// The child's own edge following is suppressed, because the group area handles
					// it. A child that follows the right edge and sits in the last column is
					// stretched to 100%, which fills the cell that takes the remaining width.
					if (child is GroupBox)
					{
						((GroupBox)child).SuppressFollowsEdge = true;

						// hmm. this works
						if (((GroupBox)child).FollowsRightEdge && m_Controls.GetPositionOf(child)[0] == this.PositionedControls.ColumnCount - 1)
						{
							((GroupBox)child).Width = new Unit("100%");
						}
					}

					if (child is UserControlContainer)
					{
						((UserControlContainer)child).SuppressFollowsEdge = true;

						// hmm. this works
						if (((UserControlContainer)child).FollowsRightEdge && m_Controls.GetPositionOf(child)[0] == this.PositionedControls.ColumnCount - 1)
						{
							((UserControlContainer)child).Width = new Unit("100%");
						}
					}
				}
			}
		}

		/// <summary>
		/// Specifies which auto layout style to use
		/// </summary>
		public enum AutoLayoutStyle
		{
			/// <summary>
			/// Table based
			/// </summary>
			Table,
			/// <summary>
			/// Pixel precise absolute positioning (the default)
			/// </summary>
			Absolute,
			/// <summary>
			/// Manual coordinates based.
			/// This is a strict layout mode that will examine child control Left,Top
			/// coordinates and auto generate rows.
			/// An exception will be thrown during the rendering process if there
			/// exists any control without Left and Top coordinates set,
			/// </summary>
			Dynamic
		}

		#region private variables

		/// <summary>
		/// This value is exposed through the obsolete m_HeaderHeight property.
		/// </summary>
		static protected readonly int m_iTitleHeight = 45;

		/// <summary>
		/// The icon to display in the title
		/// </summary>
		protected string m_sIconUrl;

		/// <summary>
		/// The text to display in the title
		/// </summary>
		protected string m_sTitle;
		private bool m_bFollowsRightEdge;
		private bool m_bFollowsBottomEdge;
		private bool m_bExpands = true;

		private bool m_bDebugMode;

		private AutoLayoutStyle m_eLayoutStyle = AutoLayoutStyle.Absolute;

		private TableLayoutControlCollection m_Controls;
		/// <summary>
		/// Stores whether all of children editboxs and/or comboboxes should be edit sized.
		/// </summary>
		protected bool m_bAlignEditBoxSizes;

		/// <summary>
		/// Stores whether to add a column to the control's table
		/// This is to compensate for positioned controls getting larger
		/// than the size of their column.
		/// </summary>
		protected bool m_bIndentAutoLayout;
		#endregion

		#region Obsolete/unused properties
		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override HorizontalAlign HorizontalAlign
		{
			get { return base.HorizontalAlign; }
			set { base.HorizontalAlign = value; }
		}

		/// <summary>
		/// This property does nothing. This Control will always support View State.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override bool EnableViewState
		{
			get { return base.EnableViewState; }
			set	{ base.EnableViewState = value; }
		}

        /// <summary>
        /// Unused.
        /// </summary>
        [Obsolete("This property is not used")]
        [Browsable(false)]
        public override string BackImageUrl
		{
			get { return base.BackImageUrl; }
			set { base.BackImageUrl = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override string AccessKey
		{
			get { return base.AccessKey; }
			set { base.AccessKey = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Drawing.Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Drawing.Color BorderColor
		{
			get { return base.BorderColor; }
			set { base.BorderColor = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Web.UI.WebControls.BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set { base.BorderStyle = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Web.UI.WebControls.Unit BorderWidth
		{
			get { return base.BorderWidth; }
			set { base.BorderWidth = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override bool Enabled
		{
			get { return base.Enabled; }
			set { base.Enabled = value; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Web.UI.WebControls.FontInfo Font
		{
			get { return base.Font; }
		}

		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override System.Drawing.Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}
		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override short TabIndex
		{
			get { return base.TabIndex; }
			set { base.TabIndex = value; }
		}
		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override string ToolTip
		{
			get { return base.ToolTip; }
			set { base.ToolTip = value; }
		}
		/// <summary>
		/// Unused.
		/// </summary>
		[Obsolete("This property is not used")]
		[Browsable(false)]
		public override bool Visible
		{
			get { return base.Visible; }
			set	{ base.Visible = value;	}
		}
		#endregion

		#region deprecated properties

		/// <summary>
		/// The text to display in the title bar
		/// </summary>
		[Obsolete("Use Title property instead")]
		[Browsable(false)]
		public string GroupBoxTitle
		{
			get { return this.Title; }
			set { this.Title = value; }
		}
		#endregion

		[Obsolete("use m_sTitle field instead")]
		protected string m_GroupBoxTitle
		{
			get { return m_sTitle; }
		}
		[Obsolete("use m_iTitleHeight field instead")]
		protected int m_HeaderHeight
		{
			get { return m_iTitleHeight; }
		}
		[Obsolete("use m_sIconUrl field instead")]
		protected string m_IconUrl
		{
			get { return m_sIconUrl; }
		}

		#region obsolete properties
		/// <summary>
		/// An obsolete property that you should feel obsolete for using.
		/// </summary>
		[Obsolete("Use LayoutStyle property instead")]
		[Browsable(false)]
		public bool AutoLayout
		{
			get { return m_eLayoutStyle == AutoLayoutStyle.Table; }
			// Setting this to false always selects Absolute, even if Dynamic was set before.
			set { m_eLayoutStyle = value ? AutoLayoutStyle.Table : AutoLayoutStyle.Absolute; }
		}
		#endregion // obsolete method
	}

	/// <summary>
	/// A tile panel acts as a container for controls on the page with dorverenTilePanel styling,
	/// e.g width: 16.65%; display: inline-block; margin: 0.5px; padding: 0%; vertical-align: top;
	/// </summary>
	public class ipsTilePanel : GroupArea
	{
		/// <summary>
		/// Render the HTML of the control, makes sure it has the proper class applied.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			// This class attribute is pending on the writer, so it attaches to the next begin tag,
			// which is the master div written by WriteMasterDiv.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dorverenTilePanel");
			base.Render(writer);
		}
	}
}
