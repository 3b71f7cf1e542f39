// Stand-in for the outside GIS map server that the generated SOAP client
// Welririx.GIS.MapServices.MapService (namespace http://www.mapservices.example/) calls. It answers the
// six operations of that client from mapdata.xml beside mapservice.asmx: GetFeatures filters the
// features by the query's dataset, filters, where clause, extent, overlays or buffer; the image
// operations draw the datasets with System.Drawing into TileCache/ beside mapservice.asmx, the folder
// the client takes as its tile cache by default.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Welririx.GISLib;

namespace Welririx.Stubs.MapServer
{
    [WebService(Namespace = "http://www.mapservices.example/")]
    [WebServiceBinding(Name = "MapServiceSoap", Namespace = "http://www.mapservices.example/")]
    public class MapService : WebService
    {
        private const int TileSize = 256;

        [WebMethod]
        public string GetFeatures(ref string p_sQuery)
        {
            MapQuery oQuery = new MapQuery();
            oQuery.FromXML(p_sQuery);
            Dataset oDataset = FindDataset(oQuery.FeatureDataset);
            if (oDataset == null)
            {
                return Failure("Unknown dataset " + DatasetName(oQuery.FeatureDataset));
            }

            IEnumerable<Feature> oFeatures = oDataset.Features.Where(f => f.Matches(oQuery.FeatureDataset.DataFilterField, oQuery.FeatureDataset.DataFilterValue));
            Func<Feature, bool> oWhere;
            if (!TryParseWhere(oQuery.WhereClause, out oWhere))
            {
                return Failure("Unsupported where clause: " + oQuery.WhereClause);
            }
            oFeatures = oFeatures.Where(oWhere);

            if (oQuery.QueryType == MapQueryType.buffer)
            {
                // Buffer sources: the overlays sent and the source dataset's features picked by the filters, each shape once.
                List<List<MapPoint>> oSources = oQuery.Overlays.Select(o => o.Points).Where(p => p.Count > 0).ToList();
                Dataset oSourceDataset = FindDataset(oQuery.BufferSource);
                if (oSourceDataset != null && oQuery.FeatureFilters.Count > 0)
                {
                    oSources.AddRange(oSourceDataset.Features.Where(f => f.Matches(oQuery.FeatureFilters)).Select(f => f.Shape));
                }
                oSources = oSources.GroupBy(s => string.Join(";", s.Select(p => p.X + " " + p.Y))).Select(g => g.First()).ToList();
                double dDistance = oQuery.BufferDistance;
                oFeatures = oFeatures.Where(f => oSources.Any(s => Geometry.Distance(f.Shape, s) <= dDistance));
                oQuery.Overlays = oSources.Select((s, i) => new MapOverlay("Buffer" + i, MapFeatureType.Area, Geometry.Box(Geometry.Bounds(s), dDistance))).ToList();
            }
            else
            {
                oFeatures = oFeatures.Where(f => f.Matches(oQuery.FeatureFilters));
            }

            if (oQuery.QueryType == MapQueryType.spatial && oQuery.Extent != null)
            {
                oFeatures = oFeatures.Where(f => Geometry.Intersects(Geometry.Bounds(f.Shape), oQuery.Extent));
            }
            else if (oQuery.QueryType == MapQueryType.identify)
            {
                oFeatures = oFeatures.Where(f => oQuery.Overlays.Any(o => o.Points.Count > 0 &&
                                                                           Geometry.Intersects(Geometry.Bounds(f.Shape), Geometry.Bounds(o.Points))));
            }
            if (oQuery.MaxFeatureCount > 0)
            {
                oFeatures = oFeatures.Take(oQuery.MaxFeatureCount);
            }

            bool bAllFields = oQuery.GetFields.Contains(MapConstants.AllFields);
            oQuery.ResultFeatures = oFeatures.Select(f => f.ToMapFeature(oDataset,
                n => (bAllFields || oQuery.GetFields.Any(g => Same(g, n))) && !oQuery.ExcludeFields.Any(e => Same(e, n)))).ToList();
            p_sQuery = oQuery.ToXML();
            return Success(oQuery.ResultFeatures.Count + " features");
        }

        [WebMethod]
        public string BatchGenerateTiles(string p_sTileDatasets)
        {
            int iCount = 0;
            foreach (MapTileDataset oTiles in MapTileDataset.ListFromXML(p_sTileDatasets))
            {
                Dataset oDataset = FindDataset(oTiles.Name);
                if (oDataset == null)
                {
                    return Failure("Unknown dataset " + oTiles.Name);
                }
                foreach (KeyValuePair<string, MapExtent> oImage in oTiles.Images)
                {
                    string sFile = OutputPath(oImage.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(sFile));
                    Save(Draw(new[] { oDataset }, oImage.Value, TileSize, TileSize), sFile);
                    iCount++;
                }
            }
            return Success(iCount + " tiles");
        }

