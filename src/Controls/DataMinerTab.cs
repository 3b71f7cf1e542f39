/*
 * Reads tab definitions from a configuration file, loaded once and cached in a static XmlDocument,
 * and turns matching MINERTAB entries into page commands. Root children are expected to be
 * DATAMINER elements selected by type and location. CreateDataMinerTab adds a CmdAddTab for each
 * matching MINERTAB. Each tab is backed either by an applet instance for a moniker or by a URL
 * whose query is built from the parent applet's component properties, and the first accessible tab
 * is made current. CountDataMinerTab walks the same structure and counts the tabs the user may
 * see, and both report problems as Result codes.
 */
using System;
using System.IO;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Logging;
using static Welririx.Core.ServerApplication;
using Welririx.UI.Web;
using Welririx.UI.Web.Storage;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Generate a custom tab from DataMinerTab.config
	/// </summary>
	public class DataMinerTab
	{
		/// <summary>
		/// Cached parsed configuration, shared by all instances and set once after a successful
		/// load.
		/// </summary>
		private static XmlDocument _config = null;
		private static object _sync = new object();

		/// <summary>
		/// Double-checked locking: the inner check stops a thread that waited on the lock from
		/// loading again. _config is assigned only once the copy is complete, so no reader sees a
		/// partly built document. If Load throws, _config stays null and the next call retries.
		/// </summary>
		private static XmlDocument GetDataMinerTabConfig()
		{
			if (_config == null)
			{
				lock (_sync)
				{
                    if (_config == null)
                    {
                        string path_to_file = System.IO.Path.Combine(SysConfig.ApplicationPath,
                                                                       SysConfig.GetConfigurationFileName("DataMinerTab"));
                        XmlDocument doc = new XmlDocument();
                        // A null resolver keeps the loader from fetching external entities or DTDs
                        // the file refers to.
                        doc.XmlResolver = null;
                        doc.Load(path_to_file);
                        XmlDocument config = new XmlDocument();
                        // Re-parsing DocumentElement.OuterXml keeps only the root element and its
                        // content, dropping the declaration and any nodes outside the root.
                        config.LoadXml(doc.DocumentElement.OuterXml);
                        _config = config;
                    }
				}
			}
			return _config;
		}

		public DataMinerTab()
		{
		}

		/// <summary>
		/// Requires a non-null pgParent that is a System.Web.UI.Page, since it is cast to one for
		/// URL encoding; vaParent is checked only after the configuration is available.
		/// </summary>
		public Result CreateDataMinerTab(string strTabCtlID, string strType, string strLocation, 
										 IWelririxPage pgParent, VisualApplet vaParent)
		{
			Result          rc = Result.Success;		// returns error (if any)
			// Stays true until the first tab the user may access has been made current, so later
			// tabs are added without changing the current one.
			bool			bCurrent = true;			// determines whether or not Tab Page should be current
			if (pgParent == null)
			{
				throw new ArgumentNullException("pgParent");
			}
            System.Web.UI.Page thisPage = (System.Web.UI.Page)pgParent;
			XmlDocument doc = GetDataMinerTabConfig();
			if(doc != null)
			{
				if (vaParent == null)
				{
					throw new ArgumentNullException("vaParent");
				}
				foreach (XmlElement miner_element in doc.DocumentElement.SelectNodes("*"))
				{
					// A root child that is not DATAMINER sets error 30800 without leaving the
					// loop. That error also suppresses the 30801 check at the end, unless a later
					// applet lookup resets rc.
					if (miner_element.Name == "DATAMINER")
					{
						string dt_type = miner_element.GetAttribute("type");
						string dt_location = miner_element.GetAttribute("location");
						// Type and location must both match exactly, and every matching DATAMINER
						// is processed, not only the first.
						if (dt_type.Equals(strType) && dt_location.Equals(strLocation))
						{
							foreach (XmlElement element in miner_element.SelectNodes("*"))
							{
								string name = element.GetAttribute("name");
								string moniker=element.GetAttribute("moniker");
								string method = element.GetAttribute("method");
								string strAccessId=element.GetAttribute("accessid");
								string icon = element.GetAttribute("icon");
								string url = element.GetAttribute("url");

								if (element.Name == "MINERTAB")
								{
									// Determine whether or not access to this tab page is available
									int	nAccessId=0;
									// A missing accessid means 0, which skips the rights check
									// below; a non-numeric value makes Convert.ToInt32 throw.
									if (strAccessId != null && strAccessId.Length > 0)
										nAccessId = Convert.ToInt32(strAccessId);

									// Determine URI for the Tab Page data, based upon whether it's an Applet/Moniker
									// or a URL
									Welririx.UI.Web.Controls.CmdAddTab addTab = null;
									// A moniker takes precedence over url; the tab then shows an
									// applet instance, reused if one already exists for this tab.
									if (moniker != null && moniker.Length > 0)
									{
										string apid = null;
										rc = AddDataMinerTabApplet(ref apid, vaParent, strTabCtlID, name, moniker);
										if (rc.IsSuccess)
											addTab = new Welririx.UI.Web.Controls.CmdAddTab(strTabCtlID, name, icon, nAccessId, apid, moniker, method);
									}
									else
									{
										// Each PARAM's value attribute names a property read from
										// vaParent, and the query is built from the results. With
										// name "id", value "Cust" and a property value of "A B",
										// the text becomes "?id=A+B&". Empty or single-space
										// strings, and types other than string and int, give "id="
										// with no value.
										string strParams = "";
										foreach (XmlElement params_element in element.SelectNodes("*"))
										{
											if (params_element.Name == "PARAMS")
											{
												strParams += "?";
												foreach (XmlElement param in params_element.SelectNodes("*"))
												{
													if (param.Name == "PARAM")
													{
														string pname = param.GetAttribute("name");
														string pvalue = param.GetAttribute("value");
														object pchanged = vaParent.GetComponentProperty(pvalue);
														if (pchanged is string && ((string)pchanged).Length > 0 && 
                                                            ((string)pchanged) != " ")
                                                        {
                                                            strParams += pname + "=" + thisPage.Server.UrlEncode((string)pchanged) + "&";
														}
														else if (pchanged is int)
														{
															strParams += pname + "=" + ((int)pchanged).ToString() + "&";
														}
														else
														{
															strParams += pname + "=&";
														}
													}
												}
											}
										}
										addTab = new Welririx.UI.Web.Controls.CmdAddTab(strTabCtlID, name, icon, nAccessId, url+strParams);
									}

									// For URL tabs rc is not changed here. A failed applet lookup
									// breaks out of this DATAMINER's tabs, and the check after
									// that loop stops the outer loop too.
									if (rc.IsSuccess)
									{
										pgParent.AddCommand(addTab);

										if (bCurrent)
										{
											// Tabs the user has no right to are still added, but
											// only the first with access id 0 or a granted right
											// becomes current.
											if (nAccessId==0 || AccessUtils.HasRight(vaParent, nAccessId))
											{
												bCurrent = false;
												Welririx.UI.Web.Controls.CmdSetCurrentTab cmdSetCurrentTab = new Welririx.UI.Web.Controls.CmdSetCurrentTab(strTabCtlID, name);
												pgParent.AddCommand(cmdSetCurrentTab);
											}
										}
									}
									else
										break;
								}
							}
						}
						if (rc.HasFailed)
							break;
					}
					else
					{
						//	No DATAMINER but should be
						rc = new Result(30800, ResultSeverity.Error, "MINER element expected in DataMinerTabConfig.xml");
					}
				} // foreach in doc.DocumentElement.ChildNodes

				// bCurrent is still true when no tab became current, including when tabs matched
				// but the user had no right to any of them.
				if (rc.IsSuccess && bCurrent)
					rc = new Result(30801, ResultSeverity.Error, "No tab pages found for " + strLocation + " of type " + strType);
			}
			else
			{
				rc = new Result(30802, ResultSeverity.Error, "Path to DataMinerTabConfig.xml not known");
			}
			return rc;
		}


		/// <summary>
		/// Looks for a contained delegate whose UniqueName equals ViewId + moniker + "." + tab
		/// control id + "." + tab name, e.g. "V1Orders.tabs.Main" for view "V1", moniker "Orders",
		/// control "tabs" and tab "Main", and returns its applet id. Otherwise it creates a new
		/// applet instance and registers it as a ContainedVisualDelegate on vaParent so later calls
		/// can find it. apid stays null when creation fails.
		/// </summary>
		private Result AddDataMinerTabApplet(ref string apid, VisualApplet vaParent, string strTabCtlID, string strTabname, string strMoniker)
		{
			Result rc = Result.Success;

            string apKey = LocalStorage.Storage.ViewId + strMoniker + "." + strTabCtlID + "." + strTabname;

            apid = null;
			foreach (VisualDelegate vd in vaParent.ChildDelegates)
			{
				if (vd is ContainedVisualDelegate)
				{
					ContainedVisualDelegate cvd = vd as ContainedVisualDelegate;
					if (apKey.CompareTo(cvd.UniqueName)==0)
					{
						apid = cvd.AppletID;
						return rc;
					}
				}
			}

			VisualApplet vaResult = null;
			rc = VisualApplet.GetAppletInstance(out vaResult, new VisualContext(null, vaParent.VContext.Page, null, null, strMoniker, null));

			if (rc.IsSuccess)
			{
				apid = vaResult.VContext.InstanceId;
				vaParent.ChildDelegates.Add(new ContainedVisualDelegate(apid, strMoniker, null, null, LocalStorage.Storage.ViewId, strTabCtlID + "." + strTabname));
			}

			return rc;
		}

		/// <summary>
		/// Uses the same DATAMINER matching as CreateDataMinerTab but adds nothing to a page.
		/// nTabCount is reset to 0 first, then counts tabs without accessid plus tabs whose access
		/// id is 0 or granted. A non-DATAMINER root child yields 30800 while the count still
		/// accumulates.
		/// </summary>
		public Result CountDataMinerTab(string strType, string strLocation, VisualApplet vaParent, ref int nTabCount)
		{
			Result		 rc = Result.Success;
			nTabCount = 0;
			XmlDocument doc = GetDataMinerTabConfig();
			if(doc != null)
			{
				foreach (XmlElement miner_element in doc.DocumentElement.SelectNodes("*"))
				{
					if (miner_element.Name == "DATAMINER")
					{
						string dt_type = miner_element.GetAttribute("type");
						string dt_location = miner_element.GetAttribute("location");
						if (dt_type.Equals(strType) && dt_location.Equals(strLocation))
						{
							foreach (XmlElement element in miner_element.SelectNodes("*"))
							{
								string strAccessId=element.GetAttribute("accessid");
								if (element.Name == "MINERTAB")
								{
									// Determine whether or not access to this tab page is available
									int	nAccessId=0;
									if (strAccessId != null && strAccessId.Length > 0)
									{
										nAccessId = Convert.ToInt32(strAccessId);
										if (nAccessId==0 || AccessUtils.HasRight(vaParent, nAccessId))
											nTabCount++;
									}
									else
										nTabCount++;
								}
							}
						}
					}
					else
					{
						//	No DATAMINER but should be
						rc = new Result(30800, ResultSeverity.Error, "MINER element expected in DataMinerTabConfig.xml");
					}
				} // foreach in doc.DocumentElement.ChildNodes
			}
			else
			{
				rc = new Result(30802, ResultSeverity.Error, "Path to DataMinerTabConfig.xml not known");
			}
			return rc;
		}

	}
}
