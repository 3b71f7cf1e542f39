/*
 * Draws a linear asset as a horizontal bar with point nodes, such as intersections, above, on and
 * below it, each placed where its lineage falls along the bar. AddNode files every node into a
 * main list and, by side flags, into left, right or neither lists. ApplyDisplaySettingsAfter maps
 * each list's lineages to pixels, and NodePositioner packs nearby nodes into non-overlapping
 * slots. RenderSchematic then reads those slots to emit positioned divs, and
 * RenderSchematicHeadersFromEnum builds a legend for subclasses. The public Add methods forward to
 * other row, feature and menu methods.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Resources;

using System.Web;
using System.Web.UI;
using System.Web.SessionState; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls.LinearAsset
{
    public abstract class LinearAssetFeatureViewer : LinearAssetViewer
	{
		/// <summary>
		/// Every node also goes into m_Nodes. These three lists hold separate copies for the top
		/// row (left and neither) and the bottom row (right), so each list is positioned on its
		/// own.
		/// </summary>
		protected LinearDisplayNodeCollection m_NodesLeft = new LinearDisplayNodeCollection();
		protected LinearDisplayNodeCollection m_NodesRight = new LinearDisplayNodeCollection();
		protected LinearDisplayNodeCollection m_NodesNeither = new LinearDisplayNodeCollection();
		protected LinearDisplayNodeCollection m_Nodes = new LinearDisplayNodeCollection();

		/// <summary>
		/// The result is used as a CSS class name: both callers put it into a div's Class
		/// attribute.
		/// </summary>
		protected abstract string GetNodeImageUrl(Enum nodeType);


		/// <summary>
		/// Uses an empty string as the secondary sort key.
		/// </summary>
		public void AddAssetType(string assetTypeId, string displayName, FeatureRowType featType, int sortOrder)
		{
			this.AddAssetType(assetTypeId, displayName, featType, sortOrder, "");
		}

		public void AddAssetType(string assetTypeId, string displayName, FeatureRowType featType, int sortOrder, IComparable secondarySortOrder)
		{
			this.AddFeatureRow(assetTypeId, displayName, featType, sortOrder, secondarySortOrder);
		}

		public void AddAssetType(string assetTypeId, string displayName, FeatureRowType featType)
		{
			this.AddFeatureRow(assetTypeId, displayName, featType);
		}

		/// <summary>
		/// Forwards with null in the second slot and Color.Empty as the colour.
		/// </summary>
		public void AddFeature(string assetTypeId, string assetId, double beginLineage, double endLineage, string displayName)
		{
			this.AddFeature(assetTypeId, null, assetId, beginLineage, endLineage, displayName, System.Drawing.Color.Empty);
		}

		public void AddPointFeature(string assetTypeId, string assetId, double lineage, string displayName)
        {
            this.AddPointFeature(assetTypeId, null, assetId, lineage, displayName, System.Drawing.Color.Empty);
		}

		public void AddMenuCommand(string featureRowId, bool featuresOnly, string displayName, string ruleId, int accessId, int sortOrder)
		{
			base.AddMenuCommand(featureRowId, featuresOnly, displayName, ruleId, accessId, sortOrder);
		}
		public void AddMenuCommand(bool featuresOnly, string displayName, string ruleId, int accessId, int sortOrder)
		{
			base.AddMenuCommand(featuresOnly, displayName, ruleId, accessId, sortOrder);
		}

		/// <summary>
		/// Builds three table rows. The top row holds left and neither nodes, the middle row holds
		/// the asset bar and node icons, and the bottom row holds right nodes. It only reads Show
		/// and the display positions, so ApplyDisplaySettingsAfter must run first; a node never
		/// positioned keeps Show false and is not drawn.
		/// </summary>
		protected override Control RenderSchematic(int width)
		{
			int iNodeImageCellSize = 15;
			System.Web.UI.WebControls.Table m_Schematic = new System.Web.UI.WebControls.Table();
			m_Schematic.Width = new Unit(width, UnitType.Pixel);
			m_Schematic.CellPadding = 0;
			m_Schematic.CellSpacing = 0;
			m_Schematic.BorderWidth = new Unit(0);
			m_Schematic.Height = new Unit(LinearAssetViewer.SchematicHeight, UnitType.Pixel);
			m_Schematic.ID = this.ClientID + "_nodeSchematic";
			m_Schematic.CssClass = "NodeSchematic";

			TableRow tableRow1 = new TableRow();
			m_Schematic.Rows.Add(tableRow1);
			tableRow1.Height = new Unit(63, UnitType.Pixel);

			TableCell tableCell1 = new TableCell();
			tableRow1.Cells.Add(tableCell1);
			tableCell1.Style["POSITION"] = "relative";
			

			HtmlGenericControl HTMLDiv1 = new HtmlGenericControl("div");
			HTMLDiv1.Style["POSITION"] = "relative";
			HTMLDiv1.Style["HEIGHT"] = "63px";
			tableCell1.Controls.Add(HTMLDiv1);
			
			

			TableRow tableRow2 = new TableRow();
			m_Schematic.Rows.Add(tableRow2);
			tableRow2.Height = new Unit(m_NodeSchematicSize, UnitType.Pixel);

			TableCell tableCell2 = new TableCell();
			tableRow2.Cells.Add(tableCell2);
			tableCell2.Style["POSITION"] = "relative";

			HtmlGenericControl HTMLDiv2 = new HtmlGenericControl("div");
			HTMLDiv2.Style["POSITION"] = "relative";
			HTMLDiv2.Style["HEIGHT"] = iNodeImageCellSize.ToString() + "px";
			tableCell2.Controls.Add(HTMLDiv2);
			
			
			TableRow tableRow3 = new TableRow();
			m_Schematic.Rows.Add(tableRow3);
			tableRow3.Height = new Unit(63, UnitType.Pixel);

			TableCell tableCell3 = new TableCell();
			tableRow3.Cells.Add(tableCell3);
			tableCell3.Style["POSITION"] = "relative";
			

			HtmlGenericControl HTMLDiv3 = new HtmlGenericControl("div");
			HTMLDiv3.Style["POSITION"] = "relative";
			HTMLDiv3.Style["HEIGHT"] = "63px";
			tableCell3.Controls.Add(HTMLDiv3);




			// Create the underlying asset graphic:
			System.Web.UI.HtmlControls.HtmlGenericControl AssetDiv = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
			HTMLDiv2.Controls.Add(AssetDiv);
			AssetDiv.Attributes["CLASS"] = "AssetSchematicHorizontal";
			AssetDiv.Style["HEIGHT"] = LinearAssetViewer.m_MaxAssetSchematicWidth.ToString() + "px";
			// Offsets the bar by half the difference between node size and bar width, centring it
			// on the node icons.
			AssetDiv.Style["TOP"] = (((LinearAssetViewer.m_NodeSchematicSize - LinearAssetViewer.m_MaxAssetSchematicWidth) / 2) + 0).ToString() + "px";
			AssetDiv.Attributes["TITLE"] = m_AssetDisplayName;


			System.Web.UI.HtmlControls.HtmlGenericControl newStyle;

			foreach (LinearDisplayNode node in m_NodesLeft)
			{
				if (node.Show)
				{
					newStyle = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
					HTMLDiv1.Controls.Add(newStyle);
					newStyle.Attributes["class"] = node.HasBorder ? "AssetSchematicVertical" : "AssetSchematicVerticalNoBorder";
					// Boxes are drawn 2px narrower than their slot, so a 15px slot gives a 13px
					// box.
					newStyle.Style["WIDTH"] = (node.DisplayWidth - 2).ToString() + "px";
					newStyle.Style["LEFT"] = node.BeginDisplay.ToString() + "px";
					newStyle.Attributes["TITLE"] = node.DisplayName;
				}
			}

			// Nodes on neither side share the top row with the left nodes and never have a border.
			foreach (LinearDisplayNode node in m_NodesNeither)
			{
				if (node.Show)
				{
                    newStyle = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                    HTMLDiv1.Controls.Add(newStyle);
					newStyle.Attributes["class"] = "AssetSchematicVerticalNoBorder";
					newStyle.Style["WIDTH"] = (node.DisplayWidth - 2).ToString() + "px";
					newStyle.Style["LEFT"] = node.BeginDisplay.ToString() + "px";
					newStyle.Attributes["TITLE"] = node.DisplayName;
				}
			}

			foreach (LinearDisplayNode node in m_NodesRight)
			{
				if (node.Show)
				{
                    newStyle = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                    HTMLDiv3.Controls.Add(newStyle);
					newStyle.Attributes["class"] = node.HasBorder ? "AssetSchematicVertical" : "AssetSchematicVerticalNoBorder";
					newStyle.Style["WIDTH"] = (node.DisplayWidth - 2).ToString() + "px";
					newStyle.Style["LEFT"] = node.BeginDisplay.ToString() + "px";
					newStyle.Attributes["TITLE"] = node.DisplayName;
				}
			}
	
			foreach (LinearDisplayNode node in m_Nodes)
			{
				if (node.Show)
				{
                    newStyle = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                    HTMLDiv2.Controls.Add(newStyle);
					newStyle.Style["POSITION"] = "absolute";
					// Centres an icon of the node size on its slot: begin 90, end 105 and size 15
					// give (90+105-15)/2 = 90px.
					newStyle.Style["LEFT"] = ((node.BeginDisplay + node.EndDisplay - LinearViewer.m_NodeSchematicSize) / 2).ToString()  + "px";
					newStyle.Attributes.Add("Class", this.GetNodeImageUrl(node.IntersectionType));
				}
			}
			
			return m_Schematic;
		}
		/// <summary>
		/// Empty placeholder; subclasses can return RenderSchematicHeadersFromEnum for a legend
		/// instead.
		/// </summary>
		protected override Control RenderSchematicHeaders()
		{
			System.Web.UI.WebControls.Panel p = new Panel();
			return p; 
		}

		/// <summary>
		/// Each list gets its own node instance, so positions computed for one list never alter
		/// another. A side value sharing no bits with NodeSide.Both goes to the neither list.
		/// </summary>
		protected void AddNode(double lineage, Enum type, string displayName, NodeSide side, bool hasBorder)
		{
			m_Nodes.Add(new LinearDisplayNode(lineage, displayName, type, hasBorder));
			if ((side & NodeSide.Left) != 0)
			{
				m_NodesLeft.Add(new LinearDisplayNode(lineage, displayName, type, hasBorder));
			}

			if ((side & NodeSide.Right) != 0)
			{
				m_NodesRight.Add(new LinearDisplayNode(lineage, displayName, type, hasBorder));
			}

			if ((side & NodeSide.Both) == 0)
			{
				m_NodesNeither.Add(new LinearDisplayNode(lineage, displayName, type, hasBorder));
			}
		}


		/// <summary>
		/// Builds a legend of one icon and display text for each value of enumType, laid out in two
		/// columns.
		/// </summary>
		protected Control RenderSchematicHeadersFromEnum(Type enumType)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl m_HeadersPanel = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
            m_HeadersPanel.Style["OVERFLOW"] = "auto";
            m_HeadersPanel.Style["WIDTH"] = LinearViewer.LeftSideWidth.ToString() + "px";
            m_HeadersPanel.Style["HEIGHT"] = LinearAssetViewer.SchematicHeight.ToString() + "px";
            m_HeadersPanel.Style["PADDING"] = "3px";
            m_HeadersPanel.Attributes["CLASS"] = "NodeSchematicLegend";



            // Create a table to hold the information, and then fill in the
            // legend:
            Table headersTable = new Table();
            m_HeadersPanel.Controls.Add(headersTable);
            headersTable.BorderWidth = 0;
            headersTable.CellSpacing = 0;
            headersTable.CellPadding = 0;
            headersTable.Attributes["CLASS"] = "NodeSchematicLegend";


            Welririx.Core.Configuration.EnumerationUtil enumUtil =
                Welririx.Core.ServerApplication.EnumerationsConfig.GetEnumerationUtil(enumType);

            int columns = 2;
            // Item count divided by two, rounded up: five items give three rows.
            int rows = (enumUtil.Count + columns - 1) / columns;
            int currentItem = 0;
            TableRow currentRow = null;

            foreach (Enum tmpEnum in enumUtil)
            {
                string strDisplayText = enumUtil.GetDisplayText(tmpEnum);
                // Each value is passed on as IntersectionType, whatever enumType is.
                string strImageUrl = this.GetNodeImageUrl((IntersectionType)tmpEnum);

                // This is a row index. Items fill column by column, so with three rows items 0–2
                // form the first column and items 3 and 4 sit beside rows 0 and 1. Rows are only
                // created while the first column fills.
                int currentColumn = currentItem % rows;

                if (currentColumn >= headersTable.Rows.Count)
                {
                    headersTable.Rows.Add(new TableRow());
                }

                currentRow = headersTable.Rows[currentColumn];
                TableCell imageCell = new TableCell();
                currentRow.Cells.Add(imageCell);
                System.Web.UI.HtmlControls.HtmlGenericControl img = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                imageCell.Controls.Add(img);
                img.Attributes.Add("Class", strImageUrl);

                TableCell textCell = new TableCell();
                currentRow.Cells.Add(textCell);
                textCell.Text = strDisplayText;

                // Zero sizes let the cells shrink to their content; a single item's text takes the
                // full width.
                imageCell.Width = new Unit(0, UnitType.Pixel);
                textCell.Width = new Unit((enumUtil.Count == 1 ? 100 : 50), UnitType.Percentage);
                imageCell.Height = new Unit(0, UnitType.Pixel);
                textCell.Height = new Unit(0, UnitType.Pixel);
                imageCell.Style["PADDING"] = "2px";

                currentItem++;
            }

            return m_HeadersPanel;
        }

		/// <summary>
		/// Runs the base settings first, then maps each node list onto the current lineage range
		/// and pixel width.
		/// </summary>
		protected override void ApplyDisplaySettingsAfter(int width)
		{
			base.ApplyDisplaySettingsAfter(width);
			m_Nodes.ApplyDisplaySettings(m_BeginLineage, m_EndLineage, width);
			m_NodesLeft.ApplyDisplaySettings(m_BeginLineage, m_EndLineage, width);
			m_NodesRight.ApplyDisplaySettings(m_BeginLineage, m_EndLineage, width);
			m_NodesNeither.ApplyDisplaySettings(m_BeginLineage, m_EndLineage, width);
		}

		protected class LinearDisplayNodeCollection : IEnumerable
		{
			private IList m_Inner;

			public LinearDisplayNodeCollection()
			{
				m_Inner = new ArrayList();
			}

			internal void Add(LinearDisplayNode node)
			{
				m_Inner.Add(node);
			}

			internal void ApplyDisplaySettings(double beginLineage, double endLineage, float width)
			{
				foreach (LinearDisplayNode node in m_Inner)
				{
					// Linear map from lineage to pixels: a range of 100–200 over 500px puts
					// lineage 150 at 250. An empty range divides by zero, giving infinite or NaN
					// positions that fail Rearrange's range test, so those nodes are hidden.
					node.IdealDisplayPosition = (float)((node.Lineage - beginLineage) / (endLineage - beginLineage) * width);
				}

				NodePositioner positioner = new NodePositioner(m_NodeSchematicSize, 0, width);
				positioner.Rearrange(this);
			}

			public IEnumerator GetEnumerator()
			{
				return m_Inner.GetEnumerator();
			}
		}

		/// <summary>
		/// Holds one node's lineage, label and type plus the layout values NodePositioner writes
		/// into it.
		/// </summary>
		protected class LinearDisplayNode : IComparable
		{
			private string m_DisplayName;
			private float m_IdealDisplayPosition;
			private float m_DisplayBegin;
			private float m_DisplayEnd;
			private float m_DisplayWidth;
			private bool m_Show;
			private Enum m_IntersectionType;
			private double m_Lineage;
			private bool m_HasBorder = true;

			public LinearDisplayNode(double lineage, string displayName, Enum intersectionType, bool hasBorder)
			{
				m_IntersectionType = intersectionType;
				m_DisplayName = displayName;
				m_Lineage = lineage;
				m_HasBorder = hasBorder;
			}

			public double Lineage
			{
				get { return m_Lineage; }
			}

			public float DisplayWidth
			{
				get { return m_DisplayWidth; }
				set { m_DisplayWidth = value; }
			}

			public bool Show
			{
				get { return m_Show; }
				set { m_Show = value; }
			}

			public Enum IntersectionType
			{
				get { return m_IntersectionType; }
				set { m_IntersectionType = value; }
			}

			public string DisplayName
			{
				get { return m_DisplayName; }
			}

			public float IdealDisplayPosition
			{
				get { return m_IdealDisplayPosition; }
				set { m_IdealDisplayPosition = value; }
			}

			public float BeginDisplay
			{
				get { return m_DisplayBegin; }
				set { m_DisplayBegin = value; }
			}

			public float EndDisplay
			{
				get { return m_DisplayEnd; }
				set { m_DisplayEnd = value; }
			}

			/// <summary>
			/// Orders nodes by ideal pixel position when a group sorts its nodes. Any other
			/// argument, including null, throws.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (obj is LinearDisplayNode)
				{
					return m_IdealDisplayPosition.CompareTo(((LinearDisplayNode)obj).m_IdealDisplayPosition);
				}
				else 
				{
					throw new InvalidOperationException("Cannot compare objects");
				}
			}

			public bool HasBorder { get { return m_HasBorder; }}
		}

		/// <summary>
		/// Lays nodes out in fixed-width slots without overlap, keeping each cluster centred on its
		/// nodes' ideal positions where the display edges allow.
		/// </summary>
		private class NodePositioner
		{
			private readonly float m_NodeDisplayWidth;
			private readonly float m_AbsoluteDisplayBegin;
			private readonly float m_AbsoluteDisplayEnd;

			public NodePositioner(float nodeDisplayWidth, float displayBegin, float displayEnd)
			{
				m_AbsoluteDisplayBegin = displayBegin;
				m_AbsoluteDisplayEnd = displayEnd;
				m_NodeDisplayWidth = nodeDisplayWidth;
				m_AbsoluteDisplayBegin = displayBegin;
				m_AbsoluteDisplayEnd = displayEnd;
			}

			public void Rearrange(LinearDisplayNodeCollection nodes)
			{
				ArrayList nodeGroups = new ArrayList();

				foreach (LinearDisplayNode node in nodes)
				{
					// Nodes whose ideal position lies inside the display, both ends included, each
					// start as a one-node group and are shown. The rest are hidden.
					if ((node.IdealDisplayPosition <= m_AbsoluteDisplayEnd) && (node.IdealDisplayPosition >= m_AbsoluteDisplayBegin))
					{
						nodeGroups.Add(new LinearDisplayNodeGroup(node, this));
						node.Show = true;
					}
					else
					{
						node.Show = false;
					}
				}		

				// Orders groups by left edge, so only neighbours need overlap checks.
				nodeGroups.Sort();

				bool tryAgain;
				// Merges a group into its left neighbour while they overlap, re-checking the grown
				// group against the next one without advancing. Whole passes repeat until one
				// merges nothing. Example with 15px slots: nodes at 100 and 110 give 92.5–107.5
				// and 102.5–117.5, which merge into 90–120.
				do
				{
					tryAgain = false;
					int i = 1;
					while (i < nodeGroups.Count)
					{
						LinearDisplayNodeGroup us = (LinearDisplayNodeGroup) nodeGroups[i-1];
						LinearDisplayNodeGroup them = (LinearDisplayNodeGroup) nodeGroups[i];
						if (us.End > them.Begin)
						{
							tryAgain = true;
							us.MergeIn(them);
							nodeGroups.RemoveAt(i);
						}
						else 
						{
							// Keep going until we hit the end of the list.
							i++;
						}
					}
			
				} while (tryAgain);


				// Within each group, nodes are sorted by ideal position and packed edge to edge
				// from the group's Begin: the 90–120 group places its nodes at 90–105 and 105–120.
				foreach (LinearDisplayNodeGroup nodeGroup in nodeGroups)
				{
					nodeGroup.Sort();
					int i = 0;
					foreach (LinearDisplayNode node in nodeGroup.Nodes)
					{
						node.BeginDisplay = nodeGroup.Begin + m_NodeDisplayWidth * i++;
						node.EndDisplay = node.BeginDisplay + m_NodeDisplayWidth;
						node.DisplayWidth = this.m_NodeDisplayWidth;
					}
				}
			}

			/// <summary>
			/// A run of nodes sharing one contiguous block of slots, placed from the lowest and
			/// highest ideal positions it holds.
			/// </summary>
			private class LinearDisplayNodeGroup : IComparable
			{
				private readonly ArrayList m_Nodes;
				private readonly NodePositioner m_Owner;
				private float m_FirstPosition;
				private float m_LastPosition;
				private float m_DisplayBegin;
				private float m_DisplayEnd;
				private float m_DisplayCenter;

				public float Begin
				{
					get { return m_DisplayBegin; }
				}

				public float End
				{
					get { return m_DisplayEnd; }
				}


				public void Sort()
				{
					m_Nodes.Sort();
				}

				public IEnumerable Nodes
				{
					get { return m_Nodes; }
				}


				public LinearDisplayNodeGroup(LinearDisplayNode node, NodePositioner owner)
				{
					m_Owner = owner;
					m_Nodes = new ArrayList();
					m_Nodes.Add(node);
					m_FirstPosition = node.IdealDisplayPosition;
					m_LastPosition = node.IdealDisplayPosition;
					Update();
				}

				public int CompareTo(object obj)
				{
					if (obj is LinearDisplayNodeGroup)
					{
						return m_DisplayBegin.CompareTo(((LinearDisplayNodeGroup)obj).m_DisplayBegin);
					}
					else 
					{
						throw new InvalidOperationException("Cannot compare objects");
					}
				}

				/// <summary>
				/// Takes the other group's nodes and widens the first/last ideal range before
				/// recomputing the block. The caller must then remove the other group from the
				/// list.
				/// </summary>
				public void MergeIn(LinearDisplayNodeGroup that)
				{
					foreach (LinearDisplayNode node in that.m_Nodes)
					{
						this.m_Nodes.Add(node);
						m_FirstPosition = Math.Min(node.IdealDisplayPosition, m_FirstPosition);
						m_LastPosition = Math.Max(node.IdealDisplayPosition, m_LastPosition);
					}

					this.Update();
				}

				/// <summary>
				/// Centres one slot per node on the midpoint of the first and last ideal positions,
				/// then pulls the block back inside the display end and then the begin. With 15px
				/// slots and end 500, a lone node at 495 gives 487.5–502.5, clamped to 485–500. The
				/// begin clamp runs last, so a block wider than the display starts at the begin and
				/// runs past the end.
				/// </summary>
				private void Update()
				{
					this.m_DisplayCenter = (m_FirstPosition + m_LastPosition ) / 2;
					this.m_DisplayEnd = this.m_DisplayCenter + ((m_Owner.m_NodeDisplayWidth / 2) ) * m_Nodes.Count;
					this.m_DisplayEnd = Math.Min(m_Owner.m_AbsoluteDisplayEnd, m_DisplayEnd);
					this.m_DisplayBegin = this.m_DisplayEnd - m_Owner.m_NodeDisplayWidth * m_Nodes.Count;

					if (this.m_DisplayBegin < m_Owner.m_AbsoluteDisplayBegin)
					{
						this.m_DisplayBegin = m_Owner.m_AbsoluteDisplayBegin;
						this.m_DisplayEnd = this.m_DisplayBegin + m_Owner.m_NodeDisplayWidth * m_Nodes.Count;
					}
				}
			}
		}
    }
}
