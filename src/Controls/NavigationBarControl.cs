/*
 * Renders a bar of Button items as a queued client script call, not as HTML. Buttons enter the
 * ButtonCollection in Items from parsed markup (through NavBarControlBuilder and
 * AddParsedSubObject) or from AddButton. CreateChildControls copies them into Controls. At Render,
 * ReorderButtons rebuilds Items in a fixed group order with spacers between groups. Render then
 * collects the options of each shown, permitted button into a JSON array and queues a SetNavi init
 * command on an IWelririxPage. NavigationBarDesigner only supplies a placeholder box for the
 * designer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;


namespace Welririx.UI.Web.Controls
{
	[Designer(typeof(NavigationBarDesigner))]
	[DefaultProperty("Items")]
	[ToolboxData("<{0}:NavigationBar runat=server></{0}:NavigationBar>")]
	[ParseChildren(false)]
	[ControlBuilder(typeof(NavBarControlBuilder))]
	public class NavigationBar : WebControl, IContainerControl
	{
		public const string ElementName = "NAVIGATIONBAR";

		/// <summary>
		/// ScriptManager managed by this instance.
		/// </summary>
		protected ScriptManager m_ScriptManager;

	    private bool m_SuppressMenuButtons = false;

	    /// <summary>
	    /// Sets the defaults through the overridden Height and Width, which pass straight to the
	    /// base: 29 high, full width, and absolutely placed at the left edge.
	    /// </summary>
	    public NavigationBar()
		{
		    Height = 29;
		    Width = new Unit("100%");
            Style["POSITION"] = "absolute";
            Style["LEFT"] = "0px";
		}

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [NotifyParentProperty(true)]
        [Description("The buttons contained in this navigation bar")]

        public ButtonCollection Items
        {
            // There is no setter, so markup and code fill this one collection rather than replace
            // it. Its Add drops a button whose predefined type is already present, except for
            // Divider, Spacer and NotAPredefinedButton.
            get { return m_Buttons; }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SpacerCount
        {
            get
            {
                // Counts the spacer items in Items at the time of the call. After ReorderButtons
                // has run during Render, this count includes the spacers it inserted.
                int iCount = 0;

                foreach (Button oBtn in this.Items)
                {
                    if (oBtn.PredefinedType == Button.PredefinedButtons.Spacer)
                    {
                        iCount++;
                    }
                }
                return iCount;
            }
        }

	    public bool SuppressMenuButtons
	    {
	        get { return m_SuppressMenuButtons; }
	        set { m_SuppressMenuButtons = value; }
	    }

	    [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [NotifyParentProperty(true)]
        [Description("Accessor to a button list item")]
        public Button this[int index]
        {
            get
            {
                // Indexes the ButtonCollection directly, so an index outside the collection throws
                // ArgumentOutOfRangeException.
                return m_Buttons[index];
            }
        }


        private ButtonCollection m_Buttons = new ButtonCollection();
        /// <summary>
        /// Adds a button to the toolbar
        /// </summary>
        /// <param name="btn">button to add</param>
        public void AddButton(Button btn)
        {
            // The index returned by ButtonCollection.Add is discarded. A button refused as a
            // duplicate predefined type is therefore dropped without any signal to the caller.
            m_Buttons.Add(btn);
        }

        protected override void AddParsedSubObject(object obj)
        {
            // Only Button objects from the parsed markup are kept. Any other parsed child is
            // ignored and never reaches Items or Controls.
            if (obj is Button)
            {
                m_Buttons.Add((Button)obj);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Builds the child controls already during Init when the control sits on a page, so
            // the buttons are in Controls early in the page cycle.
            if (this.Page != null && !this.ChildControlsCreated)
            {
                CreateChildControls();
            }

        }

        protected override void CreateChildControls()
        {
            // Does not check ChildControlsCreated. OnPreRender and FindControl call it every time,
            // and OnInit and Render call it when it has not run yet. Each call runs this loop
            // again over every item in m_Buttons, including items added since the last call.
            IEnumerator iter = m_Buttons.GetEnumerator();
            while (iter.MoveNext())
            {
                Controls.Add((Button)iter.Current);
            }
            ChildControlsCreated = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Rebuilt here unconditionally, so buttons added after Init are also in Controls
            // before rendering.
            CreateChildControls();
            base.OnPreRender(e);
        }

        public override Control FindControl(string id)
        {
            // Rebuilds the child controls before searching, so buttons added since the last build
            // are in Controls when the base search runs.
            CreateChildControls();

            return base.FindControl(id);
        }

        /// <summary>
        /// this alters the Items collection so that the items are sorted into groups
        /// 
        /// Order: close, pagenav, record, edit, critical, info, named custom groups (sorted), custom
        /// 
        /// The custom group is sorted in the order in which they are encountered, with
        /// no grouping fancyness.
        /// </summary>
        protected void ReorderButtons()
        {
	        // Maps each lower-cased group name to its buttons in the order they were met. The five
	        // built-in groups and the no-name group are created up front, so the lookups below
	        // always find them. Any other group name is added the first time it is used.
	        Dictionary<string, List<Button>> GroupKeyedButtons = new Dictionary<string, List<Button>>();

	        GroupKeyedButtons.Add("pagenav", new List<Button>());
	        GroupKeyedButtons.Add("record", new List<Button>());
	        GroupKeyedButtons.Add("edit", new List<Button>());
	        GroupKeyedButtons.Add("critical", new List<Button>());
	        GroupKeyedButtons.Add("info", new List<Button>());
            GroupKeyedButtons.Add("__custom__", new List<Button>());

            Button CloseButton = null;
            string groupingName = String.Empty;

	        // Items is cleared below and refilled only from these lists. So hidden buttons,
	        // buttons the user has no view right to, and existing Spacer items are removed from
	        // Items itself, not just left out of this render.
	        foreach (Button btn in this.Items)
	        {
		        // A button that is not shown takes no place in a group, so no spacer is made for it.
		        if (!btn.Visible || !AccessUtils.HasRight(btn, btn.ViewAccessId))
			        continue;

		        // Reset for each button. The Close and Spacer cases leave it empty, which keeps
		        // the button out of every group.
		        groupingName = String.Empty;

		        // Types not listed here, such as Divider and NotAPredefinedButton, fall to the
		        // default case. They join their GroupName group or the no-name group.
		        switch (btn.PredefinedType)
		        {
		            // One off out of scope buttons are added directly
		            // no grouping
		            case Button.PredefinedButtons.Close:
			            // If more than one Close button is shown, only the last one met is kept.
			            // The earlier ones are overwritten and left out of the rebuilt Items.
			            CloseButton = btn;
			            break;

                    // Pager group
                    case Button.PredefinedButtons.Home:
                    case Button.PredefinedButtons.Next:
                    case Button.PredefinedButtons.Previous:
                    case Button.PredefinedButtons.Skip:
			            groupingName = "pagenav";
			            break;

                    // Record group
                    case Button.PredefinedButtons.Complete:
                    case Button.PredefinedButtons.Load:
                    case Button.PredefinedButtons.MapDrawer:
                    case Button.PredefinedButtons.OK:
                    case Button.PredefinedButtons.Reports:
                    case Button.PredefinedButtons.Search:
                    case Button.PredefinedButtons.Select:
                    case Button.PredefinedButtons.Settings:
                        groupingName = "record";
                        break;

                    // Edit group
                    case Button.PredefinedButtons.Action:
                    case Button.PredefinedButtons.EditProcess:
                    case Button.PredefinedButtons.Finish:
                    case Button.PredefinedButtons.Save:
                        groupingName = "edit";
                        break;

                    case Button.PredefinedButtons.Cancel:
                    case Button.PredefinedButtons.Clear:
                        groupingName = "critical";
                        break;

                    case Button.PredefinedButtons.Information:
                    case Button.PredefinedButtons.CheckStatus:
                    case Button.PredefinedButtons.EndorsementStatus:
                    case Button.PredefinedButtons.KnowledgeBase:
                        groupingName = "info";
                        break;

                    case Button.PredefinedButtons.Spacer:
			            break;

		            default:
			            // GroupName is lower-cased, so 'Tools' and 'tools' share one group. A
			            // GroupName such as 'Record' joins the built-in record group instead of
			            // becoming a custom group.
			            if (!String.IsNullOrEmpty(btn.GroupName))
                            groupingName = btn.GroupName.ToLower();
                        else
				            groupingName = "__custom__";
			            break;
                }

                if (!String.IsNullOrEmpty(groupingName))
		        {
			        if (! GroupKeyedButtons.ContainsKey(groupingName))
				        GroupKeyedButtons.Add(groupingName, new List<Button>());

			        GroupKeyedButtons[groupingName].Add(btn);
		        }
	        }

	        // Now we have groupings and stuff...
	        this.Items.Clear();

	        // Close always comes first, followed by a spacer. That spacer stops the next group
	        // from adding a second one, and it is trimmed at the end if nothing follows it.
	        if (CloseButton != null)
	        {
		        Button spacer = new Button();

		        spacer.PredefinedType = Button.PredefinedButtons.Spacer;

		        this.Items.Add(CloseButton);
		        this.Items.Add(spacer);
	        }

	        List<Button> pagenavButtons = GroupKeyedButtons["pagenav"];
	        List<Button> recordButtons  = GroupKeyedButtons["record"];
	        List<Button> editButtons    = GroupKeyedButtons["edit"];
	        List<Button> criticalButtons= GroupKeyedButtons["critical"];
            List<Button> infoButtons    = GroupKeyedButtons["info"];
	        List<Button> customButtons  = GroupKeyedButtons["__custom__"];
            
            // Pagenav never gets a leading spacer. Record gets one only when both it and pagenav
            // have two or more buttons. Edit gets one only when it has two or more and either
            // record has two or more, or record is empty and pagenav has two or more. For example,
            // pagenav 2, record 1, edit 3 gives no spacers among these groups, while pagenav 2,
            // record 0, edit 2 puts a spacer before edit.
            AddGrouping(pagenavButtons, false);

            AddGrouping(recordButtons, recordButtons.Count > 1 && pagenavButtons.Count > 1 );
            AddGrouping(editButtons,   editButtons.Count   > 1 && (recordButtons.Count > 1 || (recordButtons.Count == 0 && pagenavButtons.Count > 1)));

            // Critical, info, every named custom group and the no-name group each ask for a
            // spacer. AddGrouping still skips it when Items is empty or already ends in a spacer.
            AddGrouping(criticalButtons,true);
            AddGrouping(infoButtons, true); // we always want a divider between any other group and the info group

            // Keys holds every group name collected above. The helper drops the built-in names and
            // sorts the rest, so named groups appear alphabetically whatever order their buttons
            // were met in.
            ICollection<String> customGroupNames = GetCustomGroupNames(GroupKeyedButtons.Keys);

            foreach (string customGroupName in customGroupNames)
            {
                AddGrouping(GroupKeyedButtons[customGroupName], true);
            }

            AddGrouping(customButtons, true);

            // Groups never end in a spacer, so this trims only the spacer added after Close, for
            // example when Close is the only shown button.
            if ((this.Items.Count > 0) && (Items[Items.Count - 1].PredefinedType == Button.PredefinedButtons.Spacer))
            {
                Items.RemoveAt(Items.Count - 1);
            }
        }

        /// <summary>
        /// Gets a Sorted list of group names
        /// 
        /// excludes groups: pagenav, record, edit, critical, info, __custom__
        /// </summary>
        /// <param name="groupNames"></param>
        /// <returns></returns>
        private List<string> GetCustomGroupNames(ICollection<String> groupNames)
	    {
		    List<String> customGroupNames = new List<String>();

		    // The comparisons are exact. They still match the built-in names because
		    // ReorderButtons lower-cases every GroupName before using it as a key.
		    foreach (String groupName in groupNames)
		    {
			    if (String.IsNullOrEmpty(groupName))
				    continue;
			    if (groupName == "pagenav")
				    continue;
			    if (groupName == "record")
				    continue;
			    if (groupName == "edit")
				    continue;
			    if (groupName == "critical")
				    continue;
			    if (groupName == "info")
				    continue;
			    if (groupName == "__custom__")
				    continue;

			    customGroupNames.Add(groupName);
		    }
            
            // List.Sort uses the default culture-sensitive string comparison, so 'alpha' comes
            // before 'beta', and the order of some names can vary with the current culture.
            customGroupNames.Sort();

		    return customGroupNames;
	    }

        /// <summary>
        /// This will add the List of buttons to the toolbar, preceded by a spacer
        /// when a splitter is requested and the toolbar does not already end with one.
        /// </summary>
        /// <param name="buttons">the list of buttons to add</param>
        /// <param name="includeSplitter">true if a spacer should separate this group from the previous one</param>
	    private void AddGrouping(List<Button> buttons, bool includeSplitter)
	    {
		    // An empty group adds nothing, not even a spacer, so an empty group between two others
		    // cannot cause two spacers in a row.
		    if (buttons.Count > 0)
		    {
                // Making sure adding the splitter doesn't make us have two splitters in a row.
			    Button spacer = new Button();

			    spacer.PredefinedType = Button.PredefinedButtons.Spacer;
                spacer.Visible = true;

                // With includeSplitter true, the spacer goes in only when Items already has an
                // entry that is not a spacer. So spacers added here never start Items and never
                // follow another spacer.
                if (includeSplitter && Items.Count > 0 && Items[Items.Count - 1].PredefinedType != Button.PredefinedButtons.Spacer)
                {
                    this.Items.Add(spacer);
                }

                foreach (Button btn in buttons)
				    this.Items.Add(btn);
		    }
	    }

	    /// <summary>
	    /// base.Render is not called, so the control writes nothing to output itself. Its whole
	    /// output is the script it queues on the page.
	    /// </summary>
	    protected override void Render(HtmlTextWriter output)
		{
			if (ChildControlsCreated == false)
			{
				CreateChildControls();
			}

            // Only pages implementing IWelririxPage get any output; on other pages nothing at all
            // is rendered.
            if (this.Page is IWelririxPage)
            {
                IWelririxPage page = this.Page as IWelririxPage;
                string viewID = page.ViewId;

                StringBuilder script = new StringBuilder();

                JSONArray controls = new JSONArray();

                // Runs on every render and replaces the contents of Items. Buttons it drops stay
                // dropped for any later read of Items or SpacerCount on this instance.
                ReorderButtons();

                // Reads Items, not Controls. The spacers ReorderButtons creates exist only in
                // Items, so they are included here, and each one goes through the same Visible and
                // right checks.
                foreach (Control ctlBtn in this.Items)
                {
                    if (!ctlBtn.Visible)
                        continue;

                    Button btn = ctlBtn as Button;


                    bool allowViewRendering = AccessUtils.HasRight(btn, btn.ViewAccessId);

                    if (allowViewRendering)
                    {
                        // Every rendered button is switched to relative positioning before its
                        // options are read, replacing any POSITION style set on it.
                        btn.Style["POSITION"] = "relative";
                        ControlBag configBag = btn.GetControl(page);
                        controls.Add(configBag.Options);
                    }
                }
               
                // For example, a view id of V1 with two shown buttons produces SetNavi('V1',
                // followed by the array text holding both option sets and a closing parenthesis.
                script.AppendFormat("SetNavi('{0}', {1});"
                    , viewID
                    , controls.ToString()
                    );

                // The script reaches the page as an init command rather than through the
                // HtmlTextWriter.
                page.AddInitCommand(new CmdRenderScript(script.ToString()));
            }
		}

		#region HideParentProperties

		/// <summary>
		/// Every override in this region only passes through to the base member. The attributes
		/// hide it from the property grid, the editor and data binding, and mark it Obsolete with a
		/// message without making its use an error.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Drawing.Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Drawing.Color BorderColor
		{
			get
			{
				return base.BorderColor;
			}
			set
			{
				base.BorderColor = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}
			set
			{
				base.BorderStyle = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.Unit BorderWidth
		{
			get
			{
				return base.BorderWidth;
			}
			set
			{
				base.BorderWidth = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.Unit Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override string CssClass
		{
			get
			{
				return base.CssClass;
			}
			set
			{
				base.CssClass = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.FontInfo Font
		{
			get
			{
				return base.Font;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override System.Drawing.Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override string AccessKey
		{
			get
			{
				return base.AccessKey;
			}
			set
			{
				base.AccessKey = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override bool EnableViewState
		{
			get
			{
				return base.EnableViewState;
			}
			set
			{
				base.EnableViewState = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override short TabIndex
		{
			get
			{
				return base.TabIndex;
			}
			set
			{
				base.TabIndex = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override string ToolTip
		{
			get
			{
				return base.ToolTip;
			}
			set
			{
				base.ToolTip = value;
			}
		}

		#endregion

	}

	public class NavigationBarDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			NavigationBar navigationBar = this.Component as NavigationBar;
			string html = "";

		    // Draws a black-bordered placeholder at the control's LEFT and TOP styles, with no
		    // buttons. The constructor sets LEFT to 0px but not TOP, so TOP prints blank unless
		    // markup sets it.
		    html = string.Format(@"<DIV style='position: absolute; left: {0}; top: {1}; border:1px solid black'>Navigation Bar</DIV>",
		                         navigationBar.Style["LEFT"],
		                         navigationBar.Style["TOP"]
		                         );
			return html;
		}

	}

	public class NavBarControlBuilder : ControlBuilder
	{
		public override Type GetChildControlType(String tagName, IDictionary attributes)
		{
			// Matches on the end of the lower-cased tag name, so a tag ending in 'button' in any
			// letter case is built as a Button. Every other tag gets null from this builder.
			if (tagName.ToLower().EndsWith("button"))
				return typeof(Button);

			else
				return null;
		}

		/// <summary>
		/// Literal text between child tags, whitespace included, is discarded instead of being
		/// added as a child.
		/// </summary>
		public override void AppendLiteralString(String s)
		{
			return;
		}

	}



}
