/*
 * Draws a linear asset in a web page as a GIS map strip above a schematic strip, with one or two
 * rulers along the lineage axis. The host sets lineage range, units, asset key and
 * distance-marking sections through the properties. The base viewer then calls GetRulers,
 * RenderRulerHeaders and CreateAdditionalTableCells to get its rows. Each ruler either shows plain
 * distance in a chosen unit or, through the nested marking-section types, shows posted distance
 * markers that map piecewise-linearly onto lineage. Subclasses supply the schematic content and
 * the asset's type name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.GIS;

using Welririx.AssetManagement;

using Welririx.Core.Configuration;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls.LinearAsset
{
	[Designer(typeof(LinearAssetViewerDesigner))]
	public abstract class LinearAssetViewer : LinearViewer
	{
		//The following values were set to match the original working values of 134 and 277, as they are not directly proportional
		public static readonly int SchematicHeight = 134; 
		/// <summary>
		/// Pixel height of the GIS row. RenderGISHeader and RenderGIS reuse it, and
		/// CreateAdditionalTableCells reports it as that row's height.
		/// </summary>
		public static readonly int GISViewHeight = 277; 

		/// <summary>
		/// Zero means no asset is selected. The GIS header and the GIS body then both switch to the
		/// "gisAssetKeyNotSet" placeholder.
		/// </summary>
		protected int m_AssetKey;
		protected string m_AssetDisplayName;

		public LinearAssetViewer()
		{
			// The collection starts empty, so distance-marker rulers draw nothing until
			// AddDistanceMarkingSection is called.
			m_DistanceMarkings = new DistanceMarkingSectionCollection();
			// By default RenderGIS embeds a live map control rather than pushing state to the
			// client.
			RenderMap = true;
		}

		[Browsable(false)]
		public double BeginLineage
		{
			get { return m_BeginLineage; }
			set { m_BeginLineage = value; }
		}

		[Browsable(false)]
		public bool RenderMap{get;set;}

		[Browsable(false)]
		public double EndLineage
		{
			get { return m_EndLineage; }
			set { m_EndLineage = value; }
		}

		[Browsable(false)]
		public double ScrollCenterLineage
		{
			get { return m_ScrollCenter; }
			set { m_ScrollCenter = value; }
		}

		[Browsable(false)]
		public double PixelsPerUnit
		{
			get { return m_PixelsPerUnit; }
			set	
			{ 
				// Zero or negative scales are rejected with ArgumentException, so the stored scale
				// stays positive.
				if (value > 0)
					m_PixelsPerUnit = value; 
				else
					throw new ArgumentException("value must be greater than zero", "PixelsPerUnit");
			}
		}

		[Browsable(false)]
		public LinearUnit NeutralUnit
		{
			get { return m_NeutralUnit; }
			set { m_NeutralUnit = value; }
		}

		[Browsable(false)]
		public LinearUnit TopLineageRulerUnit
		{
			// Slot 0 of the two-slot ruler arrays is the top ruler and slot 1 is the bottom ruler.
			get { return m_LineageRulerUnits[0]; }
			set { m_LineageRulerUnits[0] = value; }
		}

		[Browsable(false)]
		public LinearUnit BottomLineageRulerUnit
		{
			get { return m_LineageRulerUnits[1]; }
			set { m_LineageRulerUnits[1] = value; }
		}

		[Browsable(false)]
		public LinearUnit GISUnit
		{
			get { return m_GISUnit; }
			set { m_GISUnit = value; }
		}

		[Browsable(false)]
		public bool ShowTopDistanceMarkers
		{
			// When true, this flag beats TopLineageRulerUnit in GetRulers, so the top ruler shows
			// markers instead of plain distance.
			get { return m_ShowDistanceMarkerRuler[0]; }
			set { m_ShowDistanceMarkerRuler[0] = value; }
		}

		[Browsable(false)]
		public bool ShowBottomDistanceMarkers
		{
			get { return m_ShowDistanceMarkerRuler[1]; }
			set { m_ShowDistanceMarkerRuler[1]	= value; }
		}

		[Browsable(false)]
		public bool CreateWorkOrderFromRuler
		{
			get { return m_CreateWorkOrderFromRuler; }
			set { m_CreateWorkOrderFromRuler = value; }
		}


		public void AddDistanceMarkingSection(string displayName, double beginLineage, double endLineage, double beginMarking, double endMarking)
		{
			// The section constructor throws if either range is empty. Overlap with earlier
			// sections is not checked here; that happens on the next sorted read of the
			// collection.
			m_DistanceMarkings.Add(new DistanceMarkingSection(beginLineage, endLineage, beginMarking, endMarking, displayName));
		}

		[Category("Welririx Rules"),
		Description("The server method to call to zoom on a feature")]
		public string FeatureZoomRuleName
		{
			get { return m_FeatureZoomRuleName; }
			set { m_FeatureZoomRuleName = value; }
		}
		
		[Category("Welririx Rules"),
		Description("The server method to call to delete a feature")]
		public string FeatureDeleteRuleName
		{
			get { return m_FeatureDeleteRuleName; }
			set { m_FeatureDeleteRuleName = value; }
		}
		
		[Category("Welririx Rules"),
		Description("The server method to call to add a feature")]
		public string FeatureAddRuleName
		{
			get { return m_FeatureAddRuleName; }
			set { m_FeatureAddRuleName = value; }
		}
	
		[Category("Access"),
		Description("The access Id required to zoom on a feature")]
		public int FeatureZoomAccessId
		{
			get { return m_FeatureZoomAccessId; }
			set { m_FeatureZoomAccessId = value; }
		}
		
		[Category("Access"),
		Description("The access id required to delete a feature")]
		public int FeatureDeleteAccessId
		{
			get { return m_FeatureDeleteAccessId; }
			set { m_FeatureDeleteAccessId = value; }
		}
		
		[Category("Access"),
		Description("The access id required to add a feature")]
		public int FeatureAddAccessId
		{
			get { return m_FeatureAddAccessId; }
			set { m_FeatureAddAccessId = value; }
		}

		[Category("Welririx Rules"),
		Description("The rule to run when zooming on the Asset (By clicking the link in the title)")]
		public string ZoomRuleName
		{
			get { return m_ZoomRuleName; }
			set { m_ZoomRuleName = value; }
		}

		[Browsable(false)]
		public string RangeDescription
		{
			get { return m_RangeDescription; }
			set { m_RangeDescription = value; }
		}

		[Description("The asset display name of the main asset shown in the viewer.")]
		[Browsable(false)]
		public string AssetDisplayName
		{
			get { return m_AssetDisplayName; }
			set { m_AssetDisplayName = value; }
        }

		[Browsable(false)]
		public int AssetKey
		{
			get { return m_AssetKey; }
			set { m_AssetKey = value; }
		}

		/// <summary>
		/// Only stores the value in m_ReferencePoint; nothing in this class reads it back.
		/// </summary>
		public void SetReferencePoint(double lineage)
		{
			m_ReferencePoint = lineage;
		}

		public bool GISViewCollapsed
		{
			get{ return m_GisViewCollapsed; }
			set{ m_GisViewCollapsed = value; }
		}

		public bool SchematicViewCollapsed
		{
			get { return m_SchematicViewCollapsed; }
			set { m_SchematicViewCollapsed = value; }
		}

		/// <summary>
		/// Parallel to m_LineageRulerUnits: index 0 is the top ruler and index 1 is the bottom
		/// ruler.
		/// </summary>
		protected bool[] m_ShowDistanceMarkerRuler = new bool[]{false,false};
		/// <summary>
		/// By default the top ruler is in meters and the bottom slot is empty, so only one ruler
		/// appears unless the host sets more.
		/// </summary>
		protected LinearUnit[] m_LineageRulerUnits = new LinearUnit[]{LinearUnit.Meters,null};

		/// <summary>
		/// The neutral unit is the unit lineage values are stored in. DistanceRuler converts from
		/// it to each ruler's display unit.
		/// </summary>
		protected LinearUnit m_GISUnit = LinearUnit.Feet;
		protected LinearUnit m_NeutralUnit = LinearUnit.Feet;

		protected DistanceMarkingSectionCollection m_DistanceMarkings;

		protected string m_RangeDescription;
		protected string m_ZoomRuleName;

		//abstract methods used in LinearAssetViewer
		protected abstract string GetAssetMoniker();
		protected abstract string GetAssetTypeDisplayName();

		protected abstract System.Web.UI.Control RenderSchematic(int width);
		protected abstract System.Web.UI.Control RenderSchematicHeaders();

		/// <summary>
		/// Builds one ruler slot per entry of m_LineageRulerUnits. A marker ruler takes priority
		/// over a unit ruler. A slot with markers off and a null unit stays null, so the returned
		/// array can contain nulls. With the defaults the result is a meters ruler on top and null
		/// below.
		/// </summary>
		protected override LinearViewer.Ruler[] GetRulers()
		{
			LinearViewer.Ruler[] rulers = new LinearViewer.Ruler[m_LineageRulerUnits.Length];
			
			for (int i = 0; i < rulers.Length; ++i)
			{
				if (m_ShowDistanceMarkerRuler[i])
				{
					rulers[i] = new DistanceMarkerRuler(m_BeginLineage, m_EndLineage, m_NeutralUnit, m_DistanceMarkings);
				}
				else if (m_LineageRulerUnits[i] != null)
				{
					rulers[i] = new DistanceRuler(m_BeginLineage, m_EndLineage, m_LineageRulerUnits[i], m_NeutralUnit);
				}
			}
	
			return rulers;
		}

		protected override System.Web.UI.Control RenderRulerHeaders()
		{
			// For each slot, picks the label text using the same precedence as GetRulers, so the
			// legend lines up with the rulers.
			int n_Rulers = m_LineageRulerUnits.Length;
			// Splits the total ruler height among the rulers, minus the gaps between them. For
			// example, with a total height of 40 and a gap of 4, two rulers get (40 - 4) / 2 = 18
			// pixels each and a top step of (40 + 4) / 2 = 22.
			int rulerHeight = (LinearViewer.RulerHeight - (n_Rulers - 1) * LinearViewer.m_RulerGapSize) / n_Rulers;
			int rulerTop = (LinearViewer.RulerHeight + LinearViewer.m_RulerGapSize) / n_Rulers;
			int top = 0;
			Panel legend = new Panel();
			legend.CssClass = "RulerLegend";
			legend.Width = new Unit(LinearViewer.LeftSideWidth + 1);
			legend.Height = new Unit(LinearViewer.RulerHeight);
			for (int i = 0; i < n_Rulers; ++i)
			{
				string labelText = null;
				if (m_ShowDistanceMarkerRuler[i])
				{
					labelText = "Distance Markers";
				}
				else if (m_LineageRulerUnits[i] != null)
				{
					labelText = m_LineageRulerUnits[i].UnitName;
				}

				if (labelText != null)
				{
					Label label = new Label();
					legend.Controls.Add(label);
					label.Text = labelText;
					// Reserves 4 pixels beside the label and never lets the width go negative.
					label.Width = new Unit(Math.Max(0, LinearViewer.LeftSideWidth - 4));
					label.Height = new Unit(rulerHeight);
					label.Style["POSITION"] = "absolute";
					// The first label sits 2 pixels down. Later labels sit at multiples of the
					// ruler step, so in the example above the second label is at 22px.
					top = i == 0 ? 2 : i * rulerTop;
					label.Style["TOP"] = top + "px";
					label.Style["LEFT"] = "0px";
					label.Style["OVERFLOW"] = "hidden";
					label.Style["PADDING-RIGHT"] = "2px";
				}
			}
                    
			return legend;
		}

		protected virtual System.Web.UI.Control RenderGISHeader()
		{
			System.Web.UI.HtmlControls.HtmlGenericControl headerCell = new HtmlGenericControl("div");
			headerCell.Style["WIDTH"] = LinearViewer.LeftSideWidth + "px";
			headerCell.Style["HEIGHT"] = GISViewHeight + "px";
			// The CSS class tells the page whether an asset is loaded, matching the placeholder
			// that RenderGIS returns when the key is zero.
			headerCell.Attributes.Add("Class", m_AssetKey == 0 ? "gisAssetKeyNotSet" : "gisAssetKeySet");

			return headerCell;
		}

		/// <summary>
		/// With an asset key, builds an absolutely positioned container and tries to load the asset
		/// and set up a map state centred on it. If the load or the map setup fails, the container
		/// is returned empty. Without a key, it returns a blank placeholder of the requested width.
		/// </summary>
		protected virtual System.Web.UI.Control RenderGIS(int width)
		{
			if (m_AssetKey != 0)
			{
				HtmlGenericControl newGISdiv = new HtmlGenericControl("div");
				newGISdiv.Style["WIDTH"] = "100%";
				newGISdiv.Style["HEIGHT"] = GISViewHeight + "px";
				newGISdiv.Style["POSITION"] = "absolute";
				newGISdiv.Style["TOP"] = "0px";
				newGISdiv.Style["LEFT"] = "0px";
				newGISdiv.ID = "GisImageContainer";
				// The asset key is exposed to client script as an attribute on the container.
				newGISdiv.Attributes["AssetId"] = m_AssetKey.ToString();

				string mapOuterControlName = "LinearViewerMapDrawer";

				// The page must implement IWelririxPage, or this cast throws.
				IAccessUser user = ((IWelririxPage)Page).CurrentUser;
				MapApplication mapApp = new MapApplication(user);
				// The asset is created by type name through the server application, with the
				// current user, and then loaded by key.
				IAsset asset = (IAsset) ServerApplication.NewComponent("Welririx.AssetManagement.Asset", user);
				Welririx.Core.Business.IComponent assetComponent = asset;

				asset.AssetKey = m_AssetKey;
				Result res = asset.Load();
				if (res.IsSuccess)
				{
					// The map state is tied to a fixed applet name and to this single asset. The
					// second IsSuccess check runs on the result after this call's result has been
					// added in.
					res += mapApp.InitMapState("AssetManagement.Roadway.RoadwayInfoViewerApplet.LinearViewer","0", new Welririx.Core.Business.IComponent[]{assetComponent},true);
					if (res.IsSuccess)
					{
						if (RenderMap)
						{
							// An inner div fills the container so the map control takes the full
							// GIS row.
							System.Web.UI.HtmlControls.HtmlGenericControl mapImg = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
							mapImg.ID = "mapOuter";
							mapImg.Style["position"] = "relative";
							mapImg.Style["left"] = "0px";
							mapImg.Style["top"] = "0px";
							mapImg.Style["width"] = "100%";
							mapImg.Style["height"] = "100%";
							newGISdiv.Controls.Add(mapImg);
							Map map = new Map();
							mapImg.Controls.Add(map);
							map.HasHeader = false;
							map.HasTitle = false;
							map.AllowsSearching = false;
							map.HasCompactLegend = true;
							map.HasCompactNavBar = true;
							// This uses the same control ID that the else branch targets, so both
							// paths address the same map on the client.
							map.ID = mapOuterControlName;
							map.State = mapApp.State;
						}
						else
						{
							// Instead of rendering a map, client markers are cleared and the
							// serialized map state is queued as a command that sets the value of
							// the control with the map's ID.
							mapApp.State.ClearClientMarkers();
							((IWelririxPage)Page).AddCommand(new CmdSetControlValue(mapOuterControlName, AppletUtils.ObjectToString(mapApp.State)));
						}
					}
				}

				return newGISdiv;
			}
			else
			{
				// Placeholder used when no asset is selected. Its width comes from the caller
				// rather than 100%.
				HtmlGenericControl panel = new HtmlGenericControl("div");
				panel.Style["WIDTH"] = width + "px";
				panel.Style["HEIGHT"] = GISViewHeight + "px";
				panel.Attributes.Add("Class", "gisAssetKeyNotSet");
				return panel;
			}	
		}


		/// <summary>
		/// Creates the view for all viewing given the amount of room available to the viewer
		/// </summary>
		/// <param name="featureTableWidth"></param>
		/// <param name="leftSides">An array to contain the controls of the left side of the table</param>
		/// <param name="rightSides"></param>
		/// <param name="allowRightSideVScroll"></param>
		/// <param name="pixelHeights"></param>
		/// <param name="leftTitles"></param>
		/// <param name="rightTitles"></param>
		/// <param name="initiallyCollapsed"></param>
		protected override void CreateAdditionalTableCells(int featureTableWidth, out System.Web.UI.Control[] leftSides, out System.Web.UI.Control[] rightSides, out bool[] allowRightSideVScroll, out int[] pixelHeights, out string[] leftTitles, out string[] rightTitles, out bool[] initiallyCollapsed)
		{
			// All four controls are built before the titles, so RenderGIS has already tried to
			// load the asset by the time the titles are formatted.
			System.Web.UI.Control schematicControl = RenderSchematic(featureTableWidth);
			System.Web.UI.Control schematicHeadersControl = RenderSchematicHeaders();
			System.Web.UI.Control gisHeadersControl = RenderGISHeader();

			System.Web.UI.Control GISControl = RenderGIS(featureTableWidth);

			string javascriptCall = "";
			// The zoom link is added only when a zoom rule name is set. Without one, the span
			// carries no attributes and is not clickable.
			if (m_ZoomRuleName != null && m_ZoomRuleName != String.Empty)
			{
				// Both arguments go through JSUtils.Quote so they can sit inside the single-quoted
				// onclick attribute.
				javascriptCall = String.Format("class='ZoomLink' onclick='queueEvent ({0}, {1}, null, null, false);'", JSUtils.Quote(m_ZoomRuleName), JSUtils.Quote(this.ClientID));
			}
			// The display name is HTML-escaped, but the span markup is left raw so that the
			// localized title string can embed it as HTML.
			string assetDisplayName = String.Format("<span {0}>{1}</span>", javascriptCall, HtmlUtils.EscapeText(m_AssetDisplayName));
			string rightTitle = "";
			// The localized title takes three arguments: the escaped asset type name, the span
			// markup and the escaped range description.
			ServerApplication.Strings.LoadLocalString(ref rightTitle, null, "LinearAssetViewer_Title", HtmlUtils.EscapeText(this.GetAssetTypeDisplayName()), assetDisplayName, HtmlUtils.EscapeText(m_RangeDescription));				
			
			string leftTitle = "";
			ServerApplication.Strings.LoadLocalString(ref leftTitle, null, "LinearAssetViewer_LegendTitle");
			
			string gisTitle = "";
			ServerApplication.Strings.LoadLocalString(ref gisTitle, null, "LinearAssetViewer_GISViewTitle");
			
			// All six output arrays are parallel. Index 0 is the GIS row, which has no legend
			// control and an empty left title. Index 1 is the schematic row.
			leftSides = new System.Web.UI.Control[2] {(Control)null,  schematicHeadersControl};
			rightSides = new System.Web.UI.Control[2]{GISControl, schematicControl};
			pixelHeights = new int[] {GISViewHeight,SchematicHeight};
			leftTitles = new string[2]{"",leftTitle};
			rightTitles = new string[2]{gisTitle,rightTitle};
			initiallyCollapsed = new bool[2]{m_GisViewCollapsed, m_SchematicViewCollapsed};
			// Only the GIS row may scroll vertically.
			allowRightSideVScroll = new bool[2]{true,false};			
		}

		/// <summary>
		/// A ruler that labels lineage in a display unit, converted from the neutral unit in which
		/// lineages are stored.
		/// </summary>
		[ToolboxItem(false)]
		private class DistanceRuler : LinearViewer.Ruler
		{
			protected LinearUnit m_DisplayUnit;
			protected LinearUnit m_NeutralUnit;

			internal DistanceRuler(double beginLineage, double endLineage, LinearUnit displayUnit, LinearUnit neutralUnit) : base(beginLineage, endLineage)
			{
				m_DisplayUnit = displayUnit;
				m_NeutralUnit = neutralUnit;
			}
            
			internal LinearUnit DisplayUnit
			{
				get{ return m_DisplayUnit; }
				set{ m_DisplayUnit = value; }
			}

			internal LinearUnit NeutralUnit
			{
				get{ return m_NeutralUnit; }
				set{ m_NeutralUnit = value; }
			}

			protected override void RenderAllSegments(Control ticksDiv, Control numbersDiv)
			{
				// The ruler's lineage range is converted into display-unit values. Ticks are
				// chosen in display units, while pixel positions are still computed from lineage.
				double startValue = m_StartLineage;
				double endValue = m_EndLineage;
        
				startValue = UnitOfMeasure.Convert(startValue, m_NeutralUnit, m_DisplayUnit);
				endValue = UnitOfMeasure.Convert(endValue, m_NeutralUnit, m_DisplayUnit);
        
				double swing = (endValue - startValue);
                
        
				// The display-unit distance that spans the ideal tick spacing in pixels. For
				// example, an ideal spacing of 80 on an 800-pixel ruler covering 1000 units gives
				// 100 units per major tick, before ChooseNiceInterval adjusts it.
				double ideal = (double)m_IdealTickSpacing / (double)m_PixelWidth * swing;
                
				double chosenInterval;
				double chosenSubInterval;
				int decimalPlaces;

				MiscUtils.ChooseNiceInterval(ideal, out chosenInterval, out chosenSubInterval, out decimalPlaces);
                
				// The whole ruler is drawn as one segment with no label and no end borders.
				RenderSegment(m_StartLineage, m_EndLineage, startValue, endValue, 
					chosenInterval, chosenSubInterval, decimalPlaces, ticksDiv, 
					numbersDiv, "", false);
			}
            
			/// <summary>
			/// Draws one stretch of ruler between two lineages, given the values shown at its ends.
			/// It places a tick div at each sub-interval and a number at each major interval.
			/// Values are mapped linearly back to lineage and then to pixels relative to the
			/// segment's left edge.
			/// </summary>
			protected void RenderSegment(
				double startLineage, double endLineage, 
				double startValue, double endValue, 
				double interval, double subInterval, 
				int decimalPlaces, 
				Control ticksDiv, Control numbersDiv, string segmentLabel, bool endBorders
				)
			{
				// Marker segments get 2-pixel borders at both ends. These widen the segment and
				// shift the marks inside it.
				int endBorderSize = endBorders ? 2 : 0;
				// x1 and x2 are the segment ends in whole pixels along the full ruler width. For
				// example, on an 800-pixel ruler over lineage 0 to 1000, a segment from 250 to 500
				// spans pixels 200 to 400.
				double x1 = (startLineage - m_StartLineage) / (m_EndLineage - m_StartLineage) * m_PixelWidth;
				x1 = Math.Floor(x1);

				double x2 = (endLineage - m_StartLineage) / (m_EndLineage - m_StartLineage) * m_PixelWidth;
				x2 = Math.Floor(x2);

				HtmlGenericControl tickSegmentDiv = new HtmlGenericControl("div");
				ticksDiv.Controls.Add(tickSegmentDiv);
				tickSegmentDiv.Attributes["class"] = "RulerMarkingsSection";
				tickSegmentDiv.Style["POSITION"] = "absolute";
				tickSegmentDiv.Style["TOP"] = "0px";
				// The segment div starts one pixel left of x1, and its width adds the border size.
				tickSegmentDiv.Style["LEFT"] = (x1 - 1) + "px";
				tickSegmentDiv.Style["HEIGHT"] = "100%";
				tickSegmentDiv.Style["WIDTH"] = (x2 - x1 + endBorderSize) + "px";
				tickSegmentDiv.Style["OVERFLOW"] = "hidden";
				tickSegmentDiv.Style["BORDER-LEFT-WIDTH"] = endBorderSize + "px";
				tickSegmentDiv.Style["BORDER-RIGHT-WIDTH"] = endBorderSize + "px";
        
				HtmlGenericControl numberSegmentDiv = new HtmlGenericControl("div");
				numbersDiv.Controls.Add(numberSegmentDiv);
				numberSegmentDiv.Attributes["class"] = "RulerMarkingsSection";
				numberSegmentDiv.Style["POSITION"] = "absolute";
				numberSegmentDiv.Style["TOP"] = "0px";
				numberSegmentDiv.Style["LEFT"] = (x1 - 1) + "px";
				numberSegmentDiv.Style["HEIGHT"] = "100%";
				numberSegmentDiv.Style["WIDTH"] = (x2 - x1 + endBorderSize) + "px";
				numberSegmentDiv.Style["OVERFLOW"] = "hidden";
				numberSegmentDiv.Style["BORDER-LEFT-WIDTH"] = endBorderSize + "px";
				numberSegmentDiv.Style["BORDER-RIGHT-WIDTH"] = endBorderSize + "px";

				// The first sub-tick is the smallest multiple of subInterval at or above
				// startValue. For example, a start of 123.4 with a sub-interval of 10 gives 130.
				double firstSubValue = subInterval * Math.Ceiling(startValue/subInterval);
            
				for(double d = firstSubValue; d<=endValue; d = d + subInterval)
				{
					
					// Maps the display value back into this segment's lineage range. For example,
					// value 150 in a segment showing 100 to 200 over lineage 0 to 1000 gives
					// lineage 500.
					double lineage = (d - startValue)/(endValue - startValue) * (endLineage - startLineage) + startLineage;
					double x = (lineage - m_StartLineage) / (m_EndLineage - m_StartLineage) * m_PixelWidth;

					HtmlGenericControl tick = new HtmlGenericControl("div");
					tickSegmentDiv.Controls.Add(tick);
					tick.Style["BORDER-LEFT"] = "solid black 1px;";
					tick.Style["POSITION"] = "absolute";

                    
					tick.Style["TOP"] = "0px";
					// The tick position is made relative to the segment div by subtracting x1 and
					// the border size.
					tick.Style["LEFT"] = Math.Round(x - x1 - endBorderSize) + "px";
					tick.Style["HEIGHT"] = "100%";
				}
            
				double firstMajorValue = interval * Math.Ceiling(startValue/interval);
				// Builds a format with the right number of decimals, for example "0.00" for 2
				// places. The template holds 20 zeros, so decimalPlaces must stay at or below 20
				// or Substring throws.
				string shortValueFormat = decimalPlaces <= 0 ? "0" : "0.00000000000000000000".Substring(0, 2 + decimalPlaces);

				double previousX = 0;
				for (double d = firstMajorValue; d<=endValue; d = d + interval)
				{
					double lineage = (d - startValue)/(endValue - startValue) * (endLineage - startLineage) + startLineage;
					double x = (lineage - m_StartLineage) / (m_EndLineage - m_StartLineage) * m_PixelWidth;
					
					HtmlGenericControl number = new HtmlGenericControl("div");
					numberSegmentDiv.Controls.Add(number);
					number.Attributes["CLASS"] = "rulerTick";
					number.Style["BORDER-LEFT-WIDTH"] = "1px;";
					number.Style["POSITION"] = "absolute";
					number.Style["TOP"] = "0px";					                   
					// A number that would land exactly on the segment's left edge is moved to
					// pixel 1. The value is only used within this iteration.
					previousX = (x - x1 - endBorderSize) == 0 ? 1 : (x - x1 - endBorderSize);
					number.Style["LEFT"] = Math.Round(previousX) + "px";
					number.Style["HEIGHT"] = "100%";
					number.InnerText = string.Format("{0:" + shortValueFormat + "}", d);
				}

				// A non-empty label is drawn inside the tick strip and is also set as the
				// segment's tooltip.
				if (segmentLabel != null && segmentLabel != string.Empty)
				{
					HtmlGenericControl lab = new HtmlGenericControl("div");
					tickSegmentDiv.Controls.Add(lab);
					lab.Attributes["CLASS"] = "RulerSegmentLabel";
					lab.Style["POSITION"] = "absolute";
					lab.InnerText = segmentLabel;
					tickSegmentDiv.Attributes["TITLE"] = segmentLabel;
				}
			}
		}

		/// <summary>
		/// A ruler that shows posted distance markings. Each marking section is drawn as its own
		/// bordered segment, and all segments share one tick interval.
		/// </summary>
		[ToolboxItem(false)]
		private class DistanceMarkerRuler : LinearAssetViewer.DistanceRuler
		{
			DistanceMarkingSectionCollection m_Markers;
            
			/// <summary>
			/// Display and neutral units are both set to the neutral unit, because this ruler shows
			/// marking values rather than converted lineage.
			/// </summary>
			internal DistanceMarkerRuler(double beginLineage,  double endLineage, LinearUnit neutralUnit, DistanceMarkingSectionCollection markers) : base(beginLineage, endLineage, neutralUnit, neutralUnit)
			{
				m_Markers = markers;
			}
            
			protected override void RenderAllSegments(Control ticksDiv, Control numbersDiv)
			{
				if (m_Markers != null && m_Markers.Count > 0)
				{
					// These are the first section that reaches the view start and the last section
					// that begins before the view end. Together they bound the markings used to
					// size the ticks.
					DistanceMarkingSection sectionAtStart = m_Markers.FindFirstSection(m_StartLineage);
					DistanceMarkingSection sectionAtEnd = m_Markers.FindLastSection(m_EndLineage);
					if (sectionAtStart == null || sectionAtEnd == null) return; // no section reaches into the view

					double markingSwing = sectionAtEnd.EndMarking - sectionAtStart.BeginMarking;
					double lineageSwing = sectionAtEnd.EndLineage - sectionAtStart.BeginLineage;

					// The pixel width those sections would cover at the current scale. Sections
					// extending past the view make this wider than the ruler.
					double pixelSwing = lineageSwing / (m_EndLineage - m_StartLineage) * m_PixelWidth;

					// The ideal tick spacing expressed in marking units. For example, 80 pixels
					// over a pixel swing of 400 covering 20 marking units gives 4 units per tick.
					double ideal = (double)m_IdealTickSpacing / pixelSwing * markingSwing;
                
					double chosenInterval;
					double chosenSubInterval;
					int decimalPlaces;

					MiscUtils.ChooseNiceInterval(ideal, out chosenInterval, out chosenSubInterval, out decimalPlaces);

					// Every section in the collection is rendered, not only those inside the view.
					// Each is passed its own marking range and its display name as the label.
					foreach (DistanceMarkingSection markerSection in m_Markers)
					{
						RenderSegment(
							markerSection.BeginLineage, markerSection.EndLineage,
							markerSection.BeginMarking, markerSection.EndMarking,
							chosenInterval, chosenSubInterval, decimalPlaces,
							ticksDiv, numbersDiv, markerSection.DisplayName, true
							);
					}
				}
			}
        
		}


		/// <summary>
		/// Maps one lineage range onto one marking range linearly. Both ranges are normalized so
		/// begin is not above end, so markings that run opposite to lineage are stored as
		/// increasing.
		/// </summary>
		protected class DistanceMarkingSection : IComparable
		{
			#region Constructor

			public DistanceMarkingSection(double beginLineage, double endLineage,
				double beginMarking, double endMarking, string displayName)
			{
				m_BeginLineage = Math.Min(beginLineage, endLineage);
				m_EndLineage   = Math.Max(beginLineage, endLineage);

				m_BeginMarking = Math.Min(beginMarking, endMarking);
				m_EndMarking = Math.Max(beginMarking, endMarking);

				m_DisplayName = displayName;
                
				// Empty ranges are rejected because the conversion factor divides by the lineage
				// span, and converting back divides by the factor.
				if (m_BeginLineage == m_EndLineage)
					throw new ArgumentException("Begin and end lineage may not be the same.");
				if (m_BeginMarking == m_EndMarking)
					throw new ArgumentException("Begin and end marking may not be the same");

				// Marking units per lineage unit. For example, lineage 100 to 300 with markings 0
				// to 2 gives 0.01.
				m_ConversionFactor = (m_EndMarking - m_BeginMarking) / (m_EndLineage - m_BeginLineage);
			}

			#endregion


			public double ConvertLineageToMarking(double lineage)
			{
				// The range is inclusive at both ends. Values outside it, including NaN, throw
				// ArgumentOutOfRangeException.
				if (!(lineage >= m_BeginLineage && lineage <= m_EndLineage))
					throw new ArgumentOutOfRangeException("lineage", lineage, "The value was outside the lineage range of the marking section");

				// For example, with lineage 100 to 300 and markings 0 to 2, lineage 150 gives (150
				// - 100) × 0.01 + 0 = 0.5.
				return (lineage - m_BeginLineage) * m_ConversionFactor + m_BeginMarking;
			}

			public double ConvertMarkingToLineage(double marking)
			{
				if (!(marking >= m_BeginMarking && marking <= m_EndMarking))
					throw new ArgumentOutOfRangeException("marking", marking, "The value was outside the marking range of the marking section");

				// This is the inverse of ConvertLineageToMarking. For example, marking 0.5 gives
				// 0.5 / 0.01 + 100 = 150.
				return (marking - m_BeginMarking) / m_ConversionFactor + m_BeginLineage;
			}

			int IComparable.CompareTo(object obj)
			{
				// A non-section argument becomes null and therefore compares as smaller than this
				// section.
				DistanceMarkingSection that = obj as DistanceMarkingSection;

				return this.CompareTo(that);
			}

			public int CompareTo(DistanceMarkingSection that)
			{
				if (that == null)
					return 1;

				// Sections are ordered by begin lineage only. The collection's overlap check keeps
				// the end lineages in the same order.
				return this.m_BeginLineage.CompareTo(that.m_BeginLineage);
			}



			public double BeginLineage
			{
				get{ return m_BeginLineage; }
			}

			public double EndLineage
			{
				get{ return m_EndLineage; }
			}

			public double BeginMarking
			{
				get{ return m_BeginMarking; }
			}

			public double EndMarking
			{
				get{ return m_EndMarking; }
			}

			public string DisplayName
			{
				get{ return m_DisplayName; }
			}

			//lineages and markings
			private readonly double m_BeginLineage;
			private readonly double m_EndLineage;
			private readonly double m_BeginMarking;
			private readonly double m_EndMarking;

			private readonly string m_DisplayName;

			private readonly double m_ConversionFactor;      
		}

		/// <summary>
		/// Holds marking sections and sorts them lazily by begin lineage. Every read path calls
		/// EnsureSorted, so sorting and the overlap check happen at first use after an Add, not at
		/// the Add itself.
		/// </summary>
		protected class DistanceMarkingSectionCollection : CollectionBase
		{
			bool m_IsSorted = false;
            
			#region Private Methods

			private void EnsureSorted()
			{
				// After sorting, adjacent sections are checked for overlap. Sections that only
				// touch, where one ends exactly where the next begins, are allowed. The check runs
				// on every call, even when the list is already sorted.
				if (!m_IsSorted)
					InnerList.Sort();

				//make sure the lineages don't overlap each other
				for (int i=0; i<Count - 1; ++i)
				{
					DistanceMarkingSection s1 = InnerList[i] as DistanceMarkingSection;
					DistanceMarkingSection s2 = InnerList[i+1] as DistanceMarkingSection;

					if (s1.EndLineage > s2.BeginLineage)
						throw new ArgumentException(
							String.Format("overlapping marking sections: from {0} to {1}",
							s2.BeginLineage, s1.EndLineage));
				}
                    
				m_IsSorted = true;
			}

			#endregion

			public void Add( DistanceMarkingSection section )
			{
				this.List.Add(section);
				// Clears the sorted flag so the next read sorts again and rechecks overlaps.
				m_IsSorted = false;
			}


			public double ConvertLineageToMarking(double lineage)
			{
				EnsureSorted();

				// Returns null when no section covers the lineage, which is turned into an
				// ArgumentOutOfRangeException here.
				DistanceMarkingSection section = GetSectionAt(lineage);

				if (section == null)
					throw new ArgumentOutOfRangeException("lineage", lineage, "No distance marking section was defined at the given lineage");

				return section.ConvertLineageToMarking(lineage);
			}

			public DistanceMarkingSection GetSectionAt(double lineage)
			{
				//locals
				DistanceMarkingSection retVal = null;

				EnsureSorted();

				// Scans in sorted order. It stops at the first section that contains the lineage
				// or that begins after it. At a shared boundary the earlier section wins.
				foreach(DistanceMarkingSection section in this.InnerList)
				{
					if (lineage >= section.BeginLineage && lineage <= section.EndLineage)
					{
						retVal = section;
						break;
					}
					else if (lineage < section.BeginLineage)
					{
						break;
					}
				}

				return retVal;
			}

			//Returns the marking section that has lineages >= startLineage
			public DistanceMarkingSection FindFirstSection(double startLineage)
			{
				DistanceMarkingSection retVal = null;

				EnsureSorted();
            
				// Returns the first section ending at or after the given lineage. That section may
				// start after it, which is how a view beginning in a gap still finds the next
				// section.
				foreach(DistanceMarkingSection section in this.InnerList)
				{
					if (startLineage <= section.EndLineage)
					{
						retVal = section;
						break;
					}
				}

				return retVal;
			}

			//Returns the marking section that has lineages <= endLineage
			public DistanceMarkingSection FindLastSection(double endLineage)
			{
				DistanceMarkingSection retVal = null;

				EnsureSorted();
            
				// Scans from the end for the last section beginning at or before the lineage.
				// Returns null if every section starts after it.
				for(int i = Count - 1; i >= 0; --i)
				{
					DistanceMarkingSection section = this.InnerList[i] as DistanceMarkingSection;
					if (endLineage >= section.BeginLineage)
					{
						retVal = section;
						break;
					}
				}
            
				return retVal;
			}

			#region Properties
			
			public DistanceMarkingSection this[int i]
			{
				get
				{
					// Indexing sorts first, so index order always follows begin lineage.
					EnsureSorted();
					return this.InnerList[i] as DistanceMarkingSection;
				}
			}
			#endregion
		}
	}
}
