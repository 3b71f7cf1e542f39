/*
 * Renders a color legend for an enumeration. Render builds a positioned div and, for each enum
 * value except a configured none value, adds an inline entry with a 13px color swatch and the
 * value's display text. The enumeration list, none value and display text come from the configured
 * enumeration utility. Colors come from TimeLineViewer.GetScheduleBlockTypeColor, so swatches use
 * the same colors as the viewer's blocks. Subclasses choose the enumeration by setting
 * EnumerationType, which rejects types that are not enums.
 */
#region File Info and Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Welririx.Core.Configuration;
using static Welririx.Core.ServerApplication;
using Welririx.UI.Web.Controls.LinearAsset;

#endregion;

namespace Welririx.UI.Web.Controls.TimeViewer
{
	/// <summary>
	/// Summary description for Legend of Schedule viewer control.
	/// </summary>
	[Designer(typeof(ScheduleViewerLegendDesigner))]
	public class TimeLineViewerLegend : WebControl
	{
		/// <summary>
		/// Gets or sets the enumeration type. Must be an enumeration.
		/// </summary>
		private Type m_EnumerationType;
		public Type EnumerationType
		{
			get
			{
				return m_EnumerationType;
			}
			set
			{
				// Null is accepted and stored without the enum check; only a non-null type that is
				// not an enum throws.
				if (value != null)
				{
					if (!value.IsEnum)
					{
						throw new ArgumentException(
							String.Format(
								"Cannot create an enumeration legend from type {0}; it is not an enumeration.",
								value.FullName
								)
							);
					}
				}
				m_EnumerationType = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			HtmlGenericControl divControl = new HtmlGenericControl("div");
			
			// Unit's string form is used as is, for example "300px"; an unset Unit produces an
			// empty string.
			divControl.Style["WIDTH"] = Width.ToString();
			divControl.Style["HEIGHT"] = Height.ToString();

			divControl.Style["POSITION"] = this.Style["POSITION"];


			divControl.Style["LEFT"] = this.Style["LEFT"];
			divControl.Style["TOP"] = this.Style["TOP"];
			// Taking ClientID as the div ID lets client code find the legend by the same ID the
			// control has on the page.
			divControl.ID = this.ClientID;
			divControl.Attributes["CLASS"] = "Legend";

			WebColorConverter converter = new WebColorConverter();

			EnumerationUtil enumUtil = Welririx.Core.ServerApplication.EnumerationsConfig.GetEnumerationUtil(m_EnumerationType);
			foreach (Enum e in enumUtil)
			{
				// The none value has no block color to show, so it gets no legend entry.
				if (enumUtil.HasNoneValue && enumUtil.NoneValue == e)
				{
					continue;
				}

				string s = enumUtil.GetDisplayText(e);
				Color color = TimeLineViewer.GetScheduleBlockTypeColor(e);

				HtmlGenericControl legendEntryControl = new HtmlGenericControl("nobr");
				divControl.Controls.Add(legendEntryControl);
				legendEntryControl.Style["OVERFLOW"] = "visible";
				legendEntryControl.Style["WIDTH"] = "auto";
				legendEntryControl.Style["HEIGHT"] = "20px";

				legendEntryControl.Style["DISPLAY"] = "inline";
				legendEntryControl.Style["PADDING-RIGHT"] = "20px";
				legendEntryControl.Style["PADDING-BOTTOM"] = "6px";
				legendEntryControl.Style["FLOAT"] = "left";

				HtmlGenericControl swatchControl = new HtmlGenericControl("div");
				legendEntryControl.Controls.Add(swatchControl);
				swatchControl.Style["WIDTH"] = "13px";
				swatchControl.Style["HEIGHT"] = "13px";
				swatchControl.Style["DISPLAY"] = "inline";
				swatchControl.Attributes["CLASS"] = "LegendSwatch";

				// WebColorConverter gives a color name for known colors and "#RRGGBB" for others,
				// either of which CSS accepts.
				swatchControl.Style["BACKGROUND-COLOR"] = converter.ConvertToInvariantString(color);
				swatchControl.Style["MARGIN-RIGHT"]="3px";
				swatchControl.Style["FLOAT"] = "left";

				Literal textControl = new Literal();
				legendEntryControl.Controls.Add(textControl);
				textControl.Text = s;
			}


			// The div tree is created per render and written directly, without being added to
			// Controls, so its parts do not join the page's control tree.
			divControl.RenderControl(writer);
		}

	}
} 
