/*
 * Request documents for feature queries, and the dataset descriptions they carry. MapQuery.ToXML
 * builds a QUERY root with its settings as attributes and nested DATASET, BUFFERSOURCE, EXTENT,
 * GET, EXCLUDE, FILTER, OVERLAY and FEATURE children, reusing the ToElement methods of MapDataset,
 * MapExtent, MapField and MapFeature. FromXML reads the same layout back into the object, so one
 * instance can hold both the request and the parsed answer. Children are found by tag name, not by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Welririx.GISLib
{
    public enum MapQueryType
    {
        attribute,
        spatial,
        buffer,
        identify
    }

    public static class MapConstants
    {
        /// <summary>Asks the map service for every field of a feature.</summary>
        public const string AllFields = "*";
        /// <summary>Name of the geometry field of features built from stored coordinates.</summary>
        public const string GeometryField = "SHAPE";
    }

    /// <summary>
    /// A map service dataset (feature class) and the fields that tie its features to records.
    /// </summary>
    public class MapDataset
    {
        /// <summary>
        /// Strings default to empty rather than null, and FromElement keeps that with ?? "", so
        /// callers can compare them without null checks.
        /// </summary>
        public string Alias { get; set; } = "";
        public string Name { get; set; } = "";
        public string DataLinkField { get; set; } = "";
        public string DataFilterField { get; set; } = "";
        public string DataFilterValue { get; set; } = "";
        public MapFeatureType FeatureType { get; set; }
        public string FeatureIDField { get; set; } = "";
        public string GeometryField { get; set; } = "";
        public string CacheURL { get; set; } = "";
        public string CacheUrlType { get; set; } = "";
        public int RefreshInterval { get; set; }
        public string Moniker { get; set; } = "";

        /// <summary>
        /// CacheURL, CacheUrlType and RefreshInterval are not written, so a dataset read back from
        /// XML has their default values.
        /// </summary>
        internal XmlElement ToElement(XmlDocument p_oDoc, string p_sTag)
        {
            XmlElement oDataset = p_oDoc.CreateElement(p_sTag);
            MapXml.Set(oDataset, "alias", Alias);
            MapXml.Set(oDataset, "name", Name);
            MapXml.Set(oDataset, "link", DataLinkField);
            MapXml.Set(oDataset, "filterfield", DataFilterField);
            MapXml.Set(oDataset, "filtervalue", DataFilterValue);
            // Set turns the enum into its member name, which FromElement parses
            // case-insensitively.
            MapXml.Set(oDataset, "featuretype", FeatureType);
            MapXml.Set(oDataset, "id", FeatureIDField);
            MapXml.Set(oDataset, "geometry", GeometryField);
            MapXml.Set(oDataset, "moniker", Moniker);
            return oDataset;
        }

        internal static MapDataset FromElement(XmlNode p_oNode)
        {
            return new MapDataset
            {
                Alias = MapXml.Text(p_oNode, "alias") ?? "",
                Name = MapXml.Text(p_oNode, "name") ?? "",
                DataLinkField = MapXml.Text(p_oNode, "link") ?? "",
                DataFilterField = MapXml.Text(p_oNode, "filterfield") ?? "",
                DataFilterValue = MapXml.Text(p_oNode, "filtervalue") ?? "",
                FeatureType = (MapFeatureType)Enum.Parse(typeof(MapFeatureType), MapXml.Text(p_oNode, "featuretype") ?? "none", true),
                FeatureIDField = MapXml.Text(p_oNode, "id") ?? "",
                GeometryField = MapXml.Text(p_oNode, "geometry") ?? "",
                Moniker = MapXml.Text(p_oNode, "moniker") ?? ""
            };
        }
    }

    /// <summary>
    /// A shape sent along with a query (identify or buffer input), or a buffer area sent back.
    /// </summary>
    public class MapOverlay
    {
        public string Name { get; set; }
        public MapFeatureType FeatureType { get; set; }
        public List<MapPoint> Points { get; set; } = new List<MapPoint>();

        public MapOverlay()
        {
        }

        public MapOverlay(string p_sName, MapFeatureType p_eFeatureType, List<MapPoint> p_oPoints)
        {
            Name = p_sName;
            FeatureType = p_eFeatureType;
            // The caller's list is stored as it is, so later changes to that list show in the
            // overlay.
            Points = p_oPoints;
        }
    }

    /// <summary>
    /// A GetFeatures request. The map service answers with the same document, its features
    /// (and, for a buffer, the buffer areas as overlays) filled in.
    /// </summary>
    public class MapQuery
    {
        public MapQueryType QueryType { get; set; }
        public int MaxFeatureCount { get; set; }
        public MapDataset FeatureDataset { get; set; }
        public MapDataset BufferSource { get; set; }
        public double BufferDistance { get; set; }
        public MapExtent Extent { get; set; }
        public string WhereClause { get; set; }
        public List<string> GetFields { get; set; } = new List<string>();
        public List<string> ExcludeFields { get; set; } = new List<string>();
        public List<MapField> FeatureFilters { get; set; } = new List<MapField>();
        public List<MapOverlay> Overlays { get; set; } = new List<MapOverlay>();
        public List<MapFeature> ResultFeatures { get; set; } = new List<MapFeature>();

        public string ToXML()
        {
            XmlDocument oDoc = new XmlDocument();
            XmlElement oQuery = oDoc.CreateElement("QUERY");
            oDoc.AppendChild(oQuery);
            oQuery.SetAttribute("type", QueryType.ToString());
            // MaxFeatureCount and the formatted distance are never null, so max and distance are
            // always written, as 0 when unset. The where clause is left out when it is null.
            MapXml.Set(oQuery, "max", MaxFeatureCount);
            MapXml.Set(oQuery, "where", WhereClause);
            MapXml.Set(oQuery, "distance", MapXml.Format(BufferDistance));
            if (FeatureDataset != null)
            {
                oQuery.AppendChild(FeatureDataset.ToElement(oDoc, "DATASET"));
            }
            if (BufferSource != null)
            {
                oQuery.AppendChild(BufferSource.ToElement(oDoc, "BUFFERSOURCE"));
            }
            if (Extent != null)
            {
                oQuery.AppendChild(Extent.ToElement(oDoc));
            }
            // Null or empty names are dropped, so a GetFields list of "A", "", "B" reads back as
            // "A", "B".
            AppendNames(oQuery, "GET", GetFields);
            AppendNames(oQuery, "EXCLUDE", ExcludeFields);
            foreach (MapField oFilter in FeatureFilters)
            {
                oQuery.AppendChild(oFilter.ToElement(oDoc, "FILTER"));
            }
            foreach (MapOverlay oOverlay in Overlays)
            {
                XmlElement oElement = oDoc.CreateElement("OVERLAY");
                MapXml.Set(oElement, "name", oOverlay.Name);
                oElement.SetAttribute("featuretype", oOverlay.FeatureType.ToString());
                MapPoint.AppendPoints(oElement, oOverlay.Points);
                oQuery.AppendChild(oElement);
            }
            foreach (MapFeature oFeature in ResultFeatures)
            {
                oQuery.AppendChild(oFeature.ToElement(oDoc));
            }
            return oDoc.OuterXml;
        }

        /// <summary>
        /// Replaces every member with what the document holds.
        /// </summary>
        public void FromXML(string p_sXml)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(p_sXml);
            XmlElement oQuery = oDoc.DocumentElement;

            // The type attribute must be present. Unlike the other enum reads there is no none
            // default, and Enum.Parse fails on a null or unknown name.
            QueryType = (MapQueryType)Enum.Parse(typeof(MapQueryType), MapXml.Text(oQuery, "type"), true);
            // The value is read as a double and truncated, so "12.7" becomes 12 and a missing max
            // becomes 0.
            MaxFeatureCount = (int)MapXml.Double(oQuery, "max");
            WhereClause = MapXml.Text(oQuery, "where");
            BufferDistance = MapXml.Double(oQuery, "distance");
            // Only the first DATASET child is taken. If none exists, the member is set to null
            // rather than keeping its old value.
            XmlNode oNode = oQuery.SelectSingleNode("DATASET");
            FeatureDataset = (oNode == null) ? null : MapDataset.FromElement(oNode);
            oNode = oQuery.SelectSingleNode("BUFFERSOURCE");
            BufferSource = (oNode == null) ? null : MapDataset.FromElement(oNode);
            oNode = oQuery.SelectSingleNode("EXTENT");
            Extent = (oNode == null) ? null : MapExtent.FromElement(oNode);

            GetFields = ReadNames(oQuery, "GET");
            ExcludeFields = ReadNames(oQuery, "EXCLUDE");
            // The lists are rebuilt, not appended to, so calling FromXML on a used instance drops
            // its earlier filters, overlays and results.
            FeatureFilters = new List<MapField>();
            foreach (XmlNode oFilter in oQuery.SelectNodes("FILTER"))
            {
                FeatureFilters.Add(MapField.FromElement(oFilter));
            }
            Overlays = new List<MapOverlay>();
            foreach (XmlNode oOverlay in oQuery.SelectNodes("OVERLAY"))
            {
                // An overlay without a name keeps null, and a missing feature type becomes none.
                Overlays.Add(new MapOverlay(MapXml.Text(oOverlay, "name"),
                    (MapFeatureType)Enum.Parse(typeof(MapFeatureType), MapXml.Text(oOverlay, "featuretype") ?? "none", true),
                    MapPoint.ReadPoints(oOverlay)));
            }
            ResultFeatures = new List<MapFeature>();
            foreach (XmlNode oFeature in oQuery.SelectNodes("FEATURE"))
            {
                ResultFeatures.Add(MapFeature.FromElement(oFeature));
            }
        }

        private static void AppendNames(XmlElement p_oParent, string p_sTag, List<string> p_oNames)
        {
            foreach (string sName in p_oNames)
            {
                // Skipping here keeps empty name elements out of the document.
                if (!string.IsNullOrEmpty(sName))
                {
                    XmlElement oElement = p_oParent.OwnerDocument.CreateElement(p_sTag);
                    oElement.SetAttribute("name", sName);
                    p_oParent.AppendChild(oElement);
                }
            }
        }

        private static List<string> ReadNames(XmlElement p_oParent, string p_sTag)
        {
            List<string> oNames = new List<string>();
            foreach (XmlNode oNode in p_oParent.SelectNodes(p_sTag))
            {
                // A GET or EXCLUDE element without a name attribute yields a null entry.
                oNames.Add(MapXml.Text(oNode, "name"));
            }
            return oNames;
        }
    }
}
