using System;
using System.ComponentModel;
using static Welririx.Core.ServerApplication;
using System.Collections;
using System.Text;
using System.Web.Script.Serialization;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Welririx.Core;
using Math=System.Math;


namespace Welririx.UI.Web.Controls.LinearAsset {
    /// <summary>
    /// A linear asset viewer server control, which renders as a table with a constrained width and a scrollbar.
    /// </summary>
    public abstract class LinearViewer : WebControl, IHostable {
        public const string ElementName = "LINEARASSETVIEWER";
        public const string PACKAGE_NAME = "SPECIALIZEDVIEWERS";

        /// <summary>
        /// Height in pixels of one subsubrow line. Each feature row is this times its line count
        /// tall, so a row whose subrows hold three lines in total is 66 pixels high, and header
        /// lines use the same unit so they stay aligned with the feature lines.
        /// </summary>
        protected static readonly int m_RowHeight = 22;
        /// <summary>
        /// Vertical gap in pixels between stacked rulers, subtracted from the 40-pixel ruler band
        /// in RenderRulers when several rulers share it.
        /// </summary>
        protected static readonly int m_RulerGapSize = 3;
        protected static readonly int m_MaxAssetSchematicWidth = 16;
        protected static readonly int m_MinAssetSchematicWidth = 3;
        protected static readonly int m_NodeSchematicSize = 16;
        protected static readonly int m_ExpanderButtonWidth = 10;
        protected static readonly int m_FeatureRowIconWidth = 15;

        /// <summary>
        /// The width of the left side (feature row headers) of the viewer. In the GIS client, this
        /// is the width that client-side logic allocates for adding the GIS map (map and feature row headers). 
        /// </summary>
        public static readonly int LeftSideWidth = 207;
        /// <summary>
        /// The height of the rulers in the server control.
        /// </summary>
        public static readonly int RulerHeight = 40;
        /// <summary>
        /// Height in pixels of the title row that PivotTable adds above an extra row when either of
        /// that row's titles is non-null.
        /// </summary>
        public static readonly int TitleHeight = 16;

        #region Feature Rows

        /// <summary>
        /// A feature row in a linear viewer.
        /// </summary>
        public class FeatureRow : IComparable {

            /// <summary>
            /// A top-level row keyed by feature row key. Its subrow list always starts with a
            /// default subrow whose key is the empty string, and its layout totals and sort keys
            /// are filled in by ApplyDisplaySettings and the AddFeatureRow overloads.
            /// </summary>
            private string m_DisplayName;
            private FeatureSubrow m_DefaultSubrow;
            private readonly string m_FeatureRowKey;
            private readonly ArrayList m_Subrows;
            private readonly ArrayList m_MenuCommandIds;

            /// <summary>
            /// Sent to the client, inverted, as the row's isCollapsed attribute;
            /// ApplyPreviousViewStateString clears it on every row before restoring the expanded
            /// ones.
            /// </summary>
            private bool m_IsDisplayExpanded;

            /// <summary>
            /// Sum of the line counts of all subrows, valid only after ApplyDisplaySettings; before
            /// that it is zero, which would give the row zero height.
            /// </summary>
            private int m_TotalSubsubrowCount;
            private FeatureRowType m_FeatureType;
            /// <summary>
            /// Primary sort key used by CompareTo; rows created implicitly through GetFeatureRow
            /// start at -1.
            /// </summary>
            private int m_SortOrder;
            /// <summary>
            /// Tie breaker for equal SortOrder values: null sorts before any non-null value, and
            /// values of different runtime types count as equal.
            /// </summary>
            private IComparable m_SecondarySortOrder;

            /// <summary>
            /// The default subrow is created here and placed at index 0, where DefaultSubrow and
            /// GetSubrow(null) read it; both Sort and SortReversed keep it first, so that index
            /// stays valid after sorting.
            /// </summary>
            internal FeatureRow(string featureRowKey) {
                m_Subrows = new ArrayList();
                m_DefaultSubrow = new FeatureSubrow("");
                m_DefaultSubrow.IsDefault = true;
                m_Subrows.Add(m_DefaultSubrow);

                m_FeatureRowKey = featureRowKey;
                m_MenuCommandIds = new ArrayList();
            }

            internal string DisplayName {
                get {
                    return m_DisplayName;
                }
                set {
                    m_DisplayName = value;
                }
            }

            internal FeatureSubrow DefaultSubrow {
                get {
                    return m_Subrows[0] as FeatureSubrow;
                }
            }

            /// <summary>
            /// Returns the default subrow for a null key and otherwise finds a subrow by key with a
            /// linear search, appending a new empty subrow when none matches. The empty string also
            /// matches the default subrow, since its key is the empty string, so "" and null reach
            /// the same subrow.
            /// </summary>
            internal FeatureSubrow GetSubrow(string subrowKey) {
                if (subrowKey == null) {
                    return m_Subrows[0] as FeatureSubrow;
                } else {
                    foreach (FeatureSubrow sub in m_Subrows) {
                        if (sub.SubrowKey == subrowKey) {
                            return sub;
                        }
                    }
                    FeatureSubrow result = new FeatureSubrow(subrowKey);
                    m_Subrows.Add(result);
                    return result;
                }

            }

            /// <summary>
            /// Lays out every subrow for the given lineage range and pixel width, then totals their
            /// line counts. Each subrow reports at least one line, so the total is at least the
            /// number of subrows; a default subrow packed into two lines plus one named subrow in
            /// one line gives 3.
            /// </summary>
            internal void ApplyDisplaySettings(double beginLineage, double endLineage, int width) {
                m_TotalSubsubrowCount = 0;
                foreach (FeatureSubrow sub in m_Subrows) {
                    sub.ApplyDisplaySettings(beginLineage, endLineage, width);
                    m_TotalSubsubrowCount += sub.SubsubrowCount;
                }
            }

            internal bool IsDisplayExpanded {
                get { return m_IsDisplayExpanded; }
                set { m_IsDisplayExpanded = value; }
            }

            internal FeatureRowType FeatureRowType {
                get { return m_FeatureType; }
                set { m_FeatureType = value; }
            }


            internal int SortOrder {
                get {
                    return m_SortOrder;
                }
                set {
                    m_SortOrder = value;
                }
            }


            internal IComparable SecondarySortOrder {
                get {
                    return m_SecondarySortOrder;
                }
                set {
                    m_SecondarySortOrder = value;
                }
            }

            internal string FeatureRowKey {
                get {
                    return m_FeatureRowKey;
                }
            }

            /// <summary>
            /// Orders rows by SortOrder ascending and, on a tie, by SecondarySortOrder. A null
            /// secondary value sorts before a non-null one, two values of the same runtime type use
            /// their own CompareTo, and values of different types are treated as equal. Any
            /// argument that is not a FeatureRow, null included, sorts before this row. For
            /// example, two rows with order 5 and secondary values "A" and "B" come out A then B.
            /// </summary>
            public int CompareTo(Object obj) {
                FeatureRow compareTo = obj as FeatureRow;
                int result;
                if (compareTo == null) {
                    result = 1;
                } else {
                    result = m_SortOrder.CompareTo(compareTo.m_SortOrder);
                    if (result == 0) {
                        if (m_SecondarySortOrder == null) {
                            if (compareTo.m_SecondarySortOrder == null) {
                                result = 0;
                            } else {
                                result = -1;
                            }
                        }
                        else {
                            if (compareTo.m_SecondarySortOrder == null) {
                                result = 1;
                            } else {
                                if (m_SecondarySortOrder.GetType() == compareTo.m_SecondarySortOrder.GetType()) {

                                    result = m_SecondarySortOrder.CompareTo(compareTo.m_SecondarySortOrder);
                                } else {
                                    // Cannot compare different types
                                    result = 0;
                                }
                            }
                        }
                    }
                }
                return result;
            }


            internal int TotalSubsubrowCount {
                get {
                    return m_TotalSubsubrowCount;
                }
            }

            internal IEnumerable Subrows {
                get {
                    return m_Subrows;
                }
            }

            /// <summary>
            /// Orders subrows with ReverseSorter: the default subrow stays first and the rest go in
            /// descending SortOrder. Both render methods call this before walking Subrows, so
            /// header lines and feature lines come out in the same order.
            /// </summary>
            internal void SortReversed() {
                m_Subrows.Sort(LinearViewer.FeatureSubrow.ReverseSorter);
            }
            /// <summary>
            /// Orders subrows with FeatureSubrow.CompareTo: the default subrow first, then
            /// ascending SortOrder.
            /// </summary>
            internal void Sort() {
                m_Subrows.Sort();
            }

            /// <summary>
            /// Records a command index from the menu command manager for this row, ignoring an
            /// index already present so each command is listed once in the row's commands
            /// attribute.
            /// </summary>
            internal void AddMenuCommand(int commandId) {
                if (!m_MenuCommandIds.Contains(commandId)) {
                    m_MenuCommandIds.Add(commandId);
                }
            }

            internal IList MenuCommandIds {
                get {
                    return m_MenuCommandIds;
                }
            }

            /// <summary>
            /// CSS class for the icon in the row header, chosen by feature type; types not listed,
            /// None included, give the empty string, and RenderFeatureTableHeader draws no icon at
            /// all for None.
            /// </summary>
            public String FeatureTypeClass
            {
                get
                {

                    switch (m_FeatureType)
                    {
                        case FeatureRowType.Asset:
                            return "featAsset";
                        case FeatureRowType.Attribute:
                            return "featAttribute";
                        case FeatureRowType.CDRBuilding:
                            return "featCDRBuilding";
                        case FeatureRowType.CDRLicense:
                            return "featCDRLicense";
                        case FeatureRowType.CDRCase:
                            return "featCDRCase";
                        case FeatureRowType.CDRPlan:
                            return "featCDRPlan";
                        case FeatureRowType.CDRProject:
                            return "featCDRProj";
                        case FeatureRowType.CDRUse:
                            return "featCDRUse";
                        case FeatureRowType.DistanceMarker:
                            return "featDistanceMarker";
                        case FeatureRowType.Element:
                            return "featElement";
                        case FeatureRowType.Inspection:
                            return "featInspection";
                        case FeatureRowType.Lane:
                            return "featLane";
                        case FeatureRowType.Marking:
                            return "featMarking";
                        case FeatureRowType.RoadwayInfo:
                            return "featRoadwayInfo";
                        case FeatureRowType.ServiceRequest:
                            return "featServiceRequest";
                        case FeatureRowType.WorkOrder:
                            return "featWorkOrder";
                        case FeatureRowType.Employees:
                            return "featEmployees";
                        case FeatureRowType.FleetEquipment:
                            return "featFleetEquipment";
                        case FeatureRowType.PlantEquipment:
                            return "featPlantEquipment";
                        case FeatureRowType.Vehicle:
                            return "featVehicle";
                        default:
                            return "";
                
                    }

                }

            }

        } //end FeatureRow

        /// <summary>
        /// A named group of features inside a feature row. ApplyDisplaySettings turns its feature
        /// list into subsubrows, lines in which shown features do not collide in pixels, and its
        /// SortOrder decides where the group appears within its row.
        /// </summary>
        public class FeatureSubrow : IComparable {

            /// <summary>
            /// Comparer used by FeatureRow.SortReversed to list named subrows in descending
            /// SortOrder while the default subrow keeps its leading place.
            /// </summary>
            private class ReverseSorterClass : IComparer {
					
                /// <summary>
                /// The same reference, or two nulls, compare equal, and a null sorts before any
                /// subrow.
                /// </summary>
                public int Compare(Object x, Object y) {
                    FeatureSubrow first = x as FeatureSubrow;
                    FeatureSubrow second = y as FeatureSubrow;

                    if (first == second) { // If null or the same object
                        return 0;
                    }
                    if (first == null) {
                        return -1;
                    }
                    if (second == null) {
                        return 1;
                    }

                    // Returning -1 when the first argument is default, and 1 when the second is,
                    // puts the default subrow ahead of all others just as the forward CompareTo
                    // does; only the remaining subrows are reversed, by negating CompareTo.
                    if (first.m_IsDefault) {
                        // Default subrow always goes first, so reverse it to last
                        return -1;
                    }
                    if (second.m_IsDefault) {
                        return 1;
                    }


                    return -first.CompareTo(second);
                }
            }

