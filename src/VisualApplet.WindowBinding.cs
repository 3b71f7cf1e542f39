/*
 * Copies values from the applet's business components into the page's server controls, and
 * resolves bind strings in both directions. BindToWindowObjects walks the control tree
 * recursively. For each control it picks a branch by type, reads each bound property through
 * GetComponentProperty and writes it into that control, collecting conversion failures in a Result
 * instead of throwing. ToPageWindow runs the load steps in order, then binds the form and the
 * child applets, then registers monikers, and skips later steps once a step fails. Bind strings of
 * the form "[tablespace,id]rest" are sent to a newly created applet, while other bind strings go
 * to the base class. The grid handlers and the agency extension members choose between routines
 * based on the bound collection's load state, and they find extension collections by page or
 * control file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
		//*******************************************************************
		/// <summary>
		/// Binds the ui component to the appropriate object on the applet's
		/// business object system.
		/// </summary>
		/// <param name="ctrl">The control to move data from.</param>
		Result BindToWindowObjects(System.Web.UI.Control ctrl)
		{
			// Starts as success; each branch adds its errors with +=, so one bad binding does not
			// stop the rest of the tree from binding.
			Result res = Result.Success;

			// Unless a focus command is already queued, each visited control is offered to
			// UpdateFirstTabControl, which updates m_FirstCtrl by reference; ToPageWindow clears
			// m_FirstCtrl before a full binding pass.
			if(!HasFocusCommand())
			{
				ServerControlUtils.UpdateFirstTabControl(ctrl, ref m_FirstCtrl);
			}

			// Only the first matching type branch runs, so a control is bound once by its most
			// specific case in this chain; the IValueControl capture and the recursion below still
			// run for every control.
			if(ctrl is EditBox)
			{
				EditBox ebct = ctrl as EditBox;
				if(ebct.Bind != null && ebct.Bind.Length > 0)
				{
					object val = null;
					// When no maximum length is set and the box has AlphaNum or default
					// formatting, GetMaxLength supplies both the length and the value through its
					// out parameter, which saves a second property read; otherwise only the value
					// is read.
					if (ebct.MaxLength == 0 && (ebct.FormatType == EditBox.TextFormats.AlphaNum || ebct.FormatType == default(EditBox.TextFormats)))
					{
						ebct.MaxLength = GetMaxLength(ebct.Bind, out val);
					}
					else
					{
						val = GetComponentProperty(ebct.Bind);
					}

					if(val != null)
					{
				        // A DateTime equal to NullDefault.DateTimeDefault is treated as no value,
				        // so the box keeps whatever text it already has.
				        if (!(val is DateTime) || (DateTime)val != NullDefault.DateTimeDefault)
				        {
				            try
				            {
				                if (val is string)
				                {
				                    // Strings are trimmed at both ends here, while the other
				                    // string bindings in this method only trim the end.
				                    val = val.ToString().Trim();
				                }
				                else if (val is Enum)
				                {
				                    // Enum values are converted to their name string before
				                    // formatting.
				                    val = Convert.ChangeType(val, typeof (string));
				                }
				                // Existing text is kept when the incoming value is a null default;
				                // for example, a box already holding "12" is not cleared by a
				                // null-default value, but an empty box takes whatever value
				                // arrives.
				                if (ebct.Text == string.Empty || !NullDefault.IsNullDefault(val))
								{
									ebct.Text = AppletUtils.ObjectToString(val);
								}
							}
							catch(InvalidCastException cex)
							{
								// A failed conversion adds error 30401 naming the control, the
								// bind path and the runtime type, and binding continues.
								res += new Result(30401, ResultSeverity.Error, "The control \"" + ebct.ID + "\" was bound to \"" + ebct.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
							}
						}
					}
				}

				// label text
				if(ebct.LabelBind != null && ebct.LabelBind.Length > 0)
				{
					// The label and tooltip bindings are independent of Bind, so either can be set
					// even when the main value is not bound.
					object val = GetComponentProperty(ebct.LabelBind);

					try
					{
						if(val != null)
						{
							ebct.LabelText = AppletUtils.ObjectToString(val).TrimEnd();
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + ebct.ID + "\"'s label was bound to \"" + ebct.LabelBind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
				
				if(ebct.EditAreaTipBind != null && ebct.EditAreaTipBind.Length > 0)
				{
					object val = GetComponentProperty(ebct.EditAreaTipBind);

					try
					{
						if(val != null)
						{
							ebct.EditAreaTip = AppletUtils.ObjectToString(val).TrimEnd();
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + ebct.ID + "\"'s edit area toolip was bound to \"" + ebct.EditAreaTipBind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}
			//check box
			else if(ctrl is CheckBox)
			{
				CheckBox control = ctrl as CheckBox;
				if(control.Bind != null && control.Bind.Length > 0)
				{
					object val = GetComponentProperty(control.Bind);

					try
					{
						if(val != null)
						{
							// A direct unboxing cast: any value that is not a bool goes to the
							// InvalidCastException handler below.
							control.Checked = (bool)val;
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a bool.", cex);
					}
				}
				
				// label text
				if(control.CaptionBind != null && control.CaptionBind.Length > 0)
				{
					object val = GetComponentProperty(control.CaptionBind);

					try
					{
						if(val != null)
						{
							control.Text = AppletUtils.ObjectToString(val).TrimEnd();
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\"'s label was bound to \"" + control.CaptionBind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}
			//drop downs
			else if(ctrl is DropDownBox)
			{
				// Drop-downs need their item list filled before a selection can be matched, so
				// this work goes to BindDropDown.
				res += BindDropDown(ctrl as DropDownBox);
			}
			else if(ctrl is Grid)
			{
				Grid control = ctrl as Grid;

				if(control.Bind != null && control.Bind.Length > 0)
				{
					object val = GetComponentProperty(control.Bind);

					// Any IList or ICollection is accepted as a grid source; a non-null value of
					// any other type adds error 30401 and leaves the grid's data source unchanged.
					if(val is IList || val is ICollection)
					{
						IComponent val_as_compcol = val as IComponent;

						// A bound collection that loads automatically but has not loaded yet is
						// marked clean before the grid is given it as a data source.
						if (val_as_compcol != null && val_as_compcol.AutoLoad && !val_as_compcol.IsLoaded)
						{
							val_as_compcol.SetClean();
						}

						control.State.DataSource = val;
						// The new data source is assigned first, so the refresh works from the
						// newly bound collection.
						control.State.Refresh(true);
					}
					else if(val != null)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a ComponentCollection.");
					}
				}
			}
			else if(ctrl is SearchRange)
			{
				SearchRange control = ctrl as SearchRange;

				// Each edit box in the range binds its own value and label the same way a
				// standalone edit box does, but without the max-length and null-default rules.
				foreach(EditBox eb in control.Items)
				{
					if(eb.Bind != null && eb.Bind.Length > 0)
					{
						object val = GetComponentProperty(eb.Bind);

						try
						{
							if(val != null)
							{
								eb.Text = AppletUtils.ObjectToString(val).TrimEnd();
							}
						}
						catch(InvalidCastException cex)
						{
							res += new Result(30401, ResultSeverity.Error, "The control \"" + eb.ID + "\" was bound to \"" + eb.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
						}
					}
				
					// label text
					if(eb.LabelBind != null && eb.LabelBind.Length > 0)
					{
						object val = GetComponentProperty(eb.LabelBind);

						try
						{
							if(val != null)
							{
								eb.LabelText = AppletUtils.ObjectToString(val).TrimEnd();
							}
						}
						catch(InvalidCastException cex)
						{
							res += new Result(30401, ResultSeverity.Error, "The control \"" + eb.ID + "\"'s label was bound to \"" + eb.LabelBind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
						}
					}
				}
			}
			else if(ctrl is HTMLComments)
			{
				HTMLComments control = ctrl as HTMLComments;
				if(control.Bind != null && control.Bind.Length > 0)
				{					
					object val = GetComponentProperty(control.Bind);

					try
					{
						if(val != null)
						{
							control.Text = AppletUtils.ObjectToString(val).TrimEnd();                            
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}
			else if(ctrl is Label)
			{
				Label control = ctrl as Label;
				if(control.Bind != null && control.Bind.Length > 0)
				{					
					object val = GetComponentProperty(control.Bind);

					try
					{
						if(val != null)
						{
							control.Text = AppletUtils.ObjectToString(val).TrimEnd();
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}
			else if(ctrl is RadioButtonArray)
			{
				RadioButtonArray control = ctrl as RadioButtonArray;
				if(control.Bind != null && control.Bind.Length > 0)
				{					
					object val = GetComponentProperty(control.Bind);

					try
					{
						if(val != null)
						{
							control.Value = AppletUtils.ObjectToString(val).TrimEnd();
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}
			//multi-image control
			else if(ctrl is AttachmentsCtl)
			{
				AttachmentsCtl attachmentControl = ctrl as AttachmentsCtl;
				// The parent applet id is set before the bind check, so the control gets it even
				// when nothing is bound.
				attachmentControl.ParentAppletId = VContext.InstanceId;
				if(attachmentControl.Bind != null && attachmentControl.Bind.Length > 0)
				{					
					object val = GetComponentProperty(attachmentControl.Bind);

					try
					{
						if(val != null)
						{
							// The bound value must be an IComponent; any other type raises
							// InvalidCastException and is reported as error 30401.
							attachmentControl.src = (IComponent)val;
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + attachmentControl.ID + "\" was bound to \"" + attachmentControl.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a Component.", cex);
					}
				}
			}
			else if(ctrl is AssetControl)
			{
				AssetControl assetControl = ctrl as AssetControl;
                string sSelectedDDText = ""; 
				if(assetControl.Bind_AssetTypeCode != null && assetControl.Bind_AssetTypeCode.Length > 0)
				{					
					object val = GetComponentProperty(assetControl.Bind_AssetTypeCode);

					try
					{
						if(val != null)
						{
							// The asset type is unboxed as an int; when it is greater than 1, the
							// result of GetDropDownItem replaces res.
							assetControl.AssetTypeValue = (int) val;
                            if (assetControl.AssetTypeValue > 1)
                                res = assetControl.GetDropDownItem(out sSelectedDDText);
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + assetControl.ID + "\" was bound to \"" + assetControl.Bind_AssetTypeCode + "\", but the type " + val.GetType().FullName + " could not be converted to a Component.", cex);
					}
				}
			}
			else if(ctrl is ColorSelector)
			{
				ColorSelector control = ctrl as ColorSelector;
				if(control.Bind != null && control.Bind.Length > 0)
				{					
					object val = GetComponentProperty(control.Bind);

					try
					{
						if(val != null)
						{
							// A direct unboxing cast to System.Drawing.Color; a value of any other
							// type goes to the handler below.
							control.ColorValue = (System.Drawing.Color)val;
						}
					}
					catch(InvalidCastException cex)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + control.ID + "\" was bound to \"" + control.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
					}
				}
			}

			{
				// Runs for every control, whatever its type, and records the value of each
				// IValueControl in ControlValues under its ID after binding.
				IValueControl valueControl = ctrl as IValueControl;
				if (valueControl != null)
				{
					ControlValues[ctrl.ID] = valueControl.Value;
				}
			}

			if (ctrl.Controls.Count > 0)
			{
				//Recursive call for all inner controls - containers, etc.
				foreach (System.Web.UI.Control innerCtrl in ctrl.Controls)
				{
					// Children are bound after their parent, and their results are added to the
					// parent's, so errors from deep in the tree reach the caller.
					res += BindToWindowObjects(innerCtrl);
				}
			}
			
			return res;
		}

        /// <summary>
        /// Moves new data from this Component to the ServerControls
        /// </summary>
        public Result ToPageWindow()
        {
            // The applet is flagged as being in a view page before any load step runs.
            m_InViewPage = true;
            Result res = Result.Success;

            try
            {
                // The three load steps run in sequence, and each runs only while the result so far
                // is successful.
                res = InitialLoad();

                if (res.IsSuccess)
                {
                    res += AfterInitialLoad();
                }

                if (res.IsSuccess)
                {
                    res += InitializePageState();
                }
            }
            catch (Exception e)
            {
                // Any exception from the load steps replaces the accumulated result with one
                // critical result, so earlier warnings are dropped.
                res = new Result("Applet Initialization", 0, ResultSeverity.Critical,
                                 "Exception during initial loading of applet", e);
            }

            if(res.IsSuccess)
            {
                res += AddReportsButton();
            }

            if (res.IsSuccess)
            {
                // The agency extension load result is assigned rather than added, so it replaces
                // the result from the earlier steps.
                res = InitialAgencyLoad();
            }

            if(res.IsSuccess)
            {
                // Move values from the component to the UI
                if (VContext.Page is Welririx.UI.Web.Controls.Page && PerformToWindow)
                {
                    m_FirstCtrl = null;
                    res = ToWindowObjects(((Welririx.UI.Web.Controls.Page)VContext.Page).Form);
                }

                // Child delegate applets are bound even when PerformToWindow is false, as long as
                // the page is the framework Page type, which AgencyToWindowObjects() needs for its
                // cast.
                if (res.IsSuccess && VContext.Page is Welririx.UI.Web.Controls.Page)
                {
                    res = AgencyToWindowObjects();
                }
            }

            if (res.IsSuccess)
            {
                // Monikers are registered only after every earlier step has succeeded.
                res = RegisterComponentMonikers();
            }

            return res;
        }

        /// <summary>
		/// Gets the string representation of an IComponent's
		/// property's string value.
		/// </summary>
		/// <param name="bind">A dot-notated source control named from
		/// <see cref="VContext.Page">the VPage</see>;
		/// can be the same as VPage.GetComponent("src").</param>
		/// <returns>The object value of the property.</returns>
		public override object GetComponentProperty(string bind)
		{
			object val = null;
				
			// A bracketed prefix addresses another applet. For example, "[Fam,42]Comp.Prop" has
			// its close bracket at 7 and the first comma at 4, giving tablespace "Fam", id "42"
			// and the forwarded bind "Comp.Prop".
			if(bind.StartsWith("["))
			{
				int closeBracket = bind.IndexOf(']');

				if(closeBracket > 0)
				{
					// The separator is the first comma anywhere in the string.
					int separator = bind.IndexOf(',');

					if(separator > 0)
					{
						string tablespace = bind.Substring(1, separator - 1);
						string id = bind.Substring(separator + 1, (closeBracket - (separator + 1)));
						string newBind = bind.Substring(closeBracket + 1);

						Applet applet = null;
						// A new context and applet are built for every bracketed read, with the
						// page's current user.
						VisualContext con = new VisualContext(null, VContext.Page, null, tablespace, id, null);

                        Result res = Applet.CreateApplet(out applet, VContext.Page.CurrentUser, con);

						if(res.IsSuccess)
						{
							val = applet.GetComponentProperty(newBind);
						}
						else
						{
							// Unlike SetComponentProperty, read failures are thrown as
							// ResultException, which includes parse errors 11018 and 11019.
							throw new ResultException(res);
						}
					}
					else
					{
						throw new ResultException(new Result(11018, ResultSeverity.Error, "Could not parse get bind string " + bind + ", no separator"));
					}
				}
				else
				{
					throw new ResultException(new Result(11019, ResultSeverity.Error, "Could not parse get bind string " + bind + ", no close bracket"));
				}
			}
			else
			{
				val = base.GetComponentProperty(bind);
			}

			return val;
		}

        /// <summary>
        /// Gets the business object component.
        /// </summary>
        /// <param name="moniker">The moniker.</param>
        public override object GetBusinessObjectComponent(string moniker)
        {
            object val = null;
            // Delegates to the base lookup with no extra handling.
            val = base.GetBusinessObjectComponent(moniker);
            return val;
        }

	    /// <summary>
		/// Sets the object value of an IComponent's property based
		/// on a bind string.
		/// </summary>
		/// <param name="bind">A dot-notated source control named from
		/// <see cref="VContext">the VPage</see>;
		/// can be the same as VPage.GetComponent("src").</param>
		/// <returns>Result code</returns>
		public override Result SetComponentProperty(string bind, object val)
		{
			Result res;

			// Parses the same "[tablespace,id]rest" form as GetComponentProperty, but returns
			// failures as results instead of throwing them.
			if(bind.StartsWith("["))
			{
				int closeBracket = bind.IndexOf(']');

				if(closeBracket > 0)
				{
					int separator = bind.IndexOf(',');

					if(separator > 0)
					{
						string tablespace = bind.Substring(1, separator - 1);
						string id = bind.Substring(separator + 1, (closeBracket - (separator + 1)));
						string newBind = bind.Substring(closeBracket + 1);

						Applet applet = null;
						// This context also carries the page's ViewId, and the applet is created
						// with the context's own current user.
						VisualContext con = new VisualContext(null, VContext.Page, null, tablespace, id, null, null, VContext.Page.ViewId);

						res = Applet.CreateApplet(out applet, con.CurrentUser, con);

						if(res.IsSuccess)
						{
							res = applet.SetComponentProperty(newBind, val);							
						}
					}
					else
					{
						res = new Result(11018, ResultSeverity.Error, "Could not parse set bind string " + bind + ", no separator");
					}
				}
				else
				{
					res = new Result(11019, ResultSeverity.Error, "Could not parse set bind string " + bind + ", no close bracket");
				}
			}
			else
			{
				res = base.SetComponentProperty(bind, val);
			}

			return res;
		}

        /// <summary>
        /// Handles the AddGridRows event generically.  Applets should override this to provide
        /// special handling for this event type.
        /// </summary>
        /// <param name="gs">The Grid state of the Grid whose rows are to be added.</param>
        protected internal virtual Result HandleAddGridRowsEvent(GridState gs)
        {
            Result res = Result.Success;
            // If the bound property is not an IComponentCollection, compCol is null and the
            // ComponentId-based routine is used.
            IComponentCollection compCol = GetComponentProperty(gs.Bind) as IComponentCollection;

            // A collection whose parent exists but has not been loaded is changed through the
            // bind-based routine; all other cases go through the grid's ComponentId.
            if (compCol != null && compCol.Parent != null && !compCol.Parent.IsLoaded)
            {
                bool Added = false;
                // The routine's result is assigned to res, replacing the initial success; the
                // update and delete handlers add their results instead.
                res = BindAddedGridRows(gs, out Added);
            }
            else
            {
                res = AddGridRows(gs, gs.ComponentId);
            }
            
            return res;
        }

        /// <summary>
        /// Handles the UpdateGridRows event generically.  Applets should override this to provide
        /// special handling for this event type.
        /// </summary>
        /// <param name="gs">The Grid state of the Grid whose rows are to be updated.</param>
        protected internal virtual Result HandleUpdateGridRowsEvent(GridState gs)
        {
            Result res = Result.Success;
            IComponentCollection compCol = GetComponentProperty(gs.Bind) as IComponentCollection;

            if (compCol != null && compCol.Parent != null && !compCol.Parent.IsLoaded)
            {
                bool Updated = false;
                // Follows the same routing rule as the add handler, choosing between the
                // bind-based routine and the ComponentId-based one.
                res += BindUpdatedGridRows(gs, out Updated);
            }
            else
            {
            res += UpdateGridRows(gs, gs.ComponentId);
            }
            
            return res;
        }

        /// <summary>
        /// Handles the DeleteRows event generically.  Applets should override this to provide
        /// special handling for this event type.
        /// </summary>
        /// <param name="gs">The Grid state of the Grid whose rows are to be deleted.</param>
        protected internal virtual Result HandleDeleteGridRowsEvent(GridState gs)
        {
            Result res = Result.Success;
            IComponentCollection compCol = GetComponentProperty(gs.Bind) as IComponentCollection;

            if (compCol != null && compCol.Parent != null && !compCol.Parent.IsLoaded)
            {
                // Follows the same routing rule as the add and update handlers, choosing between
                // the bind-based routine and the ComponentId-based one.
                res += BindDeletedGridRows(gs);
            }
            else
            {
            res += DeleteGridRows(gs, gs.ComponentId);
            }
            
            return res;
        }

		#region Old ToWindow stuff

		/// <summary>
		/// Moves new data from this Component to the ServerControls
		/// </summary>
		/// <param name="data">HTML encoded XML snippet of the data to be transferred from the applet to the page.</param>
		[Obsolete("ToWindow is deprecated.  Use the ToWindowAdapter static method CopyComponentValuesToControls unstead")]
		public Result ToWindow(string data)
		{
			// Returns success without reading data.
			return Result.Success;
		}
        #endregion

		/// <summary>
		/// Fills the drop-down's items from an enum or from a component collection, then selects
		/// the entry that matches the bound value.
		/// </summary>
		internal Result BindDropDown(DropDownBox ddb)
		{
			Result res = Result.Success;

			// An enum list binding takes priority over ListBind, and the items come from the
			// runtime type of the bound value, not from the value itself.
			if(ddb.ListBindEnum != null && ddb.ListBindEnum.Length > 0)
			{
				object val = GetComponentProperty(ddb.ListBindEnum);

				if(val != null)
				{
					res += ddb.SetItemsFromEnum(val.GetType());
				}
			}
			else if(ddb.ListBind != null && ddb.ListBind.Length > 0)
			{
				object val = GetComponentProperty(ddb.ListBind);

				if(val != null)
				{
					IComponentCollection compCol = val as IComponentCollection;

					if(compCol == null)
					{
						res += new Result(30401, ResultSeverity.Error, "The control \"" + ddb.ID + "\"'s list was bound to \"" + ddb.ListBind + "\", but the type " + val.GetType().FullName + " was not an IComponentCollection.");
					}
					else
					{
						// The existing items are cleared only once the list source has been
						// confirmed to be a component collection.
						ddb.Items.Clear();
						foreach(Component comp in compCol)
						{
							object displayTextObj = comp.GetProperty(ddb.ListBindDisplayTextProperty);
							object valueObj = comp.GetProperty(ddb.ListBindValueProperty);

							string displayText = null;
							string valueText = null;
							
							// filter out the null items
							if(displayTextObj != null && valueObj != null)
							{
								try
								{
									// Display text is trimmed at the end, but value text is kept
									// as returned.
									displayText = AppletUtils.ObjectToString(displayTextObj).TrimEnd();
								}
								catch(InvalidCastException cex)
								{
									res += new Result(30401, ResultSeverity.Error, "The control \"" + ddb.ID + "\"'s list item was bound to \"" + ddb.ListBind + "\"." + ddb.ListBindDisplayTextProperty + ", but the type " + displayTextObj.GetType().FullName + " could not be converted to a string.", cex);
									// A conversion failure records error 30401 and stops adding
									// items, so the list keeps only the items added before the
									// failing component.
									break;
								}

								try
								{
									valueText = AppletUtils.ObjectToString(valueObj);
								}
								catch(InvalidCastException cex)
								{
									res += new Result(30401, ResultSeverity.Error, "The control \"" + ddb.ID + "\"'s list item was bound to \"" + ddb.ListBind + "\"." + ddb.ListBindValueProperty + ", but the type " + valueObj.GetType().FullName + " could not be converted to a string.", cex);
									break;
								}
                                ddb.Items.Add(new DropDownItem(displayText, valueText, ""));
							}
						}
					}
				}
			}

			if(ddb.Bind != null && ddb.Bind.Length > 0)
			{
				// Selection runs after the list has been filled, so it can match against the new
				// items.
				object val = GetComponentProperty(ddb.Bind);

				string seltext = null;

				// call this outside the try-catch below so we can allow exceptions to propagate up
				try
				{
					if(val != null)
					{
						seltext = AppletUtils.ObjectToString(val).TrimEnd();
					}
				}
				catch(InvalidCastException cex)
				{
					res += new Result(30401, ResultSeverity.Error, "The control \"" + ddb.ID + "\" was bound to \"" + ddb.Bind + "\", but the type " + val.GetType().FullName + " could not be converted to a string.", cex);
				}

				// look for an item with a matching text
				bool selValuesSet = false;

				// Text is matched before value. With items ("Open","1") and ("Closed","2") and a
				// bound value of 2, seltext is "2"; no text matches, so the second loop selects
				// value "2".
				foreach(DropDownItem item in ddb.Items)
				{
					if(item.Text == seltext)
					{
						ddb.SelectedValue = item.Value;
						selValuesSet = true;
						break;
					}
				}

				// look for an item with a matching value
				if(!selValuesSet)
				{
					foreach(DropDownItem item in ddb.Items)
					{
						if(item.Value == seltext)
						{
							ddb.SelectedValue = item.Value;
							selValuesSet = true;
							break;
						}
					}
				}

				// must not've found either, so just set the text
				if(!selValuesSet && ddb.AlwaysSendValue && !String.IsNullOrEmpty(seltext))
				{
					ddb.SelectedText = seltext;
				}
			}

			return res;
		}

		/// <summary>
		/// Builds the list from XML attributes instead of a control: only when no enum list binding
		/// is given and a list moniker is present, and only if CompList resolves that moniker to a
		/// component collection.
		/// </summary>
		internal Result BindDropDown(XmlTextReader xdata, string name)
		{
			Result res = Result.Success;

			string enumListBind = xdata.GetAttribute("enumlistbind");
			if(enumListBind == null || enumListBind.Length <= 0)
			{
				string monikListBind = xdata.GetAttribute("listbindmonk");
				if(monikListBind != null && monikListBind.Length > 0)
				{
					IComponentCollection comps = CompList.GetByID(monikListBind) as IComponentCollection;
					if(comps != null)
					{
						string displaySrc = xdata.GetAttribute("listbinddisplaydest");
						string valueSrc = xdata.GetAttribute("listbindvaluedest");

						CmdSetDropDownBoxSelections ddbSelCmd = new CmdSetDropDownBoxSelections(name);

						foreach(IComponent comp in comps)
						{
							// Each component is cast to Component, and the properties named by the
							// display and value attributes are converted with ToString.
							string dropDisplayVal = ((Component) comp).GetProperty(displaySrc).ToString();
							string dropValue = ((Component) comp).GetProperty(valueSrc).ToString();

							ddbSelCmd.AddSelection(dropDisplayVal, dropValue);
						}

						// add this immediately to the page
						Page.AddCommand(ddbSelCmd);
					}
				}
			}

			// value will get bound later

			return res;
		}

	    #region Agency Extension Access
        
        /// <summary>
        /// Security function to make the changes taking place in AgencyToWindowObject.
        /// </summary>
        /// <returns>Result Code.</returns>
        internal Result AgencyToWindowObjects()
        {
            // Casts the page to the framework Page type and binds the child applets against its
            // form; ToPageWindow calls this only after checking that type.
            return AgencyToWindowObjects((Control)((Welririx.UI.Web.Controls.Page)VContext.Page).Form);
        }

        /// <summary>
        /// Binds each enhanced child delegate's applet to the given parent control, and also to the
        /// content of each swap-view command on the page, stopping at the first failure.
        /// </summary>
        protected internal Result AgencyToWindowObjects(Control toWindowParent)
        {
            Result res = Result.Success;

            IEnumerable<CmdSwapView> swapViewCmds = null;

            //Now do the same for the children, if there are any.
            foreach (VisualDelegate del in ChildDelegates)
            {
                // Delegates that are not EnhancedVisualDelegate are skipped.
                EnhancedVisualDelegate evdel = del as EnhancedVisualDelegate;

                if (evdel != null)
                {
                    // Declared inside the loop, so each delegate gets a fresh lambda that captures
                    // that iteration's applet.
                    Action<CmdSwapView> toWindowSwapViews = null;


                    if (InViewPage && swapViewCmds == null)
                    {
                        // A deferred query over the page commands, built once on first need; the
                        // ToList below runs it again for each delegate.
                        swapViewCmds = Page.Commands.Items.Cast<Command>().OfType<CmdSwapView>();
                    }

                    // A context is built from the delegate's applet ID and moniker, using this
                    // applet's source ID, page and data.
                    VisualContext tmpApplet = new VisualContext(VContext.SourceID, VContext.Page, null, del.AppletID, del.Moniker, VContext.Data, null);
                    VisualApplet applet;
                    res = GetAppletInstance(out applet, tmpApplet);
                    if (res.IsSuccess)
                    {
                        res = applet.ToWindowObjects(toWindowParent);
                        if (res.IsSuccess)
                        {
                            if (swapViewCmds != null)
                            {
                                var swapCmdsCopy = swapViewCmds.ToList();
                                if (toWindowSwapViews == null)
                                {
                                    toWindowSwapViews = (x) =>
                                    {
                                        // The lambda adds its results to the captured res, so
                                        // swap-view binding failures show up in the check after
                                        // the loop.
                                        res += applet.ToWindowObjects(x.Content);
                                    };
                                }
                                swapCmdsCopy.ForEach(toWindowSwapViews);

                            }
                        }
                    }

                    if (!res.IsSuccess)
                    {
                        // Any failure, from creating the applet, binding the parent or binding the
                        // swap views, ends the loop, and later delegates are not bound.
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Initially load all agency extensions attached to the page.
        /// </summary>
        /// <returns>Result Code.</returns>
        protected virtual Result InitialAgencyLoad()
        {
            // Looks up the extensions for the current page and attaches them to the page's form; a
            // null collection returns the lookup result without attaching anything.
            AgencyPageExtensionColl coll = new AgencyPageExtensionColl();
            string linkedPageName;
            Result res = GetAgencyPageExtension(out coll, out linkedPageName);
            if (res.IsSuccess && coll != null)
            {
                if (res.IsSuccess && coll != null)
                {
                    res = AddPageExtensionCollection(linkedPageName, coll);
                }
            }
            return res;
        }

        protected internal Result InitialAgencyLoad(Control ctrl, string controlName, string family, string applet)
        {
            AgencyPageExtensionColl coll = new AgencyPageExtensionColl();
            
            // Uses the caller's family, applet and control name directly, and attaches the result
            // to the given control instead of the page form.
            Result res = ServerApplication.GetPageExtensionCollection(family, applet, controlName, out coll);
            if (res.IsSuccess && coll != null)
            {
                if (res.IsSuccess && coll != null)
                {
                    res = ServerControlUtils.AddPageExtensionCollection(coll,controlName,ctrl);
                }
            }
            return res;
        }

        protected virtual Result InitialAgencyLoad(CmdSwapContentBase cmd)
        {
            AgencyPageExtensionColl coll = new AgencyPageExtensionColl();
            string linkedControlName;
            // For swapped-in content, the family and applet names come from the command's moniker
            // and the control name from its URL.
            Result res = GetAgencyPageExtension(cmd, out coll, out linkedControlName);
            if (res.IsSuccess && coll != null)
            {
                if (res.IsSuccess && coll != null)
                {
                    res = AddPageExtensionCollection(linkedControlName, coll, cmd);
                }
            }
            return res;
        }

        /// <summary>
        /// Get all AgencyPageExtensions for this Applet.
        /// </summary>
        /// <param name="coll">Collection of PageExtension Items.</param>
        /// <returns>Result Code.</returns>
        protected virtual Result GetAgencyPageExtension(out AgencyPageExtensionColl coll, out string linkedPageName)
        {
            Result res = Result.Success;
            coll = null;
            linkedPageName = null;

            try
            {
                System.Web.UI.Page page = Page as System.Web.UI.Page;
                // The page name is the last path segment, for example "/app/views/Case.aspx"
                // becomes "Case.aspx".
                linkedPageName = page.Request.FilePath.Substring(page.Request.FilePath.LastIndexOf("/") + 1);

                //Address the unusual case of going through NewView.aspx
                if (linkedPageName.ToUpper().CompareTo("NEWVIEW.ASPX") == 0)
                {
                    linkedPageName = Page.Session["Redirect-page"].ToString();

                    //Remove the Parameters if they're there
                    if (linkedPageName.IndexOf("?") > -1)
                    {
                        // For a stored value of "/app/Case.aspx?id=5", removing the query gives
                        // "/app/Case.aspx" and the next step gives "Case.aspx".
                        linkedPageName = linkedPageName.Substring(0, linkedPageName.IndexOf("?"));
                    }

                    linkedPageName = linkedPageName.Substring(linkedPageName.LastIndexOf("/") + 1);
                }

                // Family and component names come from this applet's own moniker name.
                string appletName = Moniker.GetCompName(Context.Moniker.MonikerName);
                string familyName = Moniker.GetFamilyName(Context.Moniker.MonikerName);

                res = ServerApplication.GetPageExtensionCollection(familyName, appletName, linkedPageName, out coll);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing session entry, becomes error 30700 instead of
                // propagating.
                res = new Result(30700, ResultSeverity.Error, "Unexpected error while getting agency page extensions", ex);
            }

            return res;
        }

        protected virtual Result GetAgencyPageExtension(CmdSwapContentBase cmd, string family, string applet, out AgencyPageExtensionColl coll, out string linkedControlName)
        {
            Result res = Result.Success;
            coll = null;
            linkedControlName = null;

            try
            {
                // The control name is the last segment of the command's URL; for example,
                // "controls/Tabs/Detail.ascx" gives "Detail.ascx".
                linkedControlName = cmd.URL.Substring(cmd.URL.LastIndexOf("/") + 1);

                res = ServerApplication.GetPageExtensionCollection(family, applet, linkedControlName, out coll);
            }
            catch (Exception ex)
            {
                res = new Result(30700, ResultSeverity.Error, "Unexpected error while getting user controls page extensions", ex);
            }

            return res;
        }

        protected virtual Result GetAgencyPageExtension(CmdSwapContentBase cmd, out AgencyPageExtensionColl coll, out string linkedControlName)
        {
            string appletName = Moniker.GetCompName(cmd.Moniker);
            string familyName = Moniker.GetFamilyName(cmd.Moniker);
            return GetAgencyPageExtension(cmd, familyName, appletName, out coll, out linkedControlName);

        }

        protected virtual Result AddPageExtensionCollection(string linkedPageName, AgencyPageExtensionColl coll)
        {
            Welririx.UI.Web.Controls.Page page = Page as Welririx.UI.Web.Controls.Page;
            return ServerControlUtils.AddPageExtensionCollection(coll, linkedPageName, page.Form);
        }

        protected virtual Result AddPageExtensionCollection(string linkedControlName, AgencyPageExtensionColl coll, CmdSwapContentBase cmd)
        {
            // Before the extensions are attached, the command's Page is set to its DependentPage,
            // and the command's content becomes the parent for the extensions.
            cmd.Page = cmd.DependentPage;
            return ServerControlUtils.AddPageExtensionCollection(coll, linkedControlName, cmd.Content);
        }

        protected Result RemoveExtensionChild(AgencyPageExtension ext)
        {
            // Calls the two-argument overload with true as the second argument.
            return RemoveExtensionChild(ext, true);
        }
        #endregion
	}
}
