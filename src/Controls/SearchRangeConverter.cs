/*
 * Turns an XML string into a SearchRange. The root element supplies the range's ID, and each named
 * ITEM element becomes an EditBox in its Items list. Elements are visited in document order with a
 * forward-only reader, so the first item carrying an op attribute sets the From operation and
 * later ones set the To operation. Date-and-time items whose value has no time part get a minimum
 * or maximum time filled in, chosen by the item's name. Only string sources are accepted; anything
 * else throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
    public class SearchRangeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // string is sealed, so this holds only when the target type is exactly string.
            if (typeof(string).IsAssignableFrom(destinationType))
                return true;
            else
                return false;
        }
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            if (typeof(string).IsAssignableFrom(sourceType))
                return true;
            else
                return false;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
            if (value.GetType().IsAssignableFrom(typeof(string)))
            {
                string strValue = value as string;
                XmlTextReader xmlText = XmlUtils.ReadXml(strValue);
                SearchRange parsedSearchRange = new SearchRange();
                bool isFromOperationSet = false;
                while (!xmlText.EOF)
                {
                    // Text, end tags and other non-start nodes are stepped over one Read at a
                    // time, so the switch below only sees element starts.
                    if (!xmlText.IsStartElement())
                    {
                        xmlText.Read();
                        continue;
                    }
                    // Names are upper-cased before matching, so "SearchRange", "searchrange" and
                    // "SEARCHRANGE" all hit the same case.
                    switch(xmlText.Name.ToUpper())
                    {
                        case "SEARCHRANGE":
                            
                            if (xmlText.GetAttribute("name") != null)
                            {
                                parsedSearchRange.ID = xmlText.GetAttribute("name");
                            }
                            xmlText.Read();
                            break;
                        case "ITEM":
                            // An ITEM without a name attribute adds nothing to Items, but the
                            // reader still advances past it.
                            if (xmlText.GetAttribute("name") != null)
                            {
                                EditBox edit = new EditBox();

                                // This ID is temporary: the name attribute, which this branch
                                // requires, replaces it further down.
                                edit.ID = xmlText.GetAttribute("val");

                                if (xmlText.GetAttribute("dest") != null)
                                {
                                    edit.Bind = xmlText.GetAttribute("dest");
                                }

                                if (xmlText.GetAttribute("type") != null)
                                {
                                    edit.FormatType = EditBox.GetFormatTextFromType(xmlText.GetAttribute("type"));                                    
                                }

                                if (xmlText.GetAttribute("val") != null)
                                {
                                    string date = NullDefault.StringDefault;
                                    //fetching the time for 'From' in time slider seperately
                                    string attrName = xmlText.GetAttribute("name");
                                    string valueFromRule = xmlText.GetAttribute("val");
                                    //Adding time when the time is not present in value attribute expression 
                                    if (edit.FormatType == EditBox.TextFormats.DateAndTime && !valueFromRule.Contains(":"))
                                    {
                                        // This is a case-sensitive substring test, so any name
                                        // containing "To" anywhere takes the maximum-time path.
                                        if (attrName.IndexOf("To") > -1)
                                        {
                                            DateUtils.GetDateString_MaxTime(valueFromRule, ref date);
                                            edit.Text = date;
                                        }

                                        else
                                        {
                                            DateUtils.GetDateString_MinTime(valueFromRule, ref date);
                                            edit.Text = date;
                                        }
                                    }
                                    else
                                    {
                                        edit.Text = valueFromRule;
                                    }
                                }
                                if (xmlText.GetAttribute("monk") != null)
                                {
                                    edit.Moniker = xmlText.GetAttribute("monk");
                                }
                                if (xmlText.GetAttribute("name") != null)
                                {
                                    edit.ID = xmlText.GetAttribute("name");
                                }
                                if (xmlText.GetAttribute("op") != null)
                                {
                                    // isFromOperationSet spans all items. With three items
                                    // carrying op, the first sets FromControlOperation, the second
                                    // sets ToControlOperation and the third overwrites it.
                                    if (!isFromOperationSet)
                                    {
                                        parsedSearchRange.FromControlOperation = xmlText.GetAttribute("op");
                                        isFromOperationSet = true;
                                    }
                                    else
                                    {
                                        parsedSearchRange.ToControlOperation = xmlText.GetAttribute("op");
                                    }
                                }
                                
                                parsedSearchRange.Items.Add(edit);
                            }
                            // Read moves past the element start only; the attributes were already
                            // read, and any child nodes of ITEM are handled on later passes of the
                            // loop.
                            xmlText.Read();
                            break;
                        default:
                            xmlText.Read();
                            break;
                    }

                }
               return parsedSearchRange;
            }
			throw new NotSupportedException();
		}
    }
}