            /// <summary>
            /// One shared instance serves every row, since the comparer holds no state.
            /// </summary>
            internal static readonly IComparer ReverseSorter = new ReverseSorterClass();

            private bool m_IsDefault;
            private string m_DisplayName;
            private readonly string m_SubrowKey;
            private readonly ArrayList m_Features;
            /// <summary>
            /// Null until ApplyDisplaySettings runs, so Subsubrows and SubsubrowCount work only
            /// after layout; each layout replaces the whole list.
            /// </summary>
            private ArrayList m_Subsubrows;
            /// <summary>
            /// Compared through CompareTo against other subrows' values, so the non-default subrows
            /// of one row need sort orders of mutually comparable types.
            /// </summary>
            private IComparable m_SortOrder;

            internal FeatureSubrow(String subrowKey) {
                m_Features = new ArrayList();
                m_SubrowKey = subrowKey;
            }

            internal IEnumerable Features {
                get { return m_Features; }
            }

            internal IEnumerable Subsubrows {
                get { return m_Subsubrows; }
            }

            internal string SubrowKey {
                get {
                    return m_SubrowKey;
                }
            }


            internal string DisplayName {
                get {
                    return m_DisplayName;
                }
                set {
                    m_DisplayName = value;
                }
            }

            /// <summary>
            /// Features stay in insertion order here; ApplyDisplaySettings sorts them by lineage
            /// before placing them.
            /// </summary>
            internal void AddFeature(Feature feature) {
                m_Features.Add(feature);
            }


            /// <summary>
            /// Prepares this subrow's features for display in a particular width.  Features are placed into
            /// the first subsubrow in which they fit without overlap, and features that overlap others are flagged.
            /// </summary>
            internal void ApplyDisplaySettings(double beginLineage, double endLineage, int displayWidth) {

                // A shown feature narrower than this many pixels is redrawn as a fixed 10-pixel
                // point marker.
                int minDisplayWidth = 10;

                // Sorting by begin and then end lineage makes the first-fit placement below work
                // from left to right, which keeps the lines compact.
                m_Features.Sort();
                // Each layout starts from one empty line, so even a subrow with no features
                // reports one line and takes one row height.
                m_Subsubrows = new ArrayList();
                m_Subsubrows.Add(new FeatureSubsubrow());

                foreach (Feature feature in m_Features) {
                    // Maps lineage linearly onto the pixel width and truncates toward zero. For a
                    // view of 0 to 100 lineage units in 500 pixels, a feature from 20 to 30 gets
                    // pixels 100 to 150.
                    int beginDisplay = (int)(((feature.BeginLineage - beginLineage) / (endLineage - beginLineage)) * displayWidth);
                    int endDisplay = (int)(((feature.EndLineage - beginLineage) / (endLineage - beginLineage)) * displayWidth);

                    // A feature ending before the left edge or beginning past the right edge is
                    // hidden and placed on no line; one beginning exactly at displayWidth is still
                    // shown.
                    if (endDisplay < 0 || beginDisplay > displayWidth) {
                        feature.Show = false;
                    } else {
                        feature.Show = true;

                        // Clamping keeps a feature that runs past either edge inside the table, so
                        // a feature from -50 to 120 pixels in a 100-pixel table is drawn from 0 to
                        // 100.
                        beginDisplay = Math.Max(0, beginDisplay);
                        endDisplay = Math.Min(displayWidth, endDisplay);

                        // A feature under 10 pixels wide is widened to 10 pixels starting 4 pixels
                        // left of its begin, since minDisplayWidth / 2 - 1 is 4. A point at pixel
                        // 200 becomes 196 to 206; a point at pixel 0 becomes -4 to 6, so begin can
                        // end up negative.
                        if (endDisplay - beginDisplay < minDisplayWidth) {
                            beginDisplay -= minDisplayWidth / 2 - 1;
                            endDisplay = beginDisplay + 10;
                            feature.DisplayAsPoint = true;
                        } else {
                            feature.DisplayAsPoint = false;
                        }

                        feature.BeginDisplay = beginDisplay;
                        feature.EndDisplay = endDisplay;

                        FeatureSubsubrow sr = null;
                        //find the first subsubrow, working from the top, that feature can reside in without overlap, else make a new subsubrow and stick it in there
                        for (int i = 0; i < m_Subsubrows.Count; i++) {
                            FeatureSubsubrow testFSR = m_Subsubrows[i] as FeatureSubsubrow;
                            // A line is free when its right end is at or before this feature's
                            // begin, so features that only touch can share a line.
                            if (testFSR.FurthestRight <= feature.BeginDisplay) {
                                sr = testFSR;
                                break;
                            }
                        }

                        // No existing line has room, so the feature starts a new line at the
                        // bottom.
                        if (sr == null) { //if the feature is to far to the right to fit into any of the current subsubrows, make a new one
                            sr = new FeatureSubsubrow();
                            m_Subsubrows.Add(sr);
                        }

                        // Add also moves the line's FurthestRight to this feature's end, which
                        // later placements test against.
                        sr.Add(feature);
                    }
                }

                // Compare the top-level subsubrow with all features on subsubrows further down to see if any of them overlap.

                FeatureSubsubrow rootSubsubRow = (FeatureSubsubrow)m_Subsubrows[0]; //this is our toplevel subsubrow to compare with
                // Every feature on a line below the first is flagged IsOverlapped. A feature on
                // the first line is flagged only when some lower feature intersects its pixel
                // range, and strict comparisons mean ranges that merely touch do not count. Lower
                // lines are not compared with one another. With a top feature at 100 to 150, a
                // lower one at 140 to 200 flags both, while a lower one at 150 to 200 flags only
                // itself.
                for (int q = 1; q < m_Subsubrows.Count; q++) {  //iterate through all lower suybsubrows
                    FeatureSubsubrow csr = (FeatureSubsubrow)m_Subsubrows[q];
                    foreach (Feature thisFeature in csr) { //compare each feature...
                        thisFeature.IsOverlapped = true; //set its overlapped property to true by default
                        foreach (Feature rootFeature in rootSubsubRow) { //with each feature in the higher subsubrow's feature collection
                            if (thisFeature.BeginDisplay < rootFeature.EndDisplay &&  //check to see if any portion of the lower feature collection 
                                thisFeature.EndDisplay > rootFeature.BeginDisplay) {  // falls in the higher feature's display range
                                rootFeature.IsOverlapped = true;
                            }
                        }
                    }
                }
            }


            public IComparable SortOrder {
                get { 
                    return m_SortOrder; 
                }
                set { 
                    m_SortOrder = value; 
                }
            }

            /// <summary>
            /// A default subrow sorts before everything, and this check comes first, so it is less
            /// even than null. A non-default subrow sorts after null and after a default subrow,
            /// and otherwise by its SortOrder's own CompareTo.
            /// </summary>
            public int CompareTo(object obj)
            {
                FeatureSubrow compareToSr = obj as FeatureSubrow;

                // If this is default, always -1
                if (m_IsDefault) {
                    return -1;
                }

                if (compareToSr == null) {
                    return 1;
                }
                // If comparing to default, always 1
                if (compareToSr.m_IsDefault) {
                    return 1;
                }
                return m_SortOrder.CompareTo(compareToSr.m_SortOrder);
            }

            //gets the number of subsubrows the subrow has
            internal int SubsubrowCount {
                get {
                    // Needs ApplyDisplaySettings to have built the list of lines first.
                    return m_Subsubrows.Count;
                }
            }


            /// <summary>
            /// Set by the FeatureRow constructor for the subrow it places at index 0; both
            /// comparers key their special case on it.
            /// </summary>
            internal bool IsDefault {
                get { return m_IsDefault; }
                set { m_IsDefault = value; }
            }


        }


        /// <summary>
        /// A drawable feature in a linear viewer.
        /// </summary>
        public class Feature : IComparable {

            // begin and end lineages as passed in to the constructor
            private readonly double m_BeginLineage;
            private readonly double m_EndLineage;

            // the display name, falling back to the feature key
            private readonly string m_DisplayName;
            private readonly string m_FeatureKey;

            // begin and end display locations
            private int m_DisplayBegin;
            private int m_DisplayEnd;

            // whether the feature is displayed as a point
            private bool m_DisplayAsPoint;
            // whether the feature should actually be displayed (it might not appear in the current view)
            private bool m_Show;
            /// <summary>
            /// Set during the owning subrow's layout; RenderFeatureTable marks overlapped segments
            /// and hides their edge pieces.
            /// </summary>
            private bool m_IsOverlapped;
            /// <summary>
            /// Color.Empty means no custom color: the segment then keeps the default left and right
            /// edge CSS classes and gets no background color.
            /// </summary>
            private Color m_DisplayColor;

            /// <summary>
            /// Create a new feature.
            /// </summary>
            internal Feature(String featureKey, double beginLineage, double endLineage, string displayName) {
                // Begin and end are swapped when given in reverse, so 30 to 20 is stored as 20 to
                // 30 and layout can assume begin is not past end. The display name falls back to
                // the feature key, and to the empty string when both are null or empty.
                m_BeginLineage = Math.Min(beginLineage, endLineage);
                m_EndLineage = Math.Max(beginLineage, endLineage);
                if (displayName == null || displayName.Length == 0) {
                    m_DisplayName = featureKey ?? "";
                } else {
                    m_DisplayName = displayName;
                }
                m_FeatureKey = featureKey;
                m_DisplayColor = Color.Empty;
            }

            internal Color DisplayColor {
                get { return m_DisplayColor; }
                set { m_DisplayColor = value; }
            }

            internal double BeginLineage {
                get {
                    return m_BeginLineage;
                }
            }

            internal double EndLineage {
                get {
                    return m_EndLineage;
                }
            }

            internal string DisplayName {
                get {
                    return m_DisplayName;
                }
            }

            internal string FeatureKey {
                get {
                    return m_FeatureKey;
                }
            }

            /// <summary>
            /// Pixel positions within the feature table, written by
            /// FeatureSubrow.ApplyDisplaySettings after clamping and point widening; meaningful
            /// only when Show is true.
            /// </summary>
            internal int BeginDisplay {
                get {
                    return m_DisplayBegin;
                }
                set {
                    m_DisplayBegin = value;
                }
            }

            internal int EndDisplay {
                get {
                    return m_DisplayEnd;
                }
                set {
                    m_DisplayEnd = value;
                }
            }

            /// <summary>
            /// True when layout widened the feature to a 10-pixel marker; RenderFeatureTable then
            /// draws a diamond instead of edge pieces and a name.
            /// </summary>
            internal bool DisplayAsPoint {
                get {
                    return m_DisplayAsPoint;
                }
                set {
                    m_DisplayAsPoint = value;
                }
            }

            internal bool Show {
                get {
                    return m_Show;
                }
                set {
                    m_Show = value;
                }
            }

            /// <summary>
            /// Orders by begin lineage and then end lineage, ascending, with a null argument
            /// sorting first; this is the order in which a subrow places its features.
            /// </summary>
            int IComparable.CompareTo(object obj) {
                Feature other = obj as Feature;
                if (obj == null) {
                    return 1;
                }
                int result = ((double) BeginLineage).CompareTo(other.BeginLineage);
                if (result == 0) {
                    result = EndLineage.CompareTo(other.EndLineage);
                }
                return result;
            }

            public bool IsOverlapped {
                get {
                    return m_IsOverlapped;
                }
                set {
                    m_IsOverlapped = value;
                }
            }


        } //end Feature

