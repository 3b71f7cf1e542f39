/*
 * Status and tile listings exchanged with the map service as XML. MapResult packs one call's code,
 * severity and description into the attributes of a RESULT element and reads them back.
 * MapTileDataset lists, per dataset, image files with their extents. These are written as EXTENT
 * elements with an extra file attribute, inside TILEDATASET elements under a TILEDATASETS root.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welririx.GISLib
{
    /// <summary>
    /// Severities a map service reports; the names are those of Welririx.Core.ResultSeverity.
    /// </summary>
    public enum MapResultSeverity
    {
        Info,
        Warning,
        Error,
        Fatal
    }

    /// <summary>
    /// The outcome of a map service call: &lt;RESULT code severity description/&gt;.
    /// </summary>
    public class MapResult
    {
        public long Code { get; set; }
        public MapResultSeverity Severity { get; set; }
        public string Description { get; set; } = "";

        public bool IsSuccess
        {
            // This relies on member order: Info and Warning count as success, Error and Fatal do
            // not, so reordering the enum changes the result.
            get { return Severity < MapResultSeverity.Error; }
        }

        public string ToXML()
        {
            XmlDocument oDoc = new XmlDocument();
            XmlElement oResult = oDoc.CreateElement("RESULT");
            oDoc.AppendChild(oResult);
            // A long is never null, so code is always written; FromXML reads it through a double
            // and casts it back to long.
            MapXml.Set(oResult, "code", Code);
            oResult.SetAttribute("severity", Severity.ToString());
            oResult.SetAttribute("description", Description);
            return oDoc.OuterXml;
        }

        public void FromXML(string p_sXml)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(p_sXml);
            XmlElement oResult = oDoc.DocumentElement;
            Code = (long)MapXml.Double(oResult, "code");
            // The severity must be present and name a member, in any case.
            Severity = (MapResultSeverity)Enum.Parse(typeof(MapResultSeverity), MapXml.Text(oResult, "severity"), true);
            // A missing description becomes empty, matching the property's default.
            Description = MapXml.Text(oResult, "description") ?? "";
        }
    }

    /// <summary>
    /// Tiles of one dataset to render: each image file (alias/LOD/.../row-col.ext) with its extent.
    /// </summary>
    public class MapTileDataset
    {
        public string Name { get; set; }
        public Dictionary<string, MapExtent> Images { get; set; } = new Dictionary<string, MapExtent>();

        public void AddImage(string p_sFile, MapExtent p_oExtent)
        {
            // Indexer assignment, so adding the same file name twice keeps the later extent
            // instead of throwing.
            Images[p_sFile] = p_oExtent;
        }

        public static string ListToXML(List<MapTileDataset> p_oDatasets)
        {
            XmlDocument oDoc = new XmlDocument();
            XmlElement oRoot = oDoc.CreateElement("TILEDATASETS");
            oDoc.AppendChild(oRoot);
            foreach (MapTileDataset oDataset in p_oDatasets)
            {
                XmlElement oElement = oDoc.CreateElement("TILEDATASET");
                oElement.SetAttribute("name", oDataset.Name);
                foreach (KeyValuePair<string, MapExtent> oImage in oDataset.Images)
                {
                    XmlElement oExtent = oImage.Value.ToElement(oDoc);
                    // The file name rides on the EXTENT element. MapExtent.FromElement ignores it,
                    // so ListFromXML reads it separately.
                    oExtent.SetAttribute("file", oImage.Key);
                    oElement.AppendChild(oExtent);
                }
                oRoot.AppendChild(oElement);
            }
            return oDoc.OuterXml;
        }

        public static List<MapTileDataset> ListFromXML(string p_sXml)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(p_sXml);
            List<MapTileDataset> oDatasets = new List<MapTileDataset>();
            foreach (XmlNode oElement in oDoc.DocumentElement.SelectNodes("TILEDATASET"))
            {
                MapTileDataset oDataset = new MapTileDataset { Name = MapXml.Text(oElement, "name") };
                foreach (XmlNode oExtent in oElement.SelectNodes("EXTENT"))
                {
                    // Duplicate file names within one dataset collapse to the last extent through
                    // AddImage.
                    oDataset.AddImage(MapXml.Text(oExtent, "file"), MapExtent.FromElement(oExtent));
                }
                oDatasets.Add(oDataset);
            }
            return oDatasets;
        }
    }
}
