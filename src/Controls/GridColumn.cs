/*
 * Describes one column of a Grid as a web control and turns its settings into a JSON attribute
 * object for the client-side grid. GetAttributes is the main path. It resolves the zoom column and
 * checks zoom and view rights through AccessUtils. It picks a formatter, editor and filter from
 * explicit choices, the edit format and the data type, and for Boolean and Enumerated columns it
 * builds an option list through HandleEnums. The owning grid is reached through ParentGrid, or
 * through the GridState passed in when ParentGrid is null. GetAttributes also writes back into the
 * column (Format, unique and hidden flags, MaxSize, DefaultValue, EnumType), so later reads of
 * those properties reflect the last call.
 */
using System.Web.UI;
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections;
using System.Web.Compilation;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Welririx.Core.Configuration;

using System.Web.UI.WebControls;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A definition of a column for use in a Grid control
    /// </summary>
    [ToolboxItem(false)]
    public class GridColumn : WebControl
    {
        public const string ElementName = "GRIDCOLUMN";

        private string m_DisplayName;
        private string m_Bind;

        /// <summary>
        /// Set to true by GetAttributes when the user lacks the view right, so a column once denied
        /// stays hidden on this instance.
        /// </summary>
        private bool m_HideAlways = false;
        /// <summary>
        /// Starts at the enum's default value. GetAttributes changes General to DateAndTime for
        /// Timestamp columns, and the filter choice looks at this before the data type.
        /// </summary>
        private EditBox.TextFormats m_Format;

        /// <summary>
        /// The data type drives the formatter, editor, filter and option-list choices. String is
        /// assumed until it is set.
        /// </summary>
        private DataType m_Type = Welririx.UI.Web.Controls.DataType.String;

        /// <summary>
        /// Owning grid when set explicitly. When it is null, GetAttributes falls back to the
        /// GridState passed in and the ZoomColumn setter falls back to the control's Parent.
        /// </summary>
        private Grid m_ParentGrid = null;

        private string m_DisplayAs;

        private string m_DefaultValue;

        private string m_SortDef;
        private string _sortProviderDef;

        /// <summary>
        /// Sent to the client only for the Currency and Decimal formats.
        /// </summary>
        private short m_DecimalPlaces = 4;

        /// <summary>
        /// Forced to true by GetAttributes when this column is the parent grid's KeyColumn.
        /// </summary>
        private bool m_Unique = false;

        private bool m_CanUpdate = true;

        private string m_EditMoniker;

        private string m_EditMethod;

        private bool m_ReadOnly = false;

        private bool m_Required = false;

        /// <summary>
        /// Zero or less means no configured limit. HandleEnums resets it to zero for columns that
        /// get an option list, so the maxLength step then falls back to the format-based default or
        /// to nothing.
        /// </summary>
        private int m_MaxSize = 0;

        private bool m_UseHtml = false;

        private bool m_ShowAsHTML = false;

        private bool m_PopupOnly = false;

        private bool m_HasPopup = false;

        private string m_PopupRule;

        private string m_Moniker;

        private string m_Mask = null;

        private bool m_PlainText = false;

        private string m_SourceMoniker;

        private string m_SourceMode;

        /// <summary>
        /// InfoViewer that will be used when zooming from this colunn
        /// </summary>
        private string m_Zoom;

        /// <summary>
        /// Column whose data value will be sent to the zoom InfoViewer
        /// </summary>
        private GridColumn m_ZoomColumn = null;

        /// <summary>
        /// Zoom column ID exactly as given, kept apart from the linked column so the link can be
        /// resolved again whenever a column set is available.
        /// </summary>
        private string m_ZoomColumnName;

        /// <summary>
        /// Rule object that will replace the default zooming behavior
        /// </summary>
        private string m_ZoomRule;

        /// <summary>
        /// Zero means no right is needed to zoom from this column.
        /// </summary>
        private int m_ZoomAccessID = 0;

        private string m_ZoomDelegate;

        private bool m_ConvertNullRecs = false;

        private string m_FormatDef;

        /// <summary>
        /// Backs ViewAccessID. Zero means every user may see the column.
        /// </summary>
        private int m_ShowAccessID = 0;

        /// <summary>
        /// Provider is the default and is not sent to the client. None marks the column unsortable.
        /// </summary>
        private GridColumnSortMethod _sortMethod = GridColumnSortMethod.Provider;

        private bool m_IsAgencyColumn = false;

        private bool _excludeFromUniqueId = false;

        /// <summary>
        /// Explicit editor and formatter choices. Null means GetEditor and GetFormatter derive one
        /// from the HTML flags and the data type.
        /// </summary>
        private Editor? _editor = null;
        private Formatter? _formatter = null;

        /// <summary>
        /// Create a new grid column
        /// </summary>
        public GridColumn()
        {
        }

        /// <summary>
        /// Does not chain to the parameterless constructor. The bind stays null, so GetAttributes
        /// uses the column ID as the field name.
        /// </summary>
        public GridColumn(System.String id, System.String title)
        {
            this.ID = id;
            this.m_DisplayName = title;
            this.m_Bind = null;
        }

        /// <summary>
        /// Same as the two-argument form, but with a bind path used as the field name when the grid
        /// binds by field.
        /// </summary>
        public GridColumn(System.String id, System.String title, System.String bind) :
            this()
        {
            this.ID = id;
            this.m_DisplayName = title;
            this.m_Bind = bind;
        }

        #region Properties

        /// <summary>
        /// GetAttributes prefers this grid over the GridState for columns, client ID, key column,
        /// data and the bind-for-id flag.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Grid ParentGrid
        {
            get { return m_ParentGrid; }
            set { m_ParentGrid = value; }
        }


        /// <summary>
        /// A flag to indicate if this column is created via the agency rule provided
        /// by the application, or on the aspx using a grid column tag
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool IsAgencyColumn
        {
            get { return m_IsAgencyColumn; }
            set { m_IsAgencyColumn = value; }
        }

        /// <summary>
        /// Moniker of the rule that will generate the actual columns for display
        /// for this column instance
        /// </summary>
        [DefaultValue("")]
        [Category("Welririx")]
        [Description("Moniker of the applet that replaces this column with one or more appropriate columns")]
        public String SourceMoniker
        {
            get { return m_SourceMoniker; }
            set { m_SourceMoniker = value; }
        }

        /// <summary>
        /// The mode that the agency rule will be in when generating
        /// the actual columns for display
        /// </summary>
        [Description("Optional parameter sent to the applet that replaces this column with one or more appropriate columns")]
        [DefaultValue("")]
        [Category("Welririx")]
        public String SourceMode
        {
            get { return m_SourceMode; }
            set { m_SourceMode = value; }
        }

        /// <summary>
        /// GetAttributes sends this under the same "name" key as DisplayName, after the DisplayName
        /// entry.
        /// </summary>
        [DefaultValue("")]
        [Category("Welririx")]
        [Description("Name of the method to call to retrieve a display string to show instead of the data")]
        public string DisplayAs
        {
            get { return m_DisplayAs; }
            set { m_DisplayAs = value; }
        }

        /// <summary>
        /// Passes through to WebControl.ToolTip. GetAttributes sends it as toolTip only when it is
        /// non-empty.
        /// </summary>
        [Category("Welririx")]
        [DefaultValue("")]
        [Description("Text displayed when the mouse hovers over the column title")]
        public string ToolTip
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

        /// <summary>
        /// Text displayed in the header when this column is displayed
        /// </summary>
        [DefaultValue("")]  
        [Category("Welririx")]
        [Description("Text used in the header row for this column")]
        public System.String DisplayName
        {
            // Sent as "name" only when non-empty.
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        /// <summary>
        /// String used to locate the data being used by this column
        /// </summary>
        [Category("Welririx")]
        [Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor")]
        [DefaultValue("")]
        [Description("String used to automatically connect the data in this control to a business object")]
        public System.String Bind
        {
            // When empty, GetAttributes uses the column ID as the field name, and also as the bind
            // when the parent grid uses binds as IDs.
            get { return m_Bind; }
            set { m_Bind = value; }
        }

        [DefaultValue(false)]
        [Category("Welririx")]
        [Description("Determines if the column is visible to the user")]
        public bool HideAlways
        {
            // When true, GetAttributes marks the column hidden. It is also forced to true when the
            // user lacks the view right.
            get { return m_HideAlways; }
            set { m_HideAlways = value; }
        }

        #region Zooming Properties

        /// <summary>
        /// Name of the InfoViewer that this column will zoom to
        /// </summary>
        [Category("Welririx")]
        [DefaultValue("")]
        [Description("Moniker for the InfoViewer data in this column will zoom to")]
        public String Zoom
        {
            // Sent as zmonk only when the user holds ZoomAccessID.
            get { return m_Zoom; }
            set { m_Zoom = value; }
        }
        
        /// <summary>
        /// Column whose data value will be passed as Zoomvalue
        /// </summary>
        [Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")]
        [Category("Welririx")]
        [DefaultValue("")]
        [Description("Column used as a key column for sending data to the zoom InfoViewer")]
        public String ZoomColumn
        {
            // Returns the ID of the linked column when one was found, and otherwise the name as it
            // was set.
            get { return (m_ZoomColumn != null) ? m_ZoomColumn.ID : m_ZoomColumnName; }
            set
            {
                // The name is always kept, even when no matching column is found, so GetAttributes
                // can resolve it again later.
                m_ZoomColumnName = value;
                Grid parentGrid = null;
                // An explicitly set ParentGrid wins over the control-tree parent. With neither
                // available, only the name is stored.
                if (m_ParentGrid != null)
                {
                    parentGrid = m_ParentGrid;
                }
                else if (this.Parent is Grid)
                {
                    parentGrid = (Grid) this.Parent;
                }

                if (parentGrid != null)
                {
                    GridColumnCollection gcc = parentGrid.Columns;
                    // Links the first column whose ID equals the value. A miss leaves m_ZoomColumn
                    // as it was.
                    foreach (GridColumn gc in gcc) {
                        if (gc.ID == value) {
                            m_ZoomColumn = gc;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Rule Object that is executed instead of the default zoom processing
        /// </summary>
        [DefaultValue("")]
        [Category("Welririx")]
        [Description("Rule executed when the zoom cell is clicked (null for standard action)")]
        public String ZoomRule
        {
            // Sent as zrule only when the user has the zoom right.
            get { return m_ZoomRule; }
            set { m_ZoomRule = value; }
        }

        /// <summary>
        /// Rule Object delegate for zoomed result
        /// </summary>
        [Category("Welririx")]
        [DefaultValue("")]
        [Description("Rule executed when the zoomed window is closed")]
        public String ZoomDelegate
        {
            // Sent as zdelegate whether or not the user has the zoom right. With that right and a
            // known zoom column, a delegate alone is enough to render the cell as a zoom link.
            get { return m_ZoomDelegate; }
            set { m_ZoomDelegate = value; }
        }

        [Category("Welririx")]
        [Description("Whether this field represents a null record foreign key and should be presented as such.")]
        public Boolean ConvertNullRecs
        {
            // Sent as convertNullRecs only when true.
            get { return m_ConvertNullRecs; }
            set { m_ConvertNullRecs = value; }
        }

        #endregion

        /// <summary>
        /// Type of data this column will hold
        /// </summary>
        [DefaultValue(Welririx.UI.Web.Controls.DataType.String)]
        [Category("Welririx")]
        [Description("Type of data stored in this column")]
        public DataType DataType
        {
            // Boolean and Enumerated override every other formatter, editor and filter choice
            // except an explicit CellFormatter or CellEditor.
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Initial Data Value for new lines
        /// </summary>
        [Description("Initial data value for new records")]
        [DefaultValue("")]
        [Category("Welririx")]
        public String DefaultValue
        {
            // For an Enumerated column left null, HandleEnums fills this with the name of the
            // lowest-valued enum member and keeps it.
            get { return m_DefaultValue; }
            set { m_DefaultValue = value; }
        }

        /// <summary>
        /// SortDefinition to use for this column
        /// </summary>
        [DefaultValue("")]
        [Description("Sort definition that is used when the user sorts")]
        [Category("Welririx")]
        public String SortAs
        {
            // Sent as sortAs only when non-empty.
            get { return m_SortDef; }
            set
            {
                m_SortDef = value;
            }
        }

        /// <summary>
        /// SortProvider definition to use for this column
        /// </summary>
        [Description("Sort definition that will be used if provider sorting is allowed.")]
        [DefaultValue("")]
        [Category("Welririx")]
        public String SortProviderAs
        {
            // Sent as sortProvAs only when non-empty.
            get { return _sortProviderDef; }
            set
            {
                _sortProviderDef = value;
            }
        }

        /// <summary>
        /// If data values in this column are unique
        /// </summary>
        [Category("Welririx")]
        [Description("Determines if values in this column have a unique constraint")]
        [DefaultValue("")]
        public bool IsUnique
        {
            // GetAttributes sends "Unique" only when this is true or the column is the grid's key
            // column.
            get { return m_Unique; }
            set { m_Unique = value; }
        }

        /// <summary>
        /// Access right required to zoom from this column
        /// </summary>
        [Description("Allows opening an InfoViewer on a specific record")]
        [Category("Behavior")]
        [DefaultValue(0)]
        public int ZoomAccessID
        {
            // Checked through AccessUtils.HasRight. Without the right, GetAttributes blanks the
            // zoom moniker, rule and column, so no zoom link is rendered.
            get { return m_ZoomAccessID; }
            set { m_ZoomAccessID = value; }
        }

        /// <summary>
        /// Rule Object that is executed to do editing of data
        /// </summary>
        [Category("Editor")]
        [DefaultValue("")]
        [Description("Moniker of the rule to execute to edit the data value")]
        public String EditMoniker
        {
            // Sent as edMonk only when non-empty.
            get { return m_EditMoniker; }
            set { m_EditMoniker = value; }
        }

        /// <summary>
        /// Method to execute on Edit Rule Object
        /// </summary>
        [Description("Method name of the rule to execute to edit the data value")]
        [DefaultValue("")]
        [Category("Editor")]
        public String EditMethod
        {
            // Sent as edMthd only when non-empty.
            get { return m_EditMethod; }
            set { m_EditMethod = value; }
        }

        [Category("Welririx")]
        [Description("The formatter to use to render this column")]
        public virtual Formatter? CellFormatter
        {
            get
            {
                // Null means no explicit choice, and GetFormatter then derives one. Setting
                // Formatter.None stops GetAttributes from sending any formatterType outside the
                // zoom-link case.
                if (_formatter.HasValue)
                {
                    return _formatter.Value;
                }
                else
                {
                    return null;
                }
            }
            set { _formatter = value; }
        }

        /// <summary>
        /// Editor used for this column
        /// </summary>
        [Description("The editor to be used when doing an inline edit for this column")]
        [Category("Editor")]
        public Editor? CellEditor
        {
            get
            {
                // Null means no explicit choice, and GetEditor then derives one from UseHTMLEditor
                // and the data type.
                if (_editor.HasValue)
                {
                    return _editor.Value;
                }
                else
                {
                    return null;
                }
            }
            set { _editor = value; }
        }

        /// <summary>
        /// Moniker for the business object that this column is bound to
        /// </summary>
        [Category("Editor")]
        [DefaultValue("")]
        [Description("Moniker of the business object that the column is bound to")]
        public String Moniker
        {
            // Sent as moniker. HandleEnums also uses it to create a component for probing an enum
            // type when no data row is available.
            get { return m_Moniker; }
            set { m_Moniker = value; }
        }

        /// <summary>
        /// indicates if the column is read-only
        /// </summary>
        [DefaultValue(false)]
        [Category("Editor")]
        [Description("Determines if the column can be changed during in-place editing")]
        public bool ReadOnly
        {
            // Always sent as readonly, true or false.
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        /// <summary>
        /// Determines if the column may be updated
        /// </summary>
        [Category("Editor")]
        [DefaultValue(true)]
        [Description("Determines if the column can be updated during in-place editing")]
        public bool CanUpdate
        {
            // Only a true value is sent, as update. A false value leaves the key out.
            get { return m_CanUpdate; }
            set { m_CanUpdate = value; }
        }

        /// <summary>
        /// indicates if the column is required
        /// </summary>
        [DefaultValue(false)]
        [Category("Editor")]
        [Description("Determines if a value for this column is required when editing")]
        public bool Required
        {
            // Required columns are sent with hidable false, so the user cannot hide them.
            get { return m_Required; }
            set { m_Required = value; }
        }

        /// <summary>
        /// The text format of the column
        /// </summary>
        [Category("Editor")]
        [Description("Determines what format is used for this column when editing")]
        [DefaultValue(EditBox.TextFormats.General)]
        public EditBox.TextFormats Format
        {
            // Also sent as formatType. Numeric formats give a default maxLength of 16 when MaxSize
            // is not set.
            get { return m_Format; }
            set { m_Format = value; }
        }

        /// <summary>
        /// decimal places of the column, when the column format
        /// is {decimal, or currency}
        /// </summary>
        [DefaultValue((short)4)]
        [Description("Determines the number of decimal places used for formatting numbers when editing")]
        [Category("Editor")]
        public short DecimalPlaces
        {
            // Used only when Format is Currency or Decimal.
            get { return m_DecimalPlaces; }
            set { m_DecimalPlaces = value; }
        }

        /// <summary>
        /// indicates whether the text of the column may contain HTML
        /// </summary>
        [DefaultValue(false)]
        [Description("Determines whether the editor will allow HTML (rich text) formatting on this field")]
        [Category("Editor")]
        public bool UseHTMLEditor
        {
            // Selects the HTML formatter and editor unless the data type is Boolean or Enumerated.
            // It also adds useHTML and longTextTooltip.
            get { return m_UseHtml; }
            set { m_UseHtml = value; }
        }

        /// <summary>
        /// indicates whether the text of the column will show contain HTML
        /// </summary>
        [Category("Editor")]
        [DefaultValue(false)]
        [Description("Determines whether the cell can show HTML (rich text) formatting on this field")]
        public bool ShowAsHTML
        {
            // Affects only the formatter choice, not the editor, and is always sent as showHTML.
            get { return m_ShowAsHTML; }
            set { m_ShowAsHTML = value; }
        }

        /// <summary>
        /// the formatting mask used when editing
        /// </summary>
        [Category("Editor")]
        [DefaultValue(4)]
        [Description("Determines the formatting mask when editing")]
        public string Mask
        {
            // Sent as mask only when non-empty.
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        /// <summary>
        /// the maximum size of the column
        /// </summary>
        [Description("Determines the number of characters allowed in a cell when editing")]
        [Category("Editor")]
        [DefaultValue(0)]
        public int MaxSize
        {
            // Sent as maxLength when greater than zero.
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        /// <summary>
        /// indicates whether the column has a popup during editing
        /// </summary>
        [DefaultValue(false)]
        [Description("Determines if the column has a popup during editing")]
        [Category("Editor")]
        public bool HasPopup
        {
            get { return m_HasPopup; }
            // Always sent as hasPopup.
            set { m_HasPopup = value; }
        }

        /// <summary>
        /// the rule to execute for popups
        /// </summary>
        [DefaultValue("")]
        [Category("Editor")]
        [Description("Determines the rule to execute for popups")]
        public string PopupRule
        {
            // Sent as popupButtonRule only when non-empty.
            get { return m_PopupRule; }
            set { m_PopupRule = value; }
        }

        /// <summary>
        /// oPolicy indicator - should the popup be the only means to input a new value
        /// </summary>
        [DefaultValue(false)]
        [Category("Editor")]
        [Description("Determines whether the edit box allows changes to be typed directly or only through the popup")]
        public bool PopupOnly
        {
            // Sent as popOnly only when true.
            get { return m_PopupOnly; }
            set { m_PopupOnly = value; }
        }

        

        [Browsable(false)]
        public string FormatDef
        {
            get { return m_FormatDef; }
            set { m_FormatDef = value; }
        }

        [DefaultValue(0)]
        [Category("Behavior")]
        [Description("Allows viewing the grid column based on a users access rights")]
        public int ViewAccessID
        {
            // Read by HasAccess. A nonzero right the user lacks forces the column hidden and not
            // hidable.
            get { return m_ShowAccessID; }
            set { m_ShowAccessID = value; }
        }

        [Category("Behavior")]
        [Description("Determines the method of sorting used when a sort request is received for this column")]
        [DefaultValue(GridColumnSortMethod.Provider)]
        public GridColumnSortMethod SortMethod
        {
            get
            {
                // Non-Provider values are sent as sortMethod, and None also makes sortable false.
                return _sortMethod;
            }
            set
            {
                _sortMethod = value;
            }
        }

        [Description("Flag to indicate if this column should be excluded from the unique preference id of the grid")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ExcludeFromUniqueId
        {
            get
            {
                // Always sent as excludeFromId.
                return _excludeFromUniqueId;
            }
            set
            {
                _excludeFromUniqueId = value;
            }
        }


        /// <summary>
        /// Set by HandleEnums to the assembly-qualified name of the bool or enum type behind the
        /// option list.
        /// </summary>
        internal string EnumType { get; set; }

        #endregion

        #region Hides/Forbids

        /// <summary>
        /// The inherited styling and behavior properties below are redeclared with new only to hide
        /// them from the designer and data binding. Each one passes straight through to the
        /// WebControl base.
        /// </summary>
        [Browsable(false)]
        [Bindable(false)]
        public new Unit Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new Color BorderColor
        {
            get { return base.BorderColor; }
            set { base.BorderColor = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new String CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new Unit BorderWidth
        {
            get { return base.BorderWidth; }
            set { base.BorderWidth = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        public new FontInfo Font
        {
            get { return base.Font; }
        }
        [Browsable(false)]
        [Bindable(false)]
        new public String AccessKey
        {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        new public bool EnableViewState
        {
            get { return base.EnableViewState; }
            set { base.EnableViewState = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        new public bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        new public short TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }
        [Browsable(false)]
        [Bindable(false)]
        new public bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        /// <summary>
        /// Sent as internalColumnID only when not blank.
        /// </summary>
        [Description("Internal column ID used for finding a column regardless of its position")]
        [Category("Welririx")]
        public string InternalColumnID { get; set; }

        #endregion

        [Description("Determines whether the editor will allow HTML formatting on this field")]
        [Category("Editor")]
        [DefaultValue(false)]
        public bool PlainText
        {
            // Sent as plainText only when true.
            get { return m_PlainText; }
            set { m_PlainText = value; }
        }

        #region Private Method


        /// <summary>
        /// An explicit CellFormatter wins outright. Otherwise the text formatter is the starting
        /// point, HTML flags switch it to the HTML formatter, and the type checks come last so they
        /// win. For example, ShowAsHTML true with DataType Boolean yields CheckboxCellFormatter.
        /// </summary>
        private Formatter GetFormatter()
        {
            //If we have a specified formatter, use that.
            if (_formatter.HasValue)
            {
                return (Formatter)_formatter.Value;
            }


            Formatter theFormatter = (Formatter)Formatter.ipsGridTextFormatter;
            if (this.UseHTMLEditor == true || this.m_ShowAsHTML == true)
            {
                theFormatter = (Formatter)Formatter.ipsHtmlFormatter;
            }
            // Type Enhancements
            if (m_Type == Welririx.UI.Web.Controls.DataType.Boolean)
            {
                theFormatter = (Formatter)Formatter.CheckboxCellFormatter;
            }

            if (m_Type == Welririx.UI.Web.Controls.DataType.Enumerated)
            {
                theFormatter = (Formatter)Formatter.SelectCellFormatter;
            }

            return theFormatter;
        }

        /// <summary>
        /// An explicit CellEditor wins. Otherwise UseHTMLEditor picks the HTML editor over the grid
        /// text editor, and Boolean or Enumerated then override either one. ShowAsHTML plays no
        /// part here, unlike in GetFormatter.
        /// </summary>
        private Editor GetEditor()
        {
            //If a specific editor has been defined for this column, use it.
            if (_editor.HasValue)
            {
                return (Editor)_editor.Value;
            }
            Editor theEditor = (Editor)Editor.TextCellEditor;

            if (this.UseHTMLEditor == true)
            {
                theEditor = (Editor)Editor.ipsHtmlCellEditor;
            }
            // Type Enhancements
            else
            {
                theEditor = (Editor)Editor.ipsGridTextEditor;
            }

            if (m_Type == Welririx.UI.Web.Controls.DataType.Boolean)
            {
                theEditor = (Editor)Editor.CheckboxCellEditor;
            }
            else if (this.DataType == DataType.Enumerated)
            {
                theEditor = (Editor)Editor.SelectCellEditor;
            }

            return theEditor;
        }

        /// <summary>
        /// The edit format is consulted first, and only formats not listed in the outer switch fall
        /// through to the data type. For example, Phone with DataType Int gives TextFilter, while
        /// General with DataType Double gives DecimalFilter.
        /// </summary>
        private Filter GetFilter()
        {
            Filter theFilter = (Filter)Filter.TextFilter;
            switch (Format)
            {
                case EditBox.TextFormats.Date:
                case EditBox.TextFormats.Time:
                case EditBox.TextFormats.DateAndTime:
                    theFilter = (Filter)Filter.DateFilter;
                    break;
                case EditBox.TextFormats.Integer:
                case EditBox.TextFormats.Long:
                    theFilter = (Filter)Filter.IntegerFilter;
                    break;
                case EditBox.TextFormats.Decimal:
                case EditBox.TextFormats.Currency:
                    theFilter = (Filter)Filter.DecimalFilter;
                    break;
                case EditBox.TextFormats.Phone:
                case EditBox.TextFormats.Mask:
                    theFilter = (Filter)Filter.TextFilter;
                    break;
                default:
                    // Types not listed here, such as String, keep TextFilter.
                    switch (DataType)
                    {
                        case DataType.Int:
                        case DataType.Short:
                        case DataType.Long:
                            theFilter = (Filter)Filter.IntegerFilter;
                            break;
                        case DataType.Double:
                        case DataType.Decimal:
                        case DataType.Float:
                            theFilter = (Filter)Filter.DecimalFilter;
                            break;
                        case DataType.Timestamp:
                            theFilter = (Filter)Filter.DateFilter;
                            break;
                    }
                    break;
            }

            // Boolean and Enumerated columns get the checkbox and select filters whatever the
            // format.
            if (m_Type == Welririx.UI.Web.Controls.DataType.Boolean)
            {
                theFilter = (Filter)Filter.CheckboxFilter;
            }
            else if (DataType == DataType.Enumerated)
            {
                theFilter = (Filter)Filter.SelectFilter;
            }

            return theFilter;
        }

        /// <summary>
        /// True when no view right is configured (zero), or when AccessUtils grants the configured
        /// right to this control.
        /// </summary>
        public bool HasAccess()
        {
            bool val = true;
            if (m_ShowAccessID != 0 && !AccessUtils.HasRight(this, m_ShowAccessID))
            {
                val = false;
            }
            return val;
        }

        #region Attributes

        /// <summary>
        /// Builds the client-side description of this column. The state argument supplies columns,
        /// data source, client ID and the bind-for-id flag when ParentGrid is null. The call also
        /// changes the column's own state: the Timestamp format, the unique and hidden flags, and
        /// through HandleEnums MaxSize, DefaultValue and EnumType.
        /// </summary>
        public virtual JSONObject GetAttributes(GridState state, bool isSubGrid = false)
        {
            JSONObject attributes = new JSONObject();

            //find the zoom column if there is a name but not a column
            if (!string.IsNullOrWhiteSpace(m_ZoomColumnName))
            {
                // Re-resolves the zoom column on every call from the name, which replaces any link
                // the ZoomColumn setter made.
                GridColumnCollection gcc = this.ParentGrid != null ? this.ParentGrid.Columns : state.Columns;
                m_ZoomColumn = Grid.FindColById(gcc, m_ZoomColumnName);
            }
            

            // Type name used for the type attribute. System.String is left out further down.
            String dtype = GridTypes.TypeToString(m_Type);

            // Timestamps left at General are promoted to DateAndTime. The change is stored on the
            // property and feeds formatType and the date filter.
            if (m_Type == DataType.Timestamp && Format == EditBox.TextFormats.General)
            {
                Format = EditBox.TextFormats.DateAndTime;
            }

            // Zero means no zoom right is required.
            bool hasRights = m_ZoomAccessID == 0 ||
                            AccessUtils.HasRight(this, m_ZoomAccessID);

            String useZoom = hasRights ? this.m_Zoom : "";
            String useZoomRule = hasRights ? this.m_ZoomRule : "";
            String zoomCol = null;

            // Decides whether client fields are keyed by bind path or by ID. The GridState
            // fallback uses its UseCaption flag.
            bool useBindForId = this.ParentGrid != null ? 
                this.ParentGrid.UseBindForId : state.UseCaption;

            if (hasRights)
            {
                // The name is used as given when no column matched it.
                if (m_ZoomColumn == null)
                {
                    // Zoom column not yet connected up, use supplied name
                    zoomCol = m_ZoomColumnName;
                }
                else
                {
                    // Uses the same naming rule as the field attribute below, so zcol names the
                    // key under which the client holds the zoom column's value.
                    if (useBindForId && m_ZoomColumn.Bind != null && m_ZoomColumn.Bind.Length > 0)
                    {
                        zoomCol = m_ZoomColumn.Bind;
                    }
                    else
                    {
                        zoomCol = m_ZoomColumn.ID;
                    }
                }
            }


            // The key column is always unique, and the flag is stored on the column as well.
            bool isUnique = m_Unique;
            if (m_ParentGrid != null && m_ParentGrid.KeyColumn == this.ID)
            {
                isUnique = true;
                m_Unique = true;
            }

            if (isUnique)
            {
                attributes.Add("Unique", true);
            }

            if (!string.IsNullOrWhiteSpace(InternalColumnID))
                attributes.Add("internalColumnID", InternalColumnID);

            //Give the field an enumerated value
            attributes.Add("formatType", Format.ToString());
            // Always sent, even when the field below is keyed by bind.
            attributes.Add("id", this.ID);
            string bindProperty = Bind;
            // Example: ID "Qty" with no bind gives field "Qty" either way. With bind "Line.Qty"
            // and binding by ID, field becomes "Line.Qty".
            if (string.IsNullOrEmpty(bindProperty))
            {
                bindProperty = this.ID;
            }
            attributes.Add("field", useBindForId ? bindProperty : this.ID);
            attributes.Add("defaultValue", m_DefaultValue);
            if (m_DisplayName != null && m_DisplayName.Length > 0) { attributes.Add("name", m_DisplayName); }


            // Decimal places only matter to the client for these two formats.
            if ((Format == EditBox.TextFormats.Currency) || (Format == EditBox.TextFormats.Decimal))
            {
                attributes.Add("decimalPlaces", m_DecimalPlaces);
            }
            // When the grid binds by ID but the column has no bind, the ID doubles as the bind
            // path.
            if (m_Bind != null && m_Bind.Length > 0) { attributes.Add("bind", m_Bind); }
            else if (this.ParentGrid != null && this.ParentGrid.UseBindForId)
            {
                attributes.Add("bind", this.ID);
            }

            //New For Zoom
            if (useZoom != null && useZoom.Length > 0) { attributes.Add("zmonk", useZoom); }
            if (zoomCol != null && zoomCol.Length > 0) { attributes.Add("zcol", zoomCol); }

            if (useZoomRule != null && useZoomRule.Length > 0)
            { attributes.Add("zrule", useZoomRule); }

            if (m_ZoomDelegate != null && m_ZoomDelegate.Length > 0) { attributes.Add("zdelegate", m_ZoomDelegate); }

            //hidable
            bool hidable = true;

            // Required columns cannot be hidden by the user.
            if (m_Required) { hidable = false; }

            // A denied view right hides the column and also locks it hidden.
            if (!HasAccess())
            {
                m_HideAlways = true;
                hidable = false;
            }

            attributes.Add("hidable", hidable);


            // The hidden key is sent only when true.
            if (m_HideAlways)
            {
                attributes.Add("hidden", true);
            }


            attributes.Add("required", m_Required);
            attributes.Add("hasPopup", m_HasPopup);

            //See if the zoom is defined
            if (hasRights && !string.IsNullOrWhiteSpace(zoomCol))
            {
                if (!string.IsNullOrEmpty(this.Zoom)
                    || !string.IsNullOrEmpty(this.ZoomRule)
                    || !string.IsNullOrEmpty(this.ZoomDelegate))
                {
                    attributes.Add("formatterType", Formatter.ipsLinkFormatter.ToString());
                    attributes.Add("linkTarget", "_blank");

                    //zoom formatter takes precedence over all other formatters
                    if (isSubGrid)
                    {
                        // Builds an inline script call with the grid's client ID (or the state
                        // ID), the clicked element and this column's ID. Sub-grids use a separate
                        // handler.
                        attributes.Add("linkOnClick", "ZoomClickedSubGridColumn('" + (this.ParentGrid != null ? this.ParentGrid.ClientID : state.ID) + "', this, '" + this.ID + "', event)");
                    }
                    else
                    {
                        attributes.Add("linkOnClick", "ZoomClicked('" + (this.ParentGrid != null ? this.ParentGrid.ClientID : state.ID) + "', this, '" + this.ID + "', event)");
                    }
                }
                else
                {
                    //Give the field an enumerated value
                    Formatter formatter = GetFormatter();
                    // The derived formatter is sent unless CellFormatter was explicitly set to
                    // Formatter.None.
                    if (this.CellFormatter == null || this.CellFormatter != Formatter.None)
                        attributes.Add("formatterType", formatter.ToString());
                }
            }
            else
            {
                //Give the field an enumerated value
                Formatter formatter = GetFormatter();
                if (this.CellFormatter == null || this.CellFormatter != Formatter.None)
                    attributes.Add("formatterType", formatter.ToString());
            }

            // The editor and the filter are always sent, even for read-only columns.
            Editor editor = GetEditor();
            attributes.Add("editorWhenEnabledType", editor.ToString());

            Filter filter = GetFilter();
            attributes.Add("filterTypeType", filter.ToString());

            attributes.Add("readonly", m_ReadOnly);
            // Only a true update flag is sent. A false value leaves the key out.
            if (m_CanUpdate)
            {
                attributes.Add("update", true);
            }

            //See if the cell has allowed html
            if (m_UseHtml)
            {
                attributes.Add("useHTML", true);
                attributes.Add("longTextTooltip", true);
            }
            else if (m_ParentGrid != null
                    && m_ParentGrid.CanWrap
                    && m_Type == DataType.String)
            {
                attributes.Add("longTextTooltip", true);
            }

            attributes.Add("showHTML", m_ShowAsHTML);
            if (m_PopupOnly) { attributes.Add("popOnly", true); }
            if (m_ConvertNullRecs) { attributes.Add("convertNullRecs", true); }

            // The type is compared case-insensitively, so any casing of System.String is omitted.
            if (dtype != null && dtype.Length > 0 && dtype.ToUpper() != "SYSTEM.STRING") { attributes.Add("type", dtype); }
            if (m_Moniker != null && m_Moniker.Length > 0) { attributes.Add("moniker", m_Moniker); }
            if (m_PopupRule != null && m_PopupRule.Length > 0) { attributes.Add("popupButtonRule", m_PopupRule); }

            // A percentage width is sent as a string such as "50%". Any other unit is sent as its
            // bare number, dropping the unit type: for example, 120px becomes 120.
            if (this.Width != Unit.Empty)
            {
                if (this.Width.Type == UnitType.Percentage)
                {
                    attributes.Add("width", this.Width.Value.ToString() + '%');
                }
                else
                {
                    attributes.Add("width", this.Width.Value);
                }
            }
            
            if (this.ToolTip != null && this.ToolTip.Length > 0) { attributes.Add("toolTip", this.ToolTip); }
            if (m_EditMoniker != null && m_EditMoniker.Length > 0) { attributes.Add("edMonk", m_EditMoniker); }
            if (m_EditMethod != null && m_EditMethod.Length > 0) { attributes.Add("edMthd", m_EditMethod); }

            // Sent under the same "name" key as DisplayName, after it.
            if (m_DisplayAs != null && m_DisplayAs.Length > 0) { attributes.Add("name", m_DisplayAs); }

            if (m_Mask != null && m_Mask.Length > 0)
            {
                attributes.Add("mask", m_Mask);
            }

            if (m_SortDef != null && m_SortDef.Length > 0)
            {
                attributes.Add("sortAs", m_SortDef);
            }
            if (!string.IsNullOrEmpty(_sortProviderDef))
            {
                attributes.Add("sortProvAs", _sortProviderDef);
            }

            // Provider is the default, so it is not sent.
            if (_sortMethod != GridColumnSortMethod.Provider)
            {
                attributes.Add("sortMethod", _sortMethod);
            }

            attributes.Add("sortable", _sortMethod != GridColumnSortMethod.None);

            if (m_PlainText) { attributes.Add("plainText", true); }

            attributes.Add("excludeFromId", _excludeFromUniqueId);
            // The grid ID lets the client tie the column back to its grid, and falls back to the
            // state ID.
            attributes.Add("gridId", this.ParentGrid != null ? this.ParentGrid.ClientID : state.ID);

            // Option lists are built only for Boolean and Enumerated columns that have a bind,
            // because HandleEnums reads the bound value to learn the enum type.
            if ((m_Type == DataType.Enumerated) || (m_Type == DataType.Boolean))
            {

                if (m_Bind != null && m_Bind.Length > 0)
                {
                    // The GridState data source is used only when it is a ComponentCollection. Any
                    // other source counts as no data.
                    Core.Business.IComponentCollection coll = (this.ParentGrid != null
                        ? this.ParentGrid.CollectionData : state.DataSource as Core.Business.ComponentCollection);
                    if (coll != null)
                    {
                        // The first row serves as a sample to read the bound value's type. An
                        // empty collection supplies a fresh child (NewChild(false)) instead.
                        if (((ICollection)coll).Count > 0)
                        {
                            HandleEnums(attributes, (Core.Business.Component)coll[0], m_Type);
                        }
                        else
                        {
                            HandleEnums(attributes, (Core.Business.Component)coll.NewChild(false), m_Type);
                        }
                    }
                    else
                    {
                        // With no data at all, HandleEnums must build a component from Moniker for
                        // Enumerated columns.
                        HandleEnums(attributes, null, m_Type);
                    }
                }

            }

            // HandleEnums may already have set MaxSize to zero, so option-list columns only get
            // maxLength through the numeric-format default.
            if (m_MaxSize > 0)
            {
                attributes.Add("maxLength", m_MaxSize);
            }
            else if ((Format == EditBox.TextFormats.Currency) ||
               (Format == EditBox.TextFormats.Decimal) ||
               (Format == EditBox.TextFormats.Integer) ||
               (Format == EditBox.TextFormats.Long) ||
               (Format == EditBox.TextFormats.Short))
            {
                // Numeric formats without a configured size are capped at 16 characters.
                attributes.Add("maxLength", 16);
            }


            return attributes;
        }

        /// <summary>
        /// Fills in the options, defaultValue and enumType attributes for Boolean and Enumerated
        /// columns. Boolean uses bool directly. Enumerated learns its type from the bound value on
        /// a sample component, or on one created from Moniker, and throws when no type can be
        /// found. Other data types leave enumType null, and since IsAssignableFrom returns false
        /// for null, nothing is added.
        /// </summary>
        protected virtual void HandleEnums(JSONObject attributes, Core.Business.Component comp, DataType dataType)
        {
            //Add boolean and numeric
            System.Type enumType = null;
            switch (dataType)
            {
                case DataType.Boolean:
                    enumType = typeof(bool);
                    break;
                case DataType.Enumerated:
                    // Without a sample row, a new component of the Moniker type is created for the
                    // current user, only so its bound value can be read.
                    if (comp == null && m_Moniker != null && m_Moniker.Length > 0)
                        comp = (Core.Business.Component)Core.ServerApplication.NewComponent(m_Moniker, Core.Security.UserSecurityService.CurrentUser);
                    if (comp != null)
                    {
                        // GetAttributes only calls this when Bind is non-empty.
                        object o = Grid.GetComponentValue(comp, m_Bind);
                        if (o == null)
                            o = Grid.GetComponentValue(comp, m_Bind.Substring(m_Bind.IndexOf('.') + 1));
                        if (o != null)
                            enumType = o.GetType();
                    }
                    // A null bound value gives no type, so the column cannot be described and the
                    // call fails.
                    if (enumType == null)
                        throw new Exception("Cannot determine grid column type");
                    break;
            }
            // Booleans get two options in a fixed order: No (false), then Yes (true).
            if (typeof(bool).IsAssignableFrom(enumType))
            {
                JSONArray options = new JSONArray();
                JSONObject opt;
                string sNo = "No";
                // Labels are localized only once the server application is initialized. Otherwise
                // the English defaults stay.
                if (Core.ServerApplication.IsInitialized)
                    Core.ServerApplication.Strings.LoadLocalString(ref sNo, null, "No");
                opt = new JSONObject();
                opt.Add("label", sNo);
                opt.Add("value", false);
                options.Add(opt);
                string sYes = "Yes";
                if (Core.ServerApplication.IsInitialized)
                    Core.ServerApplication.Strings.LoadLocalString(ref sYes, null, "Yes");
                opt = new JSONObject();
                opt.Add("label", sYes);
                opt.Add("value", true);
                options.Add(opt);
                // Option lists take no length limit, so MaxSize is cleared on the column itself.
                this.m_MaxSize = 0;
                // Sent again here with the column's current DefaultValue, next to the options.
                attributes.Add("defaultValue", m_DefaultValue);
                attributes.Add("options", options);
                
                // Stored on the column as well as sent, so later code can recover the type by
                // name.
                this.EnumType = enumType.AssemblyQualifiedName;
                attributes.Add("enumType", this.EnumType);

            }
            else if (typeof(Enum).IsAssignableFrom(enumType))
            {
                JSONArray options = new JSONArray();
                EnumerationUtil eu = Core.ServerApplication.EnumerationsConfig.GetEnumerationUtil(enumType);
                // The values are compared by their underlying number, whatever the enum's base
                // type.
                Array vals = Enum.GetValues(enumType);
                // Options come from the configured EnumerationUtil, in its order, with its display
                // text as the label and the member name as the value.
                foreach (Enum e in eu)
                {
                    JSONObject opt = new JSONObject();
                    opt.Add("label", eu.GetDisplayText(e));
                    opt.Add("value", e.ToString());
                    options.Add(opt);
                    this.m_MaxSize = 0;
                }
                // Only a null default is filled, not an empty one. For example, with members A =
                // 2, B = 0 and C = 5 the values sort as 0, 2, 5, so the default becomes "B" and is
                // stored on the column.
                if (vals.Length > 0 && m_DefaultValue == null)
                    m_DefaultValue = enumType.GetEnumName(vals.Cast<object>().OrderBy(v => Convert.ToDecimal(v)).First());
                attributes.Add("defaultValue", m_DefaultValue);
                attributes.Add("options", options);
                
                this.EnumType = enumType.AssemblyQualifiedName;
                attributes.Add("enumType", this.EnumType);
            }

        }

        #endregion

        #endregion

    }
}