        /// <summary>
        /// A subsubrow is a collection of features that are drawn directly next to each other in a linear viewer.
        /// </summary>
        public class FeatureSubsubrow : IEnumerable {
            /// <summary>
            /// Features in the order they were placed on this line.
            /// </summary>
            private readonly ArrayList m_Features;
            /// <summary>
            /// Starting at Int32.MinValue lets an empty line accept any feature, even one whose
            /// begin was pushed below zero by point widening.
            /// </summary>
            private int m_FurthestRight = Int32.MinValue;

            internal FeatureSubsubrow() {
                m_Features = new ArrayList();
            }

            public IEnumerator GetEnumerator() {
                return m_Features.GetEnumerator();
            }

            internal int FurthestRight {
                get {
                    return m_FurthestRight;
                }
            }

            /// <summary>
            /// The right end is a running maximum, so it stays correct when a later feature ends
            /// before an earlier one.
            /// </summary>
            internal void Add(Feature feature) {
                m_Features.Add(feature);
                m_FurthestRight = Math.Max(feature.EndDisplay, m_FurthestRight);
            }
        }
        #endregion

        /// <summary>
        /// Lineage range shown across the feature table; layout and the reference point map it onto
        /// pixels, and it is sent to the client as beginLineage and endLineage.
        /// </summary>
        protected double m_BeginLineage = 0.0;
        protected double m_EndLineage = 1.0;

        /// <summary>
        /// Total pixel width of the viewer, set through Width and passed to PivotTable as its
        /// overall width.
        /// </summary>
        protected int m_PixelWidth = 500;
        /// <summary>
        /// Width set through ControlActualWidth; zero means it was never set, and Render then uses
        /// a 400-pixel feature area.
        /// </summary>
        protected int m_ControlActualWidth = 0;

        /// <summary>
        /// Scale used to size the feature table: ceil(m_PixelsPerUnit times the lineage range)
        /// pixels before Render clamps it.
        /// </summary>
        protected double m_PixelsPerUnit = 72.0;

        /// <summary>
        /// Next order for rows added without an explicit order. It starts at 0x40000000, and the
        /// explicit AddFeatureRow overload moves it past every order it is given, so such rows sort
        /// after every explicitly ordered row added before them.
        /// </summary>
        private int m_RunningSortOrder = 0x40000000;

        /// <summary>
        /// Deduplicating store of menu command definitions; the index it returns identifies a
        /// command in row and table command lists.
        /// </summary>
        private readonly LinearAssetViewerMenuCommandManager m_MenuCommandManager = new LinearAssetViewerMenuCommandManager();
        /// <summary>
        /// Indexes of commands that apply to the whole feature table rather than to one row.
        /// </summary>
        private readonly IList m_MenuCommandIds = new ArrayList();

        protected int m_PixelHeight = 500;
        /// <summary>
        /// Sent to the client as createWorkOrderFromRuler.
        /// </summary>
        protected bool m_CreateWorkOrderFromRuler = true;
        protected bool m_FollowsRightEdge = true;
        protected bool m_FollowsBottomEdge = true;
        /// <summary>
        /// Restored by ApplyPreviousViewStateString from the mainrowcollapsed entry and protected,
        /// so subclasses can read them when building their extra rows.
        /// </summary>
        protected bool m_GisViewCollapsed = false;
        protected bool m_SchematicViewCollapsed = false;

        // reference point's lineage when reference point exists
        // NaN when there is no reference point
        protected double m_ReferencePoint = Double.NaN;

        /// <summary>
        /// Rule names that, when non-empty, make ImplicitlyAddMenuCommands add the matching
        /// table-wide command on each render.
        /// </summary>
        protected string m_FeatureAddRuleName;
        protected string m_FeatureDeleteRuleName;
        protected string m_FeatureZoomRuleName;

        /// <summary>
        /// Access ids paired with the rule names above; a command whose access id the user lacks a
        /// right for is left out of the client command list.
        /// </summary>
        protected int m_FeatureAddAccessId;
        protected int m_FeatureDeleteAccessId;
        protected int m_FeatureZoomAccessId;

        /// <summary>
        /// Scroll state restored from the client's view state string and sent back in the
        /// ControlBag as scrollCenter and verticalScrollPos.
        /// </summary>
        protected double m_ScrollCenter;
        protected int m_VerticalScrollPos;

        protected bool m_AllowRulerRescale = true;
        protected ScriptManager m_ScriptManager;

        /// <summary>
        /// Feature rows keyed by feature row key. A Hashtable has no order, so both rendering paths
        /// go through GetSortedFeatureRows.
        /// </summary>
        private readonly IDictionary /* string -> FeatureRow */ m_Features;

        public LinearViewer() {
            m_Features = new Hashtable();
            m_ScriptManager = null;
        }



        /// <summary>
        /// Applies display settings previously saved by the client as a view state string.
        /// </summary>
        /// <param name="viewStateString">The saved view state string of key:value pairs separated by semicolons.</param>
        public void ApplyPreviousViewStateString(string viewStateString) {
            // All rows start collapsed and both views uncollapsed, so only what the string names
            // ends up expanded or collapsed.
            foreach (FeatureRow row in m_Features.Values) {
                row.IsDisplayExpanded = false;
            }

            // reset to default states
            m_SchematicViewCollapsed = false;
            m_GisViewCollapsed = false;

            // Entries are separated by ';' and split on ':' into a key, matched without regard to
            // case, and a value. Unrecognized keys and empty entries are skipped, so an empty
            // string only resets state, while a recognized key must carry a value after ':'. For
            // example "center:350.5;vertical:120.7" sets m_ScrollCenter to 350.5 and
            // m_VerticalScrollPos to 120.
            string[] keyValuePairs = viewStateString.Split(';');
            foreach (string keyValuePair in keyValuePairs) {
                string[] keyAndValue = keyValuePair.Split(':');

                switch (keyAndValue[0].ToLower()) {
                    case "center":
                        m_ScrollCenter = Double.Parse(keyAndValue[1]);
                        break;
                    case "vertical":
                        m_VerticalScrollPos = (int) Double.Parse(keyAndValue[1]);
                        break;
                    // The value is decoded by turning _s into ';', then _c into ':', then _u into
                    // '_', so "row_u1_s2" becomes "row_u1;2" and then "row_1;2".
                    // SetFeatureRowDisplayExpanded does not create rows, so rows have to be added
                    // before this method runs for the entry to take effect.
                    case "expanded":
                        //replaces ";" back into our encodedFeatureRowID; ";" can't be used in an ID because it's also our session delimiter
                        keyAndValue[1] = keyAndValue[1].Replace("_s", ";").Replace("_c", ":").Replace("_u", "_");
                        SetFeatureRowDisplayExpanded(keyAndValue[1], true);
                        break;
                    // The integer is compared with the CombinedViews members: SchematicCollapsed
                    // sets the schematic flag, GISCollapsed sets the GIS flag, and any other
                    // number leaves both cleared.
                    case "mainrowcollapsed":
                        int currentState = int.Parse(keyAndValue[1]);
                        if (currentState == (int)CombinedViews.SchematicCollapsed)
                        {
                            m_SchematicViewCollapsed = true;
                        }
                        else if (currentState == (int)CombinedViews.GISCollapsed)
                        {
                            m_GisViewCollapsed = true;
                        }
                        
                        break;
                }
            }
        }


        /// <summary>
        /// Gets or sets the width in pixels of the viewer. Overrides the Width property from WebControl
        /// to convert Width objects to pixels as a special case.
        /// </summary>
        public override Unit Width {
            get { return new Unit(m_PixelWidth, UnitType.Pixel); }
            // A non-pixel unit is replaced with 200 pixels, and the pixel count is kept in
            // m_PixelWidth for Render, which passes it to PivotTable as the total width.
            set {
                if (value.Type != UnitType.Pixel) {
                    value = new Unit(200, UnitType.Pixel);
                }
                base.Width = value;
                m_PixelWidth = (int) value.Value;
            }
        }

        /// <summary>
        /// Gets or sets the height in pixels of the viewer. Overrides the Height property from WebControl
        /// to convert Height objects to pixels as a special case.
        /// </summary>
        public override Unit Height {
            get { return new Unit(m_PixelHeight, UnitType.Pixel); }
            // Same rule as Width: a non-pixel unit becomes 200 pixels, and the count is kept in
            // m_PixelHeight as PivotTable's total height.
            set {
                if (value.Type != UnitType.Pixel) {
                    value = new Unit(200, UnitType.Pixel);
                }
                base.Height = value;
                m_PixelHeight = (int) value.Value;
            }
        }

        [Browsable(false)]
        public ScriptManager ScriptMgr {
            // Null until the first OnPreRender creates it.
            get {
                return m_ScriptManager;
            }
        }

        [Category("Appearance"), Description("Whether this control's width adjusts to follow the right edge of its container")]
        public bool FollowsRightEdge {
            get {
                return m_FollowsRightEdge;
            }
            set {
                m_FollowsRightEdge = value;
            }
        }


        [Category("Appearance"), Description("Whether this control's height adjusts to follow the bottom edge of its container")]
        public bool FollowsBottomEdge {
            get {
                return m_FollowsBottomEdge;
            }
            set {
                m_FollowsBottomEdge = value;
            }
        }


        /// <summary>
        /// Render subtracts the 207-pixel header column and 22 more pixels from this and keeps at
        /// least 100, so 1000 gives a 771-pixel feature area and 250 gives 100.
        /// </summary>
        public int ControlActualWidth {
            set {
                m_ControlActualWidth = value;
            }
        }

        [Category("Behavior"), Description("Whether the user can initiate rescaling by using the ruler")]
        public bool AllowUserRulerRescale {
            get {
                return m_AllowRulerRescale;
            }
            set {
                m_AllowRulerRescale = value;
            }
        }

        /// <summary>
        /// Subclasses return the rulers to stack in the ruler row. Null entries are skipped, and an
        /// empty array leaves the band empty, with no reference point marker either.
        /// </summary>
        abstract protected Ruler[] GetRulers();
        /// <summary>
        /// Subclasses return the control shown left of the rulers, in the header column.
        /// </summary>
        abstract protected Control RenderRulerHeaders();

        /// <summary>
        /// Expects string parameters: begin and end lineage at 0 and 1, begin and end pixels at 2
        /// and 3, height at 4 and the asset id at 5. Single.Parse and Double.Parse throw on
        /// malformed text. The command targets the applet's source control id and is queued on the
        /// page, and the page's result is returned.
        /// </summary>
        public static Result RequestGisMap(IWelririxPage page, VisualApplet applet, object[] parameters)
        {
            String path = ((System.Web.UI.Page)page).Request.ApplicationPath;

            // Parameters
            float beginPixels = Single.Parse((string) parameters[2]);
            float endPixels = Single.Parse((string) parameters[3]);

            float height = Single.Parse((string)parameters[4]);
            String assetId = (string)parameters[5];

            double beginLineageX = Double.Parse((string)parameters[0]); ;
            double endLineageX = Double.Parse((string)parameters[1]);

            String controlClientId = applet.VContext.SourceID;
            
            CmdLinearViewerReloadGisView command = new CmdLinearViewerReloadGisView(path, controlClientId, beginPixels, endPixels, beginLineageX, endLineageX, height, assetId);
             return page.AddCommand(command);
        }

        #region WebControl Override Properties

        #region Overridden Properties hidden from user
        /// <summary>
        /// These overrides only forward to WebControl; Browsable(false) hides each property from
        /// the designer's property grid without changing behavior.
        /// </summary>
        [Browsable( false )]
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

        [Browsable( false )]
        public override Color BackColor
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

        [Browsable( false )]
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

        [Browsable( false )]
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

        [Browsable( false )]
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

        [Browsable( false )]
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
        [Browsable( false )]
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

        [Browsable( false )]
        public override bool EnableViewState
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