        [WebMethod]
        [return: XmlAnyElement]
        public XmlNode GetConfigHelp()
        {
            // What a MapDrawerDatasets configuration can name: each dataset with its type and fields.
            XmlDocument oDoc = new XmlDocument();
            XmlElement oHelp = oDoc.CreateElement("CONFIGHELP");
            foreach (Dataset oDataset in LoadDatasets())
            {
                XmlElement oElement = oDoc.CreateElement("DATASET");
                oElement.SetAttribute("name", oDataset.Name);
                oElement.SetAttribute("alias", oDataset.Alias);
                oElement.SetAttribute("featuretype", oDataset.FeatureType.ToString());
                oElement.SetAttribute("geometryfield", oDataset.GeometryField);
                oElement.SetAttribute("fields", string.Join(",", oDataset.Features.SelectMany(f => f.Fields.Keys).Distinct()));
                oHelp.AppendChild(oElement);
            }
            return oHelp;
        }

        [WebMethod]
        public string GenerateImage(string[] p_sDatasets, string p_sExtent, int p_iWidth, int p_iHeight, string p_sFile)
        {
            List<Dataset> oDatasets;
            string sMissing = FindDatasets(p_sDatasets, out oDatasets);
            MapExtent oExtent = MapExtent.FromXML(p_sExtent);
            if (sMissing != null)
            {
                return Failure("Unknown dataset " + sMissing);
            }
            if (p_iWidth <= 0 || p_iHeight <= 0 || !oExtent.IsValid)
            {
                return Failure(string.Format("Invalid image request: {0}x{1} {2}", p_iWidth, p_iHeight, p_sExtent));
            }
            Save(Draw(oDatasets, oExtent, p_iWidth, p_iHeight), OutputPath(Path.GetFileName(p_sFile)));
            return Success(Path.GetFileName(p_sFile));
        }

        [WebMethod]
        public string GenerateLegendImage(string[] p_sDatasets)
        {
            List<Dataset> oDatasets;
            string sMissing = FindDatasets(p_sDatasets, out oDatasets);
            if (sMissing != null)
            {
                return Failure("Unknown dataset " + sMissing);
            }
            Bitmap oLegend = new Bitmap(160, 8 + 20 * Math.Max(1, oDatasets.Count));
            using (Graphics oGraphics = Graphics.FromImage(oLegend))
            using (Font oFont = new Font(FontFamily.GenericSansSerif, 9f))
            {
                oGraphics.Clear(Color.White);
                for (int i = 0; i < oDatasets.Count; i++)
                {
                    using (Brush oBrush = new SolidBrush(oDatasets[i].Color))
                    {
                        oGraphics.FillRectangle(oBrush, 6, 6 + 20 * i, 14, 14);
                        oGraphics.DrawString(oDatasets[i].Name, oFont, Brushes.Black, 26, 6 + 20 * i);
                    }
                }
            }
            Save(oLegend, OutputPath("legend.png"));
            return Success("legend.png");
        }

        [WebMethod]
        public string GenerateOverviewImage(string[] p_sDatasets, string p_sExtent, string p_sExtension)
        {
            List<Dataset> oDatasets;
            string sMissing = FindDatasets(p_sDatasets, out oDatasets);
            if (sMissing != null)
            {
                return Failure("Unknown dataset " + sMissing);
            }
            // The whole of the data, with the current extent outlined in red.
            MapExtent oFull = Geometry.Bounds(oDatasets.SelectMany(d => d.Features).SelectMany(f => f.Shape).ToList());
            oFull = new MapExtent(oFull.Min.X - 10, oFull.Min.Y - 10, oFull.Max.X + 10, oFull.Max.Y + 10);
            Bitmap oImage = Draw(oDatasets, oFull, 200, 200);
            MapExtent oExtent = MapExtent.FromXML(p_sExtent);
            using (Graphics oGraphics = Graphics.FromImage(oImage))
            {
                PointF[] oCorners = ToPixels(new[] { oExtent.Min, oExtent.Max }, oFull, 200, 200);
                oGraphics.DrawRectangle(Pens.Red, Math.Min(oCorners[0].X, oCorners[1].X), Math.Min(oCorners[0].Y, oCorners[1].Y),
                                        Math.Abs(oCorners[1].X - oCorners[0].X), Math.Abs(oCorners[1].Y - oCorners[0].Y));
            }
            string sFile = "overview." + (string.IsNullOrEmpty(p_sExtension) ? "png" : p_sExtension.TrimStart('.'));
            Save(oImage, OutputPath(sFile));
            return Success(sFile);
        }

