/*
 * A panel that acts as a layout container. It writes only its child controls, so the panel's own
 * element and its style, border and color settings never reach the page output. The constructor
 * sets a 400 by 200 size and a default SearchTitle, which is only stored here. The long run of
 * overrides keeps Panel's behavior unchanged. They add Browsable(false), so designers hide them,
 * and Obsolete, so the compiler warns where code uses them through this type.
 */
#region using
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing;

using Welririx.Core;
using static Welririx.Core.ServerApplication;
#endregion

namespace Welririx.UI.Web.Controls
{
	#region Control Declaration

	/// <summary>
	/// Markup inserted when the control is dropped from the toolbox: a 200px square grid-layout
	/// element with a 1px border.
	/// </summary>
	[ToolboxData("<{0}:SearchGridLayout style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' runat=server></{0}:SearchGridLayout>")]
	public class SearchGridLayout : Panel, IContainerControl
	{
		/// <summary>
		/// Tag-style name for this control type; SearchRange declares a matching constant for its
		/// own type.
		/// </summary>
		public const string ElementName = "SEARCHGRIDLAYOUT";

		#region Default Constructor

		public SearchGridLayout() : base()
		{
			// Plain integers convert to pixel Units, so a new instance is 400px wide and 200px
			// high until markup or code sets Width or Height.
			Height = 200;
			Width = 400;

			this.SearchTitle = "Welririx Custom Search";
		}

		#endregion

		#region Properties

		/// <summary>
		/// Protected so subclasses can read the title directly. Nothing in this class renders it.
		/// </summary>
		protected string m_SearchTitle;
        /// <summary>
        /// The title of the search page being rendered via XML
        /// </summary>
		[Category("Appearance"), Description ("The title for the search page")]
		public string SearchTitle
		{
			get
			{
				return this.m_SearchTitle;
			}

			set
			{
				m_SearchTitle = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Calling only RenderChildren skips Panel's begin and end tags. Because of this,
		/// BackColor, BorderWidth, CssClass and the other hidden properties below are stored but
		/// have no visible effect.
		/// </summary>
		protected override void Render (HtmlTextWriter output)
		{
            this.RenderChildren(output);
		}

		#endregion
        
		#region Unavailable Panel Properites\Mehtods

		/*
		 * 
         * All of the properties and overridden methods are declared
		 * in this manner because we want to hide them in the designer.
		 *
		 */

		#region BackColor

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override Color BackColor
		{
			// Passes straight through to Panel, so values set in markup or code are still kept in
			// the control's state even though they are hidden from the designer.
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
		public override Color BorderColor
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

		#region BorderStyle

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override BorderStyle BorderStyle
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

		#region BorderWidth

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override Unit BorderWidth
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

		#region CssClass

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override string CssClass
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

		#region Font

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override FontInfo Font
		{
			// Get-only because the inherited Font exposes only a getter; its sub-properties are
			// edited on the returned FontInfo.
			get
			{
				return base.Font;
			}
		}

		#endregion

		#region ForeColor

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override Color ForeColor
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

		#region AccessKey

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override string AccessKey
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
		public override bool EnableViewState
		{
			get
			{
				// Still changes view-state behavior when set in code; the attributes only hide it
				// from the designer and warn on use.
				return base.EnableViewState;
			}

			set
			{
				base.EnableViewState = value;
			}
		}

		#endregion

		#region Enabled

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override bool Enabled
		{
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

		#region TabIndex

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override short TabIndex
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

		#region Visible

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override bool Visible
		{
			get
			{
				// Setting Visible to false still suppresses rendering of the whole container,
				// children included, because the base control skips invisible controls.
				return base.Visible;
			}

			set
			{
				base.Visible = value;
			}
		}

		#endregion

		#region ToolTip

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override string ToolTip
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
		
		#region BackImageUrl

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override string BackImageUrl
		{
			get
			{
				return base.BackImageUrl;
			}

			set
			{
				base.BackImageUrl = value;
			}
		}

		#endregion

		#region HorizontalAlign

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override HorizontalAlign HorizontalAlign
		{
			// Like the other hidden members here, this keeps the base value because Render never
			// writes the panel element that would carry it.
			get
			{
				return base.HorizontalAlign;
			}

			set
			{
				base.HorizontalAlign = value;
			}
		}

		#endregion

		#region Wrap

		[Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
		public override bool Wrap
		{
			get
			{
				return base.Wrap;
			}

			set
			{
				base.Wrap = value;
			}
		}

		#endregion

		#endregion

	}

	#endregion
}
