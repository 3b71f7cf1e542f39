using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.UI.Web.DetailPages
{
    /// <summary>
    /// Common unit of work for copying enhanced components and start detail tasks
    /// </summary>
    public partial class CopyEnhancedCompDetails
    {
        /// <summary>
        /// Gets or sets the applet.
        /// </summary>
        /// <value>The applet.</value>
        public VisualApplet Applet { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyEnhancedCompDetails"/> class.
        /// </summary>
        /// <param name="applet">The applet.</param>
        public CopyEnhancedCompDetails(VisualApplet applet)
        {
            this.Applet = applet;
        }



        /// <summary>
        /// Copies the start details.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="destDetails">The dest details.</param>
        /// <param name="sourceDetails">The source details.</param>
        /// <param name="copyData">if set to <c>true</c> [copy data].</param>
        /// <returns></returns>
        public virtual Result CopyStartDetails<T>(IComponentCollection destDetails, IComponentCollection sourceDetails, bool copyData) where T : IComponentCollection
        {
            Result result = Result.Success;
            // The parent is taken from the destination when it has one, otherwise from the source;
            // the start type key is read from this parent, so at least one of the two must have a
            // Parent.
            Component parent = destDetails.Parent ?? sourceDetails.Parent; // if copying to a new record, Parent is no used for Case, License, Application; but copying to a new JOB will go thru this workflow
            T detailTypes = ServerApplication.NewComponent<T>();
            string detailTypeProperty = "";
            string showInStartApp = "";
            string startMonikerName = "";

            // Each destination collection moniker selects three property names: the detail type
            // property on a detail, the start flag on a detail type, and the parent property
            // holding the type. An unknown moniker falls back to the application names.
            switch (destDetails.MonikerName)
            {
                case "Welririx.CDR.CodeEnforcement.CaseDetailCollection":
                    detailTypeProperty = "CaseDetailType";
                    showInStartApp = "IsShownInStartCase";
                    startMonikerName = "CaseType";
                    break;
                case "Welririx.CDR.BusinessLicense.LicenseDetailCollection":
                    detailTypeProperty = "LicenseDetailType";
                    showInStartApp = "IsShownInStartApplication";
                    startMonikerName = "LicenseType";
                    break;
                case "Welririx.CDR.TradeLicense.LicenseDetailCollection":
                    detailTypeProperty = "LicenseDetailType";
                    showInStartApp = "IsShownInStartLicense";
                    startMonikerName = "LicenseType";
                    break;
                case "Welririx.CDR.Planning.ApplicationDetailCollection":
                    detailTypeProperty = "ApplicationDetailType";
                    showInStartApp = "IsShownInStartApplication";
                    startMonikerName = "ApplicationType";
                    break;
                case "Welririx.CDR.Project.ApplicationDetailCollection":
                    detailTypeProperty = "ApplicationDetailType";
                    showInStartApp = "IsShownInStartApplication";
                    startMonikerName = "ApplicationType";
                    break;
                case "Welririx.CDR.Use.ApplicationDetailCollection":
                    detailTypeProperty = "ApplicationDetailType";
                    showInStartApp = "IsShownInStartApplication";
                    startMonikerName = "ApplicationType";
                    break;
                default:
                    detailTypeProperty = "ApplicationDetailType";
                    showInStartApp = "IsShownInStartApplication";
                    startMonikerName = "ApplicationType";
                    break;
            }

            // Detail types are filtered by the primary key of the parent's type component, so the
            // parent must already have that type set or the cast and PrimaryKey read fail.
            detailTypes.SetProperty(startMonikerName, ((IComponent)parent.GetProperty(startMonikerName)).PrimaryKey);
            result = detailTypes.Load();
            // No matching detail types is not an error; the method returns the load result and
            // copies nothing.
            if (result.IsSuccess && !result.IsNoDataFound)
            {
                result = CopyStartDetails(destDetails, sourceDetails, detailTypes, detailTypeProperty, showInStartApp, copyData);
            }
            return result;
        }

        /// <summary>
        /// Builds one new detail in destDetails for each detail type that is shown at start,
        /// effective, in an initial or empty add-on state, and whose condition formula does not
        /// return false. The first failing result stops the loop and is returned.
        /// </summary>
        private Result CopyStartDetails(IComponentCollection destDetails, IComponentCollection sourceDetails, IComponentCollection detailTypes, 
            string detailType, string showInStartApp, bool copyData)
        {
            Result result = Result.Success;
           
            Component parent = destDetails.Parent ?? sourceDetails.Parent; // if copying to a new record, Parent is no used for Case, License, Application; but copying to a new JOB will go thru this workflow
            // Starts at 1 and is pre-incremented, so the first created detail gets key 2, then 3
            // and so on. These keys only order the new, unsaved details.
            int intStartOrder = 1;  //Counter for Start instances
            foreach (IComponent oDetailType in detailTypes)
            {
                //Check if the detail is shown in Start and it's effective.
                if (oDetailType.GetProperty<bool>(showInStartApp) == true && oDetailType.GetProperty<bool>("IsEffective") == true)
                {
                    //If the detail is shown in start show instance and it's required defect will be automatically Started
                    if (oDetailType.GetProperty<bool>("AddOnProcessState.IsInitialProcessState") || oDetailType.GetProperty<string>("AddOnProcessState.Code").Trim() == "")
                    {
                        bool visible = true;
                        // Handler keys of 1 or less mean no condition formula, and the detail
                        // stays visible.
                        int intNAFKey = ((IComponent)oDetailType.GetProperty("AddOnConditionFormula")).GetProperty<int>("HandlerKey");
                        if (intNAFKey > 1)
                        {
                            object args; // dummy for Invoke call
                            // The formula runs against the parent. If it fails or returns anything
                            // but a bool, visibility stays true, but a failed result is kept and
                            // blocks the copy and Add below.
                            result = ServerApplication.InvokeSpecificEvent(intNAFKey, this.Applet.CurrentUser.UserInfo, out args, new object[] { parent });
                            if (result.IsSuccess && args != null && args.GetType() == typeof(bool))
                                visible = (bool)args;
                        }

                        // if formula passed the check of visibility, only then create enhance component.
                        if (visible)
                        {
                            // The item moniker is the collection moniker cut at the first
                            // "Collection", for example
                            // "Welririx.CDR.Planning.ApplicationDetailCollection" becomes
                            // "Welririx.CDR.Planning.ApplicationDetail". The moniker must contain
                            // "Collection", or IndexOf returns -1 and Substring throws.
                            string monikerName = ((IReadOnlyComponent)(destDetails)).MonikerName.Substring(0, ((IReadOnlyComponent)(destDetails)).MonikerName.IndexOf("Collection"));
                            IComponent startDetail = ServerApplication.NewComponent(monikerName, parent, this.Applet.CurrentUser.UserInfo);
                            if (startDetail != null)
                            {
                                startDetail.SetProperty(detailType, oDetailType);
                                startDetail.PrimaryKey = ++intStartOrder;

                                // Data is only copied between collections of the same moniker,
                                // since the source details are matched by the same detail type
                                // property.
                                if (result.IsSuccess && destDetails.MonikerName == sourceDetails.MonikerName)
                                {
                                    if (copyData)
                                    {
                                        foreach (IComponent detail in sourceDetails)
                                        {
                                            // Only the first source detail with the same detail
                                            // type key is copied into the new detail.
                                            if ((int)oDetailType.PrimaryKey == (int)((IComponent)detail.GetProperty(detailType)).PrimaryKey)
                                            { 
                                                result = CopyDetailData(startDetail, detail, oDetailType.GetProperty<string>("ClassName"));
                                                break;
                                            }
                                        }
                                    }        
                                }

                                if (result.IsSuccess)
                                {
                                    result = destDetails.Add(startDetail);
                                }

                                // A failed copy or Add ends the whole loop, so later detail types
                                // are not created.
                                if (result.HasFailed)
                                {
                                    break;
                                }
                            }
                        }
                        
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the enhanced from detail.
        ///  if no extended attribute has been defined for the details we still need to make sure that we load
        /// the enhanced component of the details. This enhance component is use by the extended mini applet that is part of the
        /// master template if pne is defined for the applet
        /// </summary>
        /// <param name="childComps">The child comps.</param>
        /// <param name="oDtl">The o DTL.</param>
        /// <param name="dtlClassName">Name of the DTL class.</param>
        /// <returns></returns>
        public Result GetEnhancedCompFromDetail(out ArrayList childComps, IComponent oDtl, string dtlClassName)
        {
            Result result = Result.Success;
            childComps = new ArrayList();
            // An empty or single-space class name means no page extension, and an empty list is
            // returned with success.
            if (dtlClassName.Length > 0)
            {
                if (dtlClassName.CompareTo(" ") != 0)
                {
                    Welririx.Core.AgencyPageExtensionColl colDtlExt = null;
                    ArrayList listClassNames = new ArrayList();
                    listClassNames.Add(dtlClassName);
                    result = ServerApplication.GetPageExtensionCollection(listClassNames, ref colDtlExt);
                    if (colDtlExt != null)
                    {
                        foreach (AgencyPageExtension extDtl in colDtlExt)
                        {
                            IComponent comp = null;
                            // Each extension is pointed at this detail before its enhancement
                            // component is read from it.
                            extDtl.ParentComponent = oDtl;
                            result = extDtl.ParentComponent.GetEnhancementComponent(extDtl.ParentProperty, extDtl.ChildProperty, extDtl.ChildMoniker, out comp, extDtl.ParentComponent.UserInfo);
                            // The first failure stops the loop; details that do not resolve to an
                            // EnhancedComponent are skipped without an error.
                            if (result.HasFailed)
                                break;
                            else if (result.IsSuccess && comp is EnhancedComponent)
                            {
                                childComps.Add(comp);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
