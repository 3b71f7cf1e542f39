/*
 * Turns a tab pane into a three-tab proxy layout on first render. An existing GroupBoxProxy child
 * moves into a "SearchCriteriaTab" page, an existing GridProxy child moves into a "ListTab" page,
 * and a new "MapTab" page gets a hidden GroupBoxProxy. Tab titles come through the application's
 * string table. The m_isInitialized flag keeps the rearrangement from running twice on one
 * instance. Saving treats the Controls list as the child collection.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Security;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class GridMapCoordinatorControlProxy : TabPane, ICompositeControlProxy
	{
		public static string ElementName = "GRIDMAPCOORDINATORCONTROL";

		private string m_Namespace = "soltanor";
		private bool m_isInitialized = false;
		private IControlProxy m_CollectionParent;

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}

		[Browsable(false)]
		public string SrcTagName { get{ return "GRIDMAPCOORDINATORCONTROL"; } }

		//This bit of identification marks the object as a collection, allowing control children to persist without button state
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ChildListPropertyName { get { return "Controls"; } }

		[Browsable(false)]
		public string Namespace
		{
			get { return m_Namespace; }
			set
			{
				m_Namespace = value;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		#region Save
		public Result Save(HtmlTextWriter writer)
		{
			return ProxyUtils.SaveCompositeControl(this, writer);
		}
		#endregion

		#region UI Component Creation for Proxy Client Side
		#region Get, if nothing is there to find, create it.
		/// <summary>
		/// Matches on exact runtime type, so subclasses are not found, and the first match in
		/// collection order wins. If nothing matches and the flag is set, a new instance is
		/// returned without being added to any collection; if nothing matches and the flag is
		/// clear, the result is null.
		/// </summary>
		private Control GetControlByType(ControlCollection childControls, Type controlType, bool creatControlIfMissing)
		{
			foreach (Control child in childControls)
			{
				if (child.GetType() == controlType)
				{
					return child;
				}
			}
			if (creatControlIfMissing)
				return (Control) Activator.CreateInstance(controlType);
			return null;
		}
		#endregion


		private void InitializeControl()
		{
			//this function controls the layout of a GridMapCoordinatorControl,
			//Using an asp.net tab pane to hold the controls
			if (!m_isInitialized)
			{
				// The flag is set before any other work, so repeated Render calls on the same
				// instance keep the tabs exactly as the first call built them.
				m_isInitialized = true;
				this.BorderStyle = BorderStyle.Solid;
				this.FollowsBottomEdge = true;
				this.FollowsRightEdge = true;

				// Pins the pane to the top-left corner; these keys are set before Render reads
				// them for the Left and Top attributes.
				this.Style.Add("LEFT", "0px");
				this.Style.Add("TOP", "0px");

				this.BorderWidth = new Unit(1);
				this.Orientation = TabOrientation.Top;

				//Get a local string that says "Search Criteria"
				GridMapTabPageProxy gridMapTabPageProxy = new GridMapTabPageProxy();
				// This search runs over the original children. The later grid search also cannot
				// pick up the new tab page, because GetControlByType compares exact types.
				GroupBoxProxy criteriaGroupBox = (GroupBoxProxy)GetControlByType(Controls, typeof(GroupBoxProxy), false);
				if(criteriaGroupBox != null){
					criteriaGroupBox.Style.Add("LEFT", "0px");
					criteriaGroupBox.Style.Add("TOP", "25px");
					criteriaGroupBox.FollowsBottomEdge =  true; 
					criteriaGroupBox.FollowsRightEdge = true;
					criteriaGroupBox.BorderWidth = new Unit(1);
					criteriaGroupBox.BorderStyle = BorderStyle.Solid;
					criteriaGroupBox.IsDragDisabled = true;
					criteriaGroupBox.IsControlsLockedIn = true;
					criteriaGroupBox.Attributes.Add("disallowDrag", "true");
					gridMapTabPageProxy.Content = criteriaGroupBox;
					// Removed after becoming the tab's content, so the group box appears once,
					// inside the tab, and not also as a direct child of the pane.
					this.Controls.Remove(criteriaGroupBox);
				}

				gridMapTabPageProxy.ID = "SearchCriteriaTab";
				string strClientText = "X:Search Criteria";
				// The default text is passed by reference, and whatever the call leaves in it
				// becomes the tab title.
				ServerApplication.Strings.LoadLocalString(ref strClientText, null, "GridMapCoordinatorControl_CriteriaTabTitle", null);
				gridMapTabPageProxy.Title = strClientText;
				this.Controls.Add(gridMapTabPageProxy);

				//Get a local string that says "List"
				GridMapTabPageProxy gridTabPageProxy = new GridMapTabPageProxy();
				GridProxy gridProxy = (GridProxy)GetControlByType(Controls, typeof(GridProxy), false);
				if(gridProxy != null){
					gridProxy.FollowsBottomEdge = true;
					gridProxy.FollowsRightEdge = true;
					gridTabPageProxy.Content = gridProxy;
					this.Controls.Remove(gridProxy);
				}
				gridTabPageProxy.ID = "ListTab";
				strClientText = "X:List";
				ServerApplication.Strings.LoadLocalString(ref strClientText, null, "GridMapCoordinatorControl_ListTabTitle", null);
				gridTabPageProxy.Title = strClientText;

				this.Controls.Add(gridTabPageProxy);

				// Get a local string that says "Map"
				GridMapTabPageProxy gridMapPageProxy = new GridMapTabPageProxy();
				gridMapPageProxy.ID = "MapTab";
				strClientText = "X:Map";
				ServerApplication.Strings.LoadLocalString(ref strClientText, null, "GridMapCoordinatorControl_MapTabTitle", null);
				gridMapPageProxy.Title = strClientText;
				GroupBoxProxy mapGroupBoxProxy = new GroupBoxProxy();
				// The map tab always gets a fresh hidden group box as content. The other two tabs
				// instead reuse existing children when they are present.
				mapGroupBoxProxy.Visible = false;
				gridMapPageProxy.Content = mapGroupBoxProxy;
				this.Controls.Add(gridMapPageProxy);
			}
		}
		#endregion

		/// <summary>
		/// The layout is built before any attribute is queued or base.Render runs, so the new tab
		/// pages are part of what the pane renders.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			//lets us know its ours
			InitializeControl();
			writer.AddAttribute("isProp", "true");
			writer.AddAttribute("isGridMapCoordinatorControl", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(this.Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(this.Style["TOP"]));
			base.Render(writer);
		}
	}
}