        #region Drawing

        private static Bitmap Draw(IEnumerable<Dataset> p_oDatasets, MapExtent p_oExtent, int p_iWidth, int p_iHeight)
        {
            Bitmap oImage = new Bitmap(p_iWidth, p_iHeight);
            using (Graphics oGraphics = Graphics.FromImage(oImage))
            {
                oGraphics.Clear(Color.White);
                foreach (Dataset oDataset in p_oDatasets)
                {
                    using (Pen oPen = new Pen(oDataset.Color, 3f))
                    using (Brush oFill = new SolidBrush(Color.FromArgb(90, oDataset.Color)))
                    {
                        foreach (Feature oFeature in oDataset.Features)
                        {
                            PointF[] oPixels = ToPixels(oFeature.Shape, p_oExtent, p_iWidth, p_iHeight);
                            if (oDataset.FeatureType == MapFeatureType.point || oPixels.Length == 1)
                            {
                                foreach (PointF oPixel in oPixels)
                                {
                                    oGraphics.FillEllipse(oPen.Brush, oPixel.X - 4, oPixel.Y - 4, 8, 8);
                                }
                            }
                            else if (oDataset.FeatureType == MapFeatureType.Area)
                            {
                                oGraphics.FillPolygon(oFill, oPixels);
                                oGraphics.DrawPolygon(Pens.DarkGreen, oPixels);
                            }
                            else if (oPixels.Length > 1)
                            {
                                oGraphics.DrawLines(oPen, oPixels);
                            }
                        }
                    }
                }
            }
            return oImage;
        }

        private static PointF[] ToPixels(IEnumerable<MapPoint> p_oPoints, MapExtent p_oExtent, int p_iWidth, int p_iHeight)
        {
            double dWidth = p_oExtent.Max.X - p_oExtent.Min.X;
            double dHeight = p_oExtent.Max.Y - p_oExtent.Min.Y;
            return p_oPoints.Select(p => new PointF((float)((p.X - p_oExtent.Min.X) / dWidth * p_iWidth),
                                                    (float)((p_oExtent.Max.Y - p.Y) / dHeight * p_iHeight))).ToArray();
        }

        private static void Save(Bitmap p_oImage, string p_sFile)
        {
            string sExtension = Path.GetExtension(p_sFile).ToLowerInvariant();
            ImageFormat oFormat = (sExtension == ".jpg" || sExtension == ".jpeg") ? ImageFormat.Jpeg :
                                  (sExtension == ".gif") ? ImageFormat.Gif : ImageFormat.Png;
            using (p_oImage)
            {
                p_oImage.Save(p_sFile, oFormat);
            }
        }

        #endregion

        #region Data

        private string ServiceFolder
        {
            get { return Path.GetDirectoryName(Context.Request.PhysicalPath); }
        }

        /// <summary>
        /// A path under TileCache/; names that climb out of it are refused.
        /// </summary>
        private string OutputPath(string p_sFile)
        {
            string sRoot = Path.Combine(ServiceFolder, "TileCache");
            string sPath = Path.GetFullPath(Path.Combine(sRoot, p_sFile.Replace('\\', '/')));
            if (!sPath.StartsWith(sRoot + Path.DirectorySeparatorChar))
            {
                throw new ArgumentException("Invalid file name " + p_sFile);
            }
            Directory.CreateDirectory(sRoot);
            return sPath;
        }

        private List<Dataset> LoadDatasets()
        {
            XDocument oData = XDocument.Load(Path.Combine(ServiceFolder, "mapdata.xml"));
            return oData.Root.Elements("DATASET").Select(d => new Dataset(d)).ToList();
        }

        private Dataset FindDataset(MapDataset p_oDataset)
        {
            return (p_oDataset == null) ? null : FindDataset(DatasetName(p_oDataset));
        }

        private Dataset FindDataset(string p_sName)
        {
            return LoadDatasets().FirstOrDefault(d => Same(d.Name, p_sName) || Same(d.Alias, p_sName));
        }

        private string FindDatasets(string[] p_sNames, out List<Dataset> p_oDatasets)
        {
            p_oDatasets = new List<Dataset>();
            foreach (string sName in p_sNames ?? new string[0])
            {
                Dataset oDataset = FindDataset(sName);
                if (oDataset == null)
                {
                    return sName;
                }
                p_oDatasets.Add(oDataset);
            }
            return null;
        }

