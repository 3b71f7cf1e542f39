/*
 * Converts between GridState and string as a TypeConverter. ConvertTo walks one GridState and
 * writes it as XML through an XmlTextWriter over a StringBuilder. Grid-level settings go as
 * attributes on GRID and column definitions under COLS, followed by the selected key, pending
 * updates, deletions, insertions and selected rows as sibling elements. ConvertFrom only hands the
 * whole non-empty string to a GridState constructor, so no XML is read here. No state is kept
 * between calls, and each conversion builds its own writer.
 */
namespace Welririx.UI.Web.Controls
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using System.IO;
    using System.Text;
    using Welririx.Core;

    /// <summary>
    /// Has no fields. The Can methods advertise string as the partner type, and the Convert methods
    /// throw NotSupportedException for other types.
    /// </summary>
    public class GridStateConverter : TypeConverter
	{
     	#region Type Converter

         public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
         {
             // True when a string could be assigned to sourceType, so string itself and its base
             // types such as object pass, and any other type gives false.
             return sourceType.IsAssignableFrom(typeof(string));              
         }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
        {
            // Because string is sealed, only a string destination passes this test.
            return typeof(string).IsAssignableFrom(destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) 
        {
           
            // Tests the runtime type of value, which for any string instance is string itself; any
            // other value goes to the else branch and throws.
            if (value.GetType().IsAssignableFrom(typeof(string)))
            {
                String strValue = value as string;                
				// An empty string falls through to return null, while a non-empty one is passed
				// whole and unparsed to GridState.
				if (strValue != null && strValue.Length > 0)
				{
					return new GridState(strValue, null, false);
				}
            }
            else
            {
                throw new NotSupportedException();
            }
            // Reached only for an empty string, so the caller gets null rather than an empty
            // GridState.
            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) 
        {
            if (typeof(string).IsAssignableFrom(destinationType))
            {
  
                // A value that is not a GridState gives null here, skips every write below, and
                // the method returns an empty string.
                GridState gridValue = value as GridState;
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The writer appends through sw into sb, which is why sb.ToString at the end holds
                // the produced XML.
                XmlTextWriter xtw = new XmlTextWriter(sw);

                // serialize GridState to XML stirng
                if (gridValue != null)
                {
                    // The GRID element and its attributes are opened only when ID is set, but COLS
                    // and the rest are still written; the final WriteEndElement runs only for GRID.
                    // With a null ID the output has no single root element.
                    if (gridValue.ID != null)
                    {
                        xtw.WriteStartElement("GRID");
                        xtw.WriteAttributeString("name", gridValue.ID);
                        // Boolean properties go through bool.ToString and read "True" or "False"
                        // with a capital letter, unlike mlt further down.
                        xtw.WriteAttributeString("cap", gridValue.UseCaption.ToString());
                        xtw.WriteAttributeString("hiliteSubData", gridValue.HiliteSubData.ToString());
                        xtw.WriteAttributeString("add", gridValue.CanAdd.ToString());
                        xtw.WriteAttributeString("edt", gridValue.CanEdit.ToString());
                        xtw.WriteAttributeString("del", gridValue.CanDelete.ToString());
                        xtw.WriteAttributeString("msv", gridValue.MergeSetValue);
                        xtw.WriteAttributeString("aiv", gridValue.AddItemValue);
                        xtw.WriteAttributeString("fks", gridValue.ForeignKeySource);
                        xtw.WriteAttributeString("fkd", gridValue.ForeignKeyDestination);
                        xtw.WriteAttributeString("odc", gridValue.OrderIndexColumn);
						xtw.WriteAttributeString("apid", gridValue.AppletID);
						xtw.WriteAttributeString("monk", gridValue.Moniker);
						

                        // Bind and DataID are written only when not null, so a missing dest or did
                        // attribute stands for null rather than an empty value.
                        if (gridValue.Bind != null)
                        {
                            xtw.WriteAttributeString("dest", gridValue.Bind);
                        }

                        if (gridValue.DataID != null)
                        {
                            xtw.WriteAttributeString("did", gridValue.DataID);
                        }

                        // Paging numbers are written only when positive; for example, PageSize 25
                        // gives psz="25", while a PageCount of 0 writes no pct at all.
                        if (gridValue.PageSize > 0)
                        {
                            xtw.WriteAttributeString("psz", gridValue.PageSize.ToString());
                        }

                        if (gridValue.CurrentPage > 0)
                        {
                            xtw.WriteAttributeString("cpg", gridValue.CurrentPage.ToString());
                        }

                        if (gridValue.PageCount > 0)
                        {
                            xtw.WriteAttributeString("pct", gridValue.PageCount.ToString());
                        }

                        if (gridValue.EditorKey != null)
                        {
                            // The key's text is paired with its runtime type name, so an int key
                            // 42 gives edkey="42" and edtype="System.Int32".
                            xtw.WriteAttributeString("edkey", gridValue.EditorKey.ToString());
                            xtw.WriteAttributeString("edtype", gridValue.EditorKey.GetType().ToString());
                        }

                        xtw.WriteAttributeString("srt", gridValue.CanSort.ToString());
                        xtw.WriteAttributeString("scl", gridValue.SortColumn);
                        xtw.WriteAttributeString("sas", gridValue.SortAscending.ToString());
                        xtw.WriteAttributeString("canpg", gridValue.CanPage.ToString());
                        // MultiSelect is the one boolean here lowercased to "true" or "false".
                        xtw.WriteAttributeString("mlt", gridValue.MultiSelect.ToString().ToLower());
                        xtw.WriteAttributeString("maxselect", gridValue.MaxSelectCount.ToString().ToLower());
                    }

                    // COLS is written even when the grid has no columns, which gives an empty COLS
                    // element.
                    xtw.WriteStartElement("COLS");

                    foreach (GridColumn item in gridValue.Columns)
                    {
                        // Columns without an ID are skipped entirely and leave no trace in the
                        // output.
                        if (item.ID != null)
                        {
                            xtw.WriteStartElement("COL");
                            xtw.WriteAttributeString("id", item.ID);

                            if (!string.IsNullOrEmpty(item.InternalColumnID))
                            {
                                xtw.WriteAttributeString("internalcolumnid", item.InternalColumnID);
                            }

                            xtw.WriteAttributeString("fmt", item.Format.ToString());
                            xtw.WriteAttributeString("dec", item.DecimalPlaces.ToString());
                            xtw.WriteAttributeString("title", item.DisplayName);

                            if (item.Mask != null && item.Mask.Length > 0)
                            {
                                xtw.WriteAttributeString("mask", item.Mask);
                            }

                            // The rdo, unique and hide flags are written only as "true"; a false
                            // flag leaves the attribute out.
                            if (item.ReadOnly == true)
                            {
                                xtw.WriteAttributeString("rdo", "true");
                            }
                            if (item.IsUnique == true)
                            {
                                xtw.WriteAttributeString("unique", "true");
                            }

                            if (item.Bind != null)
                            {
                                xtw.WriteAttributeString("bind", item.Bind);
                            }

                            xtw.WriteAttributeString("type", GridTypes.TypeToString(item.DataType));

							if (item.Moniker != null)
							{
								xtw.WriteAttributeString("monk", item.Moniker);
							}

                            // The primary column is marked on its own COL by comparing each column
                            // ID with PrimaryColumn; if no ID matches, no column carries primary.
                            if (gridValue.PrimaryColumn != null && gridValue.PrimaryColumn == item.ID)
                            {
                                xtw.WriteAttributeString("primary", "true");
                            }

                            if (item.SortAs != null && item.SortAs.Length > 0)
                            {
                                xtw.WriteAttributeString("sort", item.SortAs);
                            }

                            if (item.SortProviderAs != null && item.SortProviderAs.Length > 0)
                            {
                                xtw.WriteAttributeString("sortProvAs", item.SortProviderAs);
                            }

                            if (item.HideAlways == true)
                            {
                                xtw.WriteAttributeString("hide", "true");
                            }

                            xtw.WriteEndElement();
                        }
                    }

                    xtw.WriteEndElement();

                    if (gridValue.SelectedKey != null)
                    {
                        xtw.WriteStartElement("SEL");
                        xtw.WriteAttributeString("val", gridValue.SelectedKey.ToString());
                        // SEL stores the selected key's text together with its runtime type name,
                        // in the same form as edkey and edtype.
                        xtw.WriteAttributeString("type", gridValue.SelectedKey.GetType().ToString());
                        xtw.WriteEndElement();
                    }

                    
                    foreach (GridState.GridRow gridRow in gridValue.UpdatedRows)
                    {
                        // Each updated row with at least one cell becomes a CHG holding one UPD
                        // per cell, and rows with no cells are dropped. The auto flag comes from
                        // the grid-wide AutoUpdate, so every CHG carries the same value.
                        if (gridRow.Cells.Count > 0)
                        {
                            xtw.WriteStartElement("CHG");
                            if(gridValue.AutoUpdate)
                            {
                                xtw.WriteAttributeString("auto", "true");
                            }
                            else
                            {
                                xtw.WriteAttributeString("auto", "false");
                            }
                            foreach (GridState.GridCell gridCell in gridRow.Cells)
                            {
                                xtw.WriteStartElement("UPD");
                                // A cell whose column has no ID, or whose value is null, still
                                // writes an UPD element, just without that attribute.
                                if (gridCell.Column.ID != null)
                                {
													
                                    xtw.WriteAttributeString("id", gridCell.Column.ID);
                                }
                                if (gridCell.Value != null)
                                {
                                    xtw.WriteAttributeString("val", gridCell.Value.ToString());
                                }
                                xtw.WriteEndElement();
                            }
                            xtw.WriteEndElement();
                        }
                    }
                    foreach (object delKey in gridValue.DeletedKeys)
                    {
                        // Null keys are skipped, so they write no DLT.
                        if(delKey != null)
                        {
                            xtw.WriteStartElement("DLT");
                            // Unlike SEL, this key is formatted with Converter.CastToString rather
                            // than ToString.
                            xtw.WriteAttributeString("val", Converter.CastToString(delKey));
                            xtw.WriteAttributeString("type", delKey.GetType().ToString());
                            // The value comes from bool.ToString and reads "True" or "False",
                            // unlike the lowercase literals written on CHG and INS.
                            xtw.WriteAttributeString("auto", gridValue.AutoDelete.ToString());
                            xtw.WriteEndElement();
                        }
                    }
                    foreach(GridState.GridRow addRow in gridValue.AddedRows)
                    {
                        // INS and ADD follow the same pattern as CHG and UPD, with the flag taken
                        // from AutoAdd.
                        if(addRow.Cells.Count > 0)
                        {
                            xtw.WriteStartElement("INS");
                            if(gridValue.AutoAdd)
                            {
                                xtw.WriteAttributeString("auto", "true");
                            }
                            else
                            {
                                xtw.WriteAttributeString("auto", "false");
                            }
                            foreach(GridState.GridCell addCell in addRow.Cells)
                            {
                                xtw.WriteStartElement("ADD");
                                if (addCell.Column.ID != null)
                                {
                                    xtw.WriteAttributeString("id", addCell.Column.ID);
                                }
                                if (addCell.Value != null)
                                {
                                    xtw.WriteAttributeString("val", addCell.Value.ToString());
                                }
                                xtw.WriteEndElement();
                            }
                            xtw.WriteEndElement();
                        }
                    }
                        
                    if (gridValue.SelectedRows.Count > 0)
                    {
                        foreach (GridState.GridRow gridRow in gridValue.SelectedRows)
                        {
                            // Unlike CHG and INS, a selected row with no cells still writes an
                            // empty SEL_ROW element.
                            xtw.WriteStartElement("SEL_ROW");
                            foreach (GridState.GridCell gridCell in gridRow.Cells)
                            {
                                xtw.WriteStartElement("FIELD");
                                if (gridCell.Column.ID != null)
                                {
                                    xtw.WriteAttributeString("id", gridCell.Column.ID);
                                }
                                if (gridCell.Value != null)
                                {
                                    xtw.WriteAttributeString("val", gridCell.Value.ToString());
                                }
                                xtw.WriteEndElement();
                            }
                            xtw.WriteEndElement();
                        }
                    }
                    // Uses the same ID test as the opening of GRID, so its start and end stay
                    // paired.
                    if (gridValue.ID != null)
                    {
                        xtw.WriteEndElement();
                    }
                }
                // Returns the collected XML, which is an empty string when value was null or not a
                // GridState.
                return sb.ToString();

            }

            // Any destination type other than string is refused here.
            throw new NotSupportedException();
        }
        #endregion
	}
}
