using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Control=System.Web.UI.Control;
using Page=System.Web.UI.Page;
namespace Welririx.UI.Web
{   
public abstract class EnhContainedVisualApplet : ContainedVisualApplet {

	public EnhContainedVisualApplet() {
		// Page state saving is turned off for these embedded applets.
		this.EnableSetPageState = false;						//  For all VisualApplet...
	}

	protected ArrayList m_aValidLinkage;

	protected int m_iValidOffset = -1;

	public virtual Welririx.Core.Result InitViewEx(object key, AgencyExtensionContainer aec, Component parentComponent) {

		Result res = Result.Success;
		//
		// Check if agency control coming from right page.
		//
		if (aec.HasControl && !PageUrl.ToUpper().EndsWith(".ASCX"))
			res = new Result(49022, ResultSeverity.Error, "Agency control was not found in page url");
		//
		// Base call sets input pararms and adds the component that was passed in to
		// LoadedComponents for the WHERE clause processing.
		//
		if (res.IsSuccess) {
			
			res = base.InitViewEx(key, aec);

			IComponent comp = null;

			if (res.IsSuccess) {
				//
				// NOTE:--THIS is really a Moniker, but that requires a ParentMoniker that we don't have.
				//
				string cCompName = Welririx.Core.Business.Moniker.GetCompName(aec.ChildMoniker);
				IComponent c2 = parentComponent.Children.GetByID(cCompName);
				// An existing child of the same name is reused. A new one is taken from aec or
				// created as an enhancement component and cached back on aec, so repeat calls
				// reuse it.
				bool bMakeIt = (c2 == null);

				if (bMakeIt) {
					if (aec.ChildComponent != null) {
						comp = aec.ChildComponent;
					} else {
						res = parentComponent.GetEnhancementComponent(aec.ParentProperty, aec.ChildProperty, aec.ChildMoniker, out comp, CurrentUser);
						if (res.IsSuccess)
							aec.ChildComponent = comp;
					}
				}

				else {
					comp = c2;
				}
				
				if (res.IsSuccess) {
					// The component is added to the parent's Children only when it was newly made,
					// which avoids adding a duplicate ID.
					CompList.Add(comp, cCompName);
					if (bMakeIt)
						parentComponent.Children.Add(comp, cCompName);
					//
					// Now that we have the enhancement lets call AfterSync if our component is not loaded.
					// AFTERSYNC can be used to set the Value object of the component.
					//
					if (!comp.IsLoaded) {
						object oTmp = null;
						// AfterSync runs only for components that are not yet loaded. Its results
						// are added to res rather than replacing it.
						res += ServerApplication.InvokeAllAgencyEvents(comp.MonikerName, "AfterSync", comp.UserInfo, ref oTmp, new Object[] { comp } );
					}
				}
			}
		}
		return res;
	}
			
		  
	protected internal override bool ShouldBindComponent(string apid) {
		// The component binds for this applet's own instance or for its parent's applet ID. It
		// needs a non-null apid and a parent delegate.
		return (apid != null) && (this.ParentDelegate != null) && ((apid == this.VContext.InstanceId) || (this.ParentDelegate.AppletID == apid));
	}
	//
	// This is overriden in EnhContained Applets so we try to load the
	// IComponent object only when needed.
	//
	override protected Result LoadPrimaryComponent() {

		return Result.Success;
	}

	protected class ValidLinkage {
		public ValidLinkage(string sProperty, string sParentMoniker, string sChildMoniker) {
			this.Property = sProperty;
			this.ParentMoniker = sParentMoniker;
			this.ChildMoniker = sChildMoniker;
		}
		public string		Property;
		public string		ParentMoniker;
		public string		ChildMoniker;
		public bool isMatch(string sPropertyToTest, string sParentToTest) {
			// Only the stored values are uppercased, so callers must pass arguments that are
			// already uppercase for a match.
			if ( (this.Property.ToUpper().CompareTo(sPropertyToTest) == 0) &&
				 (this.ParentMoniker.ToUpper().CompareTo(sParentToTest) == 0) )
				return true;
			return false;
		}
	}
}
}
