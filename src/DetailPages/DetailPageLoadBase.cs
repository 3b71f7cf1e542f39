using System;
using System.Collections.Generic;
using System.Web.UI;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.UI.Web.DetailPages
{
    /// <summary>
    /// Base class with common code for loading Details, Extended Attributes and Mini Applets
    /// </summary>
    public abstract class DetailPageLoadBase
    {
        /// <summary>
        /// Gets or sets the applet.
        /// </summary>
        /// <value>
        /// The applet.
        /// </value>
        public VisualApplet Applet { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DetailPageLoadBase" /> class.
        /// </summary>
        /// <param name="applet">The applet.</param>
        public DetailPageLoadBase(VisualApplet applet)
        {
            Applet = applet;
        }

        /// <summary>
        /// Determines whether [is parent component used].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is parent component used]; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool IsParentComponentUsed
        {
            // Subclasses return false when their pages do not need a parent; Add then runs with a
            // null parent and LoadPages does not set ParentComponent.
            get{return true; }
        }

        #region Methods

        /// <summary>
        /// Add Details by loading the collection from the database based on their
        /// visibility formula and their effective date period
        /// </summary>
        public Result Add <T> (IComponent parentComponent, string page, Control parentControl, bool isDisabledOnLoad) where T : IComponentCollection
        {
            Result result = Result.Success;

            // Can't do much if a parent is required by a subclass, but not provided.
            if (parentComponent != null || !IsParentComponentUsed)
            {
                List<IComponent> activeDetailPages;
                result = GetActivePages<T>(parentComponent, out activeDetailPages);

                if (result.IsSuccess)
                {
                    result = LoadPages(page, parentControl, parentComponent, activeDetailPages, isDisabledOnLoad);
                }
            }

            return result;
        }


        #endregion

        #region Support Methods

        /// <summary>
        /// Gets the active pages.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parentComponent">The parent component.</param>
        /// <param name="activeDetailPages">The active detail pages.</param>
        /// <returns></returns>
        protected virtual Result GetActivePages <T>(IComponent parentComponent, out List<IComponent> activeDetailPages) where T : IComponentCollection
        {
            Result result = Result.Success;

            activeDetailPages = new List<IComponent>();

            T pages = ServerApplication.NewComponent<T>();

            // Pages are kept in ascending DisplayOrder, and LoadPages adds them in that order.
            pages.SetOrderBy("DisplayOrder", OrderByDirection.Ascending);
            result = pages.Load();

            if (result.IsSuccess)
            {

                //Parse out all the effective pages and evaluate the rules
                foreach (IComponent oPage in pages)
                {
                    // The before hook can skip a page without running its formula; the after hook
                    // can override the result for pages that were checked.
                    bool isValidVisibilityCheck = BeforeValidateVisiblity(parentComponent, oPage);
                    if (isValidVisibilityCheck )
                    {
                        result = ValidateVisiblity(parentComponent, oPage, out isValidVisibilityCheck);
                        if (result.IsSuccess)
                        {
                            isValidVisibilityCheck = AfterValidateVisiblity(parentComponent, oPage, isValidVisibilityCheck);
                            if (isValidVisibilityCheck)
                            {
                                activeDetailPages.Add(oPage);
                            }
                        }
                    }


                    // The first failed formula call stops the scan and returns the failure,
                    // dropping the pages gathered so far.
                    if(!result.IsSuccess)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="parentComponent">The parent component.</param>
        /// <param name="activeDetailPages">The active detail pages.</param>
        /// <returns></returns>
        protected Result LoadPages(string page, Control parentControl, IComponent parentComponent, List<IComponent> activeDetailPages, bool isDisabledOnLoad)
        {
            Result result = Result.Success;

            if (activeDetailPages.Count > 0)
            {
                AgencyPageExtensionColl extensionCollection = new AgencyPageExtensionColl();
                AgencyPageExtension pageExtension = null;

                //Add all the effective pages
                foreach (IComponent osectionPage in activeDetailPages)
                {
                    // Pages whose class name has no page extension are skipped. A failed lookup
                    // does not stop the loop, but if the last lookup failed, nothing is added.
                    result = ServerApplication.GetPageExtension(osectionPage.GetProperty<string>("ClassName"), ref pageExtension);
                    if (result.IsSuccess && pageExtension != null)
                    {
                        if (IsParentComponentUsed)
                        {
                            pageExtension.ParentComponent = parentComponent;
                        }
                        string pageTitle = osectionPage.GetProperty<string>("Title");
                        if (!string.IsNullOrEmpty(pageTitle))
                        {
                            pageExtension.Title = pageTitle;
                        }
                        extensionCollection.Add(pageExtension);
                    }
                }


                if (result.IsSuccess && extensionCollection.List.Count > 0)
                {
                    result = ServerControlUtils.AddPageExtensionCollection(extensionCollection, page, parentControl);
                    if (result.IsSuccess)
                    {
                        // Controls are disabled only after the extensions are added, so the newly
                        // added controls are disabled as well.
                        if (isDisabledOnLoad)
                        {
                            Applet.DisableAllControls(parentControl);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the visiblity.
        /// </summary>
        /// <param name="detailPage">The detail page.</param>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        /// <returns></returns>
        private Result ValidateVisiblity(IComponent parentComponent, IComponent detailPage, out bool isVisible)
        {
            Result result = Result.Success;

            isVisible = false;
            // A page must pass its formula first; the date check runs only for pages the formula
            // leaves visible.
            result = IsFormulaVisible(parentComponent, detailPage, "DisplayFormula", out isVisible);

            if (isVisible && result.IsSuccess)
            {
                result = IsEffective(detailPage, out isVisible);
            }
            return result;
        }

        /// <summary>
        /// Calls before the visibility cehcks have been performed against a detail page. 
        /// The results from this function are passed into AfterValidateVisibility.
        /// </summary>
        /// <param name="parentComponent"></param>
        /// <param name="detailPage"></param>
        /// <returns></returns>
        protected virtual bool BeforeValidateVisiblity(IComponent parentComponent, IComponent detailPage)
        {
            return true;
        }

        /// <summary>
        /// Called after visibility checks have been performed against a detail page.
        /// Permits the display value to be overridden.
        /// </summary>
        /// <param name="parentComponent"></param>
        /// <param name="detailPage"></param>
        /// <param name="currentVisibility"></param>
        /// <returns></returns>
        protected virtual bool AfterValidateVisiblity(IComponent parentComponent, IComponent detailPage, bool currentVisibility)
        {
            return currentVisibility;
        }

        /// <summary>
        /// Determines whether [is formula visible] [the specified detailPage].
        /// </summary>
        /// <param name="parentComponent"></param>
        /// <param name="detailPage">The detail page.</param>
        /// <param name="formulaPropertyName">Name of the formula property.</param>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        /// <returns></returns>
        protected Result IsFormulaVisible(IComponent parentComponent, IComponent detailPage, string formulaPropertyName, out bool isVisible)
        {
            Result result = Result.Success;
            isVisible = true;

            // Get visibility rule
            int nafKey = detailPage.GetProperty<int>(String.Format("{0}.HandlerKey", formulaPropertyName));
            // Handler keys of 1 or less mean no rule, and the page is visible.
            if (nafKey > 1)
            {
                object args; // dummy for Invoke call
				// If the rule fails or returns something other than a bool, isVisible stays true,
				// and the failure is merged into the result.
				result += ServerApplication.InvokeSpecificEvent(nafKey, Applet.CurrentUser, out args, new object[] { parentComponent });
                if (result.IsSuccess && args != null && args.GetType() == typeof(bool))
                    isVisible = (bool)args;
            }

            return result;
        }

        /// <summary>
        /// Determines whether [is effective] [the specified detail page].
        /// </summary>
        /// <param name="detailPage">The detail page.</param>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        /// <returns></returns>
        protected Result IsEffective(IComponent detailPage, out bool isVisible)
        {
            Result result = Result.Success;
            isVisible = false;

            // Check that the page is within the effective date period
            // if values are not set, 01/01/1900 is considered as NULL value
            DateTime effectiveDate = detailPage.GetProperty<DateTime>("EffectiveDate");
            DateTime expireDate = detailPage.GetProperty<DateTime>("ExpireDate");

            // Dates are compared by day only, so a page is visible on both its effective and its
            // expire day. The null default date leaves that end open.
            if (effectiveDate == NullDefault.DateTimeDefault || effectiveDate.Date <= ServerApplication.GetDateNow().Date)
            {
                if (expireDate == NullDefault.DateTimeDefault || expireDate.Date >= ServerApplication.GetDateNow().Date)
                {
                    string className = detailPage.GetProperty<string>("ClassName");
                    // A page without a class name is never visible, because it cannot be loaded.
                    if (!String.IsNullOrEmpty(className))
                    {
                        isVisible = true;
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
