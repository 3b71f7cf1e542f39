/*
 * Renders an attachments panel as an empty fieldset and hands the page a property bag describing
 * it, queued on the page's Commands collection. Setting src stores the link collection, derives
 * the parent key, its type name and the parent moniker, and then sets the inquire-button defaults
 * from the EDMS catalogs; Render later reads all of this. At render time the bag also gets the
 * user's add, view and delete rights, localized captions and the attachments the user may view,
 * each flagged with whether it may be deleted. The host page must implement IWelririxPage, since
 * ViewId and Render cast Page to it.
 */
namespace Welririx.UI.Web.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Resources;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.Core.Data;
    using Welririx.Core.Attachments;
    using Control = System.Web.UI.Control;

    [ToolboxData("<{0}:AttachmentsCtl runat=server></{0}:AttachmentsCtl>")]
    [Designer(typeof(AttachmentsCtlDesigner))]
    public class AttachmentsCtl : WebControl, IBinding, IWelririxControl, ITextControl
    {
        public const string ElementName = "ATTACHMENTSCTL";

        private string _Text;
        private ScriptManager _ScriptManager;
        /// <summary>
        /// Set only through src and null until then; while null, GetAttachments returns an empty
        /// array and Render leaves out the canAdd, canView and canDelete flags.
        /// </summary>
        private IAttachmentLinkCollection _LinkedAttachments;
        private string _Path = "";
        private string _Bind;
        private bool _InquireButtonEnabled;
        private bool _InquireButtonVisible;
        private string _InquireToolTip;
        /// <summary>
        /// Parent key value as text. _KeyType holds the full .NET type name of that key and
        /// _ParentMoniker the type name of the object given to src; all three stay null until src
        /// is set, and Render sends empty strings for a null moniker or key type.
        /// </summary>
        private string _ParentKey;
        private string _ParentMoniker;
        private string _KeyType;
        private ImageFormat _FormatType = ImageFormat.Png;
        /// <summary>
        /// The default of 800 acts as a marker: Render treats an unchanged 800 as a request to
        /// follow the right edge with a minimum width of 400.
        /// </summary>
        private int _width = 800;
        private bool _FollowsRightEdge;
        private bool _ShowSetDefaultCommand;
        private int _AddAccessId;
        private int _ViewAccessId;
        private int _DeleteAccessId;
        private bool _StartMaximized = true;

        /// <summary>
        /// The Application ID of the context where the control is being used.
        /// </summary>
        public string ParentAppletId { get; set; }
        /// <summary>
        /// The script manager is created over this control's ViewState and Context at construction,
        /// so OnPreRender can use it; the three access ids start at zero.
        /// </summary>
        public AttachmentsCtl()
        {
            _ScriptManager = new ScriptManager(this, this.ViewState, this.Context);
            _ScriptManager.NamespacePrefix = "h";
            _FollowsRightEdge = false;
            Height = 18;
            _AddAccessId = 0;
            _ViewAccessId = 0;
            _DeleteAccessId = 0;
        }

        [Category("Access")]
        [Description("View Access ID - To show or hide All thumbnails and attachments")]
        public int ViewAccessId
        {
            get { return _ViewAccessId; }
            set { _ViewAccessId = value; }
        }

        [Category("Access")]
        [Description("Add Access ID - Add Button is visible or hidden")]
        public int AddAccessId
        {
            get { return _AddAccessId; }
            set { _AddAccessId = value; }
        }

        [Category("Access")]
        [Description("Delete Access ID - Delete command of each attachment is visible or hidden")]
        public int DeleteAccessId
        {
            get { return _DeleteAccessId; }
            set { _DeleteAccessId = value; }
        }

        [Browsable(false)]
        public string ViewId
        {
            get
            {
                return ((IWelririxPage)Page).ViewId;
            }
        }

        public string Bind
        {
            get { return _Bind; }
            set { _Bind = value; }
        }

        [Category("Appearance")]
        [Description("Enable or Disable the Inquire Button.")]
        public bool InquireButtonEnabled
        {
            get { return _InquireButtonEnabled; }
            set { _InquireButtonEnabled = value; }
        }

        [Category("Appearance")]
        [Description("Show or Hide the Inquire Button.")]
        public bool InquireButtonVisible
        {
            get { return _InquireButtonVisible; }
            set { _InquireButtonVisible = value; }
        }

        [Category("Appearance")]
        [Description("The tool tip text for the Inquire Button.")]
        public string InquireToolTip
        {
            get { return _InquireToolTip; }
            set { _InquireToolTip = value; }
        }

        /// <summary>
        /// Write-only entry point that binds the control to a component, which must implement
        /// IAttachmentLinkCollection or the cast throws. It has to run before Render;
        /// InquireButtonSetDefaults reads the stored collection's UserInfo, so this setter calls it
        /// only as its last step.
        /// </summary>
        public Welririx.Core.Business.IComponent src
        {
            set
            {
                _LinkedAttachments = (IAttachmentLinkCollection)value;
                // Prefers the first primary-key column that is not a foreign key to attachments.
                // For example, a link table keyed by (OrderId, AttachmentId) yields the OrderId
                // column, whose current value becomes the parent key; if that value is null, key
                // and key type keep their earlier values.
                string keyname = GetPrimaryKeyName(_LinkedAttachments);
                if (!string.IsNullOrEmpty(keyname))
                {
                    object _key = _LinkedAttachments.GetProperty(keyname);
                    if (_key != null)
                    {
                        _ParentKey = _key.ToString();
                        _KeyType = _key.GetType().ToString();
                    }
                }
                else
                {
                    // Every primary-key column points at attachments, so the collection's own
                    // PrimaryKey value and type are used instead.
                    _ParentKey = _LinkedAttachments.PrimaryKey.ToString();
                    _KeyType = _LinkedAttachments.PrimaryKey.GetType().ToString();
                }

                // The moniker is the runtime type name of the bound component, not a value read
                // from it.
                _ParentMoniker = value.GetType().ToString();
                InquireButtonSetDefaults();
            }
        }

        [DefaultValue("")]
        [Bindable(true)]
        [Category("Appearance")]
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        /// <summary>
        /// Whether the control is maximized on initial render.
        /// </summary>
        [Category("Appearance")]
        [Description("Whether the control is maximized on initial render.")]
        public virtual bool StartMaximized
        {
            get { return _StartMaximized; }
            set { _StartMaximized = value; }
        }

        [Category("Appearance")]
        [Description("The image format for the thumbnail. (e.g.: \"gif\", \"png\")")]
        public string ThumbnailFormat
        {
            get
            {
                return _FormatType.ToString();
            }
            set
            {
                // Matching is case-insensitive and accepts only the three-letter extensions;
                // "jpeg", "tiff" or any other text falls to the default branch and selects Png.
                switch (value.ToLower())
                {
                    case "jpg":
                        _FormatType = ImageFormat.Jpeg;
                        break;
                    case "png":
                        _FormatType = ImageFormat.Png;
                        break;
                    case "gif":
                        _FormatType = ImageFormat.Gif;
                        break;
                    case "tif":
                        _FormatType = ImageFormat.Tiff;
                        break;
                    default:
                        _FormatType = ImageFormat.Png;
                        break;
                }
            }
        }

        public int CtlWidth
        {
            get { return _width; }
            set { _width = value; }
        }

        [Category("Layout")]
        public bool FollowsRightEdge
        {
            get { return _FollowsRightEdge; }
            set { _FollowsRightEdge = value; }
        }

        public bool ShowSetDefaultCommand
        {
            get { return _ShowSetDefaultCommand; }
            set { _ShowSetDefaultCommand = value; }
        }

        /// <summary>
        /// Walks the schema's primary-key names in order and returns the CommonID of the first
        /// column whose FKeyAsCommonID, compared in lowercase, is not the attachment table. It
        /// returns null when no key column qualifies, which src takes as the cue to use PrimaryKey.
        /// </summary>
        public static string GetPrimaryKeyName(IAttachmentLinkCollection links)
        {
            string retVal = null;
            SchemaTable st = links.GetTheSchemaTable();
            SchemaColumn sc;
            foreach (string s in st.PrimaryKeyColl)
            {
                sc = st.Columns.GetByName(s);
                if (sc.FKeyAsCommonID.ToLower() != "core.attachments.attachment")
                {
                    retVal = sc.CommonID;
                    break;
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// The view-access check on the whole collection comes first. Each link is then checked
        /// against the per-catalog rights "Resource/Attachments Catalog/&lt;CatalogID&gt;/View
        /// Attachment" and "/Delete Attachment". Links the user may not view are dropped, while the
        /// delete right only sets showDeleteCommand, so a viewable but undeletable attachment still
        /// appears.
        /// </summary>
        protected JSONArray GetAttachments()
        {
            JSONArray json = new JSONArray();
            if (_LinkedAttachments != null && _LinkedAttachments.UserInfo.HasAccess(ViewAccessId))
            {
                IAttachment a;
                bool viewAllowed, deleteAllowed;

                foreach (IAttachmentLink al in _LinkedAttachments)
                {
                    a = al.Attachment;
                    viewAllowed = _LinkedAttachments.UserInfo.HaveAccRight(String.Concat("Resource/Attachments Catalog/", al.Attachment.Catalog.CatalogID, "/View Attachment"), String.Concat("Resource/Attachments Catalog/", al.Attachment.Catalog.CatalogID, "/View Attachment"));
                    deleteAllowed = _LinkedAttachments.UserInfo.HaveAccRight(String.Concat("Resource/Attachments Catalog/", al.Attachment.Catalog.CatalogID, "/Delete Attachment"), String.Concat("Resource/Attachments Catalog/", al.Attachment.Catalog.CatalogID,"/Delete Attachment"));

                    if (viewAllowed)
                    {
                        // The thumbnail URL joins the catalog's ThumbnailPath and the ThumbFile
                        // under a leading slash: path "thumbs" with file "a.png" gives
                        // "/thumbs/a.png". isGraphic is decided from the file name, AttachmentID.
                        JSONObject jsonAttachment = new JSONObject()
                            .Add("attachmentKey", a.AttachmentKey)
                            .Add("catalogKey", a.Catalog.AttachmentsCatalogKey)
                            .Add("filename", a.AttachmentID)
                            .Add("thumbnailUrl", string.Format("/{0}/{1}", a.Catalog.ThumbnailPath, a.ThumbFile))
                            .Add("description", a.Description)
                            .Add("isGraphic", ImageUtility.IsKnownGraphicType(a.AttachmentID))
                            .Add("moniker", a.Catalog.MonikerName)
                            .Add("showDeleteCommand", deleteAllowed);
                        json.Add(jsonAttachment);
                    }
                }
            }
            return json;
        }

        /// <summary>
        /// Set the Inquire Button Defaults
        /// </summary>
        public void InquireButtonSetDefaults()
        {
            IAttachmentsCatalogCollection coll =
                (IAttachmentsCatalogCollection)ServerApplication.NewComponent("Welririx.Core.Attachments.AttachmentsCatalogCollection", this._LinkedAttachments.UserInfo);

            if (coll != null)
            {
                if (coll.GetEDMSProviderNames().Count == 0)
                {
                    this.InquireButtonVisible = false;
                    return;
                }

                this.InquireButtonVisible = true;
                if (coll.GetEDMSCatalogNames().Count == 0)
                {
                    //Disable the Inquire Button
                    this.InquireButtonEnabled = false;
                    this.InquireToolTip = "No Catalogs setup for EDMS providers";
                    return;
                }
                else if (coll.GetEDMSCatalogNames().Count == 1)
                {
                    //Inquire Button is Enabled, with tool tip directing to EDMS
                    this.InquireButtonEnabled = true;
                    this.InquireToolTip = "Search for documents in " + coll.GetEDMSCatalogNames()[0];
                    return;
                }
                else
                {
                    //Inquire Button is Enabled, with a generic tool tip
                    this.InquireButtonEnabled = true;
                    this.InquireToolTip = "Search for documents in multiple EDMS";
                    return;
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Script registration runs before the base pre-render step, using the ViewState and
            // Context current at that point.
            _ScriptManager.PreRenderScripts(this.ViewState, this.Page, this.Context);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Writes only an empty fieldset whose id is the ClientID and queues the describing bag on
        /// the page's Commands, so the visible content depends on that bag.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            ControlBag json = new ControlBag("ipsAttachment");
            json.Add("id", this.ClientID);
            json.Add("position", Style["POSITION"]);
            json.Add("left", "0px");
            json.Add("top", ServerControlUtils.AddPixels(Style["TOP"]));
            // Width is captured before the special case below. With the default 800, the bag gets
            // width "800", minWidth and ctlWidth "400", and followsRightEdge becomes true; any
            // other value, say 600, is sent unchanged as all three. The fields themselves change,
            // so a second Render sees 400 and skips this case.
            string originalWidth = _width.ToString();
            if (_width == 800)
            {
                _FollowsRightEdge = true;
                _width = 400;
            }
            json.Add("minWidth", _width.ToString());
            json.Add("width", originalWidth);
            json.Add("parentKey", _ParentKey);
            if (_ParentMoniker != null)
            {
                json.Add("parent", _ParentMoniker.ToString());
            }
            else
            {
                json.Add("parent", "");
            }
            if (_KeyType != null)
            {
                json.Add("keyType", _KeyType);
            }
            else
            {
                json.Add("keyType", "");
            }
            json.Add("imageType", _FormatType.ToString());
            json.Add("bind", Bind);
            json.Add("ctlWidth", _width.ToString());
            json.Add("showSetDefaultCommand", _ShowSetDefaultCommand);
            // Keeps BasePath up to the first occurrence of "client" in any letter case:
            // "/app/Client/" gives "/app/".
            string basePath = ((IWelririxPage)Page).BasePath.Substring(0, ((IWelririxPage)Page).BasePath.ToLower().IndexOf("client"));
            json.Add("basePath", basePath);
            json.Add("startMaximized", StartMaximized);
            json.Add("inquireButtonEnabled", InquireButtonEnabled);
            json.Add("inquireButtonVisible", InquireButtonVisible);
            json.Add("followsRightEdge", FollowsRightEdge);
            
            // The three right flags are sent only once src has supplied a collection with
            // UserInfo.
            if (_LinkedAttachments != null)
            {
                json.Add("canAdd", _LinkedAttachments.UserInfo.HasAccess(AddAccessId));
                json.Add("canView", _LinkedAttachments.UserInfo.HasAccess(ViewAccessId));
                json.Add("canDelete", _LinkedAttachments.UserInfo.HasAccess(DeleteAccessId));
            }

            // The tooltip key is left out when null or empty, as happens when src never ran or no
            // EDMS provider exists.
            if (_InquireToolTip != null && _InquireToolTip.Length > 0)
            {
                json.Add("inquireToolTip", _InquireToolTip);
            }

            // Each caption is loaded from the string table under "attachments_" plus a suffix, for
            // example "attachments_DeleteAttachment".
            const String LocalizeTag = "attachments";

            JSONObject localized = new JSONObject()
                .Add("_textDeleteAttachment", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_DeleteAttachment"))
                .Add("_textSetAsDefault", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_SetAsDefault"))
                .Add("_textConfirmDelete", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_ConfirmDelete"))
                .Add("_textNewAttachment", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_NewAttachment"))
                .Add("_textExistingAttachment", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_ExistingAttachment"))
                .Add("_textNewDocument", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_NewDocument"))
                .Add("_textInquire", ServerApplication.Strings.LoadLocalString(LocalizeTag + "_Inquire"));

            json.Add("localizedStrings", localized);
            json.Add("vid", ViewId);
            // The attachment list is built here, at render time, so it reflects the collection and
            // the user's rights as they are now.
            json.Add("attachments", GetAttachments());
            output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            output.RenderBeginTag(HtmlTextWriterTag.Fieldset);
            output.RenderEndTag();

            ((IWelririxPage)Page).Commands.Add(json);
        }
    }

    /// <summary>
    /// Design-time preview: an absolutely positioned, bordered table at the control's LEFT and TOP
    /// style values, sized by Width and Height and showing the ClientID.
    /// </summary>
    public class AttachmentsCtlDesigner : System.Web.UI.Design.ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            AttachmentsCtl control = Component as AttachmentsCtl;
            return string.Format("<table style='position:absolute; left:{3}; top:{4};' border=1 cellpadding=0 cellspacing=0 width={0} height={1}><tr><td width={0} height={1}>{2}</td></tr></table>", control.Width, control.Height, control.ClientID, control.Style["LEFT"], control.Style["TOP"]);
        }
    }

}
