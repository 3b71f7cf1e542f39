/*
 * Drives an information-viewer page that shows one record of a named component and lets the user
 * step to neighbouring records. InitInfoViewer saves the key, the component name and, when the
 * click came from a grid, the grid name and zoom column in applet state. InitialLoad reads and
 * clears those one-shot values to set up grid navigation or remove the next and previous buttons.
 * The component name stays in state, so the navigation, edit and update handlers can find the
 * component until CleanUpStateSettings clears it.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Adapter;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Storage;


namespace Welririx.UI.Web
{
    public class InfoViewerApplet : ChildVisualApplet
    {
        /// <summary>
        /// State keys: InitialLoad clears the initial value, grid name and zoom column, but keeps
        /// the component name.
        /// </summary>
        protected const string InfoInitialValue = "InfoViewerInitVal";
        public const string InfoComponentName = "InfoViewerComponentName";
        protected const string InfoGridName = "InfoViewerGridName";
        protected const string InfoZoomColumn = "LastZoomColumn";

        public InfoViewerApplet()
        {
            PageValidationMode = PageValidationMode.Page;
        }

        /// <summary>
        /// Storing false under ShowNextPrevButton makes InitialLoad remove the navigation buttons;
        /// when noNextPrev is false, nothing is stored and the buttons default to shown.
        /// </summary>
        public Result InitView(object key, bool noNextPrev)
        {
            Result result = Result.Success;

            if (noNextPrev)
            {
                SaveStateValue("ShowNextPrevButton", false);
            }

            result = InitView(key);

            return result;
        }

        /// <summary>
        /// Always returns Success. When the source control id names a GridState in the posted
        /// control values, its grid and zoom column are saved; otherwise the saved key and zoom
        /// column are reset to null.
        /// </summary>
        public virtual Result InitInfoViewer(object key, string componentName)
        {
            SaveStateValue(InfoInitialValue, key);
            SaveStateValue(InfoComponentName, componentName);

            if (VContext.SourceID != null && VContext.SourceID.Length > 0)
            {
                string lastClickedID = VContext.SourceID;

                if (VContext.ControlValues[lastClickedID] != null && VContext.ControlValues[lastClickedID] is GridState)
                {
                    SaveStateValue(InfoGridName, lastClickedID);
                    GridState gridState = VContext.ControlValues[lastClickedID] as GridState;

                    // A null or empty LastZoomColumn falls back to the grid's primary column.
                    if ((gridState.LastZoomColumn == null) || (gridState.LastZoomColumn == ""))
                    {
                        SaveStateValue(InfoZoomColumn, gridState.PrimaryColumn);
                    }
                    else
                    {
                        SaveStateValue(InfoZoomColumn, gridState.LastZoomColumn);
                    }
                }
                else
                {
                    SaveStateValue(InfoInitialValue, null);
                    SaveStateValue(InfoZoomColumn, null);
                }
            }
            else
            {
                SaveStateValue(InfoInitialValue, null);
                SaveStateValue(InfoZoomColumn, null);
            }

            return Result.Success;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // Only pages derived from InfoViewerPage are accepted; any other page yields error
            // 35009 without loading.
            if (Page is InfoViewerPage)
            {
                object initVal = GetStateValue(InfoInitialValue);
                string gridName = null;
                if (GetStateValue(InfoGridName) != null)
                {
                    gridName = GetStateValue(InfoGridName).ToString();
                }
                string zoomColumn = null;
                if (GetStateValue(InfoZoomColumn) != null)
                {
                    zoomColumn = GetStateValue(InfoZoomColumn).ToString();
                }
                bool bShowNext = true;
                if (GetStateValue("ShowNextPrevButton") != null)
                {
                    bShowNext = (bool)GetStateValue("ShowNextPrevButton");
                }

                // Grid navigation is queued only when a grid was saved and the buttons were not
                // turned off; otherwise the next and previous buttons are removed.
                if (gridName != null && bShowNext != false)
                {
                    Page.AddCommand(new CmdInitInfoViewerGrid(gridName, initVal, zoomColumn));
                }
                else
                {
                    RemoveNextPreviousButtons();
                }

                // Cleared here so they apply to this load only.
                ClearStateValue(InfoInitialValue);
                ClearStateValue(InfoGridName);
                ClearStateValue(InfoZoomColumn);

                result = base.InitialLoad();

                if (result.IsSuccess)
                {
                    PublishInitMessage();
                }
            }
            else
            {
                result = new Result(35009L, ResultSeverity.Error, "Information Viewers must inherit from the InfoViewerPage class");
            }

            return result;
        }

        /// <summary>
        /// Publishes only when context publishing is enabled and a component name was saved.
        /// </summary>
        private void PublishInitMessage()
        {
            if (ServerApplication.SysConfig.IsContextPublishingEnabled)
            {
                string componentName = GetStateValue(InfoComponentName) as string;

                if (!string.IsNullOrWhiteSpace(componentName))
                {
                    IComponent component = CompList.GetByID(componentName);

                    PublishMessages(this, "InfoViewerInit", component, null);
                }
            }
        }

        /// <summary>
        /// Loads the record whose key is val into the saved component. Each child delegate with a
        /// bind then reloads through LoadPrimaryKey, using that bind's value from the component. A
        /// closed window or an empty key only shows a message and returns Success.
        /// </summary>
        public virtual Result InfoPreviousButtonClicked(object val, bool windowClosed)
        {
            Result result = Result.Success;

            #region Checks For Closed Window

            if (windowClosed)
            {
                OpenMessageBox("Closed Form<br>The Lookup Form Has Been Closed");
                return result;
            }
            else if (val == null || val.ToString().Length == 0)
            {
                OpenMessageBox("First Record<br>No Previous Record For The Lookup");
                return result;
            }

            #endregion

            string componentName = GetStateValue(InfoComponentName) as string;

            if (componentName != null && componentName.Length > 0)
            {
                IComponent component = CompList.GetByID(componentName);

                component.Clear();
                component.PrimaryKey = val;

                result = component.LoadByKey();

                if (result.IsSuccess)
                {
                    // The loop runs over a copy of the delegates, so a child call that changes
                    // ChildDelegates does not disturb it.
                    VisualDelegate[] childArray = new VisualDelegate[this.ChildDelegates.Count];
                    this.ChildDelegates.CopyTo(childArray);

                    foreach (VisualDelegate itemDelegate in childArray)
                    {
                        if (itemDelegate.Bind != null && itemDelegate.Bind.Length > 0)
                        {
                            object childBindValue = GetComponentProperty(itemDelegate.Bind);

                            result = CallChildApplet(itemDelegate, "LoadPrimaryKey", new object[] { childBindValue });

                            if (result.HasFailed)
                            {
                                break;
                            }
                        }
                    }

                    // Grid states are refreshed only if every child reload succeeded, but the
                    // reports button and page state are set whenever the record itself loaded.
                    if (result.IsSuccess)
                    {
                        UpdateGridStates();
                    }

                    #region Add Reports Menu

                    AddReportsButton();

                    #endregion Add Reports Menu

                    result += Page.AddCommand(new CmdSetPageState(true));

                    if (result.IsSuccess)
                    {
                        // Published only if nothing failed, including the page-state command.
                        PublishMessages(this, "InfoViewerPrev", component, null);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same steps as InfoPreviousButtonClicked, with its own message text and the
        /// InfoViewerNext publication.
        /// </summary>
        public virtual Result InfoNextButtonClicked(object val, bool windowClosed)
        {
            Result result = Result.Success;

            #region Checks For Closed Window

            if (windowClosed)
            {
                OpenMessageBox("Closed Form<br>The Lookup Form Has Been Closed");
                return result;
            }
            else if (val == null || val.ToString().Length == 0)
            {
                OpenMessageBox("Last Record<br>No Next Record For The Lookup");
                return result;
            }

            #endregion

            string componentName = GetStateValue(InfoComponentName) as string;

            if (componentName != null && componentName.Length > 0)
            {
                IComponent component = CompList.GetByID(componentName);

                component.Clear();
                component.PrimaryKey = val;

                result = component.LoadByKey();

                if (result.IsSuccess)
                {
                    VisualDelegate[] childArray = new VisualDelegate[this.ChildDelegates.Count];
                    this.ChildDelegates.CopyTo(childArray);

                    foreach (VisualDelegate itemDelegate in childArray)
                    {
                        if (itemDelegate.Bind != null && itemDelegate.Bind.Length > 0)
                        {
                            object childBindValue = GetComponentProperty(itemDelegate.Bind);
                            result = CallChildApplet(itemDelegate, "LoadPrimaryKey", new object[] { childBindValue });
                            if (result.HasFailed)
                            {
                                break;
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        UpdateGridStates();
                    }

                    #region Add Reports Menu

                    AddReportsButton();

                    #endregion Add Reports Menu

                    result += Page.AddCommand(new CmdSetPageState(true));

                    if (result.IsSuccess)
                    {
                        PublishMessages(this, "InfoViewerNext", component, null);
                    }
                }
            }

            return result;
        }

        #region Serverside UI Code

        /// <summary>
        /// Does nothing unless the page has an HtmlForm among its top-level controls and a
        /// navigation bar is found.
        /// </summary>
        private void RemoveNextPreviousButtons()
        {
            System.Web.UI.Page webPage = Page as System.Web.UI.Page;

            if (webPage != null && webPage.Controls.Count > 0)
            {
                System.Web.UI.HtmlControls.HtmlForm webForm = null;

                foreach (object control in webPage.Controls)
                {
                    webForm = control as System.Web.UI.HtmlControls.HtmlForm;
                    if (webForm != null)
                    {
                        break;
                    }
                }

                if (webForm != null)
                {
                    NavigationBar naviBar = (Page as Controls.Page).FindNaviBar();

                    if (naviBar != null)
                    {
                        Button btnPrevious = null;
                        Button btnNext = null;

                        // Buttons are collected first and removed after the loop, since removing
                        // inside the foreach would change the collection being enumerated. If a
                        // type appears twice, only the last one is removed.
                        foreach (Button bnaviBarItem in naviBar.Items)
                        {
                            if (bnaviBarItem.PredefinedType == Button.PredefinedButtons.Next)
                            {
                                btnNext = bnaviBarItem;
                            }
                            if (bnaviBarItem.PredefinedType == Button.PredefinedButtons.Previous)
                            {
                                btnPrevious = bnaviBarItem;
                            }
                        }

                        if (btnPrevious != null) { naviBar.Items.Remove(btnPrevious); }

                        if (btnNext != null) { naviBar.Items.Remove(btnNext); }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears all five state keys, including the component name kept by InitialLoad, before the
        /// base cleanup.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            ClearStateValue(InfoComponentName);
            ClearStateValue(InfoInitialValue);
            ClearStateValue(InfoGridName);
            ClearStateValue(InfoZoomColumn);
            ClearStateValue("ShowNextPrevButton");

            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Saves only after page controls validate and child applets validate with no warning. The
        /// component update and each child's DefaultUpdateRule run between BeginTransaction and
        /// CommitTransaction. The first failure stops the children and rolls back; an exception
        /// rolls back and adds an exception result with code 30161.
        /// </summary>
        public override Result DefaultUpdateRule()
        {
            Result result = Result.Success;

            if (ValidatePageControls())
            {
                result = ValidateChildApplets();

                if (result.IsSuccess && result.Severity != ResultSeverity.Warning)
                {
                    IComponent component =
                        CompList.GetByID((string)this.GetStateValue(InfoComponentName));

                    // If BeginTransaction fails, its result is returned and nothing is updated.
                    result = component.BeginTransaction();

                    if (result.IsSuccess)
                    {
                        try
                        {
                            result = component.Update();

                            if (result.IsSuccess)
                            {
                                foreach (VisualDelegate x in this.ChildDelegates)
                                {
                                    result = CallChildApplet(x, "DefaultUpdateRule", new object[] { });

                                    if (result.HasFailed)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (result.IsSuccess)
                            {
                                result = component.CommitTransaction();
                            }
                            else
                            {
                                result += component.RollBackTransaction();
                            }

                            if (result.IsSuccess)
                            {
                                // The success command is queued only if the commit succeeded.
                                result = Page.AddCommand(new CmdUpdateRecordSuccess());
                            }
                        }
                        catch (Exception ex)
                        {
                            // The rollback result replaces whatever the failed step produced, and
                            // the exception result is then added to it.
                            result = component.RollBackTransaction();

                            result += new Result(this, 30161L,
                                ResultSeverity.Exception, string.Format("Exception attempting to update {0}", component.GetType().FullName), ex);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Before editing, loads a fresh copy of the component by key. If its LastModifiedDateTime
        /// is later than the one on screen, the component is reloaded (when it has a key) and a
        /// warning is shown. Then the edit button switches to its alternate state, and the page
        /// state is set to false, the opposite of the navigation handlers.
        /// </summary>
        public virtual Result InfoEditButtonClicked(string editID)
        {
            Result result = Result.Success;
            string componentName = GetStateValue(InfoComponentName) as string;

            if (componentName != null && componentName.Length > 0)
            {
                IComponent component = CompList.GetByID(componentName);
                // A separate instance is loaded so the on-screen component keeps its values unless
                // the stored record is newer.
                IComponent tempComponent = NewComponent(component.MonikerName);

                result = tempComponent.CopyFrom(component);

                if (result.IsSuccess)
                {
                    result = tempComponent.LoadByKey();
                }

                if (result.IsSuccess && tempComponent.LastModifiedDateTime > component.LastModifiedDateTime)
                {
                    if (!Component.IsEmptyValue(component.PrimaryKey))
                    {
                        result = component.LoadByKey();
                    }

                    if (result.IsSuccess)
                    {
                        result = OpenMessageBox("Warning, data has changed since this form was loaded.");
                    }
                }
            }

            if (result.IsSuccess)
            {
                result = Page.AddCommand(new CmdSetInternalButtonAlternateState(VContext.ViewID,
                    editID, true));

                if (result.IsSuccess)
                {
                    result += Page.AddCommand(new CmdSetPageState(false));
                }
            }

            return result;
        }
    }
}
