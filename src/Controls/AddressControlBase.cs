/*
 * Address container that chooses which address applet runs inside it from its Type, and can add a
 * search prefix to the IDs of nested searchable controls. OnLoad maps Type to AppletMoniker and
 * lets the base container load content only while it has no children. Render can rename children
 * and then defers to the base container, which fills the client command bag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	[ToolboxData("<{0}:AddressControlBase runat=server></{0}:AddressControlBase>")]
	public class AddressControlBase :  UserControlContainer, IContainerControl
	{
		public const string ElementName = "ADDRESSCONTROLBASE";
		private string m_strTitle;
		private ControlType m_ctCtrlType;

		/// <summary>
		/// When true, Render passes this container's children to RenameChildControls before
		/// anything is written out.
		/// </summary>
		private bool _enforceSearchPrefix;
		[Description("Enforces that all controls have a search prefix")]
		[Category("Behavior")]
		[DefaultValue(false)]
		public bool EnforceSearchPrefix
		{
			get { return _enforceSearchPrefix; }
			set { _enforceSearchPrefix = value; }
		}

		/// <summary>
		/// Starts at 75; the property only stores and returns it.
		/// </summary>
		private int m_nLeftLabelOffset = 75;

		public ControlType Type
		{
			get {return this.m_ctCtrlType;}
			set {this.m_ctCtrlType = value;}
		}

		public string GroupTitle
		{
			get {return this.m_strTitle;}
			set {this.m_strTitle = value;}
		}

		public int LeftLabelOffset
		{
			get {return this.m_nLeftLabelOffset;}
			set {this.m_nLeftLabelOffset = value;}
		}

		/// <summary>
        /// Enum for the different types of address controls
		/// </summary>
		public enum ControlType
		{
			BlockIntersection, 
			BlockIntersectionReadOnly,
			StreetOnly,
			StreetOnlyReadOnly,
			DataMinerOnly,
			Compact,
			ManualSearch,
            Search
		}		
		
		#region Overrides

		protected override void OnLoad(EventArgs ea)
		{
			// Each of the eight named types sets a moniker, so AppletMoniker stays unset only for
			// a value outside the enum. Both block-intersection types and StreetOnly share the
			// full applet, and both search types share the search applet.
			switch (m_ctCtrlType)
			{
				case ControlType.BlockIntersection:
				case ControlType.BlockIntersectionReadOnly:
					AppletMoniker = "Welririx.Property.AddressFullApplet";
					break;
				case ControlType.DataMinerOnly:
					AppletMoniker = "Welririx.Property.AddressDataMinerOnlyApplet";
					break;
				case ControlType.StreetOnly:
					AppletMoniker = "Welririx.Property.AddressFullApplet";
					break;
				case ControlType.StreetOnlyReadOnly:
					AppletMoniker = "Welririx.Property.AddressPrimaryReadOnlyApplet";
					break;
				case ControlType.Compact:
					AppletMoniker = "Welririx.Property.AddressCompactApplet";
					break;
				case ControlType.ManualSearch:
				case ControlType.Search:
					AppletMoniker = "Welririx.Property.AddressSearchApplet";
					break;
			}

			// IsLazyLoaded needs no child controls and a non-empty moniker, so in practice
			// base.OnLoad, which loads applet content, runs only for a container that is still
			// empty.
			if (IsLazyLoaded())
				base.OnLoad(ea);
		}

        public static void RenameChildControls(ControlCollection controls)
        {
			// Searchable controls are renamed but not searched further; any other control that has
			// children is searched recursively.
			foreach (Control control in controls)
			{
			    var searchControl = control as ISearchableControl;
			    if (searchControl != null)
			    {
			        // The Contains check stops double prefixing: with prefix "s_", ID "Street"
			        // becomes "s_Street", and a second pass leaves it as it is.
			        if (!searchControl.ID.Contains(searchControl.SearchPrefix))
			        {
			            searchControl.ID = searchControl.SearchPrefix + searchControl.ID;

			            if (string.IsNullOrEmpty(searchControl.Moniker))
			            //This is the only property left over from bad config.xml, and sadly it does not apply to 
			            //these controls. However, if Moniker is not set, the javascript will throw exceptions.
			                searchControl.Moniker = "Welririx.Property.Address";
			        }
			    }
			    else if (control.HasControls())
			        RenameChildControls(control.Controls);
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Bind overrides turn on resizing before base.Render copies ResizesToContent into the
			// client bag.
			if (this.Overrides.Count > 0)
				ResizesToContent = true;
			
			// Renaming must come before base.Render so that children are written with their
			// prefixed IDs.
			if (_enforceSearchPrefix)
				RenameChildControls(Controls);

			base.Render(writer);
		}

		#endregion
	}
}
