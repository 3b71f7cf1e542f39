/*
 * Provides static helpers for ASP.NET WebForms control trees: hotkey JSON, pixel units, tree
 * dumps, parent-walking lookups of applet id and moniker, finding tab panes, lowest-positioned
 * controls and first tab stops, plus placing agency page extensions. Extensions reach the page in
 * three ways. AddPageExtensionCollection and AddPageExtension add AgencyExtensionContainer
 * controls either as new tab pages or stacked at absolute positions below the existing content.
 * FillTabPageExtension and AddPageExtensionTabCommand fill a tab through queued commands. The
 * SwapPageExtension overloads load containers into a CmdSwapAgencyView that is queued on the page.
 * Stacking passes a running top offset by reference from one extension to the next, so calls
 * within one collection depend on their order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using System.Drawing.Design;

using System.Reflection;


namespace Welririx.UI.Web
{
    /// <summary>
    /// Holds no instance state; the only shared object is the YPositionSorterClass singleton at the
    /// bottom.
    /// </summary>
    public class ServerControlUtils
    {
        /// <summary>
        /// Does what it says... builds the hotkey definition from a single key combo or from a bracketed list
        /// of quoted key combos (see jquery hotkeys plugin).
        /// </summary>
        public static JSONObject GetHotkey(string hotkeyString)
        {
            // The result always has a single "keys" entry, holding either a plain string or an
            // array of strings.
            JSONObject json = new JSONObject();

            // hotkeyString must not be null. Input that does not start with "[" is stored as-is,
            // e.g. "ctrl+s" gives keys = "ctrl+s".
            if (!hotkeyString.StartsWith("["))
            {
                json.Add("keys", hotkeyString);
            }
            else
            {
                JSONArray keys = new JSONArray();

                // Each double-quoted run is captured without its quotes, so ["ctrl+s","alt+x"]
                // yields an array of ctrl+s and alt+x. Text outside quotes is ignored, and a list
                // with no quoted items gives an empty array.
                System.Text.RegularExpressions.MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(hotkeyString, "\"([^\"]+)\"");
                foreach (System.Text.RegularExpressions.Match m in mc)
                {
                    keys.Add(new JSONValue(m.Groups[1].Value, true));
                }
                json.Add("keys", keys);
            }

            return json;

        }

        /// <summary>
        /// Does what it says... appends px if units are not specified
        /// </summary>
        public static string AddPixels(string position)
        {

            // Null or empty input is returned unchanged rather than becoming "px".
            if (!string.IsNullOrEmpty(position))
            {
                // Lowercasing happens before the unit test, so "50PX" is kept as "50px". "120"
                // becomes "120px" and "50%" is left alone.
                position = position.ToLower();
                position = (position.Contains("px") || position.Contains("%")) ? position : position + "px";
            }

            return position;
        }

        /// <summary>
        /// Checks to see if a height or a width of the WebControl is percentage based. 
        /// If that is true then it will set the Follows_____ as true and change the control width to pixels
        /// </summary>
        public static bool CheckForPercentageSize(System.Web.UI.WebControls.WebControl control)
        {
            // The return value is true if either dimension was a percentage, even when only one of
            // them was converted.
            bool retVal = false;
            // Percentages are resolved against this fixed 600x400 box, not the real parent size.
            // For example, a width of 50% becomes 300px and a height of 100% becomes 400px.
            int windowWidth = 600;
            int windowHeight = 400;

            //Here we look for Webcontrol.Width to see if it has percentage.
            if (control.Width.Type == UnitType.Percentage)
            {
                //Since control width is percentage, we assume that control will follow, parent's width
                retVal = true;

                //If percentage value is >99 then follow parents rights.
                if (control.Width.Value > 99)
                {
                    // Reflection lets this work on any control type that declares
                    // FollowsRightEdge; types without the property are only resized. The check is
                    // Value > 99, so 99.5% also counts as full width.
                    PropertyInfo property = control.GetType().GetProperty("FollowsRightEdge");
                    if (property != null)
                    {
                        property.SetValue(control, true, null);
                    }
                }
                //Now, the width is changed to pixel dimensions
                control.Width = new Unit(control.Width.Value * windowWidth / 100.0D, UnitType.Pixel);
            }

            //Similarly here we check the height.
            if (control.Height.Type == UnitType.Percentage)
            {
                retVal = true;

                if (control.Height.Value > 99)
                {
                    // Same as the width case, but for FollowsBottomEdge and the fixed 400px
                    // height.
                    PropertyInfo property = control.GetType().GetProperty("FollowsBottomEdge");
                    if (property != null)
                    {
                        property.SetValue(control, true, null);
                    }
                }

                control.Height = new Unit(control.Height.Value * windowHeight / 100.0D, UnitType.Pixel);
            }

            return retVal;
        }

        /// <summary>
        /// Gives one line per control, each line being the ClientID followed by "\n", in
        /// depth-first pre-order with one tab of indent per level below the root.
        /// </summary>
        public static string GetDebugControlTreeString(System.Web.UI.Control control)
        {
            StringBuilder builder = new StringBuilder();
            GetDebugControlTreeString(builder, control, 0);
            return builder.ToString();
        }

        /// <summary>
        /// The recursion adds to the shared builder, so the output order is parent first and then
        /// each child subtree in Controls order.
        /// </summary>
        private static void GetDebugControlTreeString(StringBuilder retval, System.Web.UI.Control ctrl, int recurseLevel)
        {
            for (int i = 0; i < recurseLevel; i++)
                retval.Append("\t");
            retval.Append(ctrl.ClientID);
            retval.Append("\n");
            foreach (System.Web.UI.Control child in ctrl.Controls)
                GetDebugControlTreeString(retval, child, recurseLevel + 1);
        }

        /// <summary>
        /// Walks up from webCont.Parent, so webCont itself is never tested. The first ancestor
        /// matching one of the branches below decides the result. If the root is reached with no
        /// match, both out values stay null and NoDataFound is returned.
        /// </summary>
        public static Result FindAppletBase(out string apid, out string monk, System.Web.UI.WebControls.WebControl webCont)
        {
            Result result;
            System.Web.UI.Control parent;

            result = Result.NoDataFound;
            //initialize out variables
            apid = monk = null;



            //we now use this routine for custom tabs. They are now controls just like gridbars and applets. Have to account for that now...

            //need for custom tabs (there is no applet or moniker on tab in editor)
            parent = webCont.Parent;
            while (parent != null)
            {
                // A Page ancestor supplies its values from the form's "apid" and "monk"
                // attributes. Success is returned even if those attributes are absent and the
                // values are null.
                if (parent is Welririx.UI.Web.Controls.Page)
                {
                    Welririx.UI.Web.Controls.Page page;

                    page = parent as Welririx.UI.Web.Controls.Page;

                    apid = page.Form.Attributes["apid"];
                    monk = page.Form.Attributes["monk"];

                    result = Result.Success;
                    break;
                }
                else if (parent is Welririx.UI.Web.Controls.UserControlContainer &&
                        !(parent is Welririx.UI.Web.Controls.GridMapCoordinatorControl))
                {
                    // GridMapCoordinatorControl containers are excluded by the condition above, so
                    // the walk continues past them to their own parents.
                    Welririx.UI.Web.Controls.UserControlContainer uc;

                    uc = parent as Welririx.UI.Web.Controls.UserControlContainer;

                    apid = uc.AppletId;
                    monk = uc.AppletMoniker;

                    result = Result.Success;
                    break;
                }
                else if (parent is TabPage && ((TabPage)parent).Moniker != null && ((TabPage)parent).Moniker != String.Empty)
                {
                    //Custom Tabpage instance
                    TabPage tabPage;

                    // Only tab pages with a non-null, non-empty Moniker are matched. A tab page
                    // with an empty moniker is passed over and the walk moves on to its parent.
                    tabPage = parent as TabPage;

                    //if we have a non-null moniker then this is NOT a custom tab page.
                    //because this tab exists for sure in the user's layout they will see it and be able
                    //to execute commands on it without having to call CMD FILL TAB.
                    //therefore since we do have a moniker, and it is NOT an empty string, we KNOW that they are adding a
                    //tab with a control from that applet hence we want to have the commands execute in that context.
                    //in turn it will act like the tab page was already loaded (because it is).
                    apid = tabPage.AppletId;
                    monk = tabPage.Moniker;

                    result = Result.Success;
                    break;
                }
                else if (parent is CmdFillTab)
                {
                    // CmdFillTab and CmdSwapView ancestors carry their own applet id and moniker,
                    // which are used directly.
                    CmdFillTab cmdFillTab;

                    cmdFillTab = parent as CmdFillTab;

                    apid = cmdFillTab.AppletID;
                    monk = cmdFillTab.Moniker;

                    result = Result.Success;
                    break;
                }
                else if (parent is CmdSwapView)
                {
                    CmdSwapView cmdSwapView;
                    cmdSwapView = parent as CmdSwapView;

                    apid = cmdSwapView.AppletID;
                    monk = cmdSwapView.Moniker;

                    result = Result.Success;
                    break;
                }
                else if (parent is IWelririxPage)
                {
                    //Sometimes the webcontrol is NOT hosted via a usercontrol and is directly coded in the jsp.
                    //this should search for the applet details from the hidden inputs at the top of the jsp.
                    //this should be the event applet... 
                    if (Welririx.UI.Web.Storage.LocalStorage.Storage.EventApplet != null)
                    {
                        // The event applet is read from LocalStorage and looked up in its
                        // AppletCache. If it is unset, or set but not cached, the 30117 error
                        // result is returned with a message naming webCont.ClientID.
                        if (Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache.ContainsKey(Welririx.UI.Web.Storage.LocalStorage.Storage.EventApplet))
                        {
                            Applet applet;

                            applet = Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache[Welririx.UI.Web.Storage.LocalStorage.Storage.EventApplet];

                            // The instance id and moniker name come from the cached applet's
                            // context, not from the page itself.
                            apid = applet.Context.InstanceId;
                            monk = applet.Context.Moniker.MonikerName;

                            result = Result.Success;
                        }
                        else
                        {
                            result = new Result(30117L, ResultSeverity.Error,
                                                "Could not find a parent applet base delegate for " + webCont.ClientID +
                                                ". Event applet instance could not be located");
                        }
                    }
                    else
                        result = new Result(30117L, ResultSeverity.Error,
                                             "Could not find a parent applet base delegate for " + webCont.ClientID +
                                             ".  Event applet instance is null");
                    // This break runs on every outcome, so an IWelririxPage ancestor always ends
                    // the search, whether or not it succeeds.
                    break;
                }

                // Moves one level up; the loop ends at a control whose Parent is null.
                parent = parent.Parent;
            }

            return result;
        }

        /// <summary>
        /// Returns the control itself if it is a CmdSwapContentBase, otherwise the nearest such
        /// ancestor, or null if there is none up to the root.
        /// </summary>
        public static Welririx.UI.Web.Controls.CmdSwapContentBase FindSwapContentsParent(System.Web.UI.Control control)
        {
            Welririx.UI.Web.Controls.CmdSwapContentBase retVal = null;

            if (!(control is CmdSwapContentBase))
            {
                while (control.Parent != null)
                {
                    control = control.Parent;
                    if (control is CmdSwapContentBase)
                    {
                        retVal = (CmdSwapContentBase)control;
                        break;
                    }
                }
            }
            else
            {
                retVal = (CmdSwapContentBase)control;
            }

            return retVal;
        }

        /// <summary>
        /// Visits the control and all of its descendants. Only EditBox, CheckBox and DropDownBox
        /// are disabled; the children of other controls are still visited.
        /// </summary>
        public static void DisableChildControls(System.Web.UI.Control control)
        {
            if (control is Welririx.UI.Web.Controls.EditBox)
            {
                ((Welririx.UI.Web.Controls.EditBox)control).Enabled = false;
            }
            else if (control is Welririx.UI.Web.Controls.CheckBox)
            {
                ((Welririx.UI.Web.Controls.CheckBox)control).Enabled = false;
            }
            else if (control is DropDownBox)
            {
                ((DropDownBox)control).Enabled = false;
            }

            foreach (System.Web.UI.Control control1 in control.Controls)
            {
                ServerControlUtils.DisableChildControls(control1);
            }
        }

        /// <summary>
        /// Searches the collection in order and returns the first TabPane found. It goes into the
        /// children of GroupBox controls only, so a TabPane inside any other container is not
        /// found. It returns null if nothing matches.
        /// </summary>
        public static Welririx.UI.Web.Controls.TabPane FindTabPane(System.Web.UI.ControlCollection collection)
        {
            foreach (System.Web.UI.Control control in collection)
            {
                Welririx.UI.Web.Controls.TabPane tb = control as Welririx.UI.Web.Controls.TabPane;

                if (tb != null)
                {
                    return tb;
                }
                else if (control is GroupBox)
                {
                    tb = FindTabPane(control.Controls);
                    if (tb != null)
                    {
                        return tb;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks, among the direct children that are WebControls and not NavigationBar, the one
        /// whose bottom edge (top + height) is greatest, and returns that edge in top. With no
        /// candidates, top is 0 and the out control is null. The Result is always Success.
        /// </summary>
        public static Result FindLowestControl(System.Web.UI.ControlCollection oCurrentCollection, out System.Web.UI.Control oCurrentlyLowestObject, out int top)
        {
            Result result = Result.Success;
            top = 0;
            oCurrentlyLowestObject = null;
            int lowestTop = 0;


            int currentHeight = 0;

            foreach (System.Web.UI.Control c in oCurrentCollection)
            {

                System.Web.UI.WebControls.WebControl wc = c as System.Web.UI.WebControls.WebControl;

                if (wc != null && !(wc is Welririx.UI.Web.Controls.NavigationBar))
                {
                    //Cannot compare control collections reliably, so MUST iterate them
                    string controlTop = wc.Style["TOP"];
                    // The TOP style is tried in three casings, and a control with none of them
                    // counts as being at 0px.
                    if (controlTop == null)
                    {
                        controlTop = wc.Style["Top"];
                    }
                    if (controlTop == null)
                    {
                        controlTop = wc.Style["top"];
                    }
                    if (controlTop == null)
                    {
                        controlTop = "0px";
                    }

                    /* Parse control top value to allow it to be specified using different units (%, px, em, etc.) */

                    Regex re = new Regex(@"-?[0-9]+", RegexOptions.Singleline);
                    // Only the first run of digits (with an optional minus) is used, and the unit
                    // is ignored, so "12.5em" reads as 12 and "-30px" as -30.
                    Match m = re.Match(controlTop);

                    if (m.Success)
                    {
                        int intControlTop = int.Parse(m.Value);
                        // The height is truncated to an int, and an unset Height contributes 0.
                        int intControlHeight = (int)(int)wc.Height.Value;
                        // The comparison is strict, so on a tie the earlier control is kept.
                        // Example: A at top 10 with height 20 (bottom 30), then B at top 25 with
                        // height 10 (bottom 35): B wins and top becomes 35.
                        if ((oCurrentlyLowestObject == null) || ((intControlTop + intControlHeight) > (lowestTop + currentHeight)))
                        {
                            oCurrentlyLowestObject = wc;
                            lowestTop = intControlTop;
                            currentHeight = (int)wc.Height.Value;
                        }
                    }
                }
            }
            top = lowestTop + currentHeight;
            return result;
        }



        /// <summary>
        /// A null parentControl adds nothing and returns Success. If the parent has a TabPane (as
        /// FindTabPane finds it), each extension becomes a tab page. Otherwise the extensions are
        /// stacked downward from the bottom of the lowest existing control.
        /// </summary>
        public static Result AddPageExtensionCollection(AgencyPageExtensionColl coll, string linkedPageName, System.Web.UI.Control parentControl)
        {
            Result result = Result.Success;
            try
            {
                int count = 1;
                int top = 0;

                if (parentControl != null)
                {
                    System.Web.UI.Control lowestControl = null;
                    System.Web.UI.ControlCollection controls = parentControl.Controls;
                    TabPane tabPane = null;
                    tabPane = FindTabPane(controls);
                    bool hasTabPane = tabPane != null;

                    if (!hasTabPane)
                    {
                        result = FindLowestControl(controls, out lowestControl, out top);
                        // The start offset is pulled up by one pixel, e.g. a lowest bottom edge of
                        // 35 places the first extension at TOP 34px. A bottom of 0 stays 0.
                        if (top > 0)
                        {
                            top--;
                        }
                    }

                    if (result.IsSuccess)
                    {
                        bool showOne = false;
                        foreach (AgencyPageExtension pageExt in coll)
                        {
                            // The ID joins the extension's applet name, a 1-based position and the
                            // parent's ClientID, e.g. AgencyUCC_Foo_2_ctl00. The count also
                            // advances for extensions whose Show is false. top and showOne carry
                            // over from one extension to the next.
                            result = AddPageExtension(pageExt, parentControl, "AgencyUCC_" + pageExt.AppletName + "_" + count + "_" + parentControl.ClientID, hasTabPane, tabPane, linkedPageName, ref top, ref showOne);
                            count++;

                            // Stops at the first failure; extensions added before it stay in the
                            // tree.
                            if (!result.IsSuccess)
                            {
                                break;
                            }
                        }
                        // Runs only when at least one extension with a control was added, no tab
                        // pane exists, and the lowest control declares FollowsBottomEdge. In that
                        // case the lowest control's FollowsBottomEdge is turned off if it was on.
                        if (showOne && result.IsSuccess && lowestControl != null && !hasTabPane && lowestControl.GetType().GetProperty("FollowsBottomEdge") != null)
                        {
                            object bitTemp;
                            bitTemp = MethodSet.GetObjectProperty(lowestControl, "FollowsBottomEdge");
                            if (bitTemp != null && (bool)bitTemp == true)
                            {
                                MethodSet.SetObjectProperty(lowestControl, "FollowsBottomEdge", false);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception in the loop is turned into error 30700 carrying the exception,
                // instead of being thrown.
                result = new Result(30700L, ResultSeverity.Error, "Unexpected error while adding AgencyControlContainers for page extensions", exc);
            }
            return result;
        }

        /// <summary>
        /// A single-extension form: it looks up the tab pane itself, starts at top 0, and uses the
        /// fixed suffix "_1" without the parent's ClientID.
        /// </summary>
        public static Result AddPageExtension(AgencyPageExtension pe, System.Web.UI.Control parentControl, string linkedPageName)
        {
            TabPane pane = FindTabPane(parentControl.Controls);

            int top = 0;
            bool showOne = true;
            string uniqueId = "AgencyUCC_" + pe.AppletName + "_1";
            return AddPageExtension(pe, parentControl, uniqueId, (pane == null ? false : true), pane, linkedPageName, ref top, ref showOne);
        }

        /// <summary>
        /// Adds nothing and returns Success when pe.Show is false. When pe.HasControl is true, the
        /// container becomes either a new tab page in pane or an absolutely positioned block at the
        /// current top offset. Otherwise it is added with zero size and only loaded. A non-tab
        /// extension with content advances top by its measured height for the next call.
        /// </summary>
        public static Result AddPageExtension(AgencyPageExtension pe, System.Web.UI.Control parentControl, string uniqueId, bool hasTabPane, TabPane pane, string linkedPageName, ref int top, ref bool showOne)
        {
            Result result = Result.Success;
            if (pe.Show)
            {
                Welririx.UI.Web.Controls.AgencyExtensionContainer ui = new Welririx.UI.Web.Controls.AgencyExtensionContainer(linkedPageName, pe);
                ui.ID = uniqueId;

                if (pe.HasControl)
                {
                    showOne = true;
                    if (hasTabPane)
                    {
                        // Inside a tab the container uses relative positioning. The tab page takes
                        // the applet id and moniker found by walking up from the pane, which are
                        // null if that lookup finds nothing.
                        ui.Style.Add("POSITION", "RELATIVE");
                        Welririx.UI.Web.Controls.TabPage tabPage = new Welririx.UI.Web.Controls.TabPage(pe.Title);
                        tabPage.ID = uniqueId + "Tab";
                        string appletId;
                        string moniker;

                        //Determine the parent applet/moniker
                        result = ServerControlUtils.FindAppletBase(out appletId, out moniker, pane);

                        tabPage.AppletId = appletId;
                        tabPage.Moniker = moniker;

                        tabPage.Content = ui;
                        pane.Pages.Add(tabPage);
                    }
                    else
                    {
                        // The container is pinned to the left edge at the running top offset.
                        ui.Style.Add("POSITION", "absolute");
                        ui.Style.Add("LEFT", "0px");
                        ui.Style.Add("TOP", top.ToString() + "px");
                        //if the last position in the collection is a agency extension
                        //we want to add it at the end of the collection, because it is
                        //possible the extension wants to follow the bottom edge, and if 
                        //we put it in at the end we will have to push every control down 
                        //another row.
                        if (parentControl.Controls.Count > 0 && parentControl.Controls[parentControl.Controls.Count - 1] is AgencyExtensionContainer)
                        {
                            parentControl.Controls.Add(ui);
                        }
                        else
                        {
                            // The container is inserted before the last existing child control.
                            parentControl.Controls.AddAt(parentControl.Controls.Count - 1, ui);
                        }
                    }
                    // The child and parent component ids are copied back to the extension whether
                    // or not loading succeeded.
                    result = ui.LoadAgencyContents();
                    pe.ChildComponent = ui.ChildComponent;
                    pe.ParentComponent = ui.ParentComponent;
                    if (result.IsSuccess)
                    {
                        // The right-edge anchoring and height sizing below happen only after a
                        // successful load.
                        ui.FollowsRightEdge = true;
                        // for the spacer control follows bottom edge to work
                        if (ui.Controls.Count > 0)
                        {
                            System.Web.UI.Control lowestControl;
                            int t;
                            // The height is the bottom edge of the lowest control inside the
                            // container's first child, e.g. 120, giving a height of 120px. Without
                            // a tab pane, the next extension then starts 120px lower. The Result
                            // of FindLowestControl is not checked because that method always
                            // returns Success.
                            FindLowestControl(ui.Controls[0].Controls, out lowestControl, out t);
                            ui.Height = Unit.Pixel(t);
                            if (!hasTabPane)
                            {
                                top += (int)ui.Height.Value;
                            }
                        }
                    }
                }
                else
                {
                    // A container with no visible control still gets loaded, but takes up no space
                    // in the layout.
                    ui.Width = Unit.Pixel(0);
                    ui.Height = Unit.Pixel(0);
                    parentControl.Controls.AddAt(parentControl.Controls.Count - 1, ui);
                    result = ui.LoadAgencyContents();
                }
            }
            return result;
        }

        /// <summary>
        /// Queues a CmdAddTab whose content is a relatively positioned Panel with ID
        /// &lt;tabPageId&gt;_Content, then has FillTabPageExtension queue the fill for it. The
        /// child inputs are disabled only if the fill succeeded.
        /// </summary>
        public static Result AddPageExtensionTabCommand(AgencyPageExtension ext, VisualContext context, string tabPaneId, string tabPageId)
        {
            Result result = Result.Success;

            CmdAddTab tab = new CmdAddTab(tabPaneId, ext.Title, tabPageId, null, 0, null);

            Panel content = new Panel();
            content.ID = tabPageId + "_Content";
            content.Style.Add("position", "relative");
            tab.Content = content;

            // The add-tab command is queued before FillTabPageExtension queues its CmdFillTab, so
            // the commands run in that order.
            context.Page.AddCommand(tab);

            CmdSwapAgencyView cmd;
            result = FillTabPageExtension(ext, context, content.ClientID, tabPaneId, tabPageId, out cmd);

            if (result.IsSuccess)
            {
                // Disables the edit boxes, check boxes and drop-downs anywhere in the swap
                // command's control tree.
                DisableChildControls(cmd);
            }
            return result;
        }

        /// <summary>
        /// Loads the extension into a CmdSwapAgencyView that is never queued itself; only its
        /// Content is used, wrapped in a CmdFillTab that is queued. The fill command is queued even
        /// when loading fails, and cmd is returned so the caller can work on the loaded controls.
        /// </summary>
        public static Result FillTabPageExtension(AgencyPageExtension ext, VisualContext context, string contentContainerID, string tabPaneId, string tabPageId, out CmdSwapAgencyView cmd)
        {
            Result result = Result.Success;
            Welririx.UI.Web.Controls.AgencyExtensionContainer ui = CreateAgencyExtensionContainer(ext, contentContainerID);
            cmd = new CmdSwapAgencyView(contentContainerID, context.Moniker.MonikerName, context.InstanceId);
            // This command's Page comes straight from the context rather than from DependentPage
            // as in the swap methods.
            cmd.Page = (System.Web.UI.Page)context.Page;
            result = cmd.LoadAgencyContents(ui);

            ext.ChildComponent = ui.ChildComponent;
            ext.ParentComponent = ui.ParentComponent;

            CmdFillTab fillTab = new CmdFillTab(tabPaneId, tabPageId, cmd.Content, false, "");

            context.Page.AddCommand(fillTab);

            return result;
        }

        /// <summary>
        /// The same as the overload below, with the resulting swap command discarded.
        /// </summary>
        public static Result SwapPageExtension(AgencyPageExtension ext, VisualContext context, string controlContainerID)
        {
            CmdSwapAgencyView cmd;
            return SwapPageExtension(ext, context, controlContainerID, out cmd);
        }

        /// <summary>
        /// Unlike FillTabPageExtension, the swap command itself is queued on the page. Its Page is
        /// read from DependentPage only after AddCommand has run, and the contents are loaded after
        /// that.
        /// </summary>
        public static Result SwapPageExtension(AgencyPageExtension ext, VisualContext context, string contentContainerID, out CmdSwapAgencyView cmd)
        {
            Result result = Result.Success;

            Welririx.UI.Web.Controls.AgencyExtensionContainer ui = CreateAgencyExtensionContainer(ext, contentContainerID);
            cmd = new CmdSwapAgencyView(contentContainerID, context.Moniker.MonikerName, context.InstanceId);
            context.Page.AddCommand(cmd);
            cmd.Page = cmd.DependentPage;
            result = cmd.LoadAgencyContents(ui);

            //Set the child and parent component id in the ComponentMetaDataCollection
            ext.ChildComponent = ui.ChildComponent;
            ext.ParentComponent = ui.ParentComponent;

            return result;
        }

        /// <summary>
        /// The container ID is built from the applet moniker with dots turned into underscores,
        /// e.g. moniker a.b.c gives SwappedContent_a_b_c. The container sits relatively at 0,0 and
        /// follows both the bottom and right edges.
        /// </summary>
        private static Welririx.UI.Web.Controls.AgencyExtensionContainer CreateAgencyExtensionContainer(AgencyPageExtension ext, string contentContainerID)
        {
            Welririx.UI.Web.Controls.AgencyExtensionContainer ui = new Welririx.UI.Web.Controls.AgencyExtensionContainer(contentContainerID, ext);
            ui.ID = "SwappedContent_" + ext.AppletMoniker.Replace(".", "_");
            ui.Style.Add("POSITION", "relative");
            ui.Style.Add("LEFT", "0px");
            ui.Style.Add("TOP", "0px");
            ui.FollowsBottomEdge = true;
            ui.FollowsRightEdge = true;

            return ui;
        }

        /// <summary>
        /// exts and arrayDetails are parallel lists matched by index. arrayDetails must hold
        /// AgencyExtensionContainer items, and exts must have at least as many AgencyPageExtension
        /// entries. All containers are loaded into one queued swap command and stacked by TOP, e.g.
        /// content heights of 100 and 50 put them at 0px and 100px.
        /// </summary>
        public static Result SwapPageExtensionColl(System.Collections.ArrayList exts, VisualContext context, string contentContainerID, System.Collections.ArrayList arrayDetails, out CmdSwapAgencyView cmd)
        {
            Result result = Result.Success;
            System.Web.UI.Control lowestControl;
            int height = 0;
            int top = 0;

            cmd = new CmdSwapAgencyView(contentContainerID, context.Moniker.MonikerName, context.InstanceId);
            context.Page.AddCommand(cmd);
            cmd.Page = cmd.DependentPage;

            for (int index = 0; index < arrayDetails.Count; index++)
            {
                Welririx.UI.Web.Controls.AgencyExtensionContainer ui = (Welririx.UI.Web.Controls.AgencyExtensionContainer)arrayDetails[index];
                result += cmd.LoadAgencyContents(ui);

                //Set the child and parent component id in the ComponentMetaDataCollection
                ((AgencyPageExtension)exts[index]).ChildComponent = ui.ChildComponent;
                ((AgencyPageExtension)exts[index]).ParentComponent = ui.ParentComponent;

                // A container is not moved when it has no children or when the accumulated result
                // is not a success at that point. Such a container keeps the TOP it already had.
                if (ui.Controls.Count > 0 && result.IsSuccess)
                {
                    //stack the extensions below each other
                    ui.Style.Remove("TOP");
                    // The existing TOP (0px as set by the caller) is removed first so the new
                    // value replaces it.
                    ui.Style.Add("TOP", top.ToString() + "px");
                    result += FindLowestControl(ui.Controls[0].Controls, out lowestControl, out height);
                    top += height;
                }
            }

            return result;
        }



        /// <summary>
        /// Keeps the best first tab stop seen so far. The first candidate found is always taken. A
        /// later candidate replaces it only if it has a positive TabIndex that is lower than the
        /// current one's, or if the current one's TabIndex is 0. Example: A (0), then B (3) gives
        /// B, C (2) gives C, and D (0) is ignored. previousFirst must be null or an ITabStop.
        /// </summary>
        public static void UpdateFirstTabControl(Control ctrl, ref Control previousFirst)
        {
            ITabStop ctrlTabInterface = ctrl as ITabStop;
            if (ctrlTabInterface != null && ctrlTabInterface.IsTabStop() == true)
            {
                if (previousFirst == null)
                {
                    previousFirst = ctrl;
                    return;
                }

                if (ctrlTabInterface.TabIndex > 0)
                {
                    //control set current tab index to some value
                    if (ctrlTabInterface.TabIndex < ((ITabStop)previousFirst).TabIndex || ((ITabStop)previousFirst).TabIndex == 0)
                    {
                        //control's tab index is the lowest or new tab ind not set yet
                        previousFirst = ctrl;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one absolutely positioned container per extension at 0,0, with only the last one
        /// following the bottom edge, and then hands all of them to SwapPageExtensionColl. The
        /// extensions are passed as extColl.List, which relies on enumerating extColl giving the
        /// same order as that list.
        /// </summary>
        public static Result SwapPageExtension(AgencyPageExtensionColl extColl, VisualContext context, string contentContainerID, out CmdSwapAgencyView cmd)
        {

            Result result = Result.Success;
            bool isLast;
            int i = 1;
            System.Collections.ArrayList arrayDetails = new System.Collections.ArrayList();
            foreach (AgencyPageExtension ext in extColl)
            {
                // i counts from 1, so with three extensions only the third has isLast true.
                isLast = (i == extColl.List.Count);
                Welririx.UI.Web.Controls.AgencyExtensionContainer ui = new Welririx.UI.Web.Controls.AgencyExtensionContainer(contentContainerID, ext);
                ui.ID = "SwappedContent_" + ext.AppletMoniker.Replace(".", "_");
                ui.Style.Add("POSITION", "absolute");
                ui.Style.Add("LEFT", "0px");
                ui.Style.Add("TOP", "0px");
                ui.FollowsBottomEdge = isLast;
                ui.FollowsRightEdge = true;

                // These component ids are copied before loading and overwritten by
                // SwapPageExtensionColl after loading.
                ext.ChildComponent = ui.ChildComponent;
                ext.ParentComponent = ui.ParentComponent;
                i++;
                arrayDetails.Add(ui);
            }

            result += ServerControlUtils.SwapPageExtensionColl(extColl.List, context, contentContainerID, arrayDetails, out cmd);
            return result;
        }

        /// <summary>
        /// This Recursive method will go throughout the entire webcontrol and find the first tab control
        /// </summary>
        public static void FindFirstTabControl(Control ctrl, ref Control firstTabControl)
        {
            // The traversal is pre-order, so a control is considered before its descendants, and
            // ties are settled in document order. Callers start with firstTabControl set to null.
            UpdateFirstTabControl(ctrl, ref firstTabControl);

            //Control has child controls - recursive references
            if (ctrl.Controls.Count > 0)
            {
                foreach (Control c in ctrl.Controls)
                {

                    FindFirstTabControl(c, ref firstTabControl);
                }
            }            
        }

        #region class YPositionSorterClass

        /// <summary>
        /// The shared comparer orders controls by their pixel TOP style in ascending order.
        /// </summary>
        public static IComparer YPositionSorter
        {          
            get
            {
                return YPositionSorterClass.Instance;
            }
        }

        /// <summary>
        /// The private constructor means only the static Instance below exists.
        /// </summary>
        private class YPositionSorterClass : System.Collections.IComparer
        {
            private YPositionSorterClass()
            {
            }

            public int Compare(object x, object y)
            {
                System.Web.UI.WebControls.WebControl wx = x as System.Web.UI.WebControls.WebControl;
                System.Web.UI.WebControls.WebControl wy = y as System.Web.UI.WebControls.WebControl;

                // Objects that are not WebControls, null included, sort before every WebControl
                // and count as equal to each other.
                if (wx == null && wy == null)
                {
                    return 0;
                }
                else if (wx == null)
                {
                    return -1;
                }
                else if (wy == null)
                {
                    return 1;
                }
                else
                {
                    // Only the uppercase "TOP" key is read here, unlike FindLowestControl, which
                    // tries three casings.
                    string sTopX = wx.Style["TOP"];
                    string sTopY = wy.Style["TOP"];

                    System.Web.UI.WebControls.Unit u1 = new System.Web.UI.WebControls.Unit(0, System.Web.UI.WebControls.UnitType.Pixel);
                    System.Web.UI.WebControls.Unit u2 = new System.Web.UI.WebControls.Unit(0, System.Web.UI.WebControls.UnitType.Pixel);

                    if (sTopX != null && sTopX != String.Empty)
                    {
                        //may throw exception if a non valid value (to indicate units) has been specified on client.
                        try
                        {
                            // A value that fails to parse stays at 0px. Non-pixel units count as 0
                            // as well, so "20px" compared with "5%" gives 20 against 0 and the
                            // percent control sorts first.
                            u1 = System.Web.UI.WebControls.Unit.Parse(sTopX);
                        }
                        catch (FormatException)
                        { }
                    }

                    if (sTopY != null && sTopY != String.Empty)
                    {
                        //may throw exception if a non valid value (to indicate units) has been specified on client.
                        try
                        {
                            u2 = System.Web.UI.WebControls.Unit.Parse(sTopY);
                        }
                        catch (FormatException)
                        { }
                    }

                    double xOff = 0;
                    double yOff = 0;

                    if (u1.Type == System.Web.UI.WebControls.UnitType.Pixel)
                    {
                        xOff = u1.Value;
                    }
                    if (u2.Type == System.Web.UI.WebControls.UnitType.Pixel)
                    {
                        yOff = u2.Value;
                    }

                    return xOff.CompareTo(yOff);
                }
            }

            /// <summary>
            /// Created once at type initialisation and returned by YPositionSorter.
            /// </summary>
            public static YPositionSorterClass Instance = new YPositionSorterClass();
        }

        #endregion
    }
}
