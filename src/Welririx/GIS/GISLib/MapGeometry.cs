/*
 * Coordinates and rectangles of the map, plus the XML attribute helpers the whole library uses.
 * Points serialize as PT children with x, y and z attributes, and extents as an EXTENT element
 * with four bound attributes. Both go through MapXml, which formats doubles in invariant
 * round-trip form and reads a missing attribute as 0. MapExtent also builds view rectangles: it
 * can fit a set of points with a minimum radius and margin, and it can cut a square tile grid for
 * a level of detail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Welririx.GISLib
{
    /// <summary>
    /// A map coordinate. An X or Y of 0 stands for "no stored position".
    /// </summary>
    public class MapPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public MapPoint()
        {
        }

        public MapPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public bool IsValid
        {
            // A point on either axis line, such as (0, 51.5), counts as invalid, as does NaN on X
            // or Y; Z is not checked.
            get { return X != 0.0 && Y != 0.0 && !double.IsNaN(X) && !double.IsNaN(Y); }
        }

        internal static void AppendPoints(XmlElement p_oParent, IEnumerable<MapPoint> p_oPoints)
        {
            foreach (MapPoint oPoint in p_oPoints)
            {
                // OwnerDocument is used so the new elements belong to the parent's document and
                // can be appended to it.
                XmlElement oPt = p_oParent.OwnerDocument.CreateElement("PT");
                oPt.SetAttribute("x", MapXml.Format(oPoint.X));
                oPt.SetAttribute("y", MapXml.Format(oPoint.Y));
                oPt.SetAttribute("z", MapXml.Format(oPoint.Z));
                p_oParent.AppendChild(oPt);
            }
        }

        internal static List<MapPoint> ReadPoints(XmlNode p_oParent)
        {
            List<MapPoint> oPoints = new List<MapPoint>();
            foreach (XmlElement oPt in p_oParent.SelectNodes("PT"))
            {
                // A PT lacking an attribute gets 0 for it, which makes the point invalid if the
                // missing one is x or y.
                oPoints.Add(new MapPoint(MapXml.Double(oPt, "x"), MapXml.Double(oPt, "y"), MapXml.Double(oPt, "z")));
            }
            return oPoints;
        }
    }

    /// <summary>
    /// A rectangle in map units. All zeros means "not set".
    /// </summary>
    public class MapExtent
    {
        public MapPoint Min { get; set; } = new MapPoint();
        public MapPoint Max { get; set; } = new MapPoint();

        public MapExtent()
        {
        }

        public MapExtent(double minX, double minY, double maxX, double maxY)
        {
            Min = new MapPoint(minX, minY, 0);
            Max = new MapPoint(maxX, maxY, 0);
        }

        public bool IsSet
        {
            // Only X and Y of the corners are checked. An EXTENT element without bound attributes
            // reads as all zeros and so is not set.
            get { return Min.X != 0.0 || Min.Y != 0.0 || Max.X != 0.0 || Max.Y != 0.0; }
        }

        public bool IsValid
        {
            // The comparisons are strict, so a zero-width or zero-height extent, such as one
            // around a single point, is not valid.
            get { return Max.X > Min.X && Max.Y > Min.Y; }
        }

        public MapPoint GetCenter()
        {
            return new MapPoint((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, 0);
        }

        public double GetMaxOfWidthHeight()
        {
            // Used as the side of the tile grid, so a non-square extent still gives square tiles.
            return Math.Max(Max.X - Min.X, Max.Y - Min.Y);
        }

        /// <summary>
        /// Makes the extent a square reaching p_dRadius from the centre on every side.
        /// </summary>
        public void Initialize(MapPoint p_oCenter, double p_dRadius)
        {
            Min = new MapPoint(p_oCenter.X - p_dRadius, p_oCenter.Y - p_dRadius, 0);
            Max = new MapPoint(p_oCenter.X + p_dRadius, p_oCenter.Y + p_dRadius, 0);
        }

        /// <summary>
        /// Sets the extent to the box of the valid points. A box smaller than the radius around its
        /// centre is widened to it, then the edge distance is added on every side. Without valid
        /// points the extent is left as it is.
        /// </summary>
        public void IncludePoints(IEnumerable<MapPoint> p_oPoints, double p_dRadius, double p_dEdge)
        {
            MapExtent oBox = null;
            foreach (MapPoint oPoint in p_oPoints)
            {
                if (!oPoint.IsValid)
                {
                    continue;
                }
                // The box starts at the first valid point rather than at zeros, since a zero
                // corner would stretch it out to the origin.
                if (oBox == null)
                {
                    oBox = new MapExtent(oPoint.X, oPoint.Y, oPoint.X, oPoint.Y);
                }
                oBox.Min.X = Math.Min(oBox.Min.X, oPoint.X);
                oBox.Min.Y = Math.Min(oBox.Min.Y, oPoint.Y);
                oBox.Max.X = Math.Max(oBox.Max.X, oPoint.X);
                oBox.Max.Y = Math.Max(oBox.Max.Y, oPoint.Y);
            }
            if (oBox == null)
            {
                return;
            }
            // Example: points (10,20) and (14,20) with radius 5 and edge 1 give a box of 10..14 by
            // 20..20 and centre (12,20). The half width is max(2,5)+1 = 6 and the half height is
            // max(0,5)+1 = 6, so the extent becomes 6..18 by 14..26.
            MapPoint oCenter = oBox.GetCenter();
            double dHalfWidth = Math.Max((oBox.Max.X - oBox.Min.X) / 2, p_dRadius) + p_dEdge;
            double dHalfHeight = Math.Max((oBox.Max.Y - oBox.Min.Y) / 2, p_dRadius) + p_dEdge;
            Min = new MapPoint(oCenter.X - dHalfWidth, oCenter.Y - dHalfHeight, 0);
            Max = new MapPoint(oCenter.X + dHalfWidth, oCenter.Y + dHalfHeight, 0);
        }

        /// <summary>
        /// The extent of one tile of a square grid laid over this extent: level p_iLOD has 2^LOD
        /// tiles a side, row 0 at the top and column 0 at the left.
        /// </summary>
        public MapExtent GetTileImageExtent(int p_iLOD, int p_iRow, int p_iCol)
        {
            // Example: an extent of 0..1000 by 0..800 at LOD 1 has a tile side of 1000 / 2 = 500,
            // and row 0, col 1 gives X 500..1000 and Y 300..800. Because the grid uses the longer
            // side, the bottom rows can reach below Min.Y.
            double dTile = GetMaxOfWidthHeight() / Math.Pow(2, p_iLOD);
            double dMinX = Min.X + p_iCol * dTile;
            double dMaxY = Max.Y - p_iRow * dTile;
            return new MapExtent(dMinX, dMaxY - dTile, dMinX + dTile, dMaxY);
        }

        public string ToXML()
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.AppendChild(ToElement(oDoc));
            return oDoc.OuterXml;
        }

        public static MapExtent FromXML(string p_sXml)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(p_sXml);
            // The root element is read whatever its name, and any missing bound becomes 0.
            return FromElement(oDoc.DocumentElement);
        }

        internal XmlElement ToElement(XmlDocument p_oDoc)
        {
            XmlElement oExtent = p_oDoc.CreateElement("EXTENT");
            oExtent.SetAttribute("minx", MapXml.Format(Min.X));
            oExtent.SetAttribute("miny", MapXml.Format(Min.Y));
            oExtent.SetAttribute("maxx", MapXml.Format(Max.X));
            oExtent.SetAttribute("maxy", MapXml.Format(Max.Y));
            return oExtent;
        }

        internal static MapExtent FromElement(XmlNode p_oNode)
        {
            return new MapExtent(MapXml.Double(p_oNode, "minx"), MapXml.Double(p_oNode, "miny"),
                                 MapXml.Double(p_oNode, "maxx"), MapXml.Double(p_oNode, "maxy"));
        }
    }

    internal static class MapXml
    {
        public static string Format(double p_dValue)
        {
            // "R" keeps enough digits for the same double to parse back, and the invariant culture
            // keeps a dot as the decimal point whatever the server culture.
            return p_dValue.ToString("R", CultureInfo.InvariantCulture);
        }

        public static double Double(XmlNode p_oNode, string p_sAttribute)
        {
            string sValue = Text(p_oNode, p_sAttribute);
            // A malformed value throws from double.Parse; only an absent attribute maps to 0.
            return sValue == null ? 0.0 : double.Parse(sValue, CultureInfo.InvariantCulture);
        }

        public static string Text(XmlNode p_oNode, string p_sAttribute)
        {
            XmlAttribute oAttribute = p_oNode.Attributes[p_sAttribute];
            return oAttribute == null ? null : oAttribute.Value;
        }

        public static void Set(XmlElement p_oElement, string p_sAttribute, object p_oValue)
        {
            // A null value leaves the attribute out, which Text then reports as null; an empty
            // string is written as an empty attribute.
            if (p_oValue != null)
            {
                p_oElement.SetAttribute(p_sAttribute, Convert.ToString(p_oValue, CultureInfo.InvariantCulture));
            }
        }
    }
}
