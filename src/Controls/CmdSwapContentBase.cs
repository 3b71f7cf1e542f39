namespace Welririx.UI.Web.Controls {
	using System;
	using System.ComponentModel;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Collections.Specialized;
	using System.Data;
	using System.IO;
	using System.Linq;

	using Welririx.Core;
	using Welririx.Core.Extensions;

	/// <summary>
	/// Base class for commands that replace the contents of a client placeholder, either with a
	/// control loaded from m_Url or with the literal m_Contents.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class CmdSwapContentBase : Command, IPageDependantCommand, ILocationCommand {
		#region "Member Variables"
		protected string m_Dest;
		protected string m_Url;
		protected string m_Contents;
		protected string m_Moniker;
		protected string m_AppID;
		protected Control m_Control = null;
        protected Page m_Page;			// So we can reference the controls on the page doing the swap
        protected bool m_ErrorState = false;	// If any errors occur, will set this to true to avoid infinity loops
		#endregion

        public Page DependentPage {
            get {
                return m_Page;
            }
            set {
                m_Page = value;
            }
        }

		#region "ILocationCommand interface"
		public string Destination {
			get {
				return m_Dest;
			}
		}

		public string URL {
			get {
				return m_Url;
			}
		}

		public bool OpensNewWindow {
			get {
				return false;
			}
		}

		public Control Content {
			get {
				return m_Control;
			}
		}

		public string Moniker {
			get {
				return m_Moniker;
			}
			set {
				m_Moniker = value;
			}
		}

		public string AppletID {
			get {
				return m_AppID;
			}
			set {
				m_AppID = value;
			}
		}

		/// <summary>
		/// Builds the child controls so they exist before rendering.
		/// </summary>
		public Result PreloadChildControls() {
			this.CreateChildControls();
			return Result.Success;
		}

		/// <summary>
		/// This will recursively preload controls in the control tree until all controls are of type UserControl.  The method will also load any
		/// embedded UserControls. 
		/// </summary>
		public Result PreloadChildControlsRecursive() {
			Result retVal = Result.Success;
			
			this.CreateChildControls();
			if (this.Content != null) {
				retVal = PreloadControlRecursive(this.Content);
			}
	
			return retVal;
		}

        /// <summary>
        /// If true, disposes the contents of the current control, before replacing it.
        /// This is useful when replacing an Applet with another applet that contains
        /// content associated with the previous applet (IFrames).
        /// </summary>
        bool _disposePreviousContent = false;

        public bool DisposePreviousContent {
            get {
                return _disposePreviousContent;
            }
            set {
                _disposePreviousContent = value;
            }
        }

		/// <summary>
		/// First loads every nested UserControlContainer. Then it loads each direct AssetControl
		/// child and recurses into it. It stops at the first failure.
		/// </summary>
		public Result PreloadControlRecursive(Control control) {
			Result retVal = Result.Success;
		
			// First see if there is an applet to be loaded
			foreach (UserControlContainer cont in control.Controls.Cast<Control>().Descendants(c => c.Controls.Cast<Control>()).OfType<UserControlContainer>().Select(cont => cont)) {
				// Found one, so load it.  May have nested applets within applets that were not previously loaded.
				retVal = cont.LoadAppletContent();
				
				if (retVal.HasFailed) {
					break;
				}
			}

			if (retVal.HasFailed) {
				return retVal;
			}

			// Now look for assets to be loaded
			foreach (AssetControl assetControl in control.Controls.Cast<Control>().Where(cont => cont is AssetControl).Select(cont => (AssetControl) cont)) {
				retVal = assetControl.LoadAssetContent();

				if (retVal.IsSuccess) {
					retVal = PreloadControlRecursive(assetControl);
				}
				if (retVal.HasFailed) {
					break;
				}
			}

			return retVal;
		}
		#endregion

		#region Control Overrides 
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender (e);
			if (m_Control == null) {
				this.CreateChildControls();
			}
		}

		protected override void CreateChildControls() {
			// After a failure, m_ErrorState stops further load attempts, which would otherwise be
			// retried on every call.
			if (m_Control == null && !m_ErrorState) {
				if (m_Url != null && m_Url.Length > 0) {
					try {
						ServerApplication.LogEntry("CmdSwapContentBase.CreateChildControls", ResultSeverity.DEBUG, 0, "Started LoadContent(" + m_Url + ")");
						// So we preload the controls needed by the tree from the page we are doing the swap in
						if (m_Page != null) {
							// The dependent page is preferred, so the controls are loaded in the
							// context of the page that does the swap.
							m_Control = m_Page.LoadControl(m_Url);
						} else if (this.Page != null) {
							m_Control = this.Page.LoadControl(m_Url);
						} else {
							/// The precondition of the parent page required to swap the applet is missing
							m_ErrorState = true;
							throw new ResultException(new Result(ResultEvent.INVALID_PRECONDITION, ResultSeverity.ERROR, "Cannot load children without a page reference"));
						}
						ServerApplication.LogEntry("CmdSwapContentBase.CreateChildControls", ResultSeverity.DEBUG, 0, "Finished LoadContent(" + m_Url + ")");
					} catch (Exception e) {
						m_ErrorState = true;
						throw new ResultException(new Result(ResultEvent.UNKNOWN_ERROR, ResultSeverity.ERROR, String.Format("Exception loading sub-page from '{0}'", this.m_Url), e));						
					}
				} else {
					/// Check what the constructor was called with
					m_ErrorState = true;
					throw new ResultException(new Result (ResultEvent.INVALID_ARGUMENT, ResultSeverity.PRODUCTION_WARNING, "Cannot load contents without a url"));
				}
			}
			// Adds the control only once, however many times this is called.
			if (m_Control != null && !this.Controls.Contains(m_Control)) {
				this.Controls.Add(m_Control);
			}
		}

		protected override void Render(HtmlTextWriter writer) {
			string sContents = null;
			string controls = string.Empty;

			if (m_Control != null) {				
				StringBuilder sb = new StringBuilder();
				TextWriter tw = new StringWriter(sb);

                HtmlTextWriter htw = new HtmlTextWriter(tw);

                CommandContainer m_Parent = this.Parent as CommandContainer;
                if (m_Parent != null) {
                    // Inside a CommandContainer, the children render within its control-init
                    // context, and that context returns the client control definitions.
                    controls = m_Parent.ControlInitWithinContext(() => { RenderChildren(htw); }, false);
                } else {
                    RenderChildren(htw);
                }

				sContents = JSUtils.EscapeString(sb.ToString().Trim());
			} else if (m_Contents != null) {
				sContents = JSUtils.EscapeString(m_Contents.Trim());
			} else {
				sContents = "";
			}

			// Generate and write the JavaScript for the swap
			writer.Write("var placeholder = cview.getControl('" + m_Dest + "', 'ipsPlaceholder'); if(placeholder){ var swapOptions = {};");
            
            if (_disposePreviousContent) {
                writer.WriteLine("swapOptions.disposePreviousContent=true;");
            } 
			writer.WriteLine("swapOptions.url='" + m_Url + "';");

			if (sContents.Length > 0) {
				StringBuilder scriptText = new StringBuilder();
				string html;
				StringCollection attribs;
				StringCollection scriptBlocks;
				Result _resultContent = JSUtils.ParseContent(out html, out attribs, out scriptBlocks, sContents);
				if (_resultContent.IsSuccess) {
					// Only as many script blocks are used as there are attribute entries. This
					// assumes the two lists have the same length.
					for (int i = 0; i < attribs.Count; i++) {
						scriptText.Append(JSUtils.UnescapeString(scriptBlocks[i].Trim()));
					}
					writer.Write("swapOptions.html=\"" + html.Trim() + "\";");
					writer.Write("swapOptions.script= function() {" + scriptText.ToString() + "};");
				} else {
					throw new ResultException(_resultContent);
				}
			} else {
				writer.Write("swapOptions.html='';");
			}

            if (_disposePreviousContent) {
                writer.WriteLine("if(instance.CollectGarbage) { instance.CollectGarbage(); } ");
            }
			
			if (!String.IsNullOrWhiteSpace(controls)) {
				writer.WriteLine("swapOptions.controls={0};", controls);
			}
			if (m_AppID != null) {
				// Argument {0} is not used in this format; only m_AppID is written.
				writer.WriteLine("swapOptions.apid='{1}';", m_Dest, m_AppID);
			}
			if (m_Moniker != null) {
				writer.WriteLine("swapOptions.monk='{1}';", m_Dest, m_Moniker);
			}
			writer.WriteLine("placeholder.swap(swapOptions);");
			// When the placeholder is missing, a client error event is raised with the applet
			// details instead of swapping.
			writer.Write("}else { fireClientErrorEvent('Command script block error','Could not find container " + m_Dest + " as a base to swap contents','<UCC apid=\"" + m_AppID + "\" monk=\"" + m_Moniker + "\" src=\"" + m_Url + "\"/>'); }");
		}
		#endregion
	}
}
