/*
 * Feature records and their named values, with conversion to and from the XML elements that a
 * query document nests. MapFeature.ToElement writes a FEATURE element that holds one FIELD child
 * per MapField, and FromElement reverses it. Geometry values travel as MapPoint PT children marked
 * by a shape attribute, while other values travel as invariant-culture text. Enum attributes are
 * written with their member names and parsed case-insensitively, falling back to none when the
 * attribute is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Welririx.GISLib
{
    /// <summary>
    /// Member names are the XML text of field types, so renaming one changes the written format;
    /// parsing ignores case.
    /// </summary>
    public enum MapFieldType
    {
        none,
        link,
        id,
        geo
    }

    public enum MapFeatureType
    {
        none,
        point,
        line,
        /// <summary>
        /// Written as "Area" but also read back from "area", since parsing ignores case.
        /// </summary>
        Area,
        image
    }

    /// <summary>
    /// A named value of a feature, or a filter of a query. A geometry value is a List of MapPoint.
    /// </summary>
    public class MapField
    {
        public string Name { get; set; }
        public object FieldValue { get; set; }
        public MapFieldType FieldType { get; set; }

        public MapField()
        {
        }

        public MapField(string p_sName, object p_oValue) : this(p_sName, p_oValue, MapFieldType.none)
        {
        }

        public MapField(string p_sName, object p_oValue, MapFieldType p_eType)
        {
            Name = p_sName;
            FieldValue = p_oValue;
            FieldType = p_eType;
        }

        /// <summary>
        /// The shape attribute is what tells FromElement to read points. A null value leaves an
        /// empty element, which reads back as an empty string rather than null.
        /// </summary>
        internal XmlElement ToElement(XmlDocument p_oDoc, string p_sTag)
        {
            XmlElement oField = p_oDoc.CreateElement(p_sTag);
            oField.SetAttribute("name", Name);
            oField.SetAttribute("type", FieldType.ToString());
            if (FieldValue is IEnumerable<MapPoint>)
            {
                oField.SetAttribute("shape", "1");
                MapPoint.AppendPoints(oField, (IEnumerable<MapPoint>)FieldValue);
            }
            else if (FieldValue != null)
            {
                // Non-geometry values lose their type here: an int 7 is written as "7" and
                // FromElement returns the string "7".
                oField.InnerText = Convert.ToString(FieldValue, CultureInfo.InvariantCulture);
            }
            return oField;
        }

        internal static MapField FromElement(XmlNode p_oNode)
        {
            // Only the presence of the shape attribute matters, not its value.
            object oValue = (MapXml.Text(p_oNode, "shape") != null) ?
                            (object)MapPoint.ReadPoints(p_oNode) :
                            p_oNode.InnerText;
            return new MapField(MapXml.Text(p_oNode, "name"), oValue,
                                (MapFieldType)Enum.Parse(typeof(MapFieldType), MapXml.Text(p_oNode, "type") ?? "none", true));
        }
    }

    public class MapFeature
    {
        public List<MapField> Fields { get; set; } = new List<MapField>();
        public string Layer { get; set; }
        public string Alias { get; set; }
        public MapFeatureType FeatureType { get; set; }

        /// <summary>
        /// When several fields share the type, the first one wins; when none has it, the result is
        /// null.
        /// </summary>
        public MapField GetField(MapFieldType p_eType)
        {
            return Fields.FirstOrDefault(f => f.FieldType == p_eType);
        }

        public MapField GetField(string p_sName)
        {
            // The name match ignores case, so "Parcel_ID" finds "PARCEL_ID"; the first match wins.
            return Fields.FirstOrDefault(f => string.Equals(f.Name, p_sName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The distinct link-field values of the features, in their order.
        /// </summary>
        public static List<string> GetLinkKeys(List<MapFeature> p_oFeatures)
        {
            // Features without a link field, or with a null link value, are skipped. Values are
            // compared as strings, so a link of int 7 and one of string "7" give the single key
            // "7".
            return p_oFeatures.Select(f => f.GetField(MapFieldType.link))
                              .Where(f => f != null && f.FieldValue != null)
                              .Select(f => f.FieldValue.ToString())
                              .Distinct()
                              .ToList();
        }

        internal XmlElement ToElement(XmlDocument p_oDoc)
        {
            XmlElement oFeature = p_oDoc.CreateElement("FEATURE");
            // Set skips null, so a missing layer or alias reads back as null in FromElement.
            MapXml.Set(oFeature, "layer", Layer);
            MapXml.Set(oFeature, "alias", Alias);
            oFeature.SetAttribute("featuretype", FeatureType.ToString());
            foreach (MapField oField in Fields)
            {
                oFeature.AppendChild(oField.ToElement(p_oDoc, "FIELD"));
            }
            return oFeature;
        }

        internal static MapFeature FromElement(XmlNode p_oNode)
        {
            MapFeature oFeature = new MapFeature();
            oFeature.Layer = MapXml.Text(p_oNode, "layer");
            oFeature.Alias = MapXml.Text(p_oNode, "alias");
            oFeature.FeatureType = (MapFeatureType)Enum.Parse(typeof(MapFeatureType), MapXml.Text(p_oNode, "featuretype") ?? "none", true);
            // Only direct FIELD children are read, in document order.
            foreach (XmlNode oField in p_oNode.SelectNodes("FIELD"))
            {
                oFeature.Fields.Add(MapField.FromElement(oField));
            }
            return oFeature;
        }
    }
}
