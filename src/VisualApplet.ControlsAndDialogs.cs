namespace Welririx.UI.Web
{
	using System;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.SessionState;

	using Welririx.Core;
	using Welririx.Core.Attachments;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Core.Prefs;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using System.Xml;
	using System.Collections.Generic;

	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
		#region Protected Control Manipulation Methods
		/// <summary>
		/// Get the value of a control
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <returns>The Value attribute of the control</returns>
		protected object GetControlValueContaining(string id)
		{
			object result = null;
			// Keys are matched either exactly or by ending in "_" plus the id, so a control inside
			// a naming container, such as "grid1_Amount", is found by "Amount". The first match in
			// enumeration order wins, so two keys ending in the same suffix make the result depend
			// on dictionary order.
			string target = "_" + id;
			IDictionaryEnumerator enumerator = this.ControlValues.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string key = enumerator.Key.ToString();
				if (key == id || key.EndsWith(target))
				{
					return enumerator.Value;
				}
			}

			// Outside the view page only the ControlValues cache is consulted, so a miss there is
			// logged and null is returned.
			if (this.m_InViewPage)
			{
				Control ctl = this.GetByID(id);
				if (ctl != null)
				{
					// A control that is found but does not implement IValueControl gives null,
					// with a warning logged.
					if (ctl as IValueControl != null)
					{
						result = ((IValueControl)ctl).Value;
					}
					else
					{
						ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30103, "ID " + id + " is not a value control (" + ctl.GetType().FullName + ")");
					}
				}
				else
				{
					ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30100, "ID " + id + " is not in Controls for reading");
				}
			}
			else
			{
				ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30100, "ID " + id + " is not in control list for reading");
			}
			return result;
		}

		/// <summary>
		/// Gets the value in  typed format.
		/// </summary>
		public T GetControlValContaining<T>(string id)
		{
			return GetControlValueContaining<T>(id);
		}

		/// <summary>Gets the value.</summary>
		/// <param name="id">The id.</param>
		public object GetControlValContaining(string id)
		{
			return this.GetControlValueContaining(id);
		}

		/// <summary>
		/// Displays the attachments.
		/// </summary>
		/// <param name="ctlName">Name of the control.</param>
		/// <param name="imageType">Type of the image.</param>
		/// <param name="attachments">The attachments.</param>
		/// <param name="BoundObject">The bound object.</param>
		internal Result DisplayAttachments(string ctlName, string imageType, Welririx.Core.Attachments.IAttachmentLinkCollection attachments, object BoundObject)
		{
			Result res = Result.Success;
			AttachmentService aService = new AttachmentService();
			res = aService.DisplayAttachments(this.VContext.InstanceId, ctlName, imageType, attachments, BoundObject, this.Page);
			return res;
		}

		/// <summary>
		/// Set the value of a control
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="val">Value to set</param>
		public Result SetControlValue(string id, object val)
		{
			Result r;
			// A cached value is updated and also sent to the client, because the control is not
			// rendered in this request and only the client command changes what the user sees.
			if (ControlValues.ContainsKey(id))
			{
				ControlValues[id] = val;
				r = Page.AddCommand(new CmdSetControlValue(id, AppletUtils.ObjectToString(val, VContext.Page).TrimEnd()));
			}
			else
			{
				Control ctl = GetByID(id);
				if (ctl != null)
				{
					if (ctl is Welririx.UI.Web.Controls.EditBox)
					{
						// A DateTime is first turned into text through AppletUtils so that the
						// edit box shows the application's date format rather than the default
						// ToString form.
						if (val is DateTime)
						{
							val = AppletUtils.ObjectToString(val);
						}
						((Welririx.UI.Web.Controls.EditBox)ctl).Text = Convert.ToString(val).TrimEnd();
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.CheckBox)
					{
						((Welririx.UI.Web.Controls.CheckBox)ctl).Checked = (bool)val;
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.DropDownBox)
					{
						r = Result.Success;
						// An extended value selects the entry by its display text; any other value
						// must be a string and selects by key.
						if (val is Welririx.UI.Web.Controls.DropDownExtendedValue)
						{
							((Welririx.UI.Web.Controls.DropDownBox)ctl).SelectedText = ((Welririx.UI.Web.Controls.DropDownExtendedValue)val).DisplayValue;
						}
						else
						{
							((Welririx.UI.Web.Controls.DropDownBox)ctl).SelectedValue = (string)val;
						}
					}
					else if (ctl is Welririx.UI.Web.Controls.SubProcessBox)
					{
						((Welririx.UI.Web.Controls.SubProcessBox)ctl).Inner = ((string)val).TrimEnd();
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.Label)
					{
						((Welririx.UI.Web.Controls.Label)ctl).Text = ((string)val).TrimEnd();
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.HTMLComments)
					{
						((Welririx.UI.Web.Controls.HTMLComments)ctl).Text = (string)val;
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.CodingArea)
					{
						((Welririx.UI.Web.Controls.CodingArea)ctl).Text = (string)val;
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.RadioButtonArray)
					{
						((Welririx.UI.Web.Controls.RadioButtonArray)ctl).Value = (string)val;
						r = Result.Success;
					}
					else if (ctl is Welririx.UI.Web.Controls.Tree)
					{
						// Tree values are always sent as a client command even when the control is
						// present on the server.
						r = Page.AddCommand(new CmdSetControlValue(id, AppletUtils.ObjectToString(val, VContext.Page).TrimEnd()));
					}
					else if (ctl as IValueControl != null)
					{
						//since we know it's a value control and it doesn't match the above, we want to do exactly what ends up in 'default'
						IValueControl ivc = (ctl as IValueControl);
						ivc.Value = val;
						r = Result.Success;
					}
					else
					{
						r = new Result(30103, ResultSeverity.Error, "ID " + id + " is not a recognized control");
					}
				}
				else
				{
					// When the id is neither cached nor found on the server, the value is sent to
					// the client as text, on the assumption that the control exists only in the
					// browser.
					r = Page.AddCommand(new CmdSetControlValue(id, AppletUtils.ObjectToString(val, VContext.Page).TrimEnd()));
				}
			}
			return r;
		}

		/// <summary>
		/// Set the value of a control
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="newVal">Value to set</param>
		public Result SetControlValueContaining(string id, object newVal)
		{
			Result r = Result.NoDataFound;
			object target = null;
			// The server-side control takes priority; the cached values are searched only when the
			// control is missing and this is not the view page.
			Control ctl = GetByID(id);
			if (ctl != null)
			{
				if (ctl as IValueControl != null)
				{
					((IValueControl)ctl).Value = newVal;
					r = Result.Success;
				}
				else
				{
					r = new Result(this, 30103, ResultSeverity.Warning, "ID " + id + " is not a value control (" + ctl.GetType().FullName + ")");
				}
			}
			else if (!m_InViewPage)
			{
				string idSuffix = "_" + id;
				IDictionaryEnumerator enumerator = this.ControlValues.GetEnumerator();
				while (enumerator.MoveNext())
				{
					string key = enumerator.Key.ToString();
					if (key == id || key.EndsWith(idSuffix))
					{
						target = enumerator.Key;
						// Once a matching key is found, only that first entry is updated, even if
						// other keys end with the same suffix.
						if (target == null) { break; }
						this.ControlValues[target] = newVal;
						r = this.Page.AddCommand(new CmdSetControlValue((string)target, AppletUtils.ObjectToString(newVal, this.VContext.Page).TrimEnd()));
						//break on the first found
						break;
					}
				}
			}

			// The not-found warning is returned only when neither a server control nor a cached
			// key matched.
			if ((target == null) && ctl == null)
			{
				r = new Result(this, 30100, ResultSeverity.Warning, "ID " + id + " is not an object for reading");
			}

			return r;
		}

		/// <summary>
		/// Set a control attribute dynamically
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="prop">Attribute</param>
		/// <param name="val">New value</param>
		protected Result SetControlAttributeContaining(string id, string prop, object val)
		{
			Result r = Result.NoDataFound;
			string targetid = id;
			// On the view page the id is passed through unchanged, since the control should be in
			// the server tree; elsewhere the suffix match turns a short id into the full cached
			// key.
			if (!this.m_InViewPage)
			{
				string idSuffix = "_" + id;
				IDictionaryEnumerator enumerator = this.ControlValues.GetEnumerator();
				while (enumerator.MoveNext())
				{
					string key = enumerator.Key.ToString();
					if (key == id || key.EndsWith(idSuffix))
					{
						targetid = enumerator.Key.ToString();
						break;
					}
				}
			}

			r = SetControlAttribute(targetid, prop, val);
			return r;
		}

		/// <summary>
		/// Set a control attribute dynamically
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="prop">Attribute</param>
		/// <param name="val">New value</param>
		protected Result SetControlAttribute(string id, string prop, object val)
		{
			return SetControlAttribute(id, prop, prop, val);
		}

		/// <summary>
		/// Set a control attribute dynamically
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="srvprop">Welririx.UI.Web Attribute</param>
		/// <param name="clientprop">Client Attribute</param>
		/// <param name="val">New value</param>
		protected Result SetControlAttribute(string id, string srvprop, string clientprop, object val)
		{
			// The server property name and the client attribute name may differ, for example
			// "Enabled" on the server and "enabled" in the browser.
			Result r;
			Control ctl = GetByID(id);
			if (ctl != null)
			{
				r = MethodSet.SetObjectProperty(ctl, srvprop, val);
			}
			else
			{
				// A control that is not in the server tree is changed on the client instead, by a
				// command sent with the response.
				r = Page.AddCommand(new CmdSetControlAttribute(id, clientprop, val));
			}
			return r;
		}

		/// <summary>
		/// Set a style attribute to a control
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="prop">Attribute</param>
		/// <param name="val">New value</param>
		protected Result SetControlStyle(string id, string prop, object val)
		{
			Result r;
			// On the view page the style is written to the server control before rendering;
			// otherwise a script call updates the control already in the browser.
			if (m_InViewPage)
			{
				Control ctl = GetByID(id);
				if (ctl != null)
				{
					if (ctl is HtmlControl)
					{
						((HtmlControl)ctl).Style[prop.ToUpper()] = val.ToString();
						r = Result.Success;
					}
					else if (ctl is WebControl)
					{
						((WebControl)ctl).Style[prop.ToUpper()] = val.ToString();
						r = Result.Success;
					}
					else
					{
						r = new Result(30141, ResultSeverity.Error, "Control " + id + " does not have a style to modify");
					}
				}
				else
				{
					r = new Result(30100, ResultSeverity.Error, "ID " + id + " is not in Controls to set style " + prop);
				}
			}
			else
			{
				// Each argument is JavaScript-encoded because it is placed inside a double-quoted
				// script string; a quote in a value would otherwise end the string early.
				r = Page.AddCommand(new CmdRenderScript(string.Format("setControlStyle(\"{0}\",\"{1}\",\"{2}\");", System.Web.HttpUtility.JavaScriptStringEncode(id), System.Web.HttpUtility.JavaScriptStringEncode(prop), System.Web.HttpUtility.JavaScriptStringEncode(val.ToString()))));
			}

			return r;
		}

		/// <summary>
		/// Enabled or disables a control in page
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="enable">True to enable the control</param>
		protected Result EnableControl(string id, bool enable)
		{
			return SetControlAttribute(id, "Enabled", "enabled", enable);
		}

		/// <summary>
		/// Disables all controls of a container
		/// </summary>
		/// <param name="cont">The parent control</param>
		public void DisableAllControls(Control cont)
		{
			//Disable all child controls first (depth-first)
			if (cont.HasControls())
			{
				// Children are handled before the parent, so the whole subtree is processed even
				// when the parent itself is not one of the types that get disabled.
				foreach (Control child in cont.Controls)
				{
					this.DisableAllControls(child);
				}
			}
			//if this a disable-able control then disable it.
			if (cont as IWelririxControl != null && (cont is EditBox || cont is Welririx.UI.Web.Controls.CheckBox || cont is RadioButtonArray || cont is DropDownBox || cont is HTMLComments))
			{
				((IWelririxControl)cont).Enabled = false;
			}
		}

		/// <summary>
		/// Hides/Show a control in page
		/// </summary>
		/// <param name="id">Id of the control</param>
		/// <param name="show">True to show the control</param>
		protected Result ShowControl(string id, bool show)
		{
			Result r = Result.NoDataFound;
			Control ctl = GetByID(id);
			if (ctl != null)
			{
				// The exact type name is compared, so subclasses of these controls fall through to
				// the visibility style path.
				switch (ctl.GetType().FullName)
				{
					case "Welririx.UI.Web.Controls.EditBox":
						((Welririx.UI.Web.Controls.EditBox)ctl).Visible = show;
						r = Result.Success;
						break;
					case "Welririx.UI.Web.Controls.DropDownBox":
						((Welririx.UI.Web.Controls.DropDownBox)ctl).Visible = show;
						r = Result.Success;
						break;
					case "Welririx.UI.Web.Controls.TextTemplate":
						((Welririx.UI.Web.Controls.TextTemplate)ctl).Visible = show;
						break;
					// Hiding through the "visibility" style keeps the control's space in the
					// layout, unlike the Visible property used above, which leaves it out of the
					// output.
					default: r = SetControlStyle(id, "visibility", (show ? "visible" : "hidden")); break;
				}
			}
			else
			{
				r = SetControlStyle(id, "visibility", (show ? "visible" : "hidden"));
			}
			return r;
		}
		#endregion

		#region Page Control Validation
		protected bool ValidatePageControls()
		{
			var xmlValidationString = VContext.Data;
			bool incomingValidation = true;

			// With no posted data, neither this applet nor any child is validated, and the result
			// is true.
			if (xmlValidationString != null && xmlValidationString.Length > 0)
			{
				System.Xml.XmlTextReader xTR = Welririx.Core.XmlUtils.ReadXml(xmlValidationString);
				string comp = null;

				string name;
				string val = null;
				string bind;
				bool controlIsValid;

				while (!xTR.EOF)
				{
					// The reader is flat, so the current component is kept in "comp" from a COMP
					// start element until its closing element clears it; ITEM elements outside an
					// accepted COMP are skipped.
					if (xTR.IsStartElement())
						switch (xTR.Name.ToUpper())
						{
							case "COMP":
								// A component whose "apid" this applet should not bind leaves
								// "comp" null, so its items are ignored rather than validated
								// against the wrong component.
								if (this.ShouldBindComponent(xTR.GetAttribute("apid")))
									comp = xTR.GetAttribute("id");
								else
									comp = null;
								break;
							case "ITEM":
								if ((comp != null) && (comp.Length > 0))
								{
									name = xTR.GetAttribute("name");
									bind = xTR.GetAttribute("dest");
									val = xTR.GetAttribute("val");

									// Only the part of "dest" before its last dot is kept as the
									// bound property name, so "Owner.Code" becomes "Owner"; a
									// value with no dot is used whole.
									if ((bind != null) && (bind.IndexOf(".") >= 0))
										bind = bind.Substring(0, bind.LastIndexOf("."));

									// An item is validated only when its name, value and bind are
									// all non-empty, so an empty field value is never reported as
									// invalid here.
									if ((name != null) && (name.Length > 0) && (val != null) && (val.Length > 0) && (bind != null) && (bind.Length > 0))
									{
										controlIsValid = this.ValidateSingleControl(comp, name, bind, val);

										if (controlIsValid == false)
											incomingValidation = false;
									}
								}
								break;
						}
					else
						if (xTR.Name.ToUpper() == "COMP")
						comp = null;

					xTR.Read();
				}
				List<string> binds = new System.Collections.Generic.List<string>();
				foreach (VisualDelegate vd in ChildDelegates)
				{
					Result res = Result.Success;
					// Children are validated once per distinct Bind, so two delegates that share a
					// Bind cause only one child applet to be built and checked.
					if ((vd as EnhancedVisualDelegate != null) && !binds.Contains(vd.Bind))
					{
						VisualApplet child;
						VisualContext vc = new VisualContext(VContext.SourceID, this.VContext.Page, null, vd.AppletID, vd.Moniker,VContext.Data,null);
						res = GetAppletInstance(out child, vc, false);
						if (res.IsSuccess)
						{
							// Once a result is false it stays false, but later children are still
							// validated so that each of them can post its own validation messages.
							if (incomingValidation)
							{
								incomingValidation &= child.ValidatePageControls();
							}
							else
							{
								child.ValidatePageControls();
							}
						}
						else
						{
							OpenErrorBox(res);
							// A child applet that cannot be created stops the loop after the error
							// box is shown; any remaining children are not validated, and the
							// result so far is returned.
							break;
						}
						binds.Add(vd.Bind);
					}
				}
			}

			return incomingValidation;
		}

		private bool ValidateSingleControl(string comp, string id, string bind, string val)
		{
			Result res = Result.Success;
			bool controlIsValid;
			string errMsg = null;

			object obj = this.GetComponentProperty(comp, bind);

			controlIsValid = true;

			if (obj is IComponent)
			{
				IComponent boundComponent = (obj as IComponent);
				Result checkResult = boundComponent.CheckInDatabase();
				// Code 2005 from CheckInDatabase is treated as "value not found", so it takes
				// priority over the effective-date check below.
				if (checkResult.Code == 2005)
				{
					controlIsValid = false;
					errMsg = string.Format("Invalid value for {0}.", boundComponent.PrettyName);
					if (ServerApplication.Strings != null)
					{
						res = ServerApplication.Strings.LoadLocalString(ref errMsg, null as VisualApplet, "InvalidValue", boundComponent.PrettyName, val);
					}
				}
				else
				{
					IComponent ownerComponent = CompList.GetByID(comp);

					if (ownerComponent != null)
					{
						SchemaTable table = ownerComponent.GetTheSchemaTable();
						SchemaColumn column = table.Columns.GetByCommonId(bind);
						if (column != null)
						{
							// An expired value is rejected only when the owner's column has been
							// changed in this request; an unchanged, already saved expired value
							// still passes.
							if (ownerComponent.IsDirty(column.Name) && !boundComponent.IsEffective)
							{
								controlIsValid = false;
								errMsg = string.Format("Value is not currently effective for {0}.", boundComponent.PrettyName);
								if (ServerApplication.Strings != null)
								{
									res = ServerApplication.Strings.LoadLocalString(ref errMsg, null as VisualApplet, "ExpiredValue", boundComponent.PrettyName, val);
								}
							}
						}
					}
				}
			}


			if (!controlIsValid)
			{
				// If the localized text could not be loaded, an error box replaces the inline
				// message, so the user sees the loading failure instead of the default English
				// text.
				if (res.IsSuccess)
				{
					this.SetValidationMessage(id, errMsg);
				}
				else
				{
					this.OpenErrorBox(res);
				}
			}

			return controlIsValid;
		}

		protected Result SetValidationMessage(string ctrlId, string msg)
		{
			return this.VContext.Page.AddCommand(new CmdSetValidationMsg(ctrlId, msg));
		}
		#endregion

		#region Protected Control Creation Methods
		/// <summary>
		/// Open a window to show another applet
		/// </summary>
		/// <param name="url">Url of the applet</param>
		protected Result OpenWindow(string url)
		{
			return OpenWindow(url, WindowOptions.None);
		}

		/// <summary>
		/// Open a window to show another applet
		/// </summary>
		/// <param name="url">Url of the applet</param>
		/// <param name="windowOptions">Options for the window</param>
		protected Result OpenWindow(string url, WindowOptions windowOptions)
		{
			return OpenWindow(url, 0, 0, windowOptions);
		}

		/// <summary>
		/// Open a window to show another applet
		/// </summary>
		/// <param name="url">Url of the applet</param>
		/// <param name="width">Width of the window</param>
		/// <param name="height">Height of the window</param>
		protected Result OpenWindow(string url, int width, int height)
		{
			return OpenWindow(url, width, height, WindowOptions.None);
		}

		/// <summary>
		/// Open a window to show another applet
		/// </summary>
		/// <param name="url">Url of the applet</param>
		/// <param name="width">Width of the window</param>
		/// <param name="height">Height of the window</param>
		/// <param name="windowOptions">Options for the window</param>
		protected Result OpenWindow(string url, int width, int height, WindowOptions windowOptions)
		{
			// Each open increases the reference count; from the second open on, a fresh view id is
			// computed instead of reusing the context's ViewID.
			this.ReferenceCount = (this.ReferenceCount + 1);
			base.ViewMethod = Applet.AppletViewMethod.Open;
			ServerApplication.LogEntry("VisualApplet.OpenWindow", ResultSeverity.Debug, 1, url);
			Command openWindowCmd = null;
			UserPreferences pref = this.CurrentUser.Preferences;

			// The user's preference chooses between navigating the current view and opening a
			// separate browser window.
			if (!pref.OpenNewWindows)
			{
				openWindowCmd = new CmdNavigateView(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, (!string.IsNullOrWhiteSpace(VContext.ViewID) && ReferenceCount < 2) ? VContext.ViewID : GetViewId(VContext.Page), new OpenWindowOverrides()
				{
					aschild = this.VContext.OpenAsChildApplet,
					src = this.VContext.SourceID,
					height = height,
					width = width,
					options = CmdOpenWindow.WindowOptionsToJSON(windowOptions)
				});
			}
			else
			{
				openWindowCmd = new CmdOpenWindow(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, width, height, windowOptions);
				var castedOpenWindowCmd = (CmdOpenWindow)openWindowCmd;
				castedOpenWindowCmd.OpenAsChild = this.VContext.OpenAsChildApplet;
				castedOpenWindowCmd.SourceID = this.VContext.SourceID;
			}

			// The URL is stored before the command is queued so that later requests can tell which
			// view is current.
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return this.Page.AddCommand(openWindowCmd);
		}

		/// <summary>
		/// Shows a window to the client in a popup window
		/// </summary>
		/// <param name="url">Url of the applet</param>
		protected Result OpenModalWindow(string url)
		{
			// These modal overloads follow the same steps as OpenWindow: count the reference, mark
			// the view as opened, store the URL and queue the command.
			this.ReferenceCount = this.ReferenceCount + 1;
			base.ViewMethod = Applet.AppletViewMethod.Open;
			var c = new CmdOpenModalWindow(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, null);
			c.Source = this.VContext.SourceID;
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return this.Page.AddCommand(c);
		}

		/// <summary>
		/// Shows a window to the client in a popup window
		/// </summary>
		/// <param name="url">Url of the applet</param>
		/// <param name="title">The window title.</param>
		protected Result OpenModalWindow(string url, string title)
		{
			this.ReferenceCount = this.ReferenceCount + 1;
			base.ViewMethod = Applet.AppletViewMethod.Open;
			var c = new CmdOpenModalWindow(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, title);
			c.Source = this.VContext.SourceID;
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return this.Page.AddCommand(c);
		}

		/// <summary>
		/// Shows a window to the client in a popup window
		/// </summary>
		/// <param name="url">Url of the applet</param>
		protected Result OpenModalWindow(string url, int width, int height)
		{
			this.ReferenceCount = this.ReferenceCount + 1;
			base.ViewMethod = Applet.AppletViewMethod.Open;
			var c = new CmdOpenModalWindow(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, width, height, null);
			c.Source = this.VContext.SourceID;
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return this.Page.AddCommand(c);
		}

		/// <summary>
		/// Shows a window to the client in a popup window
		/// </summary>
		/// <param name="url">Url of the applet</param>
		/// <param name="title">The title.</param>
		/// <param name="width">Width of the window</param>
		/// <param name="height">Height of the window</param>
		protected Result OpenModalWindow(string url, int width, int height, string title)
		{
			this.ReferenceCount = this.ReferenceCount + 1;
			base.ViewMethod = Applet.AppletViewMethod.Open;
			var c = new CmdOpenModalWindow(url, this.Context.Moniker.MonikerName, this.Context.InstanceId, width, height, title);
			c.Source = this.VContext.SourceID;
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return this.Page.AddCommand(c);
		}

		/// <summary>
		/// Shows an error box
		/// </summary>
		/// <remarks>
		/// This is a convenience method that takes a result object,
		/// converts it to its string form and calls OpenErrorBox(string).
		/// The function also exists for catching result objects.
		/// Please see the other overload for further details.
		/// </remarks>
		/// <param name="res">Result of the operation</param>
		protected void OpenErrorBox(Result res)
		{
			object target = null;
			target = this;
			OpenErrorBox(res, VContext.Page, target);
		}

		/// <summary>
		/// Shows an error box
		/// </summary>
		/// <remarks>
		/// This function reports an exception to the client.
		/// This probably means it will use DisplayErrorBoxCmd and the error
		/// box will be an appication error "This can't be fixed!"
		/// It uses the exception type to automatically determine the name
		/// for the error raising object.
		/// </remarks>
		/// <param name="e">Exception object</param>
		protected void OpenErrorBox(System.Exception e)
		{
			OpenErrorBox(e, VContext.Page);
		}

		/// <summary>
		/// Shows an error box
		/// </summary>
		/// <remarks>
		/// This is a static convenience method that takes a result object,
		/// converts it to its string form and calls OpenErrorBox(string).
		/// The function also exists for catching result objects.
		/// Please see the other overload for further details.
		/// </remarks>
		/// <param name="res">Result of the operation</param>
		public static void OpenErrorBox(Result res, IWelririxPage page)
		{
			OpenErrorBox(res, page, null);
		}

		/// <summary>
		/// Shows an error box
		/// </summary>
		/// <remarks>
		/// This is a static convenience method that takes a result object,
		/// converts it to its string form and calls OpenErrorBox(string).
		/// The function also exists for catching result objects.
		/// Please see the other overload for further details.
		/// </remarks>
		/// <param name="res">Result of the operation</param>
		/// <param name="page">The page to setup the error on.</param>
		public static void OpenErrorBox(Result res, string announcement, IWelririxPage page)
		{
			OpenErrorBox(res, page, null, announcement);
		}

		private static void OpenErrorBox(Result res, IWelririxPage page, object target)
		{
			OpenErrorBox(res, page, target, null);
		}

		private static void OpenErrorBox(Result res, IWelririxPage page, object target, string announcement)
		{
			OpenErrorBox(res, page, target, announcement, null, true);
		}

		private static void OpenErrorBox(Result res, IWelririxPage page, object target, string announcement, string msgHeader, bool useConfigFiles)
		{
			string buttontext = string.Empty;
			string message = string.Empty;
			string issuestring = string.Empty;
			Result r = res;
			buttontext = Welririx.Core.Converter.ResultToString(res);

			if (message == null || message.Length == 0)
			{
				message = r.Description;
				if (page != null)
				{
					// When the session was restored, the flag's value is added to the message so
					// the report shows the error happened after a restore.
					object o = page.Session[SessionConstants.RestoredSessionFlag];
					if (o != null) message += string.Format("Session restored: {0}", o);
				}
				if (msgHeader != null)
					message = msgHeader + message;
			}
			// A crash is shown in a plain message box rather than through the XML error report; if
			// that also fails, the failure is reported only when it is not itself a crash, which
			// stops endless recursion.
			if (res.Severity == ResultSeverity.Crash)
			{
				Result r2 = OpenMessageBox(message, page);
				if (r2.HasFailed && r2.Severity != ResultSeverity.Crash)
				{
					OpenErrorBox(r2, page);
				}
			}
			else
			{
				if (!useConfigFiles)
				{
					OpenMessageBox("Message", message, page, useConfigFiles);

					return;
				}
				Result sendError = SaveXMLErrorMessage(res, null, null, null, "Error Result", null, message, page, announcement);

				// If writing the error report fails, all queued commands are dropped and a mail
				// link with both errors is opened, so the user still has a way to pass the error
				// on.
				if (sendError.HasFailed && sendError.Severity != ResultSeverity.Crash)
				{
					string issue = string.Format("Error attempting to report error {0}({1}){2}.  The original error is: {3}({4}){5}", sendError.Code, sendError.Severity, sendError.Description, res.Severity, res.Code, buttontext);
					ServerApplication.LogEntry("VisualApplet.OpenErrorBox", string.Empty, ResultSeverity.Critical, res.Code, issue);
					issuestring = string.Format("mailto:{0}?subject={1} ({2})&body={3}", Welririx.Core.ServerApplication.SysConfig.ErrorAddress, sendError.Severity, sendError.Code, issue);
					// The link is XML-escaped before use because the command that carries it is
					// written out as XML.
					issuestring = XmlUtils.XmlEscapeString(issuestring);
					page.ClearAllCommands();
					// The link is cut to at most 999 characters; for example, a 1500-character
					// link keeps its first 999.
					int maxlen = issuestring.Length;
					if (maxlen > 999) maxlen = 999;
					page.AddCommand(new CmdOpenChildBrowser(issuestring.Substring(0, maxlen), height: 100, width: 100));
				}
			}
		}

		public static void OpenErrorBox(System.Exception ex, IWelririxPage page)
		{
			// A ThreadAbortException is ignored because ASP.NET raises it during Response.End and
			// redirects, which are not errors to report.
			if (!(ex is System.Threading.ThreadAbortException))
			{
				string st = Welririx.Core.Converter.ExceptionToString(ex);
				string message = ex.Message;
				// A message that is only "?" is replaced by the exception type name, so the user
				// sees something more useful.
				if (message.Trim() == "?")
				{
					message = ex.GetType().Name;
				}
				Result sendError = SaveXMLErrorMessage(null, ex, null, null, "System Fault", null, message, page, null);

				if (sendError.HasFailed && sendError.Severity != ResultSeverity.Crash)
				{
					OpenErrorBox(sendError, page);
				}
			}
		}

		public static void OpenErrorBox(System.Exception ex, string msgHeader, IWelririxPage page, bool useConfigFiles)
		{
			if (!(ex is System.Threading.ThreadAbortException))
			{
				string st = Welririx.Core.Converter.ExceptionToString(ex);
				string message = ex.Message;
				if (message.Trim() == "?")
				{
					message = ex.GetType().Name;
				}
				if (useConfigFiles)
				{
					Result sendError = SaveXMLErrorMessage(null, ex, null, null, "System Fault", null, message, page, null);

					if (sendError.HasFailed && sendError.Severity != ResultSeverity.Crash)
					{
						OpenErrorBox(sendError, page, null, null, msgHeader, useConfigFiles);
					}
				}
				else
				{
					// Starting from Success and adding the error gives a Result that carries the
					// exception, so it can go through the same Result-based error box path.
					Result res = Result.Success;
					res += new Result(0, ResultSeverity.Error, message, ex);
					OpenErrorBox(res, page, null, null, msgHeader, useConfigFiles);
				}
			}
		}

		/// <summary>
		/// Opens a question box using strings from the localized artifacts
		/// </summary>
		/// <param name="localizedMessageID">The message ID to load for localized strings</param>
		/// <param name="returnDelegate">The <see cref="EventDelegate"/> on return from the message box</param>
		/// <returns>
		/// <see cref="Result.Success"/> if the box was successfully opened,
		/// or a <see cref="Result"/> containing the error
		/// </returns>
		public Result OpenQuestionBox(string localizedMessageID, EventDelegate returnDelegate)
		{
			Result retVal = Result.Success;
			string messageText = NullDefault.StringDefault;
			retVal += ServerApplication.Strings.LoadLocalString(ref messageText, this, localizedMessageID);
			// When no localized text is found, the message ID itself is shown so that the box is
			// never empty.
			messageText = messageText != string.Empty ? messageText : localizedMessageID;
			// The box is opened only if loading the string succeeded; otherwise the failing Result
			// is returned and nothing is shown.
			if (retVal.IsSuccess)
			{
				retVal += OpenMessageBox(
					messageText,
					CmdShowMessageBox.MessageBoxType.Question,
					returnDelegate,
					new CmdShowMessageBox.MessageBoxButton[] {
						CmdShowMessageBox.MessageBoxButton.YesNo });
			}
			return retVal;
		}

		protected Result OpenMessageBox(Result res, CmdShowMessageBox.MessageBoxType msgType)
		{
			string buttontext = string.Empty;
			string message = string.Empty;
			Result r = res;
			buttontext = Welririx.Core.Converter.ResultToString(res);
			if (message == null || message.Length == 0)
			{
				message = r.Description;
			}
			string messageText = "An error has occurred. Contact tech support.";
			{
				messageText += "<br>Description: " + r.Description;
			}

			this.VContext.Page.AddCommand(new CmdShowMessageBox(CmdShowMessageBox.MessageBoxType.SystemError, null, messageText, null, -1, -1, false, null, CmdShowMessageBox.MessageBoxButton.TechSupport, CmdShowMessageBox.MessageBoxButton.Print, CmdShowMessageBox.MessageBoxButton.Spacer, CmdShowMessageBox.MessageBoxButton.Close));
			return res;
		}

		/// <summary>
		/// Opens a message box with specific title and message text
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="msgType">The type of message box to open</param>
		/// <param name="title">The title of the message box</param>
		/// <param name="icon">The message box icon</param>
		/// <param name="event">The <see cref="EventDelegate"/> to run at return from the message box</param>
		/// <param name="msgButtons">The buttons to make available to the user</param>
		protected Result OpenMessageBox(
			string msgText,
			CmdShowMessageBox.MessageBoxType msgType,
			string title,
			string icon,
			EventDelegate @event,
			params CmdShowMessageBox.MessageBoxButton[] msgButtons)
		{
			// Width and height of -1 are passed throughout these overloads, presumably so that the
			// message box picks its own size.
			IWelririxPage page = this.VContext.Page;
			Result r = page.AddCommand(
				new CmdShowMessageBox(
					msgType,
					title,
					msgText,
					icon,
					-1, -1,
					false,
					@event,
					msgButtons));
			return r;
		}

		/// <summary>
		/// Opens a message box with specific title and message text
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="msgType">The type of message box to open</param>
		/// <param name="title">The title of the message box</param>
		/// <param name="icon">The message box icon</param>
		/// <param name="width">The width of the message box.</param>
		/// <param name="height">The height of the message box.</param>
		/// <param name="resizable">True if the message box should be resizable; otherwise false.</param>
		/// <param name="event">The <see cref="EventDelegate"/> to run at return from the message box</param>
		/// <param name="msgButtons">The buttons to make available to the user</param>
		protected Result OpenMessageBox(
			string msgText,
			CmdShowMessageBox.MessageBoxType msgType,
			string title,
			string icon,
			int width,
			int height,
			bool resizable,
			EventDelegate @event,
			params CmdShowMessageBox.MessageBoxButton[] msgButtons)
		{
			IWelririxPage page = this.VContext.Page;
			Result r = page.AddCommand(
				new CmdShowMessageBox(
					msgType,
					title,
					msgText,
					icon,
					width,
					height,
					resizable,
					@event,
					msgButtons));
			return r;
		}

		/// <summary>
		/// Opens a message box with specific message text
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		protected Result OpenMessageBox(string msgText)
		{
			IWelririxPage page = this.VContext.Page;
			Result r = page.AddCommand(
				new CmdShowMessageBox(
				CmdShowMessageBox.MessageBoxType.Message,
				null,
				msgText,
				null, -1, -1,
				false,
				null,
				null));
			return r;
		}

		/// <summary>
		/// Opens a message box with specific title and message text
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="msgType">The type of message box to open</param>
		protected Result OpenMessageBox(string msgText, CmdShowMessageBox.MessageBoxType msgType)
		{
			Result r = this.VContext.Page.AddCommand(
				new CmdShowMessageBox(
					msgType,
					null,
					msgText,
					null, -1, -1,
					false,
					null,
					null));
			return r;
		}

		/// <summary>
		/// Opens a message box of type 'Message' with specific message text & buttons.
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="msgButtons">The buttons to make available to the user</param>
		protected Result OpenMessageBox(string msgText, params CmdShowMessageBox.MessageBoxButton[] msgButtons)
		{
			Result r = this.VContext.Page.AddCommand(
				new CmdShowMessageBox(
				CmdShowMessageBox.MessageBoxType.Message,
				null,
				msgText,
				null, -1, -1,
				false,
				null,
				msgButtons));
			return r;
		}

		/// <summary>
		/// Opens a message box of type 'Message' with specific message text & buttons.
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="msgButtons">The buttons to make available to the user</param>
		protected Result OpenMessageBox(string msgText, EventDelegate @event, params CmdShowMessageBox.MessageBoxButton[] msgButtons)
		{
			Result r = this.VContext.Page.AddCommand(
				new CmdShowMessageBox(
				CmdShowMessageBox.MessageBoxType.Message,
				null,
				msgText,
				null, -1, -1,
				false,
				@event,
				msgButtons));
			return r;
		}

		/// <summary>
		/// Opens a message box of the specified type with specific message text & buttons.
		/// </summary>
		/// <param name="msgText">The message to show the user</param>
		/// <param name="type">The message box type.</param>
		/// <param name="msgButtons">The buttons to make available to the user</param>
		protected Result OpenMessageBox(string msgText, CmdShowMessageBox.MessageBoxType type, EventDelegate @event, params CmdShowMessageBox.MessageBoxButton[] msgButtons)
		{
			Result r = this.VContext.Page.AddCommand(
				new CmdShowMessageBox(
				type,
				null,
				msgText,
				null, -1, -1,
				false,
				@event,
				msgButtons));
			return r;
		}

		protected static Result OpenMessageBox(string msg, IWelririxPage page)
		{
			// The title is always "Message" for this overload.
			return OpenMessageBox("Message", msg, page);
		}

		protected static Result OpenMessageBox(string title, string msgText, IWelririxPage page)
		{
			Result r = page.AddCommand(
				new CmdShowMessageBox(
				CmdShowMessageBox.MessageBoxType.Message,
				title,
				msgText,
				null, -1, -1,
				false,
				null,
				null));
			return r;
		}
		#endregion
	}
}
