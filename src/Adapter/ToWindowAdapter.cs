/*
 * Copies values from business components into the web controls of an applet and of the applets
 * linked to it, by walking the applet's XML layout through the AppletAdapter base.
 * CopyComponentValuesToControls builds an adapter and runs ProcessXml, which shares counters and a
 * caller list with other requests through LocalStorage.Storage. The applet that raised the event
 * decrements EventAppletCalls and, at zero, runs the full base processing. Any other applet is
 * only queued in ToWindowCallers. GatherAssociatedApplets then collects the current applet, the
 * queued callers and their EnhancedVisualDelegate children, and the Process overrides below handle
 * one XML element each before advancing the reader.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;


namespace Welririx.UI.Web.Adapter {
	public sealed class ToWindowAdapter : AppletAdapter {
		
		/// <summary>
		/// Private, so instances are made only by CopyComponentValuesToControls; the base receives
		/// the applet, the raw XML and false.
		/// </summary>
		private ToWindowAdapter(VisualApplet applet, string xmlData)
			: base(applet, xmlData, false) {

		}

		protected override Result ProcessXml() {
			Result _result = Result.Success;
			// Only the event applet can trigger the base processing; every other applet can at
			// most be queued.
			if (Welririx.UI.Web.Storage.LocalStorage.Storage.EventApplet == CurrentApplet.Context.InstanceId) {
				Welririx.UI.Web.Storage.LocalStorage.Storage.EventAppletCalls--;
				// For example, with EventAppletCalls at 2 the first call from the event applet
				// leaves 1 and does nothing, and the second reaches 0 and processes.
				if (Welririx.UI.Web.Storage.LocalStorage.Storage.EventAppletCalls == 0 
					&& CurrentApplet.ShouldExecuteToWindow()) {
					_result = base.ProcessXml();
					// Cleared after processing, so the next pass gathers only callers queued after
					// this one.
					Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers = null;
				}
			} else {
				// A negative EventAppletCalls stops queueing, as does ShouldExecuteToWindow
				// returning false.
				if (CurrentApplet.ShouldExecuteToWindow() 
					&& Welririx.UI.Web.Storage.LocalStorage.Storage.EventAppletCalls >= 0) {
					if (Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers == null) {
						Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers = new System.Collections.Specialized.StringCollection();
					}
					Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers.Add(CurrentApplet.Context.InstanceId);
				}
			}
			return _result;
		}

		/// <summary>
		/// Fills AppletItems with applets whose controls receive values and AgencyAppletItems with
		/// their enhanced delegate applets, and gives each applet the shared ControlValues from
		/// storage.
		/// </summary>
		protected override Result GatherAssociatedApplets() {			
			Result _result = Result.Success;

			// Add the current applet first
			if (!AppletWasGathered(CurrentApplet.Context.InstanceId)) {
				// Every gathered applet uses the same ControlValues from storage, so values
				// written through any of them land in one collection.
				CurrentApplet.VContext.ControlValues = Welririx.UI.Web.Storage.LocalStorage.Storage.ControlValues;
				AppletItems.Add(CurrentApplet.Context.InstanceId, CurrentApplet);
			}

			if (Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers != null) {
				foreach (string _appletInstanceId in Welririx.UI.Web.Storage.LocalStorage.Storage.ToWindowCallers) {
					if (!AppletWasGathered(_appletInstanceId)) {
						VisualApplet _applet = null;
						// Queued callers are looked up by instance id alone, with a null moniker.
						_result = GetApplet(_appletInstanceId, null, out _applet);
						if (_result.IsSuccess) {
							_applet.VContext.ControlValues = Welririx.UI.Web.Storage.LocalStorage.Storage.ControlValues;
							AppletItems.Add(_appletInstanceId, _applet);
						}
					}
					// The first lookup that fails ends the loop and leaves _result failed, so the
					// delegate pass below is skipped.
					if (_result.HasFailed) {
						break;
					}
				}
			}

			if (_result.IsSuccess) {
				foreach (KeyValuePair<string, VisualApplet> kpv in AppletItems) {
					VisualApplet _parentApplet = kpv.Value;
					 
					// Only EnhancedVisualDelegate children are gathered; other delegates are
					// ignored.
					foreach (VisualDelegate _delegate in _parentApplet.ChildDelegates) {
						if (_delegate is EnhancedVisualDelegate) {
							VisualApplet _delegateApplet = null;
							if (!AppletWasGathered(_delegate.AppletID)) {
								_result = GetApplet(_delegate.AppletID, _delegate.Moniker, out _delegateApplet);
								if (_result.IsSuccess) {
									_delegateApplet.VContext.ControlValues = Welririx.UI.Web.Storage.LocalStorage.Storage.ControlValues;
								}
								if (_result.HasFailed) {
									break;
								}
							} else {
								_delegateApplet = AppletItems[_delegate.AppletID];
							}

							// Guards against adding the same delegate applet twice when several
							// parents share it.
							if (!AgencyAppletItems.ContainsKey(_delegate.AppletID)) {
								AgencyAppletItems.Add(_delegate.AppletID, _delegateApplet);
							}
						}
					}
				}

                // This only tells us if there are ANY delegate applets. Doing it this way means that
                //  this check has to run in addition to the check in ShouldExecuteToWindow(). If ShouldExecuteToWindow
                //  returns false, this never gets run.
				if (AgencyAppletItems.Count > 0) {
					HasAgencyApplets = true;
				}
			}

			return _result;
		}
		
		/// <summary>
		/// Records the component id and its applet instance id; ProcessItem, ProcessGrid and
		/// ProcessSearchRange do nothing while Comp is null.
		/// </summary>
		protected override Result ProcessComp(XmlTextReader xmlReader) {
			Result _result = Result.Success;
			Comp = xmlReader.GetAttribute("id");
			CompAppletInstance = xmlReader.GetAttribute("apid");
			xmlReader.Read();
			return _result;
		}

		protected override Result ProcessTabPane(XmlTextReader xmlReader) {
			xmlReader.Read();
			return Result.Success;
		}

		/// <summary>
		/// Writes one component value to its control, or shows attachments when the item has
		/// isAttachments.
		/// </summary>
		protected override Result ProcessItem(XmlTextReader xmlReader) {
			Result _result = Result.Success;
			string _controlId = xmlReader.GetAttribute("name");

			if (Comp != null && _controlId != null) {				
				if (_controlId.Length >= 0) {
					if (xmlReader.GetAttribute("isAttachments") != null) {
						string _bind = xmlReader.GetAttribute("bind");
						if (_bind != null && _bind.Length > 0) {
							// Drops everything up to the first dot, so a bind of "Comp.Files"
							// reads "Files" from the component.
							int _bindPos = _bind.IndexOf(".");
							if (_bindPos != -1) {
								_bind = _bind.Substring(_bindPos + 1);
							}
							object _attachmentLinkCollection = GetValueFromComponent(_bind);
							string _type = xmlReader.GetAttribute("imagetype");
							if (!string.IsNullOrEmpty(_type)) {
								_result = CurrentApplet.DisplayAttachments(
									_controlId, _type,
									_attachmentLinkCollection as Core.Attachments.IAttachmentLinkCollection,
									_attachmentLinkCollection);
							}
						}
					} else if (_controlId.IndexOf('!') == -1) {
						// Names containing '!' skip this branch, so they neither get a value nor a
						// drop-down binding.
						string _dest = xmlReader.GetAttribute("dest");
						if (_dest != null && _dest.Length > 0) {
							object _value = GetValueFromComponent(_dest);
							if (_value != null) {
								string _reqStr = xmlReader.GetAttribute("val");
								// The posted "val" is converted to the component value's own type
								// so the two can be compared with Equals.
								Object _valObject = Converter.StringToObject(_reqStr, _value.GetType().FullName);
								// A control is sent a new value only when the component differs
								// from what the client posted.
								if (!_value.Equals(_valObject)) {
									if (_value is DateTime && (DateTime)_value == NullDefault.DateTimeDefault) {
										//Write it to the client as an empty string
										_result = CurrentApplet.SetControlValue(_controlId, "");
									} else {
										_result = CurrentApplet.SetControlValue(_controlId, _value);
									}
								}
							}
						}

						// Bind drop-down list values
						_result += CurrentApplet.BindDropDown(xmlReader, _controlId);
					}
				} else {
					_result = new Result(
						ResultEvent.INVALID_ATTRIBUTE_XML,
						ResultSeverity.PRODUCTION_WARNING,
						"Item tag does not have a name " + xmlReader.LineNumber);
				}
			}
			xmlReader.Read();
			return _result;
		}

		/// <summary>
		/// Download-only items are handled exactly like ordinary items, and their result is
		/// discarded.
		/// </summary>
		protected override void ProcessDownloadOnlyItem(XmlTextReader xmlReader) {
			ProcessItem(xmlReader);
		}

		protected override Result ProcessGrid(XmlTextReader xmlReader) {
			Result _result = Result.Success;
			string _controlId = xmlReader.GetAttribute("name");
			if (Comp != null && _controlId != null) {
				// The grid's state must already exist as the control value; a missing state yields
				// a warning result.
				GridState _gridState = (GridState) CurrentApplet.GetControlValue(_controlId);
				if (_gridState != null) {
					// Only override the data source when it is null in the grid => only apply it once
					if (_gridState.DataSource == null) {
						// Get the bind value from the component
						object _data = GetBindValueFromComponent(_gridState.Bind);

						// Set the data source of the grid
						_gridState.DataSource = _data;
					}
				} else {
					_result = new Result(
						ResultEvent.INVALID_ATTRIBUTE_XML,
						ResultSeverity.PRODUCTION_WARNING,
						"Grid state does not exist at " + _controlId + ":" + xmlReader.LineNumber);
				}
			}
			xmlReader.Read();
			return _result;
		}

		/// <summary>
		/// Sends each edit box of a search range the string form of its bound component value.
		/// </summary>
		protected override Result ProcessSearchRange(XmlTextReader xmlReader) {
			Result _result = Result.Success;
			string _controlId = xmlReader.GetAttribute("name");

			if (Comp != null && _controlId != null) {
				SearchRange _searchRangeState = (SearchRange) CurrentApplet.GetControlValue(_controlId);
				if (_searchRangeState != null) {
					foreach (EditBox _editBox in _searchRangeState.Items) {
						object _dest = GetValueFromComponent(_editBox.Bind);
						if (_dest != null) {
							// TrimEnd with an empty array trims trailing white space; _result
							// keeps only the last AddCommand result.
							_result = CurrentApplet.VContext.Page.AddCommand(new CmdSetControlValue(_editBox.ID, AppletUtils.ObjectToString(_dest, CurrentApplet.VContext.Page).TrimEnd(new char[] { })));
						}
					}
				}
			}
			xmlReader.Read();
			return _result;
		}

		// Public method needed for MUS binding
		public static Result CopyComponentValuesToControls(VisualApplet applet, string xmlData) {
			Result _result = Result.Success;
			ToWindowAdapter _adapter = new ToWindowAdapter(applet, xmlData);
			_result = _adapter.ProcessXml();
			return _result;
		}
	}
}