        [Browsable( false )]
        public override FontInfo Font
        {
           get
           {
              return base.Font;
           }
        }
        [Browsable( false )]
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

        [Browsable( false )]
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

        [Browsable( false )]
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

        [Browsable( false )]
        public override bool Visible
        {
           get
           {
              return base.Visible;
           }
           set
           {
              base.Visible = value;
           }
        }
        #endregion

        #endregion

        #region Rendering

        /// <summary>
        /// The script manager is created once per control instance, registering the script and
        /// stylesheet includes, with paths chosen using the page's debug flag, under the "h"
        /// namespace prefix. PreRenderScripts then runs on every pre-render, before the base
        /// handler.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            if (m_ScriptManager == null) {
                bool debugMode = false;

                if (Page is Page) {
                    debugMode = ((Page)Page).IsDebug();
                }

                m_ScriptManager = new ScriptManager(this, ViewState, Context);
                m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERSJS", debugMode), "h"));
                m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERS_CSS", debugMode), "h"));
                m_ScriptManager.ServerDirectory = typeof(LinearAssetViewer).Name;
                m_ScriptManager.NamespacePrefix = "h";
            }

            m_ScriptManager.PreRenderScripts(ViewState, Page, Context);

            base.OnPreRender(e);
        }

        /// <summary>
        /// Extension point for extra rows above the feature area. Overrides return parallel arrays
        /// with one entry per extra row, all the same length, because PivotTable reads each array
        /// at the index of every pixel height. The default returns empty arrays, leaving only the
        /// ruler row that Render appends.
        /// </summary>
        protected virtual void CreateAdditionalTableCells(int featureTableWidth, out Control[] leftSides, out Control[] rightSides, out bool[] allowRightSideVScroll, out int[] pixelHeights, out string[] leftTitles, out string[] rightTitles, out bool[] initiallyCollapsed) {
            leftSides = new Control[0];
            rightSides = new Control[0];
            pixelHeights = new int[0];
            leftTitles = new string[0];
            rightTitles = new string[0];
            allowRightSideVScroll = new bool[0];
            initiallyCollapsed = new bool[0];
        }

        protected override void Render(HtmlTextWriter writer) {

            int featureTableWidth;
            // An unset actual width yields a 400-pixel feature area; otherwise it is what remains
            // after the header column and 22 more pixels, never below 100.
            if (m_ControlActualWidth == 0) {
                // This means it wasn't set
                featureTableWidth = 400;
            } else {
                featureTableWidth = Math.Max(100, m_ControlActualWidth - LeftSideWidth - 22);
            }
            
            int MaxTableWidth = 10000;
            // The table is as wide as the lineage range at m_PixelsPerUnit, but no narrower than
            // the visible feature area and no wider than 10000 pixels. At 72 pixels per unit, a
            // range of 0 to 50 gives 3600, and a range of 0 to 1 gives 72, raised to 400 when the
            // actual width is unset.
            int TableWidth = (int)Math.Ceiling(m_PixelsPerUnit * (m_EndLineage - m_BeginLineage));
            TableWidth = Math.Min(Math.Max(TableWidth, featureTableWidth), MaxTableWidth);

            // Layout has to come first because the header and feature tables read each row's line
            // count and each feature's pixel positions.
            ApplyDisplaySettings(TableWidth);

            // before rendering each table, add any menu commands that are implicit as a result of setting rule names to non-empty strings
            ImplicitlyAddMenuCommands();

            // Both tables take rows from GetSortedFeatureRows and call SortReversed on each row,
            // so header lines and feature lines line up one to one.
            Control featureTableRowHeader = RenderFeatureTableHeader();
            Control featureTableMain = RenderFeatureTable(TableWidth);

            // Render in pivot table using additional cells if necessary
            Control[] LeftSides;
            Control[] RightSides;
            bool[] AllowRightVScroll;
            int[] PixelHeights;
            string[] TitleHTMLs;
            string[] RightTitleHTMLs;
            bool[] RowCollapsed;
            Control rulersMain = RenderRulers(TableWidth);
            rulersMain.ID = ClientID + "_Ruler";
            Control rulersHeader = RenderRulerHeaders();

            CreateAdditionalTableCells(TableWidth, out LeftSides, out RightSides, out AllowRightVScroll, out PixelHeights, out TitleHTMLs, out RightTitleHTMLs, out RowCollapsed);

            // The ruler row is appended after any subclass rows, so it is the last extra row and
            // sits directly above the feature tables. Its null titles suppress a title row, and it
            // is never collapsed or vertically scrollable. AppendToArray rebuilds each array one
            // element longer.
            LeftSides = (Control[]) AppendToArray(LeftSides, rulersHeader);
            RightSides = (Control[]) AppendToArray(RightSides, rulersMain);
            PixelHeights = (int[]) AppendToArray(PixelHeights, RulerHeight);
            TitleHTMLs = (string[]) AppendToArray(TitleHTMLs, null);
            RightTitleHTMLs = (string[])AppendToArray(RightTitleHTMLs, null);
            RowCollapsed = (bool[]) AppendToArray(RowCollapsed, false);
            AllowRightVScroll = (bool[]) AppendToArray(AllowRightVScroll, false);

            PivotTable table = new PivotTable(
                LeftSideWidth, 
                m_PixelWidth, 
                m_PixelHeight, 
                featureTableRowHeader, 
                featureTableMain, 
                LeftSides, 
                RightSides, 
                AllowRightVScroll,
                PixelHeights, 
                TitleHTMLs, 
                RightTitleHTMLs, 
                RowCollapsed);

            // Copies this control's positioning styles onto the table that is actually drawn.
            table.Style["POSITION"] = Style["POSITION"];
            table.Style["LEFT"] = Style["LEFT"];
            table.Style["TOP"] = Style["TOP"];
            table.CssClass = "LinearAssetViewer";
            table.ID = "MainViewerTable";
            table.Page = Page;

            table.RenderControl(writer);

            // Output script, sent back to client
            ControlBag linearViewerControl = new ControlBag("ipsLinearAssetViewer");

            // Settings for client script. The table ids match those given to the feature and
            // header tables, and commands carries the permitted command list whose positions the
            // tables' commands attributes refer to.
            linearViewerControl.Add("vid", ((IWelririxPage)Page).ViewId, true);
            linearViewerControl.Add("id", ClientID, true);
            linearViewerControl.Add("featureRowTableId", ClientID + "_featureRowTable", true);
            linearViewerControl.Add("featureTableId", ClientID + "_featureTable", true);
            linearViewerControl.Add("rowHeight", m_RowHeight, true);
            linearViewerControl.Add("scrollCenter", m_ScrollCenter, true);
            linearViewerControl.Add("verticalScrollPos", m_VerticalScrollPos, true);
            linearViewerControl.Add("isLinearAssetViewer", "true", true);
            linearViewerControl.Add("beginLineage", m_BeginLineage, true);
            linearViewerControl.Add("endLineage", m_EndLineage, true);
            linearViewerControl.Add("createWorkOrderFromRuler", m_CreateWorkOrderFromRuler, true);
            linearViewerControl.Add("FollowRightEdge", m_FollowsRightEdge, true);
            linearViewerControl.Add("FollowBottomEdge", m_FollowsBottomEdge, true);
            linearViewerControl.Add("commands", GetMenuCommandsString(), true);
            linearViewerControl.Add("imgPath", ((IWelririxPage)Page).BasePath, true);
            linearViewerControl.Add("allowRulerRescale", m_AllowRulerRescale, true);


            // An empty div carrying the control's client id is written after the table.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            // This render any commands that were sent via Bag
            ((IWelririxPage)Page).Commands.Add(linearViewerControl);
        }


        /// <summary>
        /// Builds the right-hand feature table: one table row per feature row, one div line per
        /// subsubrow of every subrow, and one segment per shown feature. Call it only after
        /// ApplyDisplaySettings.
        /// </summary>
        protected virtual Control RenderFeatureTable(int width) {
            WebColorConverter colorConv = new WebColorConverter();

            Table tbl = new Table();
            tbl.Width = new Unit(width, UnitType.Pixel);
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.BorderWidth = (Unit) 0;
            tbl.ID = ClientID + "_featureTable";
            tbl.CssClass = "LinearAssetViewer";
            // Table-wide commands listed by their position in the permitted command list, such as
            // "[0,2]".
            tbl.Attributes["commands"] = GetMenuCommandReferenceString(m_MenuCommandIds);

            foreach (FeatureRow featRow in GetSortedFeatureRows()) {
                // Make a new row
                TableRow newRow = new TableRow();
                tbl.Rows.Add(newRow);

                // Make a new cell
                TableCell newCell = new TableCell();
                newRow.Controls.Add(newCell);

                // subrowCount carries the total number of lines, not of subrows, and isCollapsed
                // is the inverse of IsDisplayExpanded.
                newRow.Attributes["subrowCount"] = featRow.TotalSubsubrowCount.ToString();
                newRow.Attributes["featureRowId"] = featRow.FeatureRowKey;
                newRow.Attributes["isCollapsed"] = (!featRow.IsDisplayExpanded).ToString();

                // One row height per line: three lines at 22 pixels make a 66-pixel cell.
                newCell.Height = new Unit(m_RowHeight * featRow.TotalSubsubrowCount, UnitType.Pixel);
                newCell.Width = new Unit(width, UnitType.Pixel);

                HtmlGenericControl inner = new HtmlGenericControl("div");
                inner.Style["WIDTH"] = width + "px";
                newCell.Controls.Add(inner);

                featRow.SortReversed();
                // first stays true only while walking the first subrow, which after SortReversed
                // is the default subrow; its lines get IncludeInCollapse.
                bool first = true;

                foreach (FeatureSubrow subrow in featRow.Subrows) {
                    
                    foreach (FeatureSubsubrow subsubrow in subrow.Subsubrows) {
                        HtmlGenericControl schematicBranch = new HtmlGenericControl("div");
                        inner.Controls.Add(schematicBranch);
                        if (first) {
                            schematicBranch.Attributes["IncludeInCollapse"] = "true";
                        }
                        
                        foreach (Feature eachFeature in subsubrow) {
                            if (eachFeature.Show) {
                                int beginDisplay = eachFeature.BeginDisplay;
                                int endDisplay = eachFeature.EndDisplay;
                                HtmlGenericControl schematicSegment = new HtmlGenericControl("div");
                                // The segment spans one pixel less than its range and starts one
                                // pixel left of its begin. A range of 100 to 150 gives left 99px
                                // and width 49px, and a point marker at 196 to 206 gives left
                                // 195px and width 9px.
                                schematicSegment.Style["WIDTH"] = (endDisplay - beginDisplay - 1) + "px";
                                schematicSegment.Style["LEFT"] = (beginDisplay - 1) + "px";
                                schematicSegment.Attributes["assetId"] = eachFeature.FeatureKey;
                                schematicBranch.Controls.Add(schematicSegment);
                                schematicSegment.Attributes["TITLE"] = eachFeature.DisplayName;

                                if (eachFeature.IsOverlapped) {
                                    schematicSegment.Attributes["isOverlapped"] = "true";
                                }
                                
                                // A point marker gets a diamond child and no edge pieces or name.
                                if (eachFeature.DisplayAsPoint) {
                                    schematicSegment.Attributes["displayAsPoint"] = "true";
                                    HtmlGenericControl assetSchematicSegment = new HtmlGenericControl("div");
                                    assetSchematicSegment.Attributes.Add("class", "imgDiamond");
                                    schematicSegment.Controls.Add(assetSchematicSegment);
                                } else {
                                    // A ranged feature gets a right edge piece 5 pixels before the
                                    // segment's end, a left edge piece at -1px, and a name cell.
                                    // The edge pieces keep their 'right' and 'left' classes only
                                    // when the feature has no custom color.
                                    HtmlGenericControl assetSchematicSegment = new HtmlGenericControl("div");
                                    String rightClass = "linearFeature";
                                    assetSchematicSegment.Style["LEFT"] = (endDisplay - beginDisplay - 5) + "px";
                                    assetSchematicSegment.Style["HEIGHT"] = m_RowHeight + "px";
                                    if (eachFeature.DisplayColor == Color.Empty) {
                                        rightClass += " right";
                                    }
                                    assetSchematicSegment.Attributes.Add("Class",rightClass);
                                    schematicSegment.Controls.Add(assetSchematicSegment);
                                   
                                    HtmlGenericControl assetSchematicSegment1 = new HtmlGenericControl("div");
                                    String leftClass = "linearFeature";
                                    assetSchematicSegment1.Style["LEFT"] = "-1px";
                                    assetSchematicSegment1.Style["HEIGHT"] = m_RowHeight + "px";
                                    if (eachFeature.DisplayColor == Color.Empty) {
                                        leftClass += " left";
                                    }
                                    assetSchematicSegment1.Attributes.Add("Class",leftClass);
                                    schematicSegment.Controls.Add(assetSchematicSegment1);

                                    if (eachFeature.IsOverlapped) {
                                        // CSS 0 pixel wide elements look bad.  Make them nonexistent.
                                        assetSchematicSegment.Style["DISPLAY"] = "none";
                                        assetSchematicSegment1.Style["DISPLAY"] = "none";
                                    }

                                    HtmlGenericControl featAssetCellName = new HtmlGenericControl("div");
                                    featAssetCellName.Attributes.Add("Class", "FeatureCell");                    
                                    schematicSegment.Controls.Add(featAssetCellName);
                                    featAssetCellName.InnerText = eachFeature.DisplayName;

                                   
                                }

                                // A custom color sets the background and clears the background
                                // image.
                                if (eachFeature.DisplayColor != Color.Empty) {
                                    schematicSegment.Style["BACKGROUND-COLOR"] = colorConv.ConvertToString(eachFeature.DisplayColor);
                                    schematicSegment.Style["BACKGROUND-IMAGE"] = "";
                                }
                            }
                        }
                    }
                    // Cleared after the first subrow, so only that subrow's lines carry
                    // IncludeInCollapse.
                    first = false;
                }
            }

            // final row, to take up the slack on the table bottom
            {
                TableRow lastRow = new TableRow();
                tbl.Rows.Add(lastRow);
                lastRow.Height = new Unit(100, UnitType.Percentage);
                TableCell lastCell = new TableCell();
                lastRow.Cells.Add(lastCell);
            }

            return tbl;
        }


        /// <summary>
        /// Builds the left-hand header table, one row per feature row in the same order as the
        /// feature table. Each row has an icon cell, a title cell with one line per subsubrow, and
        /// a status cell.
        /// </summary>
        protected virtual Control RenderFeatureTableHeader() {
            Table tbl = new Table();
            tbl.Width = new Unit(LeftSideWidth, UnitType.Pixel);
            tbl.Style["OVERFLOW"] = "hidden";
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.BorderWidth = (Unit) 0;
            tbl.ID = ClientID + "_featureRowTable";
            tbl.CssClass = "LinearAssetViewer";


            foreach (FeatureRow featRow in GetSortedFeatureRows()) {
                TableRow firstRow = new TableRow();
                tbl.Rows.Add(firstRow);
                // Row-level commands, listed by position in the permitted command list.
                firstRow.Attributes["commands"] = GetMenuCommandReferenceString(featRow.MenuCommandIds);

                TableCell firstCell = new TableCell();
                firstRow.Controls.Add(firstCell);

                firstCell.Attributes["featureRowId"] = featRow.FeatureRowKey;
                // Unit(int) is a pixel unit, so a header row gets the same height as its matching
                // feature row.
                firstCell.Height = new Unit(m_RowHeight * featRow.TotalSubsubrowCount);
                firstCell.Style["OVERFLOW"] = "hidden";

                TableCell titleCell = new TableCell();
                firstRow.Controls.Add( titleCell );

                firstRow.Attributes["featureRowId"] = featRow.FeatureRowKey;
                titleCell.Width = new Unit(Math.Max(0, LeftSideWidth - (m_ExpanderButtonWidth + 3) - (m_FeatureRowIconWidth + 8)), UnitType.Pixel);
                // Set to 100% so the title cell takes the width the icon and status cells leave in
                // the 207-pixel table.
                titleCell.Width = new Unit("100%");
                titleCell.Height = new Unit(m_RowHeight * featRow.TotalSubsubrowCount);
                titleCell.Style["OVERFLOW"] = "hidden";

                // Collapsing state
                TableCell statusCell = new TableCell();
                firstRow.Controls.Add(statusCell);

                statusCell.Attributes["featureRowId"] = featRow.FeatureRowKey;
                statusCell.Height = new Unit(m_RowHeight * featRow.TotalSubsubrowCount);
            

                // Rows of type None get no icon; other rows get a div carrying the class from
                // FeatureTypeClass.
                if (featRow.FeatureRowType != FeatureRowType.None) {
                    HtmlGenericControl iconDiv = new HtmlGenericControl("div");
                    firstCell.Controls.Add(iconDiv);
                    {

                        iconDiv.Style["CLASS"] = "FeatureRowIcon";
                        iconDiv.Style["OVERFLOW"] = "hidden";
                        iconDiv.Style["HEIGHT"] = (m_RowHeight - 4) + "px";
                        iconDiv.Style["FLOAT"] = "Left";
                        iconDiv.Style["PADDING"] = "2px";



                        HtmlGenericControl iconImage = new HtmlGenericControl("div");
                        iconImage.Attributes.Add("Class", featRow.FeatureTypeClass);
                        iconDiv.Controls.Add(iconImage);
                    }
                        
                }
                HtmlGenericControl titleContainer = new HtmlGenericControl("div");
                statusCell.Controls.Add(titleContainer);

                titleContainer.Style["HEIGHT"] = (m_RowHeight - 1) + "px";
                titleContainer.Style["OVERFLOW"] = "hidden";
                titleContainer.Style["PADDING-RIGHT"] = "3px";
                titleContainer.Style["FLOAT"] = "Left";
                
                // Same ordering as RenderFeatureTable, so the default subrow's lines come first
                // here as well.
                featRow.SortReversed();
                bool first = true;
                foreach (FeatureSubrow subrow in featRow.Subrows) {
                    bool firstSubsubrow = true;

                    // For each subrow, create a table for its subsubrows.
                    
                    for (int subsubrowOffset = 0; subsubrowOffset < subrow.SubsubrowCount; subsubrowOffset++) {

                        // One div per line keeps the header lines in step with the feature table's
                        // lines, each a full row height unless changed below.
                        HtmlGenericControl subsubrowTable = new HtmlGenericControl("div");
                        {
                            titleCell.Controls.Add(subsubrowTable);

                            subsubrowTable.Style["WIDTH"] = "100%";
                            subsubrowTable.Style["OVERFLOW"] = "hidden";
                            subsubrowTable.Style["TEXT-OVERFLOW"] = "ELLIPSIS";
                            subsubrowTable.Style["HEIGHT"] = m_RowHeight + "px";
                            subsubrowTable.Style["FLOAT"] = "Left";

                            // The first line of the default subrow shows the row's name and is one
                            // pixel shorter than a full line, and the default subrow's other lines
                            // are blank. Every line of each later subrow repeats that subrow's
                            // name, indented 11 pixels.
                            if (first) { // The first subrow
                                if (firstSubsubrow) { // The first subsubrow of the first subrow - name and icon
                                    subsubrowTable.InnerText = featRow.DisplayName;

                                    subsubrowTable.Style["HEIGHT"] = (m_RowHeight - 1) + "px";

                                } else {
                                    // subsequent subsubrows of the first subrow - empty rows
                                    subsubrowTable.InnerText = " ";
                                }
                            } else { // Subsequent subrows - name
                                subsubrowTable.InnerText = subrow.DisplayName;
                                subsubrowTable.Style["PADDING-LEFT"] = "11px";
                            }

                        }

                        firstSubsubrow = false;
                    }
                    first = false;
                }
            }

            // final row, to take up the slack on the table bottom
            {
                TableRow lastRow = new TableRow();
                tbl.Rows.Add(lastRow);
                lastRow.Height = new Unit(100, UnitType.Percentage);
                TableCell lastCell = new TableCell();
                lastRow.Cells.Add(lastCell);
            }

            return tbl;
        }

        /// <summary>
        /// Stacks the rulers from GetRulers inside a band RulerHeight pixels tall and the given
        /// width, and marks the reference point when there is one.
        /// </summary>
        protected virtual Control RenderRulers(int width) {
            Ruler[] rulers = GetRulers();

            Panel holder = new Panel();
            holder.Width = new Unit(width, UnitType.Pixel);
            holder.Height = new Unit(RulerHeight, UnitType.Pixel);
            holder.CssClass = "Ruler";
            HtmlGenericControl wrapper = new HtmlGenericControl("div");
            wrapper.Attributes.Add("Class", "rulerCenter");
            
            holder.Controls.Add(wrapper);
     

            if (rulers.Length > 0) {
                int numSpanningRulers = rulers.Length;
                // Rulers share the band minus the gaps between them, and offsets step by the band
                // plus one gap divided by the count. With two rulers each is (40 - 3) / 2 = 18
                // pixels high, at tops 2 and 21; a single ruler is 40 pixels high at top 2.
                int rulerHeight = (RulerHeight - (numSpanningRulers - 1) * m_RulerGapSize)/ numSpanningRulers ;
                int offsetUnit = (RulerHeight + m_RulerGapSize)/numSpanningRulers;

                int currentOffset = 0;

                for (int index = 0; index < numSpanningRulers; index++) {
                    Ruler ruler = rulers[index];
                    if (ruler != null) {
                       

                        holder.Controls.Add(ruler);
                        // Only the first ruler has NumbersAbove set.
                        ruler.NumbersAbove = (index == 0);
                        ruler.Width = new Unit(width, UnitType.Pixel);
                        ruler.Height = new Unit(rulerHeight, UnitType.Pixel);
                        ruler.Style["POSITION"] = "absolute";
                        currentOffset = index == 0 ? 2 : index * offsetUnit;
                        ruler.Style["TOP"] = currentOffset + "px";
                        ruler.Style["LEFT"] = "0px";
                    }
                }

                // handle reference point, if present
                if (!Double.IsNaN(m_ReferencePoint) && m_ReferencePoint >= m_BeginLineage &&
                    m_ReferencePoint <= m_EndLineage) {
                    // Linear position of the reference point in the band: begin 0, end 100, width
                    // 500 and a point at 40 give 200 pixels. The marker is drawn only when the
                    // point is inside the range and at least one ruler slot exists.
                    double X = (m_ReferencePoint - m_BeginLineage) * width / (m_EndLineage - m_BeginLineage);

                    Panel refPointDiv = new Panel();
                    holder.Controls.Add(refPointDiv);
                    refPointDiv.Style["POSITION"] = "absolute";
                    refPointDiv.Style["LEFT"] = (int) X + "px";
                    refPointDiv.Style["TOP"] = rulerHeight / 2 + "px";


                    
                    HtmlGenericControl refPointImg = new HtmlGenericControl("div"); ;
                    refPointDiv.Controls.Add(refPointImg);
                    refPointImg.Attributes.Add("class","ReferencePointImage");
                }
            } 
            return holder;
        }

        /// <summary>
        /// Lists the commands the user has rights to, in manager index order, each as an object
        /// with text, rule, f for features-only, and sort as a string. A command's index in this
        /// array equals the count of permitted commands before it, which is how
        /// GetMenuCommandPosition computes positions.
        /// </summary>
        protected JSONArray GetMenuCommandsString() {
                
                JSONArray jsonMenuCommands = new JSONArray();
                JSONObject jsonMenuCommand = new JSONObject();
                for (int id = 0; id < m_MenuCommandManager.Count; id++) {
                    LinearAssetViewerMenuCommand command = m_MenuCommandManager[id];
                    jsonMenuCommand = new JSONObject();

                        if (AccessUtils.HasRight(this, command.AccessId)) {

                            jsonMenuCommand.Add("text", command.DisplayText, true);
                            jsonMenuCommand.Add("rule", command.RuleName, true);
                            jsonMenuCommand.Add("f", command.FeaturesOnly, true);
                            jsonMenuCommand.Add("sort", command.SortOrder.ToString(), true);

                            jsonMenuCommands.Add(jsonMenuCommand);
                        }


                    
                }



                return jsonMenuCommands;
            
        }

        /// <summary>
        /// Turns command indexes into a bracketed, comma-separated list of their positions in the
        /// permitted list, skipping commands the user lacks a right for. With indexes 0 and 2 and
        /// no right for index 1, the positions are 0 and 1, giving "[0,1]". A comma is added only
        /// once something follows the opening bracket.
        /// </summary>
        private string GetMenuCommandReferenceString(IList commandRefList) {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < commandRefList.Count; i++) {
                int refId = GetMenuCommandPosition((int) commandRefList[i]);
                if (refId < 0) {
                    continue;
                }
                if (sb.Length > 1) {
                    sb.Append(",");
                }
                sb.Append(refId.ToString());
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Position of a command in the list from GetMenuCommandsString, or -1 when the user lacks
        /// the right for it.
        /// </summary>
        private int GetMenuCommandPosition(int commandId) {
            // Counts permitted commands with a lower index, so each lookup walks all earlier
            // commands and checks the right for each.
            if (!AccessUtils.HasRight(this, m_MenuCommandManager[commandId].AccessId)) {
                return -1;
            }
            int position = 0;
            for (int id = 0; id < commandId; id++) {
                if (AccessUtils.HasRight(this, m_MenuCommandManager[id].AccessId)) {
                    position++;
                }
            }
            return position;
        }





        #endregion

        #region Features
        /// <summary>
        /// Looks up a row by key; a row that is not there is created only when asked, with
        /// SortOrder -1, so it sorts before rows given orders of 0 or more until an AddFeatureRow
        /// call sets its order.
        /// </summary>
        private FeatureRow GetFeatureRow(string featureRowId, bool createIfNotFound) {
            FeatureRow row = m_Features[featureRowId] as FeatureRow;
            if (row == null) {
                if (createIfNotFound) {
                    m_Features[featureRowId] = row = new FeatureRow(featureRowId);
                    row.SortOrder = -1;
                }
            }
            return row;
        }

        /// <summary>
        /// Copies the rows into an array and sorts it with FeatureRow.CompareTo; both tables call
        /// this so their rows match one to one.
        /// </summary>
        private FeatureRow[] GetSortedFeatureRows() {
            FeatureRow[] result = new FeatureRow[m_Features.Values.Count];
            m_Features.Values.CopyTo(result, 0);
            Array.Sort(result);
            return result;
        }


        /// <summary>
        /// Prepares all features for display.
        /// </summary>
        /// <param name="width">The on-screen horizontal pixel width of the feature table.</param>
        protected void ApplyDisplaySettings(int width) {
            // Subclass hooks run before and after the per-row layout, with the same table width.
            ApplyDisplaySettingsBefore(width);
            foreach (FeatureRow featureRow in m_Features.Values) {
                featureRow.ApplyDisplaySettings(m_BeginLineage, m_EndLineage, width);
            }
            ApplyDisplaySettingsAfter(width);
        }

        protected virtual void ApplyDisplaySettingsAfter(int width) {            
        }

        protected virtual void ApplyDisplaySettingsBefore(int width) {
        }

        /// <summary>
        /// Adds a new FeatureRow to the linear viewer.
        /// </summary>
        protected void AddFeatureRow(string featureRowId, string displayName, FeatureRowType featType, int sortOrder, IComparable secondarySortOrder) {
            // Reuses an existing row and overwrites its name, type and orders, so rows first
            // created by AddFeature or AddMenuCommand get their real settings here. The running
            // order ends one past the larger of itself and sortOrder: from 0x40000000, an explicit
            // 5 gives 0x40000001, and an explicit 0x50000000 gives 0x50000001.
            FeatureRow featureRow = GetFeatureRow(featureRowId, true);
            featureRow.DisplayName = displayName;
            featureRow.FeatureRowType = featType;
            featureRow.SortOrder = sortOrder;
            featureRow.SecondarySortOrder = secondarySortOrder;
            m_RunningSortOrder = Math.Max(m_RunningSortOrder, sortOrder);
            m_RunningSortOrder++;
        }

        protected void AddFeatureRow(string featureRowId, string displayName, FeatureRowType featType, int sortOrder) {
            // Passes the empty string as the secondary order, so rows from this overload with the
            // same primary order tie with each other and sort after a row whose secondary order is
            // null.
            AddFeatureRow(featureRowId, displayName, featType, sortOrder, "");
        }

        /// <summary>
        /// Adds a new FeatureRow to the linear viewer. The sort order will be lower than all rows added with
        /// explicit sort orders.
        /// </summary>
        protected void AddFeatureRow(string featureRowId, string displayName, FeatureRowType featType) {
            // Takes the next running order, which is above any explicit order passed before this
            // call, so the row sorts after those rows; the secondary order is left as it was.
            FeatureRow featureRow = GetFeatureRow(featureRowId, true);
            featureRow.DisplayName = displayName;
            featureRow.FeatureRowType = featType;
            featureRow.SortOrder = m_RunningSortOrder++;
        }

        /// <summary>
        /// Add a context menu option which applies to the given feature row.
        /// </summary>
        protected void AddMenuCommand(string featureRowId, bool featuresOnly, string displayName, string ruleId, int accessId, int sortOrder) {
            // The manager returns the index of an identical stored command or of a newly stored
            // one, and the row, created if needed, records that index once.
            int menuCommandRef = m_MenuCommandManager.GetCommandId(featuresOnly, displayName, ruleId, accessId, sortOrder);
            FeatureRow featRow = GetFeatureRow(featureRowId, true);
            featRow.AddMenuCommand(menuCommandRef);
        }

        /// <summary>
        /// Add a context menu option which applies to the entire table, rather than an individual feature.
        /// </summary>
        protected void AddMenuCommand(bool featuresOnly, string displayName, string ruleId, int accessId, int sortOrder) {
            // Table-wide commands are recorded once each, by index, in m_MenuCommandIds.
            int menuCommandRef = m_MenuCommandManager.GetCommandId(featuresOnly, displayName, ruleId, accessId, sortOrder);
            if (!m_MenuCommandIds.Contains(menuCommandRef)) {
                m_MenuCommandIds.Add(menuCommandRef);
            }
        }

        /// <summary>
        /// Adds a new Subrow to an existing FeatureRow - should be called at least once for each feature row before
        /// other methods are called.
        /// </summary>
        protected void AddFeatureSubrow(string featureRowId, string featureSubrowId, string displayName, IComparable sortOrder) {
            // A null or empty subrow id addresses the default subrow, so this then sets the
            // default subrow's name and order; any other id creates the subrow if needed.
            FeatureRow featureRow = GetFeatureRow(featureRowId, true);
            FeatureSubrow featureSubrow = featureRow.GetSubrow(featureSubrowId);

            featureSubrow.DisplayName = displayName;
            featureSubrow.SortOrder = sortOrder;
        }

        /// <summary>
        /// Adds a new asset or inspection to an existing FeatureSubrow.
        /// </summary>
        protected void AddFeature(string featureRowId, string featureSubrowId, string assetId, double beginLineage, double endLineage, string displayName, Color displayColor) {
            // Row and subrow are created on demand, and a null or empty subrow id puts the feature
            // in the default subrow.
            FeatureRow featureRow = GetFeatureRow(featureRowId, true);
            FeatureSubrow featureSubrow = featureRow.GetSubrow(featureSubrowId);

            Feature feature = new Feature(assetId, beginLineage, endLineage, displayName);
            feature.DisplayColor = displayColor;

            featureSubrow.AddFeature(feature);
        }

        /// <summary>
        /// Adds a new asset or inspection to an existing FeatureSubrow.
        /// </summary>
        protected void AddPointFeature(string featureRowId, string featureSubrowId, string assetId, double lineage, string displayName, Color displayColor) {
            // A point is a zero-length feature, so when shown, layout always draws it as a
            // 10-pixel marker.
            AddFeature(featureRowId, featureSubrowId, assetId, lineage, lineage, displayName, displayColor);
        }


        /// <summary>
        /// Enable or disable display of a FeatureRows' subrows and subsubrows.
        /// </summary>
        protected void SetFeatureRowDisplayExpanded(string featureRowId, bool expanded) {
            // An unknown id is ignored rather than creating a row.
            FeatureRow featureRow = GetFeatureRow(featureRowId, false);
            if (featureRow != null) {
                featureRow.IsDisplayExpanded = expanded;
            }
        }



        #endregion

        #region Drawing
        protected IEnumerable FeatureRows {
            get {
                // Rows in Hashtable order, not sorted.
                return m_Features.Values;
            }
        }

        /// <summary>
        /// Each non-empty rule name adds a table-wide command with localized text. Zoom and delete
        /// apply to features only and add does not, with sort orders 1000, 1001 and 1002. Render
        /// calls this on every render, and nothing is added twice because the manager and
        /// m_MenuCommandIds both deduplicate.
        /// </summary>
        protected void ImplicitlyAddMenuCommands() {
            if (m_FeatureZoomRuleName != null && m_FeatureZoomRuleName != String.Empty) {
                String zoomMenuText = "";
                Strings.LoadLocalString(ref zoomMenuText, null, "LinearAssetViewer_ViewEditMenuText");
                AddMenuCommand(true, zoomMenuText, m_FeatureZoomRuleName, m_FeatureZoomAccessId, 1000);
            }

            if (m_FeatureAddRuleName != null && m_FeatureAddRuleName != String.Empty) {
                String addMenuText = "";
                Strings.LoadLocalString(ref addMenuText, null, "LinearAssetViewer_AddMenuText");
                AddMenuCommand(false, addMenuText, m_FeatureAddRuleName, m_FeatureAddAccessId, 1001);
            }

            if (m_FeatureDeleteRuleName != null && m_FeatureDeleteRuleName != String.Empty) {
                String deleteMenuText = "";
                Strings.LoadLocalString(ref deleteMenuText, null, "LinearAssetViewer_DeleteMenuText");
                AddMenuCommand(true, deleteMenuText, m_FeatureDeleteRuleName, m_FeatureDeleteAccessId, 1002);
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Returns a new array of the same element type, one element longer, so Render can cast the
        /// result back to the typed array; an empty int array plus 40 gives {40}.
        /// </summary>
        private static Array AppendToArray(Array array, object extra) {
            int length = array.Length;
            Array result = Array.CreateInstance(array.GetType().GetElementType(), length + 1);
            array.CopyTo(result, 0);
            result.SetValue(extra, length);
            return result;
        }

        /// <summary>
        /// Base for the rulers stacked in the ruler row. Subclasses draw into two half-height divs
        /// in RenderAllSegments, and RenderRulers sets the pixel size, position and NumbersAbove
        /// before rendering.
        /// </summary>
        [ToolboxItem( false )] 
        protected abstract class Ruler : WebControl {

            protected static readonly int m_IdealTickSpacing = 100;

            protected int m_PixelWidth;
            protected int m_PixelHeight;

            protected double m_StartLineage;
            protected double m_EndLineage;

            protected bool m_NumbersAbove;

            /// <summary>
            /// Stores the lineage range the ruler covers; width and height come later from
            /// RenderRulers.
            /// </summary>
            internal Ruler(double startLineage, double endLineage) {
                m_StartLineage = startLineage;
                m_EndLineage = endLineage;
            }

            /// <summary>
            /// Subclasses fill the ticks div and the numbers div, each as wide as the ruler and
            /// half its height.
            /// </summary>
            protected abstract void RenderAllSegments(Control ticksDiv, Control numbersDiv);

            public override Unit Width {
                get { return new Unit(m_PixelWidth, UnitType.Pixel); }
                // As with the viewer, a non-pixel unit becomes 200 pixels.
                set {
                    if (value.Type != UnitType.Pixel) {
                        value = new Unit(200, UnitType.Pixel);
                    }
                    base.Width = value;
                    m_PixelWidth = (int) value.Value;
                }
            }

            public override Unit Height {
                get { return new Unit(m_PixelHeight, UnitType.Pixel); }
                set {
                    if (value.Type != UnitType.Pixel) {
                        value = new Unit(200, UnitType.Pixel);
                    }
                    base.Height = value;
                    m_PixelHeight = (int) value.Value;
                }
            }

            internal bool NumbersAbove {
                get {
                    return m_NumbersAbove;
                }
                set {
                    m_NumbersAbove = value;
                }
            }

            internal double StartLineage {
                get {
                    return m_StartLineage;
                }
                set {
                    m_StartLineage = value;
                }
            }

            internal double EndLineage {
                get {
                    return m_EndLineage;
                }
                set {
                    m_EndLineage = value;
                }
            }

            /// <summary>
            /// Builds the two half-height divs, lets the subclass fill them, and stacks them in a
            /// two-row table that copies this ruler's position styles. With NumbersAbove set the
            /// ticks div goes in the upper row and the numbers div in the lower; otherwise the
            /// order is reversed.
            /// </summary>
            protected override void Render(HtmlTextWriter writer) {
                HtmlGenericControl ticksDiv = new HtmlGenericControl("div");
                ticksDiv.Style["POSITION"] = "relative";
                ticksDiv.Style["WIDTH"] = m_PixelWidth + "px";
                ticksDiv.Style["HEIGHT"] = (m_PixelHeight / 2) + "px";
                ticksDiv.Style["OVERFLOW"] = "hidden";
                ticksDiv.Style["BORDER"] = "none";

                HtmlGenericControl numbersDiv = new HtmlGenericControl("div");
                numbersDiv.Style["POSITION"] = "relative";
                numbersDiv.Style["WIDTH"] = m_PixelWidth + "px";
                numbersDiv.Style["HEIGHT"] = (m_PixelHeight / 2) + "px";
                numbersDiv.Style["OVERFLOW"] = "hidden";
                numbersDiv.Style["BORDER"] = "none";

                RenderAllSegments(ticksDiv, numbersDiv);

                Table table = new Table();
                table.CellSpacing = 0;
                table.CellPadding = 0;
                table.BorderWidth = (Unit) 0;
                table.Width = new Unit(m_PixelWidth, UnitType.Pixel);
                table.Height = new Unit(m_PixelHeight, UnitType.Pixel);
                table.Style["LEFT"] = Style["LEFT"];
                table.Style["TOP"] = Style["TOP"];
                table.Style["POSITION"] = Style["POSITION"];

                TableRow numbersRow = new TableRow();
                table.Rows.Add( numbersRow );

                TableRow ticksRow = new TableRow();
                table.Rows.Add( ticksRow );

                TableCell topCell = new TableCell();
                numbersRow.Cells.Add(topCell);
               
                TableCell bottomCell = new TableCell();
                    ticksRow.Cells.Add(bottomCell);
                   

               

                if (m_NumbersAbove) {
                    topCell.Controls.Add(ticksDiv);
                    bottomCell.Controls.Add(numbersDiv);
                   
                   
                } else {
                    bottomCell.Controls.Add(ticksDiv);
                    topCell.Controls.Add(numbersDiv);
                   
                   
                }

                table.Page = Page;
                table.RenderControl(writer);

            }
        }

        /// <summary>
        /// Lays out the viewer as extra rows, each with an optional title row, above one bottom row
        /// holding the header column and the main feature table. The bottom right panel scrolls in
        /// both directions, and the header column and each extra row's right-hand panel carry
        /// expressions tied to its scroll offsets.
        /// </summary>
        [ToolboxItem(false)]
        internal class PivotTable : WebControl
        {
            private Control m_LeftHeader;
            private Control m_Main;
            private int m_HeaderWidth;
            private int m_TotalWidth;
            private int m_TotalHeight;

            private Control[] m_AdditionalLeftSides;
            private Control[] m_AdditionalRightSides;
            private bool[] m_AdditionalRightSidesAllowVScroll;
            private int[] m_AdditionalHeights;
            private string[] m_AdditionalLeftTitles;
            private string[] m_AdditionalRightTitles;
            private bool[] m_AdditionalRowCollapsed;


            public override Unit Width
            {
                get { return new Unit(m_TotalWidth, UnitType.Pixel); }

                set
                {
                    if (value.Type != UnitType.Pixel)
                    {
                        value = new Unit(200, UnitType.Pixel);
                    }
                    base.Width = value;
                    m_TotalWidth = (int)value.Value;
                }
            }

            public override Unit Height
            {
                get { return new Unit(m_TotalHeight, UnitType.Pixel); }
                set
                {
                    if (value.Type != UnitType.Pixel)
                    {
                        value = new Unit(200, UnitType.Pixel);
                    }
                    base.Height = value;
                    m_TotalHeight = (int)value.Value;
                }
            }


            /// <summary>
            /// Null header or main controls are replaced with empty divs. The arrays are stored as
            /// given and must all be at least as long as additionalHeights.
            /// </summary>
            public PivotTable(int headerWidth, int totalWidth, int totalHeight, Control leftHeader, Control main, Control[] additionalLeftSides, Control[] additionalRightSides, bool[] additionalRightSidesAllowVScroll, int[] additionalHeights, string[] additionalLeftTitleHTMLs, string[] additionalRightTitleHTMLs, bool[] additionalRowCollapsed)
            {
                m_HeaderWidth = headerWidth;
                m_TotalHeight = totalHeight;
                m_TotalWidth = totalWidth;

                m_LeftHeader = leftHeader;
                m_Main = main;

                if (m_LeftHeader == null)
                {
                    m_LeftHeader = new HtmlGenericControl("DIV");
                }

                if (m_Main == null)
                {
                    m_Main = new HtmlGenericControl("DIV");
                }

                m_AdditionalRightSidesAllowVScroll = additionalRightSidesAllowVScroll;
                m_AdditionalRightSides = additionalRightSides;
                m_AdditionalLeftSides = additionalLeftSides;
                m_AdditionalHeights = additionalHeights;
                m_AdditionalLeftTitles = additionalLeftTitleHTMLs;
                m_AdditionalRightTitles = additionalRightTitleHTMLs;
                m_AdditionalRowCollapsed = additionalRowCollapsed;
            }


            protected override void Render(HtmlTextWriter writer) {

                // A fresh id for the scrolling panel on each render, built from a GUID without
                // dashes and prefixed with a letter; the offset expressions below name the panel
                // by this id.
                string attachedScrollId = "a"+Guid.NewGuid().ToString().Replace("-","");

                Unit fullWidthPercent = new Unit(100, UnitType.Percentage);
                Unit headeWidth = new Unit(m_HeaderWidth, UnitType.Pixel);

                // Expression text negating the scrolling panel's scrollLeft in pixels, attached to
                // each extra row's right-hand panel.
                string AdditionalLeftStyleExpression = "-" + attachedScrollId + ".scrollLeft+'px'";

                Table Main = new Table();
                Main.BorderWidth = (Unit)0;
                Main.CellSpacing = 0;
                Main.CellPadding = 0;
                Main.Width = new Unit(m_TotalWidth, UnitType.Pixel);
                Main.Height = new Unit(m_TotalHeight, UnitType.Pixel);
                // Fixed layout makes the browser use the given column widths instead of sizing
                // columns from their content.
                Main.Style["TABLE-LAYOUT"] = "fixed";
                Main.Style["BORDER-COLLAPSE"] = "collapse";
                Main.Style["POSITION"] = Style["POSITION"];
                Main.Style["TOP"] = Style["TOP"];
                Main.Style["LEFT"] = Style["LEFT"];
                Main.Attributes["ID"] = ClientID;
                Main.CssClass = CssClass;

                // One pass per extra row; the length of m_AdditionalHeights sets the row count.
                for (int i = 0; i < m_AdditionalHeights.Length; i++)
                {
                    //Add title rows
                    if (m_AdditionalLeftTitles[i]!=null || m_AdditionalRightTitles[i]!=null)
                    {
                        TableRow TitleRow = new TableRow();
                        Main.Rows.Add(TitleRow);
                        TitleRow.Attributes["isTitleRow"]="true";
                        //Title Row
                        TableCell TitleLeft = new TableCell();
                        TitleRow.Cells.Add(TitleLeft);
                        TitleLeft.Width = headeWidth;
                        TitleLeft.Height = new Unit(LinearViewer.TitleHeight, UnitType.Pixel);
                        TitleLeft.Attributes["collapseButton"] = "true";
                        Panel TitleLeftCellSpace = new Panel();
                        TitleLeft.Controls.Add(TitleLeftCellSpace);
                        TitleLeftCellSpace.Width =  new Unit(20, UnitType.Pixel);
                        HtmlGenericControl Caption = new HtmlGenericControl("span");
                        TitleLeft.Controls.Add(Caption);
                        Caption.Style["WIDTH"] = "100%";
                        Caption.Style["PADDING-LEFT"] = "25px";
                        Caption.Attributes["CLASS"] = "inforFieldSetLabel left";
                        // Titles go in as raw HTML through InnerHtml, so callers pass markup
                        // rather than plain text.
                        Caption.InnerHtml = m_AdditionalLeftTitles[i];
                        TableCell TitleRight = new TableCell();
                        TitleRow.Cells.Add(TitleRight);
                        TitleRight.Width = fullWidthPercent;
                        TitleRight.Height = new Unit(LinearViewer.TitleHeight, UnitType.Pixel);
                        HtmlGenericControl TitleRightDiv = new HtmlGenericControl("span");
                        TitleRight.Controls.Add(TitleRightDiv);
                        TitleRightDiv.Style["WIDTH"] = "100%";
                        TitleRightDiv.Attributes["CLASS"] = "inforFieldSetLabel right";
                        TitleRightDiv.InnerHtml = m_AdditionalRightTitles[i];
                        

                    }

                    TableRow AdditionalRow = new TableRow();
                    Main.Rows.Add( AdditionalRow );
                    // A collapsed extra row is still written, hidden with display:none.
                    AdditionalRow.Style["DISPLAY"] = m_AdditionalRowCollapsed[i] ? "none" : "";

                    if (m_AdditionalLeftSides[i] != null)
                    {
                        TableCell AdditionalLeft = new TableCell();
                        AdditionalRow.Cells.Add(AdditionalLeft);
                        AdditionalLeft.Width = headeWidth;
                        AdditionalLeft.Height = new Unit(m_AdditionalHeights[i], UnitType.Pixel);
                        // Without a right side the left cell spans both columns, and the right
                        // cell does the same when the left side is null.
                        if (m_AdditionalRightSides[i] == null) { AdditionalLeft.ColumnSpan = 2; }

                        Panel AdditionalLeftScroll = new Panel();
                        AdditionalLeft.Controls.Add(AdditionalLeftScroll);

                        AdditionalLeftScroll.Style["OVERFLOW"] = "hidden";
                        AdditionalLeftScroll.Style["POSITION"] = "relative";
                        AdditionalLeftScroll.Width = fullWidthPercent;
                        AdditionalLeftScroll.Height = fullWidthPercent;

                        Panel AdditionalLeftOffset = new Panel();
                        AdditionalLeftScroll.Controls.Add(AdditionalLeftOffset);

                        AdditionalLeftOffset.Style["LEFT"] = "0px";
                        AdditionalLeftOffset.Style["TOP"] = "0px";
                        AdditionalLeftOffset.Style["POSITION"] = "relative";
                        AdditionalLeftOffset.Controls.Add(m_AdditionalLeftSides[i]);
                    }

                    if (m_AdditionalRightSides[i] != null)
                    {
                        TableCell CellAdditionRight = new TableCell();
                        AdditionalRow.Cells.Add(CellAdditionRight);
                        CellAdditionRight.Width = fullWidthPercent;
                        CellAdditionRight.Height = new Unit(m_AdditionalHeights[i], UnitType.Pixel);
                        if (m_AdditionalLeftSides[i] == null) { CellAdditionRight.ColumnSpan = 2; }

                        Panel AdditionRightScroll = new Panel();
                        CellAdditionRight.Controls.Add(AdditionRightScroll);

                        // Only rows that allow it get a vertical scrollbar; horizontal overflow is
                        // hidden either way.
                        if (m_AdditionalRightSidesAllowVScroll[i])
                        {
                            AdditionRightScroll.Style["OVERFLOW-X"] = "hidden";
                            AdditionRightScroll.Style["OVERFLOW-Y"] = "auto";
                        }
                        else
                        {
                            AdditionRightScroll.Style["OVERFLOW"] = "hidden";
                        }

                 

                        AdditionRightScroll.Style["POSITION"] = "relative";
                        AdditionRightScroll.Width = fullWidthPercent;
                        AdditionRightScroll.Height = fullWidthPercent;

                        Panel AdditionRightOffset = new Panel();
                        AdditionRightScroll.Controls.Add(AdditionRightOffset);

                        AdditionRightOffset.Attributes["attachExpressionLeftStyle"] = AdditionalLeftStyleExpression;
                        AdditionRightOffset.Style["TOP"] = "0px";
                        AdditionRightOffset.Style["POSITION"] = "relative";
                        // The linked panel's id is its row index followed by _LinkedScroll.
                        AdditionRightOffset.ID = i + "_LinkedScroll";
                        AdditionRightOffset.Style["OVERFLOW"] = "hidden";
                        AdditionRightOffset.Style["HEIGHT"] = "100%";
                        AdditionRightOffset.Controls.Add(m_AdditionalRightSides[i]);

                    }
                }



                // The bottom row holds the header column and the main feature table.
                TableRow MainBottomRow = new TableRow();
                Main.Rows.Add( MainBottomRow );

            

                TableCell MainBottomRowLeft = new TableCell();
                MainBottomRow.Cells.Add( MainBottomRowLeft );
                MainBottomRowLeft.Width = headeWidth;
                MainBottomRowLeft.Height = fullWidthPercent;
                MainBottomRowLeft.BorderWidth = new Unit(1, UnitType.Pixel);
                MainBottomRowLeft.BorderStyle = BorderStyle.Solid;
                MainBottomRowLeft.BorderColor = Color.FromArgb(235,235,235);
                MainBottomRowLeft.ID = "FeatureHeaderCell";
                MainBottomRowLeft.VerticalAlign = VerticalAlign.Top;
                Panel MainBottomLeftScroll = new Panel();
                MainBottomRowLeft.Controls.Add( MainBottomLeftScroll );

                MainBottomLeftScroll.Style["OVERFLOW"] = "hidden";
                MainBottomLeftScroll.Style["POSITION"] = "relative";
                MainBottomLeftScroll.Height = fullWidthPercent;
                MainBottomLeftScroll.Width = fullWidthPercent;

                Panel MainBottomLeftOffsetY = new Panel();
                MainBottomLeftScroll.Controls.Add( MainBottomLeftOffsetY );

                MainBottomLeftOffsetY.Style["LEFT"] = "0px";


                // Vertical offset expression that negates the scrolling panel's scrollTop,
                // attached to the header column's inner panel.
                MainBottomLeftOffsetY.Attributes["attachExpressionTopStyle"] = "-"+attachedScrollId+".scrollTop+'px'";

                MainBottomLeftScroll.ID = "FeatureRowScrollTop";
                MainBottomLeftOffsetY.Style["POSITION"] = "relative";
                MainBottomLeftOffsetY.Style["HEIGHT"] = "100%";
                MainBottomLeftOffsetY.Controls.Add( m_LeftHeader );

                TableCell MainBottomRowRight = new TableCell();
                MainBottomRow.Cells.Add( MainBottomRowRight );
                MainBottomRowRight.Width = fullWidthPercent;
                MainBottomRowRight.Height = fullWidthPercent;
                MainBottomRowRight.BorderWidth = new Unit(1, UnitType.Pixel);
                MainBottomRowRight.BorderStyle = BorderStyle.Solid;
                MainBottomRowRight.BorderColor = Color.FromArgb(235,235,235);
                MainBottomRowRight.ID = "FeatureDataCell";
                MainBottomRowRight.VerticalAlign = VerticalAlign.Top;
                Panel MainBottomRightScroll = new Panel();
                MainBottomRowRight.Controls.Add( MainBottomRightScroll );

                // This panel gets the generated id and overflow auto, making it the panel both
                // offset expressions refer to.
                MainBottomRightScroll.ID = attachedScrollId;
                MainBottomRightScroll.Width = fullWidthPercent;
                MainBottomRightScroll.Height = fullWidthPercent;
                MainBottomRightScroll.Style["OVERFLOW"] = "auto";

                MainBottomRightScroll.Controls.Add( m_Main );


                Main.Page = Page;
                Main.RenderControl(writer);
            }

            /// <summary>
            /// Builds a one-row table with a 50-pixel spacer cell and a label cell; the label is
            /// set, as the cell's Text, only for a non-null title.
            /// </summary>
            private Control CreateTitle(string title)
            {
                Table caption = new Table();
                caption.BorderWidth = (Unit)0;
                caption.Width = new Unit(100, UnitType.Percentage);
                caption.Height = new Unit(100, UnitType.Percentage);
                caption.CellSpacing = 0;
                caption.CellPadding = 0;

                TableRow row = new TableRow();
                caption.Rows.Add(row);

                TableCell titleCell = new TableCell();
                row.Cells.Add(titleCell);
                titleCell.Width = new Unit(50, UnitType.Pixel);

                TableCell labelCell = new TableCell();
                row.Cells.Add(labelCell);
                labelCell.Width = new Unit(100, UnitType.Percentage);
                if (title != null)
                {
                    labelCell.Text = title;
                }

                return caption;
            }

        }

        /// <summary>
        /// One context menu command definition, compared by value so the manager can reuse an
        /// existing entry.
        /// </summary>
        private class LinearAssetViewerMenuCommand {
            private readonly string m_DisplayText;
            private readonly string m_RuleName;
            private readonly int m_AccessId;
            
            private readonly int m_SortOrder;


            private readonly bool m_FeaturesOnly;

            internal LinearAssetViewerMenuCommand(bool featuresOnly, string displayText, string ruleName, int accessId, int sortOrder) {
                m_FeaturesOnly = featuresOnly;
                m_DisplayText = displayText;
                m_RuleName = ruleName;
                m_AccessId = accessId;
                m_SortOrder = sortOrder;
            }

            
            internal string DisplayText {
                get { return m_DisplayText; }
            }

            internal string RuleName {
                get { return m_RuleName; }
            }

            internal bool FeaturesOnly {
                get { return m_FeaturesOnly; }
            }

            internal int AccessId {
                get { return m_AccessId; }
            }

            internal int SortOrder {
                get { return m_SortOrder; }
            }

            /// <summary>
            /// Two commands are equal when all five fields match.
            /// </summary>
            public override bool Equals(object obj) {
                LinearAssetViewerMenuCommand compareTo = obj as LinearAssetViewerMenuCommand;
                return compareTo != null && Equals(compareTo.m_FeaturesOnly, compareTo.m_DisplayText, compareTo.m_RuleName, compareTo.m_AccessId, compareTo.m_SortOrder);
            }

            public virtual bool Equals(bool featuresOnly, string displayText, string ruleName, int accessId, int sortOrder) {
                return displayText == m_DisplayText && accessId == m_AccessId && featuresOnly == m_FeaturesOnly && ruleName == m_RuleName && sortOrder == m_SortOrder;
            }

            /// <summary>
            /// Hashes only text, rule name and access id; commands equal in all five fields share
            /// these three, so equal commands hash alike.
            /// </summary>
            public override int GetHashCode() {
                return m_DisplayText.GetHashCode() ^ m_RuleName.GetHashCode() ^ m_AccessId;
            }
        }

        /// <summary>
        /// Append-only list of command definitions, so an index, once handed out, keeps naming the
        /// same command.
        /// </summary>
        private class LinearAssetViewerMenuCommandManager {
            private readonly IList m_Commands;

            internal LinearAssetViewerMenuCommandManager() {
                m_Commands = new ArrayList();
            }

            /// <summary>
            /// Linear search for an identical command, returning its index or appending a new one
            /// and returning that index. A first call gets 0, the same arguments again get 0, and a
            /// different sort order then gets 1.
            /// </summary>
            internal int GetCommandId(bool featuresOnly, string displayText, string ruleName, int accessId, int sortOrder) {
                int result = -1;
                for (int i = 0; i < m_Commands.Count; i++) {
                    if (((LinearAssetViewerMenuCommand) m_Commands[i]).Equals(featuresOnly, displayText, ruleName, accessId, sortOrder)) {
                        result = i;
                        break;
                    }
                }
                if (result == -1) {
                    LinearAssetViewerMenuCommand newCommand = new LinearAssetViewerMenuCommand(featuresOnly, displayText, ruleName, accessId, sortOrder);
                    m_Commands.Add(newCommand);
                    return m_Commands.Count - 1;
                }
                return result;
            }

            internal int Count {
                get { return m_Commands.Count; }
            }

            internal LinearAssetViewerMenuCommand this[int id] {
                get { return (m_Commands[id]) as LinearAssetViewerMenuCommand; }
            }
        }

        /// <summary>
        /// Command queued by RequestGisMap that renders one client script line updating the
        /// viewer's GIS image.
        /// </summary>
        private class CmdLinearViewerReloadGisView : Command, IControlCommand
        {
            public CmdLinearViewerReloadGisView(String path, String controlId, float beginPixels, float endPixels, double beginLineage, double endLineage, float height, String assetId)
            {
                _Id = controlId;

                _BeginPixels = beginPixels;
                _BeginLineage = beginLineage;
                _EndLineage = endLineage;
                _EndPixels = endPixels;

                _Height = height;
                _AssetKey = assetId;
                _Path = path;
            }

            public string ControlClientId
            {
                get { return _Id; }
            }

            public void SetClientAlias(String alias)
            {
                _ClientAlias = alias;
            }

            public bool IsInNavigationBar
            {
                get { return false; }
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // The pixel span passed on is end minus begin pixels, so 100 and 600 give 500.
                float pixelsPerLineage = _EndPixels - _BeginPixels;
                float height = _Height;
                double beginLineage = _BeginLineage;
                double endLineage = _EndLineage; 
                
                // returns a URL to the GIS map for the asset's lineage range
                string imageURL = MapDrawer.GetLinearAssetViewerMapURL(_Path, _AssetKey, beginLineage, endLineage, pixelsPerLineage, height, false);

                // The script finds the control by its client id and passes the begin pixel, the
                // quoted URL, the pixel span and the height to setGisImage.
                String command = String.Format("cview.getControl(\"{0}\", \"ipsTree\").setGisImage ({1}, {2}, {3},{4});",
                                                ControlClientId,
                                                _BeginPixels,
                                                JSUtils.Quote(imageURL),
                                                pixelsPerLineage,
                                                height
                    );

                writer.WriteLine(command);
            }

            private readonly string _Id;
            private string _ClientAlias;
            private readonly float _BeginPixels;
            private readonly float _EndPixels;
            private readonly double _BeginLineage;
            private readonly double _EndLineage;
            private readonly float _Height;
            private readonly string _AssetKey;
            private readonly string _Path;
        }
        #endregion
    }
}
