using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Security;
using Welririx.GIS;
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace Welririx.UI.Web
{
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{

		#region Public

		public virtual Result OpenMapWindow(string p_sMapID)
		{
			Result result = Result.Success;

			bool copyMode = GetCopyFlag(true);

			if (copyMode)
			{
				// Contact sub-screens are left out of copy-mode validation, so they never block
				// the map from opening.
				Func<VisualDelegate, bool> excludeContacts = x => !x.AppletID.StartsWith("Welririx.Resources.ContactControlApplet");
				result = ValidateChildApplets(ChildDelegates.Where(excludeContacts));
			}

			// A Sensitive severity counts as success but means a child asked to pause, so the map
			// is not opened on this pass.
			if (result.IsSuccess && result.Severity != ResultSeverity.Sensitive)
			{
				// The flag is cleared before OpenMap because GetCompFromSubApplet may set it again
				// while collecting components. If it is set, the map ID is only stored and no map
				// opens.
				IsMapDrawerPending = false;
				result = OpenMap(p_sMapID);
			}

			return result;
		}

		public Result OpenInfoViewerFromMap(string p_sMoniker, string p_sKey)
		{
			if (!MapUtils.ValidKey(p_sKey))
				return Result.Success;

			int nKey = Converter.CastToInt(p_sKey);

			return OpenInfoViewer(p_sMoniker, nKey, "GIS");
		}

		/// <summary>
		/// Handles an asynchronous map refresh.
		/// </summary>
		/// <param name="mapStateSerialized">The serialized string of the map state.</param>
		/// <returns>The serialized string of the map state after the refresh.</returns>
		public string HandleMapRefreshAsync(string mapStateSerialized)
		{
			// The state arrives XML-escaped and must be unescaped before the MapState type
			// converter can parse it. An unparsable value returns an empty string, and a failed
			// event throws through Assert.
			mapStateSerialized = XmlUtils.XmlUnEscapeString(mapStateSerialized);
			MapState mapState = new MapState();
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof (MapState));
			mapState = converter.ConvertFrom(mapStateSerialized) as MapState;

			if (mapState != null)
			{
				Welririx.GIS.MapApplication mapApplication = new Welririx.GIS.MapApplication(CurrentUser);
				mapApplication.HandleMapEvent(ref mapState).Assert("Unable to process the map event");
				return converter.ConvertTo(mapState, typeof (string)).ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// This method handles the server side of a map event.
		/// </summary>
		/// <param name="p_sMapID">The map moniker</param>
		/// <returns></returns>
		public Result HandleMapEvent(string p_sMapID)
		{
			Result result = Result.Success;

			MapState mapState = this.GetControlValueContaining<MapState>(p_sMapID);

			mapState.MapID = p_sMapID;

			// Every branch that reads Commands[0] or Markers[0] expects the client to have sent at
			// least one entry.
			if (mapState.Event.Name == "point")		// Nothing clicked, but record the coordinates anyway
			{
				result += FinishMapCallback(mapState.Commands[0], new object[] { mapState.Event.Request.Point.X, mapState.Event.Request.Point.Y });
			}
			else if (mapState.Event.Name == "context")
			{
				MapMarker marker = mapState.Markers[0];
				IComponent comp = MapApplication.CreateComponent(marker.WelririxType, CurrentUser);
				comp.PrimaryKey = marker.WelririxKey;
				result += comp.LoadByKey();

				if (result.IsSuccess)
					result += FinishMapCallback(mapState.Commands[0], new object[] { comp });
			}
			else if (mapState.Event.Name == "action")
			{
				ComponentList comps = new ComponentList(CurrentUser);
				foreach (MapMarker marker in mapState.Markers)
				{
					IComponent comp = MapApplication.CreateComponent(marker.WelririxType, CurrentUser);
					comp.PrimaryKey = marker.WelririxKey;
					result += comp.LoadByKey();
					// Components are keyed by their insertion index ("0", "1", ...), so duplicate
					// markers are still kept as separate entries.
					comps.Add(comp, comps.Count.ToString());
				}

				if (result.IsSuccess)
					result += FinishMapCallback(mapState.Commands[0], new object[] { comps });
			}
			else if (mapState.Event.Name == "showgisinfo")
			{
				result += CallChildApplet("Welririx.GIS.GISInfoApplet", MapDelegate, new object[] { mapState });
			}
			else if (mapState.Event.Name == "identifyall")
			{
				result += CallChildApplet("Welririx.GIS.IdentifyAllApplet", MapDelegate, new object[] { mapState });
			}
			else if (mapState.Event.Name == "buffer")
			{
				result += CallChildApplet("Welririx.GIS.BufferApplet", MapDelegate, new object[] { mapState });
			}
			else
			{
				Welririx.GIS.MapApplication mapApplication = new Welririx.GIS.MapApplication(CurrentUser);
				result += mapApplication.HandleMapEvent(ref mapState);
				if (result.IsSuccess)
					result += UpdateMap(p_sMapID, mapState);
			}

			return result;
		}

		public Result MapDelegate(params object[] p_oArgs)
		{
			Result result = Result.Success;

			if (p_oArgs != null && p_oArgs.Length > 0 && p_oArgs[0] is MapState)
			{
				MapState state = p_oArgs[0] as MapState;
				bool isOpened = false;

				if (state.Event != null && state.Event.Name == "buffer")
				{
					// For "buffer" events the second argument must be a bool saying whether the
					// buffer window opened. Other events never refresh the map here.
					isOpened = (bool)p_oArgs[1];
				}

				if (isOpened)
				{
					result += UpdateMap(state.MapID, state);
				}
			}

			return result;
		}

		public Result MapDelegateConfirm(params object[] p_Values)
		{
			Result result = Result.Success;

			// Only a "Yes" answer opens the map. The map ID must already have been saved under
			// m_StateID_MapID by OpenMap.
			if (p_Values != null && p_Values[0].ToString() == "Yes")
			{
				string MapID = GetStateValue(m_StateID_MapID).ToString();
				string sMapDrawerID = "";
				string sMapDrawerItemID = "";

				SplitMapID(MapID, out sMapDrawerID, out sMapDrawerItemID);

				result += CallChildApplet("Welririx.GIS.MainMapApplet", MapDelegate, new object[] { sMapDrawerID, sMapDrawerItemID, new List<IComponent>(), (object)this });
			}
			return result;
		}

		public void SplitMapID(string p_sMapID, out string sMapDrawerID, out string sMapDrawerItemID)
		{
			sMapDrawerID = "";
			sMapDrawerItemID = "";

			try
			{
				// A map ID has the form "drawerID-_-itemID"; the item part starts 3 characters
				// after the delimiter. With "Permits-_-Open", the drawer is "Permits" and the item
				// is "Open". With no delimiter, IndexOf returns -1, Substring throws, and the
				// error is rethrown naming the bad ID.
				string sMapDrawerDelim = "-_-";
				int nPos = p_sMapID.IndexOf(sMapDrawerDelim);
				sMapDrawerID = p_sMapID.Substring(0, nPos);
				sMapDrawerItemID = p_sMapID.Substring(nPos + 3);
			}
			catch (Exception exception)
			{
				throw new Exception(String.Format("{0} is not a valid MapID", p_sMapID), exception);
			}
		}						

		#endregion

		#region Private Methods
		/// <summary>
		/// Open a single map from the config file
		/// </summary>
		/// <param name="p_sMapID"></param>
		/// <returns></returns>
		private Result OpenMap(string p_sMapID)
		{
			Result result = Result.Success;
			try
			{
				string sMapDrawerID = "";
				string sMapDrawerItemID = "";
				SplitMapID(p_sMapID, out sMapDrawerID, out sMapDrawerItemID);

				string sErrMsg = String.Format("Error in OpenMap. MapDrawerID :{0} MapDrawerItemID :{1} ", sMapDrawerID, sMapDrawerItemID);

				List<IComponent> initComps = null;

				MapDrawerConfig mdConfig = ServerApplication.ConfigContext.GetConfig("MapDrawer") as MapDrawerConfig;
				MapDrawerConfigElement mapDrawer = mdConfig.MapDrawers.GetMapDrawer(sMapDrawerID);

				MapDrawerItemConfigElement mdItem = null;
				if (mapDrawer != null)
					mdItem = mapDrawer.Items.GetItem(sMapDrawerItemID);
				if (mapDrawer == null || mdItem == null)
					result += new Result(0, ResultSeverity.Error, "Config " + sErrMsg);

				if (result.IsSuccess)
					result += GetInitComponents(sMapDrawerID, sMapDrawerItemID, mdItem, out initComps);

				if (result.IsSuccess)
				{
					// While pending, only the map ID is saved in reserved state so the open can be
					// resumed later. No message box or map is shown now.
					if (IsMapDrawerPending)
					{
						SaveReservedStateValue(m_StateID_MapID, p_sMapID);
					}
					else
					{
						string sMessage = mdItem.ValidationMessage;
						bool bOpenMapDrawer = true;
						if (!String.IsNullOrEmpty(sMessage))
						{
							// The validation message is shown only when nothing was collected. If
							// the user answers Yes, MapDelegateConfirm reads the saved ID and
							// opens the drawer with an empty list.
							if (initComps == null || initComps.Count <= 0)
							{
								bOpenMapDrawer = false;
								SaveStateValue(m_StateID_MapID, p_sMapID);
								result += OpenMessageBox(sMessage, CmdShowMessageBox.MessageBoxType.Warning, MapDelegateConfirm, CmdShowMessageBox.MessageBoxButton.YesNo);
							}
						}
						if (bOpenMapDrawer)
							result += CallChildApplet("Welririx.GIS.MainMapApplet", MapDelegate, new object[] { sMapDrawerID, sMapDrawerItemID, initComps, (object)this });
					}
				}			
			}
			catch (Exception ex)
			{
				result += new Result(0, ResultSeverity.Error, "Exception in OpenMap", ex);
			}

			return result;
		}

		/// <summary>
		/// Update the map. Use CmdFinishMapWindow if it needs to update map and close it at the same time
		/// </summary>
		/// <param name="p_sMapID"></param>
		/// <param name="p_oState"></param>
		/// <returns></returns>
		private Result UpdateMap(string p_sMapID, MapState p_oState)
		{
			Result result = Result.Success;
			if (p_sMapID != null && p_oState != null)
			{
				string value = "";
				System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof (MapState));
				value = converter.ConvertTo(p_oState, typeof (string)).ToString();
				// The serialized state is JS-escaped before it is embedded in single quotes in the
				// script. The view ID scopes the lookup to this page's view.
				string sRenderScript = string.Format("window.GetView('{2}').getControl('{0}', 'ipsMap').setControlValue('{1}');", p_sMapID, JSUtils.EscapeString(value), Page.ViewId);
				result += Page.AddCommand(new CmdRenderScript(sRenderScript));
			}

			return result;
		}

		/// <summary>
		/// Finish Map window with custom javascript
		/// </summary>
		/// <param name="p_oCommand"></param>
		/// <param name="p_oArgs"></param>
		/// <returns></returns>
		private Result FinishMapCallback(MapCommand p_oCommand, object[] p_oArgs)
		{
			Result result = Result.Success;

			// When an applet moniker is given, a rule is called statelessly on that applet.
			// Without a rule, the applet is opened as a child so the map can get focus back.
			if (!string.IsNullOrEmpty(p_oCommand.AppletMoniker)) 
			{
				if (!string.IsNullOrWhiteSpace(p_oCommand.Rule))
                {
					result += CallStatelessAppletMethod(p_oCommand.AppletMoniker, p_oCommand.Rule, p_oArgs);
                }
				else
                {
					result += CallChildApplet(p_oCommand.AppletMoniker, dummyMapEvent, p_oArgs);	// Call the child applet regardless of if it has a rule, need to bring focus back to map
				}
			}
			else if (!string.IsNullOrWhiteSpace(p_oCommand.Rule))
			{
				// A top-level applet runs the rule directly. A child applet queues it as a command
				// so the parent's controls are not overwritten.
				if (ParentDelegate == null)
					result += CallEventProc(VContext, p_oCommand.Rule, null, p_oArgs);
				else	// Need to use AddCommand if we are calling from a child applet to avoid overwriting parent controls
					result += VContext.Page.AddCommand(new CmdCallEventDelegate(p_oCommand.Rule, ParentDelegate, Context.InstanceId, p_oArgs));
			}
			
			if (result.IsSuccess)
			{
				// The map closes only when CloseMap is set, no popup message is pending, no applet
				// was opened, and a parent exists to return to.
				bool closeMap = p_oCommand.CloseMap;
				if (!string.IsNullOrEmpty(p_oCommand.PopupMessage))
				{
					result += OpenMessageBox(p_oCommand.PopupMessage);
					closeMap = false;
				}

				if (closeMap)
					closeMap = p_oCommand.AppletMoniker == null || p_oCommand.AppletMoniker.Length == 0;
				if (closeMap)
					closeMap = ParentDelegate != null;

				if (closeMap)
					result += CloseView();
			}
			return result;
		}

		/// <summary>
		/// Dummy map event to pass to open map drawer child applet. Is not called when CallEventProc is called
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public Result dummyMapEvent(params object[] obj)
		{
			Result result = Result.Success;
			return result;
		}

		/// <summary>
		/// Gets the info comps from a user's selections
		/// </summary>
		/// <param name="p_sMapDrawerID">The MapDrawer id returned from user input.</param>
		/// <param name="p_sMapDrawerItemID">The MapDrawerItem id returned from user input.</param>
		/// <param name="p_oItemConfig">The MapDrawerItem configuration.</param>
		/// <param name="p_oComps">Out List of components collected.</param>
		/// <returns>A result indicating success or errors encountered on server side.</returns>
		private Result GetInitComponents(string p_sMapDrawerID, string p_sMapDrawerItemID, MapDrawerItemConfigElement p_oItemConfig, out List<IComponent> p_oComps)
		{
			Result result = Result.Success;
			// The list is always created, so callers get an empty list rather than null on any
			// failure. Sources are appended in their configured order.
			p_oComps = new List<IComponent>();

			if (result.IsSuccess)
			{				
				foreach (MapInitSourceConfigElement source in p_oItemConfig.InitSources.InitSources)
				{
					List<IComponent> comps = new List<IComponent>();					
					if (source.SourceType == MapDrawerItemSourceType.CompList)
						result += GetCompFromCompList(source.SourceName, ref comps);
					else if (source.SourceType == MapDrawerItemSourceType.Applet)
						result += GetCompFromSubApplet(source.SourceName, source.Moniker, ref comps);
					else if (source.SourceType == MapDrawerItemSourceType.Grid)
						result += GetCompsFromGrid(source.SourceName, source.DisplayRows, ref comps);


					// UseProperty replaces each collected component with one of its component
					// properties. The copy is loaded first so the property can be read. A component
					// whose property is not an IComponent is dropped from the list.
					if (result.IsSuccess && !String.IsNullOrEmpty(source.UseProperty))
					{
						for (int i = 0; i < comps.Count; i++)
						{
							IComponent comp = comps[i];

							IComponent toRtn = NewComponent(comp.MonikerName);
							result += toRtn.CopyFrom(comp);
							if (result.IsSuccess)
							{
								if (!toRtn.IsLoaded)
									toRtn.Load();
								toRtn = toRtn.GetProperty(source.UseProperty) as IComponent;
								comps[i] = toRtn;
							}
						}
					}

					comps.RemoveAll(c => c == null);
					p_oComps.AddRange(comps);
				}

				if (result.IsSuccess)
				{
					foreach (IComponent comp in p_oComps)
					{
						// Null records are not loaded. Loading stops at the first failure, which
						// leaves the remaining components unloaded.
						if (!comp.IsLoaded && !comp.IsNullRec)
						{
							result += comp.Load();
							if (!result.IsSuccess)
								break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the comps from a grid
		/// </summary>
		/// <param name="p_sGridID">The ID of the Grid.</param>
		/// <param name="p_eDisplayRows">Selected or all rows.</param>
		/// <param name="p_oComps">Out on comps.</param>
		/// <returns>Success, or error messages if problems encountered. </returns>
		public Result GetCompsFromGrid(string p_sGridID, MapDrawerDisplayRows p_eDisplayRows, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;
			bool found = false;

			foreach (DictionaryEntry entry in ControlValues)
			{
				string key = entry.Key.ToString();
				// The grid is matched by key suffix, because control value keys carry a prefix
				// before the grid ID. The first GridState match wins.
				if (key.EndsWith(p_sGridID))
				{
					found = true;
					object value = entry.Value;
					if (value is GridState)
					{
						GridState gState = value as GridState;
						if (gState.DataSource is DataView)
						{
							result += GetCompsFromGridDataTable(gState, p_eDisplayRows, ref p_oComps);
						}
						else if (gState.DataSource is IComponentCollection)
						{
							result += GetCompsFromGridBindCollection(gState, p_eDisplayRows, ref p_oComps);
						}
						else if (gState.DataSource is IPager)
						{
							result += GetCompsFromGridDataTable(gState, p_eDisplayRows, ref p_oComps);
						}
						else
						{
							ServerApplication.LogEntry("MapDrawer", ResultSeverity.Error, 0, String.Format("Unable to get DataSource from Grid: {0}", p_sGridID));
						}
						break;
					}
				}
			}
			if (!found)
			{
				ServerApplication.LogEntry("MapDrawer", ResultSeverity.Warning, 0, String.Format("{0} not found", p_sGridID));
			}

			return result;
		}

		/// <summary>
		/// Gets the comps from a grid.
		/// </summary>
		/// <param name="p_gState">The GridState.</param>
		/// <param name="p_eDisplayRows">Selected or all rows.</param>
		/// <param name="p_oComps">Components Collected.</param>
		/// <returns>Success, or error messages if problems encountered.</returns>
		private Result GetCompsFromGridDataTable(GridState p_gState, MapDrawerDisplayRows p_eDisplayRows, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;

			DataTable dt = p_gState.Data.Table;
			string sPriCol = p_gState.PrimaryColumn;

			string sMoniker = p_gState.Columns[sPriCol].Moniker;
			// If the primary column has no moniker, the roadway asset key column is used, both for
			// its moniker and for its key values.
			if (sMoniker == null)
			{
				string roadwayAssetKeyColumn = "Roadway.AssetKey";
				if (p_gState.Columns[roadwayAssetKeyColumn] != null)
				{
					sMoniker = p_gState.Columns[roadwayAssetKeyColumn].Moniker;
					sPriCol = roadwayAssetKeyColumn;
				}
			}

			if (p_eDisplayRows == MapDrawerDisplayRows.Selected)
			{
				foreach (GridState.GridRow gRow in p_gState.SelectedRows)
				{
					object oKey = gRow.Cells[sPriCol].Value;
					result += AddCompToList(sMoniker, oKey, ref p_oComps);
				}
			}
			else
			{
				foreach (DataRow dw in dt.Rows)
				{
					object oKey = p_gState.GetColVal(dw, p_gState.Columns[sPriCol]);
					result += AddCompToList(sMoniker, oKey, ref p_oComps);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the comps from a grid.
		/// </summary>
		/// <param name="p_gState">The GridState.</param>
		/// <param name="p_eDisplayRows">Selected or all rows.</param>
		/// <param name="p_oComps">Components Collected.</param>
		/// <returns>Success, or error messages if problems encountered.</returns>
		private Result GetCompsFromGridBindCollection(GridState p_gState, MapDrawerDisplayRows p_eDisplayRows, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;

			object oDataSource = p_gState.DataSource;
			if (oDataSource != null && oDataSource is IComponentCollection)
			{
				IComponentCollection coll = (IComponentCollection)oDataSource;
				// The item moniker is the collection moniker with the trailing "Collection"
				// removed. For example, "PermitCollection" becomes "Permit".
				string sMoniker = coll.MonikerName.Substring(0, coll.MonikerName.Length - "Collection".Length);
				if (p_eDisplayRows == MapDrawerDisplayRows.Selected)
				{
					foreach (IComponent item in coll)
					{
						bool bRowSelected = p_gState.RowIsSelected(item.PrimaryKey);
						if (bRowSelected)
							p_oComps.Add(item);
					}	// foreach (IComponent item in coll)
				}
				else
				{
					foreach (IComponent item in coll)
					{
						p_oComps.Add(item);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the comps from a child applet embedded inside parent applet control value.
		/// </summary>
		/// <param name="p_sChildID">The id of the child applet in control value.</param>
		/// <param name="p_sMoniker">The moniker from config for that component.</param>
		/// <param name="p_oComps">Out on comps.</param>
		/// <returns>Success, or error messages if problems encountered. </returns>
		private Result GetCompFromSubApplet(string p_sChildID, string p_sMoniker, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;

			VisualDelegate childDelegate = FindChildFromControlID(p_sChildID);
			if (childDelegate != null)
			{
				Result valResult = CallChildApplet(childDelegate, "OnValidate");
				// The key starts as 1 so a pending (Sensitive) child still counts as a valid key
				// and adds a placeholder component.
				object oKey = 1;
				if (valResult.IsSuccess && valResult.Severity == ResultSeverity.Sensitive)
				{
					IsMapDrawerPending = true;
				}
				else
				{
					oKey = GetDelegateProperty(childDelegate, "PrimaryKey");
					if (!MapUtils.ValidKey(oKey))
					{
						//	The comp wasn't selected, the user needs to conduct a search
						DBOperativeCollection col = new DBOperativeCollection();
						DBOperativeCollection selection = new DBOperativeCollection();
						VisualApplet obApplet = null;

						Hashtable ctrlValues = new Hashtable();
						// A fresh instance of the child applet, with empty control values,
						// supplies the search parameters.
						VisualContext context = new VisualContext(VContext.SourceID, Page, ctrlValues, childDelegate.AppletID, childDelegate.Moniker, VContext.Data, VContext.Bases);
						result += GetAppletInstance(out obApplet, context, true);
						if (result.IsSuccess)
							result += obApplet.GetSearchParams(col, selection, true);

						if (result.IsSuccess && col.Count > 0 && selection.Count > 0)
						{
							DataSetPager gResults = null;
							DBOperativeCollection searchCol = new DBOperativeCollection();
							// With one search criterion it is used as is. Otherwise the first
							// criterion whose ID contains "key" after position 0 is used. Only the
							// first column of the first result row becomes the key.
							if (col.Count == 1)
								searchCol.Add(col[0]);
							else
								foreach (IDOperativeByCommonID searchOp in col)
								{
									if (searchOp.QualifiedCommonID.ToLower().IndexOf("key") > 0)
									{
										searchCol.Add(searchOp);
										break;
									}
								}
							result += GetSearchResults(out gResults, searchCol, selection);

							if (gResults != null && gResults.Tables.Count > 0 && gResults.Tables[0].Rows.Count > 0)
							{
								oKey = gResults.Tables[0].Rows[0][0];
							}
						}
					}	// if (!MapUtils.ValidKey)
				}

				if(MapUtils.ValidKey(oKey))
					result += AddCompToList(p_sMoniker, oKey, ref p_oComps);
			}
			else
			{
				ServerApplication.LogEntry("MapDrawer", ResultSeverity.Error, 0, p_sChildID + " not found");
			}

			return result;
		}

		/// <summary>
		/// Gets a collection from the CompList
		/// </summary>
		/// <param name="p_sCompID">The component ID in comp list.</param>
		/// <param name="p_oComps">Out parameter on comps.</param>
		/// <returns>Success or error messages - result of collection and anything else unexcepted.</returns>
		private Result GetCompFromCompList(string p_sCompID, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;

			string sCompID = p_sCompID;
			string sProperty = "";
			// "ID.Property" picks a property of the component, for example "Permit.Location". The
			// ID "*" with a property collects that property from every component in the list.
			int nPos = p_sCompID.IndexOf('.');
			if (nPos > 0)
			{
				sCompID = p_sCompID.Substring(0, nPos);
				sProperty = p_sCompID.Substring(nPos + 1);
			}

			IComponent comp = CompList.GetByID(sCompID);
			if (comp == null)
			{
				if("*".Equals(sCompID))
				{
					IEnumerator compListEnumerator = CompList.GetEnumerator();
					while (compListEnumerator.MoveNext())
					{
						comp = ((DictionaryEntry)compListEnumerator.Current).Value as IComponent;
						if (!String.IsNullOrEmpty(sProperty))
						{
							try
							{
								IComponent param = comp.GetProperty(sProperty) as IComponent;
								if (param != null)
									p_oComps.Add(param);
							}
							catch (Exception)
							{
								// Ignore. Some Components are not having some sub components mapped and it may throw exception.
							} // try catch								
						}
					}
				}
			}
			else
			{
				if (!String.IsNullOrEmpty(sProperty))
				{
					comp = comp.GetProperty(sProperty) as IComponent;
				}

				IComponentCollection collection = comp as IComponentCollection;

				if (collection == null) // the Param Moniker
				{
					if (comp != null)
						p_oComps.Add(comp);
				}
				else // the ParamCollection Moniker
				{
					for (int i = 0; i < collection.Count; i++)
					{
						IComponent col = collection[i];
						p_oComps.Add(col);
					}
				}
			}

			// After a "*" walk, comp holds the last entry, so this logs only when nothing was
			// found or the list was empty.
			if (comp == null)
			{
				ServerApplication.LogEntry("MapDrawer", ResultSeverity.Error, 0, @"Component not found in CompList with ID: " + p_sCompID);
			}

			return result;
		}

		/// <summary>
		/// Adds the component to list.
		/// </summary>
		/// <param name="p_sMoniker">The moniker.</param>
		/// <param name="p_oKey">The key.</param>
		/// <param name="p_oComps">The p_o comps.</param>
		/// <returns></returns>
		private Result AddCompToList(string p_sMoniker, object p_oKey, ref List<IComponent> p_oComps)
		{
			Result result = Result.Success;

			IComponent comp = MapApplication.CreateComponent(p_sMoniker, CurrentUser);

			if (comp != null)
			{
				// The key is only assigned here; the component is loaded later in
				// GetInitComponents.
				comp.PrimaryKey = p_oKey;
				p_oComps.Add(comp);
			}
			else
			{
				result += new Result(0, ResultSeverity.Error, String.Format("Unable to create component with moniker: {0} and key: {1}", p_sMoniker, p_oKey));
			}

			return result;
		}

		public virtual Result OpenMapDrawerWindow(string MapDrawerItemID)
		{
			return new Result(0, ResultSeverity.Warning, "OpenMapDrawerWindow method is deprecated");
		}

		/// <summary>
		/// Opens the child applet that will generate the report.  For Reports Management, the path
		/// will be in the format CompListID:ReportID.  For Report Viewer, the path will just be the 
		/// report's moniker.
		/// </summary>
		/// <param name="reportPath">Path to the report.</param>
		/// <returns></returns>
		public virtual Result OnReport(String reportPath)
		{
			return OnReport(reportPath, null);
		}

		/// <summary>
		/// Opens the child applet that will generate the report.  For Reports Management, the path
		/// will be in the format CompListID:ReportID.  For Report Viewer, the path will just be the 
		/// report's moniker.
		/// </summary>
		/// <param name="reportPath">Path to the report.</param>
		/// <param name="reportParameters">Launch parameters containing information about the search results.</param>
		/// <returns></returns>
		public virtual Result OnReport(string reportPath, IDictionary reportParameters)
		{
			return CallReport(reportPath, reportParameters, false);
		}

		/// <summary>
		/// Launches a report.
		/// </summary>
		/// <param name="reportPath">The report path.</param>
		/// <param name="reportParameters">The report input parameters.</param>
		/// <param name="fromDashboard">if set to <c>true</c> [from dashboard].</param>
		/// <returns></returns>
		public virtual Result CallReport(String reportPath, IDictionary reportParameters, bool fromDashboard)
		{
			ReportType reportType;
			var args = GetReportArguments(fromDashboard, reportPath, out reportType);

			// Launch parameters, when given, are appended after the path arguments as one
			// dictionary.
			if (reportParameters != null)
				args.Add(reportParameters);

			string applet;
			switch (reportType)
			{
				case ReportType.RV_PDF:
				case ReportType.RV_Html:
				case ReportType.RV_Excel:
				case ReportType.RV_Powerpoint:
				case ReportType.RV_RTF:
				case ReportType.RV_TIFF:
				case ReportType.RV_Word:
					applet = "Welririx.Core.ReportViewer.ReportViewerApplet";
					break;

				case ReportType.Odyssey:
				case ReportType.Hummingbird:
				// Any type not listed, including document-management types, goes to the report
				// management applet.
				default:
					applet = "Welririx.Core.ReportManagement.ReportManagementApplet";
					break;
			}

			string childID = null;
			return AddChildApplet(applet, ref childID, null, null, args.ToArray());
		}

        private List<object> GetReportArguments(bool fromDashboard, string reportPath, out ReportType reportType)
		{
			var args = new List<object>();
			ReportConfigElement reportConfig;

			if (fromDashboard)
			{
				reportConfig = ServerApplication.ReportsConfig.Config.GetDashboardReports().GetReport(reportPath);
				args.Add(reportPath);
			}
			else
			{
				// Page reports use "CompListID:ReportID"; a path without a colon throws at
				// path[1]. Dashboard reports pass the path through as given.
				String[] path = reportPath.Split(':');
				string compListIdentifier = path[0];
				string reportIdentifier = path[1];
				reportConfig = ServerApplication.ReportsConfig.Config.GetPage(Context.Moniker.MonikerName, compListIdentifier).GetReport(reportIdentifier);
				args.AddRange(new object[] { Context.Moniker.MonikerName, compListIdentifier, reportIdentifier, this });
			}

			reportType = reportConfig.ReportType;
			return args;
		}

		/// <summary>
		/// Returns to value of the report parameter id in context of the main applet.  When
		/// an applet is used for a report, it may need to access values from the main applet.
		/// This function will return those values using the same convention used by the
		/// control value tags to locate the data.  E.g. Location.LocationNumber
		/// </summary>
		/// <param name="id">The unique identifier of a report parameter field.</param>
		/// <returns></returns>
		public virtual object GetReportParameter(string id)
		{
			object value = GetComponentProperty(id);
			if (value == null)
			{
				// The ID before the first dot names the component list; an ID without a dot throws
				// when the main applet returns null.
				string componentID = id.Substring(0, id.IndexOf('.'));
				VisualApplet app = GetChildAppletFor(componentID);

				if (app != null)
					value = app.GetComponentProperty(id);
			}
			return value;
		}

		public virtual VisualApplet GetChildAppletFor(string componentListId)
		{
			VisualApplet foundApplet = null;
			foreach (VisualApplet applet in GetChildApplets())
			{
				IComponent comp = applet.CompList.GetByID(componentListId);
				if (comp != null)
				{
					foundApplet = applet;
					break;
				}
			}
			return foundApplet;
		}

		public virtual IEnumerable<VisualApplet> GetChildApplets()
		{
			return GetChildApplets((Predicate<VisualDelegate>)null);
		}

		public virtual IEnumerable<VisualApplet> GetChildApplets(Predicate<VisualDelegate> filter)
		{
			if (filter == null)
				filter = d => true;

			IList<VisualApplet> children = new List<VisualApplet>();
			foreach (VisualDelegate d in ChildDelegates)
			{
				if (filter(d))
				{
					// Each child applet is built with null control values and bases. A failure to
					// instantiate one throws through Assert.
					VisualContext context = new VisualContext(VContext.SourceID, VContext.Page, null, d.AppletID, d.Moniker, VContext.Data, null);
					VisualApplet childApplet;
					GetAppletInstance(out childApplet, context).Assert();
					children.Add(childApplet);
				}
			}
			return children;
		}

		protected virtual Result AddReportsButton(CmdSwapView cmd)
		{
			// The page name is the last URL segment. For example, "/app/PermitView.aspx" gives
			// "PermitView.aspx".
			if (cmd.URL != null && cmd.URL.IndexOf(@"/") > -1)
			{
				string pageName = cmd.URL.Substring(cmd.URL.LastIndexOf(@"/") + 1);
				return AddReportIfSpecified(this, pageName);
			}
			else
				return Result.Success;
		}

		protected virtual Result AddReportsButton()
		{
			Result result = Result.Success;
			string pageName = GetPageName();
			if (Page is Page)
			{
				// By this point, the print report button should exist on the NaviBar
				Button printButton = null;
				NavigationBar naviBar = ((Page)Page).FindNaviBar();

				if (naviBar != null)
				{
					printButton = naviBar.Items.Cast<Button>().FirstOrDefault(x => x.PredefinedType == Button.PredefinedButtons.Print);
				}

				if (printButton != null)
				{
					// The print button carries the page name so its server rule knows which page's
					// reports to offer.
					printButton.ServerRuleParameter = pageName;
				}
			}

			result = AddReportIfSpecified(this, pageName);

			return result;
		}

		private Result AddReportIfSpecified(VisualApplet applet, string pageName)
		{
			Result result = Result.Success;

			// Only view pages add the button. Info viewers update an existing one, and all other
			// applets do nothing.
			if (m_InViewPage)
				result = PageUtils.AddReportsButton(applet, pageName, Page, CompList);
			else if (this is InfoViewerApplet)
				result = PageUtils.UpdateReportsButton(this, pageName, Page, CompList);

			return result;
		}
		#endregion
	}
}
