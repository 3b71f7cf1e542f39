/*
 * Label web control that does not draw its own content on the server: RenderInternal packs its
 * text, access, format, position and font settings into a ControlBag, appends that bag to the
 * hosting page's Commands, and writes only an empty element with the client id. Render and
 * RenderInsideTextTemplate both lead into RenderInternal; they differ in which control is checked
 * for access rights and in whether the label acts as a placeholder. Rendering changes the
 * control's own state: it can rewrite m_Text, set IsVisible to false and edit CssClass, and these
 * changes stay on the instance. LabelDesigner and HtmlCommentsDesigner return the HTML shown at
 * design time.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.Drawing.Design;
using System.Drawing;
using System.ComponentModel;
using System.Security.Permissions;
using System.Xml.XPath;
using System.Drawing.Drawing2D;
using Welririx.Core;
using System.Text.RegularExpressions;

namespace Welririx.UI.Web.Controls {
    /// <summary>
    /// Implements ITextControl and IBinding. Almost every property is a plain field wrapper; the
    /// behaviour lives in how RenderInternal turns those fields into bag entries.
    /// </summary>
    [ToolboxData("<{0}:Label runat=server></{0}:Label>")]
    [Designer(typeof(LabelDesigner))]
    public class Label : WebControl, ITextControl, IBinding {
        public const string ElementName = "LABEL";

        /// <summary>
        /// Sent as labelText. When SetInnerHtml is true, rendering overwrites this field with the
        /// sanitized text, so every later render sanitizes the already-sanitized value again.
        /// </summary>
        private string m_Text;
        /// <summary>
        /// Always added to the bag under "bind", even when null; in the designer branch it is shown
        /// as "[field]" ahead of the text.
        /// </summary>
        private string m_Bind;

        /// <summary>
        /// A non-empty value only has an effect when the zoom access check passes; it then adds
        /// infoViewer and makes the output tag an A instead of a SPAN.
        /// </summary>
        private string m_InfoViewer;

        private bool m_InfoViewerEnabled = true;

        /// <summary>
        /// Both ids are passed to AccessUtils.HasRight together with the control being checked: the
        /// label itself, or its TextTemplate parent.
        /// </summary>
        private int m_ViewAccessId;
        private int m_ZoomAccessId;

        /// <summary>
        /// Sent as visible only when view access is also granted. It is forced to false when Width
        /// and Height are both 0px, and in the designer branch a false value suppresses all output.
        /// </summary>
        private bool m_IsVisible = true;

        private bool m_AllowInternalLineBreak = false;
        /// <summary>
        /// Only sent when AllowInternalLineBreak is true, so it has no effect on single-line
        /// labels.
        /// </summary>
        private bool m_AllowWordBreak = false;
        private bool m_bPrint = true;
        private bool m_ShowLinkOnlyOnHover = false;

        private string m_ClientRule;

        private bool m_SetInnerHtml;

        public Label() {
        }

        [Description("Original value displayed in the control")]
        [Category("Data")]
        public string Text {
            set { m_Text = value; }
            get { return m_Text;  }
        }

        [Editor(typeof(Welririx.UI.Web.Controls.BindingEditor),typeof(UITypeEditor))]
        [Category("Data"),Description("The applet business object field to bind to.")]
        public string Bind {
            set { m_Bind = value; }
            get { return m_Bind; }
        }

        [Description("Access ID required to zoom in on this label")]
        [Category("Access Control")]
        public int ZoomAccessId {
            get { return m_ZoomAccessId; }
            set { m_ZoomAccessId = value; }
        }


        [Description("Access ID required to view this label.  If zero, no access checking is done.")]
        [Category("Access Control")]
        public int ViewAccessId {
            get { return m_ViewAccessId; }
            set { m_ViewAccessId = value; }
        }

        [Description("Rule method to call on the applet when clicked")]
        [Category("Welririx Rules")]
        public string InfoViewer {
            get { return m_InfoViewer; }
            set { m_InfoViewer = value; }
        }

        [Description("Client script to run when clicked")]
        [Category("Welririx Rules")]
        public string ClientRule {
            get { return m_ClientRule; }
            set { m_ClientRule = value; }
        }

        [Description("Whether the zoom is initially enabled.")]
        [Category("Welririx Rules")]
        public bool InfoViewerEnabled {
            get { return m_InfoViewerEnabled; }
            set { m_InfoViewerEnabled = value; }
        }


        [Category("Appearance"), Description("Whether to allow line breaks in the label's value.  If false a label will consist of one line ending with an ellipsis"), DefaultValue(false)]
        public bool AllowInternalLineBreak {
            get { return m_AllowInternalLineBreak; }
            set { m_AllowInternalLineBreak = value; }
        }

        [Category("Appearance"), Description("Whether to allow long words to break in the label's value when AllowInternalLineBreak is True."), DefaultValue(false)]
        public bool AllowWordBreak {
            get { return m_AllowWordBreak; }
            set { m_AllowWordBreak = value; }
        }

        [Category("Appearance")]
        [Description("Whether this control is initially visible.")]
        public bool IsVisible {
            get { return m_IsVisible; }
            set { m_IsVisible = value; }
        }

        [Category("Appearance")]
        [Description("Whether to incorporate the text value as an HTML string or plain text.  If false InnerText is set on the client.")]
        [DefaultValue(false)]
        public bool SetInnerHtml {
            get { return m_SetInnerHtml; }
            set { m_SetInnerHtml = value; }
        }

        #region Backing Variables
        // Format Types
        private EditBox.TextFormats nFmtType;
        private string szMaskFormat = "";
        /// <summary>
        /// Always sent as decimalPlaces, whatever FormatType is, so the default of 4 reaches the
        /// client unless it is changed.
        /// </summary>
        private short nDecPlaces = 4;
        private string szAreaMask = "";
        private string szPrefixMask = "";
        private string szSuffixMask = "";
        /// <summary>
        /// Has no public property; it is only used as the last piece of the Phone mask.
        /// </summary>
        private string szExtensionMask = "";
        #endregion
        #region Public Properties
        [Category("Format")]
        [Description("the text formatting style for the ExEdit box.")]
        public EditBox.TextFormats FormatType {
            get { return nFmtType; }
            set { nFmtType = value; }
        }

        /// <summary>
        /// The optional text alignment to override the text alignment set from Format Type.
        /// </summary>
        [Description("The optional text alignment to override the text alignment set from Format Type.")]
        [Category("Format")]
        public OverrideTextAlignment TextAlignmentOverride {
            // An unset value is the enum default, no_override, so the textAlignmentOverride key is
            // left out unless a real alignment is chosen.
            get;
            set;
        }

        /// <summary>
        /// The optional text alignment to override the text alignment set from Format Type.
        /// </summary>
        public enum OverrideTextAlignment {
            /// <summary>
            /// no_override is the first member, value 0, and means "send nothing". Any other member
            /// is sent by its name through ToString, for example "center".
            /// </summary>
            no_override,
            left,
            right,
            center,
            justify,
            inherit
        }

        [Description("The number of decimal places to show (and round to) when using Floating Point formatting")]
        [Category("Format")]
        public short DecimalPlaces {
            set { nDecPlaces = value; }
            get { return nDecPlaces; }
        }

        [Category("Format")]
        [Description("String to use as a mask when formatting using Mask Formatting. See ExEdit Word Document for formatting codes.")]
        public string MaskFormat {
            set { szMaskFormat = value; }
            get { return szMaskFormat; }
        }

        [Category("Format")]
        [Description("Mask formatting string for telephone field Area Codes.")]
        public string AreaFormat {
            set { szAreaMask = value; }
            get { return szAreaMask; }
        }

        [Category("Format")]
        [Description("Mask formatting string for telephone field Prefixes.")]
        public string PrefixFormat {
            set { szPrefixMask = value; }
            get { return szPrefixMask; }
        }

        [Category("Format")]
        [Description("Mask formatting string for telephone field Suffixes.")]
        public string SuffixFormat {
            set { szSuffixMask = value; }
            get { return szSuffixMask; }
        }

        [Description("If true, the infoviewer link style is only shown when the mouse hovers on the control.  Has no effect if there is no infoviewer.")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ShowLinkOnlyOnHover {
            get { return m_ShowLinkOnlyOnHover; }
            set { m_ShowLinkOnlyOnHover = value; }
        }

        [Category("Printing")]
        [Description("Whether to include this label in the printout")]
        public bool IncludeInPrint {
            set { this.m_bPrint = value; }
            get { return this.m_bPrint; }
        }

        /// <summary>
        /// These overrides only forward to the base class. The attributes hide them from the
        /// property grid and raise obsolete warnings at any code that uses them.
        /// </summary>
        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Boolean EnableViewState {
            get { return base.EnableViewState; }
            set { base.EnableViewState = value; }
        }


        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String AccessKey {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }

        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override BorderStyle BorderStyle {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Unit BorderWidth {
            get { return base.BorderWidth; }
            set { base.BorderWidth = value; }
        }

        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Color BorderColor {
            get { return base.BorderColor; }
            set { base.BorderColor = value; }
        }

        /// <summary>
        /// Hidden from the property grid but still read during rendering to build fontStyle, just
        /// as ForeColor below is read to build fontColor.
        /// </summary>
        [Browsable(false)]
        public override System.Web.UI.WebControls.FontInfo Font {
            get { return base.Font; }
        }

        [Browsable(false)]
        public override Color ForeColor {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }
        #endregion

        /// <summary>
        /// The bag key under which SuppressPostBack is sent.
        /// </summary>
        public const string cSuppressPostBack = "suppressPostBack";
        private bool _suppressPostBack;
        /// <summary>
        /// True to suppress the value of the label from being posted back to the server; otherwise false.
        /// </summary>
        [Category("Data")]
        [Description("TRUE to suppress the value of the label from being posted back to the server; otherwise FALSE")]
        [DefaultValue(false)]
        public bool SuppressPostBack {
            get { return this._suppressPostBack; }
            set { this._suppressPostBack = value; }
        }

        /// <summary>
        /// Normal page rendering: access rights are checked against this label, and it is not a
        /// placeholder.
        /// </summary>
        protected override void Render(HtmlTextWriter output) {
            this.RenderInternal(output, this, false, false);
        }

        /// <summary>
        /// Used by a TextTemplate. Access is checked against the template instead of the label, and
        /// inDesigner picks the designer branch.
        /// </summary>
        internal void RenderInsideTextTemplate(HtmlTextWriter output, Welririx.UI.Web.Controls.TextTemplate parent, bool isPlaceholder, bool inDesigner) {
            this.RenderInternal(output, parent, isPlaceholder, inDesigner);
        }

        /// <summary>
        /// Subclasses can override this to supply a bag with a different name; the bag is filled
        /// the same way either way.
        /// </summary>
        protected virtual ControlBag getControlBag() {
            return new ControlBag("ipsLabel");
        }

        private void RenderInternal(HtmlTextWriter output, Control accessControl, bool isPlaceholder, bool inDesigner) {
            ControlBag bag = this.getControlBag();

            if (!inDesigner) {

                // Computed once and reused both to hide the text and to force the visible flag
                // off.
                bool bHasAccess = AccessUtils.HasRight(accessControl, m_ViewAccessId);

                // Set when either infoViewer or clientRule is added. It decides between an A and a
                // SPAN tag near the end.
                bool bZoomEnabled = false;

                if (isPlaceholder) {
                    // This is from the inside of a text template.
                    // Make the control stretch to fill window.  On client change the parent (placeholder)
                    // to be inPlace
                    bag.Add("placeholder", isPlaceholder);
                }

                // The zoom right gates both the server InfoViewer and the ClientRule. Without it
                // neither key is sent and the tag is a SPAN.
                if (AccessUtils.HasRight(accessControl, m_ZoomAccessId)) {
                    if (m_InfoViewer != null && m_InfoViewer.Length > 0) {
                        bag.Add("infoViewer", m_InfoViewer);
                        bZoomEnabled = true;
                    }
                    if (m_ClientRule != null && m_ClientRule != string.Empty) {
                        bag.Add("clientRule", m_ClientRule);
                        bZoomEnabled = true;
                    }
                }

                bag.Add("bind", m_Bind);
                bag.Add(cSuppressPostBack, this._suppressPostBack);

                // The cast throws if the hosting page does not implement IWelririxPage. This
                // applies in both runtime and designer rendering.
                bag.Add("vid", ((IWelririxPage)Page).ViewId);

                // The sanitizing step runs whether or not view access is granted, and it stores
                // its result back into m_Text.
                if (this.SetInnerHtml) {
                    bag.Add("setAsHtml", this.SetInnerHtml);
                    // Sanitize html set for labels. bleed off user supplied html -remove comments
                    this.m_Text = Microsoft.Security.Application.Sanitizer.GetSafeHtmlFragment(this.m_Text);
                    if (!String.IsNullOrEmpty(this.m_Text)) {

                        // Non-greedy with Singleline, so comments spanning several lines are
                        // removed one by one: "a<!--x-->b<!--y-->c" becomes "abc" instead of
                        // losing "b". It only sees comments that survived the sanitizer.
                        Regex htmlCommentSanitizer = new Regex(@"<!--.*?-->", RegexOptions.Singleline);
                        this.m_Text = htmlCommentSanitizer.Replace(this.Text, String.Empty);
                    }
                }

                // If NO access, don't send any information that
                // could be displayed.
                if (bHasAccess) {
                    // Inside this branch the conditional always yields m_Text. Without access the
                    // labelText key is left out entirely instead of being sent empty.
                    bag.Add("labelText", bHasAccess ? m_Text : "");
                }

                // Only both sizes at exactly 0px hide the label; 0px by 10px stays visible. This
                // goes through the IsVisible property, so the hidden state stays on the control.
                if (Height == Unit.Pixel(0) && Width == Unit.Pixel(0)) {
                    IsVisible = false;
                }

                // Label does not support RequiredLabel as it doesn't support required field validation.
                if (this.CssClass != null && this.CssClass.Contains("RequiredLabel")) {
                    // Replace removes every occurrence, including inside longer names
                    // ("RequiredLabelX" becomes "X"). Trim then removes only the outer spaces, so
                    // "foo RequiredLabel" becomes "foo".
                    this.CssClass = this.CssClass.Replace("RequiredLabel", "");
                    this.CssClass = this.CssClass.Trim();
                }

                bag.Add("visible", m_IsVisible && bHasAccess);
                // The print key is only present when printing is turned off.
                if (!m_bPrint) {
                    bag.Add("print", false);
                }
                if (m_AllowInternalLineBreak) {
                    bag.Add("allowInternalLineBreak", true);
                    bag.Add("allowWordBreak", m_AllowWordBreak);
                }
                
                bag.Add("id", this.ClientID);
                bag.Add("position", Style["POSITION"]);
                
                bag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]));
                bag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]));
                bag.Add("width", Width.ToString());
                bag.Add("height",Height.ToString());
                // display is always sent as "none", whatever the visible flag is.
                bag.Add("display", "none");
                bag.Add("decimalPlaces", nDecPlaces);

                /*
                  * Rules for formatting::
                  * 1.  IF FormatType == Phone, use Area/Pre/Suffix formating
                  * 2.  ELSE IF MaskFormat.Length > 0, use mask formating
                  * 3.  ELSE use format types
                  */
                if (FormatType == EditBox.TextFormats.Phone) {
                    // Phone takes precedence even when MaskFormat is set; the four parts are
                    // joined with no separator, so "A", "B", "C" and "" give "ABC". Any other type
                    // with an empty MaskFormat sends no mask at all.
                    bag.Add("maskFormat", szAreaMask + szPrefixMask + szSuffixMask + szExtensionMask);
                } else if (szMaskFormat != null && szMaskFormat.Length > 0) {
                    bag.Add("maskFormat", szMaskFormat);
                }

                bag.Add("formatType", FormatType.ToString());
                if (TextAlignmentOverride != OverrideTextAlignment.no_override) {
                    bag.Add("textAlignmentOverride", TextAlignmentOverride.ToString());
                }
                bag.Add("infoViewerEnable", m_InfoViewerEnabled);
                
                if (CssClass != null && CssClass.Length > 0) {
                    bag.Add("labelClass", CssClass);
                }

                if (ShowLinkOnlyOnHover) {
                    bag.Add("showLinkOnlyOnHover", true);
                }

                if (ToolTip != null && ToolTip != string.Empty) {
                    bag.Add("toolTip", ToolTip);
                }

                // Builds comma-ended pairs. For Arial, 9pt and bold the result is
                // "name:Arial,size:9pt,bold:true,", with the trailing comma kept; when no font
                // setting is present nothing is sent.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (Font.Name != null && Font.Name != string.Empty) {
                    sb.Append("name:");
                    sb.Append(Font.Name);
                    sb.Append(",");
                }
                if (!Font.Size.IsEmpty) {
                    sb.Append("size:");
                    sb.Append(Font.Size.ToString());
                    sb.Append(",");
                }
                if (Font.Italic) {
                    sb.Append("italic:true,");
                }
                if (Font.Bold) {
                    sb.Append("bold:true,");
                }
                if (sb.Length > 0) {
                    bag.Add("fontStyle", sb.ToString());
                }

                if (ForeColor != Color.Empty) {
                    // WebColorConverter turns the color into its HTML string form before it is
                    // sent as fontColor.
                    bag.Add("fontColor", (new WebColorConverter()).ConvertToString(ForeColor));
                }
                // The attribute must be queued before RenderBeginTag to land on the element. The
                // element stays empty because RenderEndTag follows at once.
                output.AddAttribute(HtmlTextWriterAttribute.Id,ClientID);
                if (bZoomEnabled) {
                    output.RenderBeginTag(HtmlTextWriterTag.A);
                } else {
                    output.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                output.RenderEndTag();

                ((IWelririxPage)Page).Commands.Add(bag);

            } else {
                // Render the control in the Designer

                // If it is being rendered inside a TextTemplate, don't draw
                if (isPlaceholder || !m_IsVisible) {
                    // Leaves without writing anything or adding a bag, so placeholders and hidden
                    // labels leave no trace in the designer.
                    return;
                }

                bag.Add("position", Style["POSITION"]);
                bag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]));
                bag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]));
                bag.Add("width", Width.ToString());
                bag.Add("height", Height.ToString());
                if (!m_AllowInternalLineBreak) {
                    // Single-line labels get nowrap so that they show on one line in the designer.
                    bag.Add("whitespace", "nowrap");
                }

                // Designer order is Bind, then Text, then ClientID. The text is written before the
                // empty DIV, not inside it.
                if (m_Bind != null && m_Bind.Length > 0) {
                    output.Write("[" + m_Bind + "]");
                } else if (m_Text != null && m_Text.Length > 0) {
                    output.Write(m_Text);
                } else {
                    output.Write("[" + ClientID + "]");
                }

                output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                output.RenderBeginTag(HtmlTextWriterTag.Div);
                output.RenderEndTag();

                ((IWelririxPage)Page).Commands.Add(bag);
            }
        }

    }

    /// <summary>
    /// Design-time HTML builder for Label. Its fallback order is Text, then Bind, then ID, which
    /// differs from the Bind-first order of RenderInternal's designer branch.
    /// </summary>
    public class LabelDesigner : ControlDesigner {

        public override string GetDesignTimeHtml() {
            Label l = Component as Label;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Added the left and top to the inline label to reduce the chance a developer has of moving a
            // label after they resized it (or it was auto resized due to text change)...

            sb.Append(string.Format("<span style='position: absolute; left:{2}; top: {3};width:{0};height:{1};font-Size:9pt;font-family:Arial;'>",
                @l.Width.Value + "px", @l.Height.Value + "px", @l.Style["LEFT"], @l.Style["TOP"]));

            if (l.Text != null && l.Text.Length > 0) {
                sb.Append(l.Text);
            } else if (l.Bind != null && l.Bind.Length > 0) {
                sb.Append("[" + l.Bind + "]");
            } else {
                sb.Append("[" + l.ID + "]");
            }
            if (l.InfoViewer != null && l.InfoViewer.Length > 0) {
                // Inserting at 0 puts <u> before the opening span tag, so the underline wraps the
                // whole span rather than only the text.
                sb.Insert(0,"<u>");
                sb.Append("</u>");
            }
            sb.Append("</span>");
            return sb.ToString();
        }

    }

    public class HtmlCommentsDesigner : ControlDesigner
    {

        /// <summary>
        /// Fallback order is Bind, then Text, then ID, then the type name, so the result is never
        /// empty; a Text value is shown without brackets.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            HTMLComments l = Component as HTMLComments;
            string htmltext = "";
            if (l.Bind != null && l.Bind != string.Empty)
                htmltext = string.Format("[{0}]", l.Bind);
            else if(l.Text != null && l.Text != string.Empty)
                htmltext = string.Format("{0}", l.Text);
            else if(l.ID != null && l.ID != string.Empty)
                htmltext = string.Format("[{0}]", l.ID);
            else htmltext = string.Format("[{0}]", l.GetType().Name);

            // Width and Height are formatted with their own units, unlike LabelDesigner, and the
            // purple border marks the box on the design surface.
            return string.Format("<div style=\"border:solid Purple 1px;position:{4};left:{2};top:{3};width:{0};height:{1}\">{5}</div>",
                l.Width, l.Height, l.Style["LEFT"], l.Style["TOP"], l.Style["POSITION"], htmltext); 

        }
    }
}
