/*
 * Reads an XML description of a page's controls and turns it into a table of control values for a
 * visual applet, optionally copying those values into the applet's components. The abstract base
 * first gathers the applets linked to the current one, then walks the XML node by node. It sends
 * each start element to a per-tag handler and each COMP or GRID end tag to a finalizer. The id and
 * apid of the current COMP are state shared between handlers: set at a COMP start, read while
 * binding ITEM, GRID and SEARCHRANGE values, and cleared at the end tag. FromWindowAdapter fills
 * in the handlers and is created only through its static entry point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using System.Xml;

namespace Welririx.UI.Web.Adapter
{
    /// <summary>
    /// Owns the parse loop and the routing of values to whichever gathered applet claims the
    /// current component; subclasses supply applet gathering and the per-tag handlers.
    /// </summary>
    public abstract class AppletAdapter
    {
        /// <summary>
        /// Tag names are matched without regard to case, both when routing start elements and when
        /// recognising end tags.
        /// </summary>
        private const string GRID = "GRID";
        private const string COMP = "COMP";
        private VisualApplet _currentApplet;
        private string _xmlData;
        private bool _copy;
        /// <summary>
        /// Id and applet instance of the COMP being read; null outside a COMP, which turns binding
        /// off in handlers that require Comp.
        /// </summary>
        private string _comp = null;
        private string _apid = null;
        /// <summary>
        /// Applets reachable from the current one, keyed by instance id; FromWindowAdapter puts
        /// EnhContainedVisualApplet instances in the agency table and every other applet here.
        /// </summary>
        private Dictionary<string, VisualApplet> _appletItems = new Dictionary<string, VisualApplet>();
        private Dictionary<string, VisualApplet> _agencyAppletItems = new Dictionary<string, VisualApplet>();
        private bool _hasAgencyApplets;

        public AppletAdapter(VisualApplet currentApplet, string xmlData, bool copy)
        {
            _xmlData = xmlData;
            _copy = copy;
            _currentApplet = currentApplet;
            _hasAgencyApplets = false;
        }

        protected Dictionary<string, VisualApplet> AppletItems
        {
            get { return _appletItems; }
            set { _appletItems = value; }
        }
        protected Dictionary<string, VisualApplet> AgencyAppletItems
        {
            get { return _agencyAppletItems; }
            set { _agencyAppletItems = value; }
        }

        protected bool HasAgencyApplets
        {
            get { return _hasAgencyApplets; }
            set { _hasAgencyApplets = value; }
        }

        protected VisualApplet CurrentApplet
        {
            get { return _currentApplet; }
            set { _currentApplet = value; }
        }

        protected string XmlData
        {
            get { return _xmlData; }
            set { _xmlData = value; }
        }

        protected bool Copy
        {
            get { return _copy; }
            set { _copy = value; }
        }

        protected string Comp
        {
            get { return _comp; }
            set { _comp = value; }
        }

        protected string CompAppletInstance
        {
            get { return _apid; }
            set { _apid = value; }
        }

        /// <summary>
        /// Walks the XML until end of input or the first failed result, which ends the loop and is
        /// returned. Every branch must move the reader forward; a handler that left it on the same
        /// node would be called again forever.
        /// </summary>
        protected Result Parse()
        {
            Result result = Result.Success;
            XmlTextReader xmlReader = XmlUtils.ReadXml(XmlData);

            while (!xmlReader.EOF && result.IsSuccess)
            {
                if (xmlReader.IsStartElement())
                {
                    result += RouteStartElement(xmlReader);
                }
                else if (String.Compare(xmlReader.Name, COMP, true) == 0)
                {
                    // A non-start node with one of these names is the end tag of a COMP or GRID,
                    // so the component context can be closed.
                    FinalizeComp(xmlReader);
                }
                else if (String.Compare(xmlReader.Name, GRID, true) == 0)
                {
                    FinalizeGrid(xmlReader);
                }
                else
                {
                    xmlReader.Read();
                }
            }

            return result;
        }

        /// <summary>
        /// Upper-cases the element name so each tag matches regardless of case. Unknown tags get a
        /// single Read, which moves into their children, so known tags nested inside them are still
        /// handled. The DOWNLOADONLYITEM and PAGEPROP handlers return nothing and cannot fail the
        /// parse.
        /// </summary>
        private Result RouteStartElement(XmlTextReader xmlReader)
        {
            Result result = Result.Success;

            switch (xmlReader.Name.ToUpper())
            {
                case "TABPANE":
                    result += ProcessTabPane(xmlReader);
                    break;
                case COMP:
                    result += ProcessComp(xmlReader);
                    break;
                case "ITEM":
                    result += ProcessItem(xmlReader);
                    break;
                case "DOWNLOADONLYITEM":
                    ProcessDownloadOnlyItem(xmlReader);
                    break;
                case "PAGEPROP":
                    ProcessPageProp(xmlReader);
                    break;
                case GRID:
                    result += ProcessGrid(xmlReader);
                    break;
                case "SEARCHRANGE":
                    result += ProcessSearchRange(xmlReader);
                    break;
                default:
                    xmlReader.Read();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Creates a visual applet for an applet instance id. With no moniker given, it takes the
        /// id text before the first colon, e.g. apid "Orders:7" gives moniker "Orders". The new
        /// context shares only the current applet's page.
        /// </summary>
        protected Result GetApplet(string apid, string moniker, out VisualApplet visualApplet)
        {
            Result result = Result.Success;
            Applet applet = null;

            if (moniker == null)
            {
                int colon = apid.IndexOf(":");
                moniker = apid.Substring(0, colon);
            }

            VisualContext vcontext = new VisualContext(null, _currentApplet.VContext.Page, null, apid, moniker, null);
            result = Applet.CreateApplet(out applet, vcontext.CurrentUser, vcontext);
            visualApplet = (VisualApplet)applet;

            return result;
        }

        /// <summary>
        /// Gathering comes first because the binding helpers and the grid lookup read the applet
        /// tables during the parse.
        /// </summary>
        protected virtual Result ProcessXml()
        {
            Result result = Result.Success;

            result = GatherAssociatedApplets();

            if (result.IsSuccess)
            {
                result = Parse();
            }

            return result;
        }

        /// <summary>
        /// Writes a value to property dest of the current COMP on the applets that claim its applet
        /// instance. The current applet takes precedence; only when it does not claim the instance
        /// are the regular applets tried, skipping cleaned-up ones. Agency applets are written in
        /// either case. The returned result is that of the last write, or Success if none matched.
        /// </summary>
        protected virtual Result BindValueToComponent(string dest, string val)
        {
            Result result = Result.Success;

            if (_currentApplet.ShouldBindComponent(CompAppletInstance))
            {
                result = _currentApplet.SetComponentProperty(Comp, dest, val);
            }
            else
            {
                foreach (KeyValuePair<string, VisualApplet> item in AppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance) && !visApplet.IsCleanedUp)
                    {
                        result = visApplet.SetComponentProperty(Comp, dest, val);
                    }
                }
            }

            if (HasAgencyApplets)
            {
                foreach (KeyValuePair<string, VisualApplet> item in AgencyAppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance))
                    {
                        result = visApplet.SetComponentProperty(Comp, dest, val);
                    }
                }
            }

            return result; ;
        }

        /// <summary>
        /// Uses the same precedence as BindValueToComponent. Among regular applets the last match's
        /// value is kept; agency applets are asked only when no value was found, and the first
        /// non-null agency value ends the search.
        /// </summary>
        protected virtual object GetValueFromComponent(string bind)
        {
            object val = null;

            if (_currentApplet.ShouldBindComponent(CompAppletInstance))
            {
                val = _currentApplet.GetComponentProperty(Comp, bind);
            }
            else
            {
                foreach (KeyValuePair<string, VisualApplet> item in AppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance) && !visApplet.IsCleanedUp)
                    {
                        val = visApplet.GetComponentProperty(Comp, bind);
                    }
                }
            }

            if (HasAgencyApplets && val == null)
            {
                foreach (KeyValuePair<string, VisualApplet> item in AgencyAppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance))
                    {
                        val = visApplet.GetComponentProperty(Comp, bind);
                    }

                    if (val != null)
                    {
                        break;
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Like GetValueFromComponent but reads through GetBindProperty, and each call's result is
        /// ignored. This agency loop has no early exit, so the last matching agency applet's value
        /// is returned, even if null.
        /// </summary>
        protected virtual object GetBindValueFromComponent(string bind)
        {
            object val = null;
            Result result;

            if (_currentApplet.ShouldBindComponent(CompAppletInstance))
            {
                val = _currentApplet.GetBindProperty(bind, out result);
            }
            else
            {
                foreach (KeyValuePair<string, VisualApplet> item in AppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance) && !visApplet.IsCleanedUp)
                    {
                        val = visApplet.GetBindProperty(bind, out result);
                    }
                }
            }

            if (HasAgencyApplets && val == null)
            {
                foreach (KeyValuePair<string, VisualApplet> item in AgencyAppletItems)
                {
                    VisualApplet visApplet = item.Value;
                    if (visApplet.ShouldBindComponent(CompAppletInstance))
                    {
                        val = visApplet.GetBindProperty(bind, out result);
                    }
                }
            }

            return val;
        }

        protected abstract Result GatherAssociatedApplets();

        protected abstract Result ProcessComp(XmlTextReader xmlReader);

        protected abstract Result ProcessItem(XmlTextReader xmlReader);

        protected abstract Result ProcessTabPane(XmlTextReader xmlReader);

        protected abstract void ProcessDownloadOnlyItem(XmlTextReader xmlReader);

        protected virtual void ProcessPageProp(XmlTextReader xmlReader)
        {
            xmlReader.Read();
        }

        protected abstract Result ProcessGrid(XmlTextReader xmlReader);

        protected abstract Result ProcessSearchRange(XmlTextReader xmlReader);

        protected virtual void FinalizeGrid(XmlTextReader xmlReader)
        {
            xmlReader.Read();
        }

        /// <summary>
        /// Clearing Comp here means ITEM and SEARCHRANGE elements outside any COMP are stored but
        /// not bound.
        /// </summary>
        protected virtual void FinalizeComp(XmlTextReader xmlReader)
        {
            Comp = null;

            xmlReader.Read();
        }

        protected bool AppletWasGathered(string appletInstance)
        {
            return (AppletItems.ContainsKey(appletInstance) || AgencyAppletItems.ContainsKey(appletInstance));
        }
    }

    /// <summary>
    /// Builds the control-value table for one applet: each handled tag stores a value under its
    /// name attribute, and with Copy set, ITEM, GRID and SEARCHRANGE values are also pushed into
    /// bound components.
    /// </summary>
    public sealed class FromWindowAdapter : AppletAdapter
    {
        public const string _lastModifiedCommonIdentifier = "LastModifiedDateTime";
        /// <summary>
        /// Control name to value. Hashtable.Add throws on a duplicate key, so two elements with the
        /// same name raise an exception.
        /// </summary>
        private Hashtable _controlValues;
        private FromWindowAdapter(VisualApplet applet, string xmlData, bool copy)
            : base(applet, xmlData, copy)
        {
            _controlValues = new Hashtable();
        }

        /// <summary>
        /// Coordinates through the shared Storage.LocalStorage.Storage object. The first adapter to
        /// run while EventApplet is unset claims it with its applet instance id, parses, and stores
        /// its table as the shared ControlValues; later calls skip parsing. Every call ends by
        /// pointing the current applet's context at the shared table.
        /// </summary>
        protected override Result ProcessXml()
        {
            Result result = Result.Success;

            // Counts calls made before any applet claims the event and calls from the applet that
            // holds it.
            if (Storage.LocalStorage.Storage.EventApplet == null || Storage.LocalStorage.Storage.EventApplet == CurrentApplet.Context.InstanceId)
            {
                Storage.LocalStorage.Storage.EventAppletCalls += 1;
            }

            if (Storage.LocalStorage.Storage.EventApplet == null)
            {
                Storage.LocalStorage.Storage.EventApplet = CurrentApplet.Context.InstanceId;

                if (result.IsSuccess)
                {
                    result = base.ProcessXml();
                }

                Storage.LocalStorage.Storage.ControlValues = _controlValues;
            }

            CurrentApplet.VContext.ControlValues = Storage.LocalStorage.Storage.ControlValues;
            return result;
        }

        /// <summary>
        /// The agency flag is set only when gathering succeeded.
        /// </summary>
        protected override Result GatherAssociatedApplets()
        {
            Result result = GatherApplet(CurrentApplet);

            if (result.IsSuccess)
            {
                HasAgencyApplets = (AgencyAppletItems.Count > 0);
            }

            return result;
        }

        /// <summary>
        /// The id and apid stay set until the end tag of this COMP or of a GRID.
        /// </summary>
        protected override Result ProcessComp(XmlTextReader xmlReader)
        {
            Comp = xmlReader.GetAttribute("id");
            CompAppletInstance = xmlReader.GetAttribute("apid");

            xmlReader.Read();
            return Result.Success;
        }

        /// <summary>
        /// Records the selected tab under the pane's id, only when both attributes are non-empty.
        /// </summary>
        protected override Result ProcessTabPane(XmlTextReader xmlReader)
        {
            Result result = Result.Success;
            string tabPaneName = xmlReader.GetAttribute("id");
            string currentTab = xmlReader.GetAttribute("currentTab");

            if (tabPaneName != null &&
                currentTab != null &&
                tabPaneName.Length > 0 &&
                currentTab.Length > 0)
            {
                _controlValues.Add(tabPaneName, currentTab);
            }

            xmlReader.Read();
            return result;
        }

        protected override Result ProcessItem(XmlTextReader xmlReader)
        {
            Result result = Result.Success;
            string name = xmlReader.GetAttribute("name");

            if (name != null && name.Length > 0)
            {
                string dest = xmlReader.GetAttribute("dest");
                string val = xmlReader.GetAttribute("val");
                string type = xmlReader.GetAttribute("type");

                // Binding is skipped for names containing '!' and for dest values ending in
                // LastModifiedDateTime. For example, <ITEM name="txtCity" dest="City" val="Paris">
                // inside a COMP with Copy true sets City on the matching applets; the converted
                // value is stored under txtCity either way.
                if (Copy && Comp != null && dest != null && dest.Length > 0 && name.IndexOf('!') == -1 && !dest.EndsWith(_lastModifiedCommonIdentifier))
                {
                    result = BindValueToComponent(dest, val);
                }

                _controlValues.Add(name, Converter.StringToObject(val, type));
            }

            xmlReader.Read();
            return result;
        }

        /// <summary>
        /// Registers the name with an empty string, with no binding.
        /// </summary>
        protected override void ProcessDownloadOnlyItem(XmlTextReader xmlReader)
        {
            string name = xmlReader.GetAttribute("name");

            if (name != null && name.Length > 0)
            {
                _controlValues.Add(name, "");
            }

            xmlReader.Read();
        }

        /// <summary>
        /// A value that parses as an integer is used only by the four size names. Otherwise,
        /// isclean is accepted if the value parses as a boolean. Unknown or unparsable entries
        /// change nothing.
        /// </summary>
        protected override void ProcessPageProp(XmlTextReader xmlReader)
        {
            string name = xmlReader.GetAttribute("name");

            if (name != null)
            {
                string val = xmlReader.GetAttribute("value");
                int width;
                bool isClean;
                if (Int32.TryParse(val, out width))
                {
                    if (CurrentApplet.VContext.Page != null)
                    {
                        switch (name.ToLower())
                        {
                            case "viewwidth":
                                CurrentApplet.VContext.Page.ViewWidth = width;
                                break;
                            case "viewheight":
                                CurrentApplet.VContext.Page.ViewHeight = width;
                                break;
                            case "windowwidth":
                                CurrentApplet.VContext.Page.WindowWidth = width;
                                break;
                            case "windowheight":
                                CurrentApplet.VContext.Page.WindowHeight = width;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Reached only for non-integer values, so isclean with value "1" is ignored
                    // while "true" or "false" sets both page and applet.
                    if (name.ToLower() == "isclean")
                    {
                        isClean = false;
                        if (bool.TryParse(val, out isClean))
                        {
                            if (CurrentApplet.VContext.Page != null)
                            {
                                CurrentApplet.VContext.Page.IsClean = isClean;
                            }
                            CurrentApplet.IsClean = isClean;
                        }
                    }
                }
            }

            xmlReader.Read();
        }

        /// <summary>
        /// Stores a GridState built from the whole grid element and, when copying, applies its row
        /// changes to the applet holding the bound collection. A grid without a name is skipped
        /// entirely.
        /// </summary>
        protected override Result ProcessGrid(XmlTextReader xmlReader)
        {
            Result result = Result.Success;
            string name = xmlReader.GetAttribute("name");

            if (name != null)
            {
                // ReadOuterXml returns the whole element and consumes it through its end tag, so
                // the loop resumes after the grid.
                string innerXml = xmlReader.ReadOuterXml();
                GridState gridState = new GridState(innerXml, Comp, CurrentApplet.VContext.Page);

                _controlValues.Add(name, gridState);
                CurrentApplet.VContext.ControlValues = _controlValues;

                if (Copy)
                {
                    if (!String.IsNullOrEmpty(gridState.Bind))
                    {
                        // Picks the first agency applet that claims the current COMP and returns a
                        // collection for the bind; otherwise it uses the current applet.
                        VisualApplet gridApplet = FindAgencyGridApplet(gridState.Bind);

                        // Row events are applied only for an agency applet or for the applet the
                        // grid state names. The collection is set as DataSource when it is an
                        // ICollection. Each add, update or delete handler runs only when its auto
                        // flag is set and there are rows or keys for it.
                        if (gridApplet is EnhContainedVisualApplet || gridApplet.VContext.InstanceId == gridState.AppletID)
                        {
                            object gridDS = gridApplet.GetBindProperty(gridState.Bind, out result);
                            if (gridDS is ICollection)
                            {
                                gridState.DataSource = gridApplet.GetBindProperty(gridState.Bind, out result);
                            }

                            if (gridState.AutoAdd && gridState.AddedRows.Count > 0)
                            {
                                result += gridApplet.HandleAddGridRowsEvent(gridState);
                            }

                            if (gridState.AutoUpdate && gridState.UpdatedRows.Count > 0)
                            {
                                result += gridApplet.HandleUpdateGridRowsEvent(gridState);
                            }

                            if (gridState.AutoDelete && gridState.DeletedKeys.Count > 0)
                            {
                                result += gridApplet.HandleDeleteGridRowsEvent(gridState);
                            }
                        }

                    }
                    else if (!String.IsNullOrWhiteSpace(gridState.OrderIndexColumn)
                             && gridState.UpdatedRows.Count > 0
                             && !String.IsNullOrWhiteSpace(gridState.PrimaryColumn))
                    {
                        // With no bind, an ordered grid with updated rows and a primary column is
                        // resynchronised on that column.
                        result += gridState.SynchronizeDataView(gridState.PrimaryColumn);
                    }
                }
            }
            else
            {
                xmlReader.Skip();
            }

            return result;
        }

        protected override Result ProcessSearchRange(XmlTextReader xmlReader)
        {
            Result result = Result.Success;
            string name = xmlReader.GetAttribute("name");

            if (name != null)
            {
                string type = xmlReader.GetAttribute("type");
                string innerXml = xmlReader.ReadOuterXml();
                object val = Converter.StringToObject(innerXml, type);

                _controlValues.Add(name, val);

                if (val != null && val is SearchRange)
                {
                    SearchRange searchRange = val as SearchRange;
                    // Each edit box with a bind writes its text when copying inside a COMP;
                    // results are added with += and a failure does not stop the loop.
                    foreach (EditBox editBox in searchRange.Items)
                    {
                        string bind = editBox.Bind;
                        string editBoxVal = editBox.Text;

                        if (Copy && Comp != null && bind != null && bind.Length > 0)
                        {
                            result += BindValueToComponent(bind, editBoxVal);
                        }
                    }
                }
            }
            else
            {
                xmlReader.Skip();
            }

            return result;
        }

        protected override void FinalizeGrid(XmlTextReader xmlReader)
        {
            FinalizeComp(xmlReader);
        }

        /// <summary>
        /// Clears the applet instance here and Comp in the base, so both parts of the context end
        /// together; GRID end tags route here too.
        /// </summary>
        protected override void FinalizeComp(XmlTextReader xmlReader)
        {
            CompAppletInstance = null;

            base.FinalizeComp(xmlReader);
        }

        #region Static Methods

        /// <summary>
        /// Only way to run the adapter; the table reaches the caller through the applet's
        /// VContext.ControlValues.
        /// </summary>
        public static Result PopulateControlValuesAndCompList(VisualApplet applet, string xmlData, bool copy)
        {
            Result result = Result.Success;
            FromWindowAdapter fromWindowAdapter = new FromWindowAdapter(applet, xmlData, copy);

            result = fromWindowAdapter.ProcessXml();

            return result;
        }
        #endregion

        /// <summary>
        /// Adds the applet to the table for its kind, then walks its child delegates and its parent
        /// delegate, creating and gathering each one not yet seen. Adding before recursing stops
        /// cycles: a child pointing back to its parent finds it already gathered. Cleaned-up
        /// regular applets are neither added nor walked.
        /// </summary>
        private Result GatherApplet(VisualApplet applet)
        {
            Result result = Result.Success;
            bool wasAdded = false;

            if (!(applet is EnhContainedVisualApplet))
            {
                if (!AppletItems.ContainsKey(applet.Context.InstanceId) && !applet.IsCleanedUp)
                {
                    wasAdded = true;
                    AppletItems.Add(applet.Context.InstanceId, applet);
                }
            }
            else if (!AgencyAppletItems.ContainsKey(applet.Context.InstanceId))
            {
                wasAdded = true;
                AgencyAppletItems.Add(applet.Context.InstanceId, applet);
            }

            if (wasAdded)
            {
                if (applet.ChildDelegates.Count > 0)
                {
                    // The first child that fails to be created or gathered stops the walk, and its
                    // result is returned; the parent is then not visited.
                    foreach (VisualDelegate item in applet.ChildDelegates)
                    {
                        if (!AppletWasGathered(item.AppletID))
                        {
                            VisualApplet childVisApplet;
                            result = GetApplet(item.AppletID, item.Moniker, out childVisApplet);

                            if (result.IsSuccess)
                            {
                                result = GatherApplet(childVisApplet);
                            }

                            if (result.HasFailed)
                            {
                                break;
                            }
                        }
                    }
                }

                if (result.IsSuccess && applet.ParentDelegate != null
                    && applet.ParentDelegate.AppletID != null
                    && !AppletWasGathered(applet.ParentDelegate.AppletID))
                {
                    VisualApplet parentVisApplet;
                    result = GetApplet(applet.ParentDelegate.AppletID, applet.ParentDelegate.Moniker, out parentVisApplet);

                    if (result.IsSuccess)
                    {
                        result = GatherApplet(parentVisApplet);
                    }
                    else if (result.HasFailed && result.Code == 30106L)
                    {
                        // Failure code 30106 from creating the parent is replaced by a warning
                        // result with the same code.
                        result = new Result(30106L, ResultSeverity.Warning,
                            "Parent component has already been cleaned up");
                    }
                }
            }

            return result;
        }

        private VisualApplet FindAgencyGridApplet(string bind)
        {
            VisualApplet visApplet = null;

            if (HasAgencyApplets)
            {
                foreach (KeyValuePair<string, VisualApplet> item in AgencyAppletItems)
                {
                    VisualApplet tempVisApplet = item.Value;

                    if (tempVisApplet.ShouldBindComponent(CompAppletInstance))
                    {
                        IComponentCollection componentCollection = (IComponentCollection)tempVisApplet.GetComponentProperty(bind);
                        if (componentCollection != null)
                        {
                            visApplet = tempVisApplet;
                            break;
                        }
                    }
                }
            }

            if (visApplet == null)
            {
                visApplet = CurrentApplet;
            }

            return visApplet;
        }
    }
}