        private static string DatasetName(MapDataset p_oDataset)
        {
            return (p_oDataset == null) ? "" : (string.IsNullOrEmpty(p_oDataset.Name) ? p_oDataset.Alias : p_oDataset.Name);
        }

        private static bool Same(string p_sA, string p_sB)
        {
            return !string.IsNullOrEmpty(p_sA) && string.Equals(p_sA, p_sB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Where clauses of the form "FIELD op value [AND FIELD op value ...]", op one of = &lt;&gt; &lt; &lt;= &gt; &gt;=.
        /// Numbers compare as numbers, the rest as text.
        /// </summary>
        private static bool TryParseWhere(string p_sWhere, out Func<Feature, bool> p_oTest)
        {
            p_oTest = f => true;
            if (string.IsNullOrWhiteSpace(p_sWhere))
            {
                return true;
            }
            Regex oTerm = new Regex(@"^\s*(\w+)\s*(<=|>=|<>|=|<|>)\s*'?([^']*?)'?\s*$");
            List<Func<Feature, bool>> oTests = new List<Func<Feature, bool>>();
            foreach (string sTerm in Regex.Split(p_sWhere, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                Match oMatch = oTerm.Match(sTerm);
                if (!oMatch.Success)
                {
                    return false;
                }
                string sField = oMatch.Groups[1].Value, sOperator = oMatch.Groups[2].Value, sValue = oMatch.Groups[3].Value;
                oTests.Add(f =>
                {
                    string sActual = f.Get(sField);
                    double dActual, dValue;
                    int iCompare = (double.TryParse(sActual, NumberStyles.Float, CultureInfo.InvariantCulture, out dActual) &&
                                    double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue)) ?
                                   dActual.CompareTo(dValue) :
                                   string.Compare(sActual, sValue, StringComparison.OrdinalIgnoreCase);
                    switch (sOperator)
                    {
                        case "=": return sActual != null && iCompare == 0;
                        case "<>": return iCompare != 0;
                        case "<": return sActual != null && iCompare < 0;
                        case "<=": return sActual != null && iCompare <= 0;
                        case ">": return sActual != null && iCompare > 0;
                        default: return sActual != null && iCompare >= 0;
                    }
                });
            }
            p_oTest = f => oTests.All(t => t(f));
            return true;
        }

        private string Success(string p_sDescription)
        {
            return new MapResult { Severity = MapResultSeverity.Info, Description = p_sDescription }.ToXML();
        }

        private string Failure(string p_sDescription)
        {
            return new MapResult { Code = 1, Severity = MapResultSeverity.Error, Description = p_sDescription }.ToXML();
        }

        private class Dataset
        {
            public string Name, Alias, GeometryField;
            public MapFeatureType FeatureType;
            public Color Color;
            public List<Feature> Features;

            public Dataset(XElement p_oElement)
            {
                Name = (string)p_oElement.Attribute("name");
                Alias = (string)p_oElement.Attribute("alias");
                GeometryField = (string)p_oElement.Attribute("geometry");
                FeatureType = (MapFeatureType)Enum.Parse(typeof(MapFeatureType), (string)p_oElement.Attribute("featuretype"), true);
                Color = ColorTranslator.FromHtml((string)p_oElement.Attribute("color") ?? "#000000");
                Features = p_oElement.Elements("F").Select(f => new Feature(f, GeometryField)).ToList();
            }
        }

        private class Feature
        {
            public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<MapPoint> Shape;

            public Feature(XElement p_oElement, string p_sGeometryField)
            {
                foreach (XAttribute oAttribute in p_oElement.Attributes())
                {
                    Fields[oAttribute.Name.LocalName] = oAttribute.Value;
                }
                Shape = Fields[p_sGeometryField].Split(',').Select(p => p.Trim().Split(' '))
                    .Select(c => new MapPoint(double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture), 0)).ToList();
                Fields.Remove(p_sGeometryField);
            }

            public string Get(string p_sField)
            {
                string sValue;
                return Fields.TryGetValue(p_sField, out sValue) ? sValue : null;
            }

            public bool Matches(string p_sField, string p_sValue)
            {
                return string.IsNullOrEmpty(p_sField) || string.Equals(Get(p_sField), p_sValue, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Filters on one field are alternatives; filters on different fields must all hold.
            /// </summary>
            public bool Matches(List<MapField> p_oFilters)
            {
                return p_oFilters.Where(m => !string.IsNullOrEmpty(m.Name)).GroupBy(m => m.Name.ToUpperInvariant())
                                 .All(g => g.Any(m => Matches(m.Name, Convert.ToString(m.FieldValue, CultureInfo.InvariantCulture))));
            }

            public MapFeature ToMapFeature(Dataset p_oDataset, Func<string, bool> p_oWanted)
            {
                MapFeature oFeature = new MapFeature { Layer = p_oDataset.Name, Alias = p_oDataset.Alias, FeatureType = p_oDataset.FeatureType };
                oFeature.Fields.AddRange(Fields.Where(f => p_oWanted(f.Key)).Select(f => new MapField(f.Key, f.Value)));
                if (p_oWanted(p_oDataset.GeometryField))
                {
                    oFeature.Fields.Add(new MapField(p_oDataset.GeometryField, Shape.Select(p => new MapPoint(p.X, p.Y, p.Z)).ToList()));
                }
                return oFeature;
            }
        }

        private static class Geometry
        {
            public static MapExtent Bounds(List<MapPoint> p_oPoints)
            {
                return new MapExtent(p_oPoints.Min(p => p.X), p_oPoints.Min(p => p.Y), p_oPoints.Max(p => p.X), p_oPoints.Max(p => p.Y));
            }

            public static bool Intersects(MapExtent p_oA, MapExtent p_oB)
            {
                return p_oA.Min.X <= p_oB.Max.X && p_oB.Min.X <= p_oA.Max.X && p_oA.Min.Y <= p_oB.Max.Y && p_oB.Min.Y <= p_oA.Max.Y;
            }

            /// <summary>
            /// The closed ring of the box widened by p_dBy on every side.
            /// </summary>
            public static List<MapPoint> Box(MapExtent p_oBox, double p_dBy)
            {
                double dMinX = p_oBox.Min.X - p_dBy, dMinY = p_oBox.Min.Y - p_dBy, dMaxX = p_oBox.Max.X + p_dBy, dMaxY = p_oBox.Max.Y + p_dBy;
                return new List<MapPoint> { new MapPoint(dMinX, dMinY, 0), new MapPoint(dMinX, dMaxY, 0), new MapPoint(dMaxX, dMaxY, 0),
                                            new MapPoint(dMaxX, dMinY, 0), new MapPoint(dMinX, dMinY, 0) };
            }

            /// <summary>
            /// Least distance between two polylines (a single point is a polyline of no length).
            /// </summary>
            public static double Distance(List<MapPoint> p_oA, List<MapPoint> p_oB)
            {
                if (p_oA.Count == 0 || p_oB.Count == 0)
                {
                    return double.MaxValue;
                }
                double dBest = double.MaxValue;
                for (int i = 0; i < Math.Max(1, p_oA.Count - 1); i++)
                {
                    for (int j = 0; j < Math.Max(1, p_oB.Count - 1); j++)
                    {
                        MapPoint a1 = p_oA[i], a2 = p_oA[Math.Min(i + 1, p_oA.Count - 1)];
                        MapPoint b1 = p_oB[j], b2 = p_oB[Math.Min(j + 1, p_oB.Count - 1)];
                        dBest = Math.Min(dBest, Crosses(a1, a2, b1, b2) ? 0.0 :
                                Math.Min(Math.Min(ToSegment(a1, b1, b2), ToSegment(a2, b1, b2)),
                                         Math.Min(ToSegment(b1, a1, a2), ToSegment(b2, a1, a2))));
                    }
                }
                return dBest;
            }

            private static double ToSegment(MapPoint p, MapPoint a, MapPoint b)
            {
                double dX = b.X - a.X, dY = b.Y - a.Y, dLength = dX * dX + dY * dY;
                double t = (dLength == 0.0) ? 0.0 : Math.Max(0.0, Math.Min(1.0, ((p.X - a.X) * dX + (p.Y - a.Y) * dY) / dLength));
                double dPX = a.X + t * dX - p.X, dPY = a.Y + t * dY - p.Y;
                return Math.Sqrt(dPX * dPX + dPY * dPY);
            }

            private static bool Crosses(MapPoint a1, MapPoint a2, MapPoint b1, MapPoint b2)
            {
                Func<MapPoint, MapPoint, MapPoint, double> oSide = (o, p, q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
                double d1 = oSide(b1, b2, a1), d2 = oSide(b1, b2, a2), d3 = oSide(a1, a2, b1), d4 = oSide(a1, a2, b2);
                return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
            }
        }

        #endregion
    }
}
