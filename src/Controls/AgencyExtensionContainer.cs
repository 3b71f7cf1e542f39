using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls
{
    [Designer(typeof(Welririx.UI.Web.Controls.UserControlContainerDesigner))]
    public class AgencyExtensionContainer : UserControlContainer
    {
        #region Constants

        /// <summary>
        /// Element name for this container type.
        /// </summary>
        public const string ElementName = "AGENCYEXTENSIONCONTAINER";

        #endregion Constants

        #region Fields

        private string m_ParentMoniker;
        private string m_ChildMoniker;        
        private string m_ParentProp;
        private string m_ChildProp;
        private string m_LinkedPageName;
        private bool m_HasControl;
        private bool m_IsLoaded;
        private Core.Business.IComponent m_Parent;
        private Core.Business.IComponent m_Child;
        private string m_ParentComplistId;

        #endregion Fields

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public new string Bind
        {
            get
            {
                return base.Bind;
            }
            set
            {
                base.Bind = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool HasControl
        {
            get
            {
                return m_HasControl;
            }
            set
            {
                m_HasControl = value;
            }
        }


        /// <summary>
        /// The moniker of the component in the parent applet
        /// </summary>
        [Category("Agency Extension"), 
        Description("Moniker of the parent component within the Welririx applet")]
        public string ParentMoniker
        {
            get
            {
                return m_ParentMoniker;
            }
            set
            {
                m_ParentMoniker = value;
            }
        }

        /// <summary>
        /// The moniker of the component in the child applet
        /// </summary>
        [Category("Agency Extension"), 
        Description("Moniker of the child component within the agency applet")]
        public string ChildMoniker
        {
            get
            {
                return m_ChildMoniker;
            }
            set
            {
                m_ChildMoniker = value;
            }
        }


        /// <summary>
        /// The property being used to link the two components
        /// </summary>
        [Category("Agency Extension"),
        Description("Property on the parent component that links with the agency component")]        
        public string ParentProperty
        {
            get
            {
                return m_ParentProp;
            }
            set
            {
                m_ParentProp = value;
            }
        }
        [Category("Agency Extension"), 
        Description("Property on the child component that links to the hansens applet component")]
        public string ChildProperty
        {
            get
            {
                return m_ChildProp;
            }
            set
            {
                m_ChildProp = value;
            }
        }


        /// <summary>
        /// The name that will be used in context.xml to identify the set of extensions to run.
        /// </summary>
        [Description("Page that links to this agency extension.  Name is specified in agency personalization file")
        ,Category("AgencyExtension")]
        public string LinkedPageName
        {
            get
            {
                return m_LinkedPageName;
            }
            set
            {
                m_LinkedPageName = value;
            }
        }

        [Category("AgencyExtension")]
        [Description("Complist Id of the parent component.  Name is specified in agency personalization file")]
        public string ParentComplistId
        {
            get { return m_ParentComplistId; }
            set { m_ParentComplistId = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public Welririx.Core.Business.IComponent ParentComponent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Welririx.Core.Business.IComponent ChildComponent
        {
            get
            {
                return m_Child;
            }
            set
            {
                m_Child = value;
            }
        }

        #endregion Properties

        #region Constructors

        public AgencyExtensionContainer()
        {
            // The default size is used for the designer and the parameterless path; the
            // constructor that takes settings replaces it.
            this.Width = 100;
            this.Height = 100;
            this.HasControl = false;
        }

        /// <summary>
        /// Called by PageConfiguration when creating agency extensions.
        /// </summary>
        /// <param name="linkedPageName">The name of the page to which this extension links</param>
        /// <param name="pe">The page extension that this extension is an instance of.  This has welririx parent/child info plus properties</param>
        public AgencyExtensionContainer(string linkedPageName,
            Welririx.Core.AgencyPageExtension pe)
        {
            // ok to set these as these values are straight from personalization, and anything else this method
            // might do was already done when agency web page extension was added to the page configuration
            LinkedPageName = linkedPageName;
            ParentMoniker = pe.ParentMoniker;
            ChildMoniker = pe.ChildMoniker;
            AppletId = pe.AppletName;
            // The moniker is the namespace and applet name joined with a dot, for example "Ns.App"
            // for namespace Ns and applet App.
            AppletMoniker = pe.AppletNamespace + "." + pe.AppletName;

            ParentProperty = pe.ParentProperty;
            ChildProperty = pe.ChildProperty;
            HasControl = pe.HasControl;

            // update agency extension with the parent/child components
            // in the agency applet
            ParentComponent = pe.ParentComponent;
            ChildComponent = pe.ChildComponent;

            ParentComplistId = pe.ParentCompListID;

            // agency containers always want to infinitely resize in the y direction
            // greater than content size
            ResizesToContent = true;
            // ResizesToContent and AgencyContainer are always set, whether or not there is a
            // control.
            AgencyContainer = true;

            // set sizes by whether the architect structured this extension point to have
            // a control.
            if (HasControl)
            {
                // Without a control the container is sized 0 by 0 so it takes no layout space.
                this.Width = Unit.Pixel(50);
                this.Height = Unit.Pixel(100);
            }
            else
            {
                this.Width = Unit.Pixel(0);
                this.Height = Unit.Pixel(0);
            }

            // it would always be appropriate to have a bind to the parent's 
            // property of interest in the child applet, but if one
            // needs to do it differently, using the setter will prevent bind from
            // being overwritten
            if (ParentMoniker != null && ParentMoniker.IndexOf(".") > -1)
            {
                Bind = ParentMoniker.Substring(ParentMoniker.LastIndexOf(".") + 1)
                    + "." + ParentProperty;
            }
        }

        #endregion Constructors

        #region Methods & Events

        protected override void OnLoad(EventArgs ea)
        {
            Result res = Result.Success;
            // Loading is skipped when the page says not to go on.
            if (this.Page != null && this.Page is Page && !((Page)this.Page).Proceed)
            {
                return;
            }

            // won't do anything if agency extensions are already loaded
            res = this.LoadAgencyContents();

            if (!res.IsSuccess)
            {
                // A failed load is shown in an error box instead of being thrown.
                VisualApplet.OpenErrorBox(res, (IWelririxPage)this.Page);
            }
        }

        public Core.Result LoadAgencyContents()
        {
            Core.Result result = Core.Result.Success;
            // m_IsLoaded makes loading happen once, whether it starts from OnLoad or from a swap
            // command.
            if (!m_IsLoaded)
            {
                // Without a Bind there is nothing to find the applet by, so the container is only
                // marked as loaded.
                if (Bind != null && Bind.Length > 0)
                {
                    string appletMoniker, cvName;
                    result = this.FindAppletBase(out appletMoniker, out cvName);
                    if (result.IsNoDataFound)
                    {
                        // A missing applet base is turned into an error so it isn't treated as
                        // success.
                        result = new Core.Result(53015, Core.ResultSeverity.Error, "Unable to find the applet base for the agency container object.");
                    }
                    if (result.IsSuccess)
                    {
                        string complistName = appletMoniker;
                        string cvUniqueName = cvName;
                        string eventSource = "AddChildEnhAppletEx";
                        string localControlID = this.ClientID;
                        IWelririxPage page = (IWelririxPage)this.Page;
                        // The first slot is left null; the client event reads the moniker, the
                        // page name and the container from slots 1 to 3.
                        object[] eventParms = new object[4];
                        eventParms[1] = this.AppletMoniker;
                        eventParms[2] = this.LinkedPageName;
                        eventParms[3] = this;
                        result = VisualApplet.CallEventProc(complistName, cvUniqueName, eventSource, null, localControlID, page, null, eventParms);
                    }
                }
                // Marked loaded even after a failure, so a failed load is not retried on a later
                // call.
                m_IsLoaded = true;
            }
            return result;
        }

        /// <summary>
        /// Will not render anything if no control has been specified.
        /// Will add the equivalent of a user control class to the section
        /// if the HasControl property is true.
        /// </summary>
        /// <param name="writer">HtmlTextWriter to use in rendering</param>
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.HasControl)
            {
                // The flag is set again before base rendering in case it was changed after
                // construction.
                AgencyContainer = true;
                base.Render(writer);
            }
        }

        #endregion Methods & Events
    }
}
