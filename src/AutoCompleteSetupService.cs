using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    /// <summary>
    /// Walks a control tree once, collects every data-bound input whose bind path reaches a
    /// configured lookup index, and hands each match to a callback or attaches it directly. When
    /// autocomplete is disabled the constructor does nothing and both outputs stay empty.
    /// </summary>
    public class AutoCompleteSetupService
    {           
        private class AutoCompleteComponent
        {
            public BaseComponentConfigElement Config { get; set; }
            public List<string> Indexes { get; set; }
            public Dictionary<string, Dictionary<string, AutoCompleteNode>> Groups { get; set; }
        }
        private class AutoCompleteNode
        {
            public IAutoCompleteControl Control { get; set; }
            public string Property { get; set; }
            public IComponent Component { get; set; }
            public bool IsCodeDefintion { get; set; }
        }
            

        #region Static

        /// <summary>
        /// Autocomplete enabled
        /// </summary>
        static private bool _enabled = true;

        /// <summary>
        /// Mapping info
        /// </summary>
        static private IEnumerable<ComponentConfigElement> _nodes;
        static private CodeDefinitionConfigElement _codeDefConfig;

        /// <summary>
        /// Cache of moniker objects and bind-indexes
        /// </summary>
        static private IDictionary<string, IComponent> _monikersCache = new Dictionary<string, IComponent>();

        /// <summary>
        /// Splits "[Moniker]Path.Rest" at the first dot after the bracketed part, so a dot inside
        /// the brackets is kept in the first group; group 1 is everything up to that dot.
        /// </summary>
        static private Regex _bindRegex = new Regex("(\\[.+?\\].+?)\\.(.+)", RegexOptions.Compiled);

        /// <summary>
        /// Mappings are shared by all instances and rebuilt whenever the configuration file
        /// changes, which also empties the component cache.
        /// </summary>
        static AutoCompleteSetupService()
        {
            var config = (AutoCompleteConfig)ServerApplication.ConfigContext.GetConfig("AUTOCOMPLETE");

            InitMembers(config);

            config.FileRefresh += (object sender, FileSystemEventArgs ea) =>
            {
                if (sender is AutoCompleteConfig)
                {
                    InitMembers((AutoCompleteConfig)sender);
                }
            };
        }

        /// <summary>
        /// When the configuration is disabled the old nodes, cache and code definition settings are
        /// left as they were; only the flag changes.
        /// </summary>
        private static void InitMembers(AutoCompleteConfig config)
        {
            // Set enabled
            _enabled = config.Config.Enabled;

            // Only build mappings if global config enabled
            if (_enabled)
            {
                if(_nodes != null)
                {
                    lock(_nodes)
                    {
                        _nodes = config.Config.Components.GetAllEnabedComponents();
                    }
                } else {
                    _nodes = config.Config.Components.GetAllEnabedComponents();
                }

                lock (_monikersCache)
                {
                    _monikersCache.Clear();
                }
                
                _codeDefConfig = config.Config.CodeDefinition;
            }
        }

        #endregion

        // The id is the unique identifier. If a component appears more then once in the binding hierarchy
        // then the index on the component has to be different. However for each component that appears, when
        // a control binds to that component's index, we want to set only one node to autocomplete not both.
        // So the id has to be unique for the dictinary but the node should only have one control associated
        // with it (which is done by checking the equality of the bind with the control binding in AddToList).
        // 
        // [LandIrmDefinition].[LandAccess].[Land].[LandName]
        //                              |--------->[Access]
        //
        //   [LandAccess]- [Land] - [LandName] - (null)
        //               |------- [Access] - (null)
        //
        // id = "[LandIrmDefinition].[LandAccess].[Land]" - moniker Land      -> {property LandName, control -> LandName}
        // id = "[LandIrmDefinition].[LandAccess]"        - moniker LandAccess-> {property Access, component LandAccess; property LandDescription, component LandAccess}
        // id = "[LandIrmDefinition]"                     - moniker LandIrm   -> {property Description, component LandIrm}


        private IDictionary<string, AutoCompleteComponent> _listToSetup = new Dictionary<string, AutoCompleteComponent>();
        public AutoCompleteSetupService(Control ctrl)
            : this(ctrl, null)
        {
        }
        /// <summary>
        /// A null factory falls back to the shared per-moniker cache, so components come from the
        /// cache unless the caller supplies its own source.
        /// </summary>
        public AutoCompleteSetupService(Control ctrl, Func<string, IComponent> getComponentInstance)
        {            
            if (_enabled)
            {
                if (ctrl == null)
                {
                    throw new ArgumentNullException("ctrl", "A valid control must be given.");
                }

                if (getComponentInstance != null)
                {
                    _getComponentInstance = getComponentInstance;
                } else
                {
                    _getComponentInstance = (string moniker) => CreateComponentInstance(moniker);
                }

                //
                // init nodes to index on
                //
                AutoCompleteComponent node;
                foreach (ComponentConfigElement element in _nodes)
                {
                    node = new AutoCompleteComponent();
                    node.Indexes = new List<string>();
                    node.Groups = new Dictionary<string, Dictionary<string, AutoCompleteNode>>();
                    node.Config = element;

                    // This dictionary's key doesn't need to be unique as each moniker only appears once in the
                    // config file - as monikers are the keys in a dictionary.
                    _listToSetup.Add(element.Id, node);
                    if (element.Indexes != null)
                    {
                        node.Indexes.AddRange(element.Indexes.GetIndexes());
                    } else
                    {
                        // With no explicit index list the single configured property is the only
                        // index.
                        node.Indexes.Add(element.Property);
                    }
                }            
    
                //
                // setup controls 
                //
                SetupContainers(ctrl); 
            }
        }

        public IEnumerable<AttachAutoComplete> GetCommands()
        {
            List<AttachAutoComplete> commands = new List<AttachAutoComplete>();

            // The list is filled synchronously inside Process, so it is complete when returned.
            Process((IAutoCompleteControl control, BaseComponentConfigElement config, 
                bool isCodeDef, IDictionary<string, object> inputs) =>
                {
                    commands.Add(new AttachAutoComplete(control.ClientID, config, isCodeDef, inputs));
                });

            return commands;
        }

        public void Attach()
        {
            Process((IAutoCompleteControl control, BaseComponentConfigElement config,
                bool isCodeDef, IDictionary<string, object> inputs) =>
                {
                    var command = new AttachAutoComplete(control.ClientID, config, isCodeDef, inputs);
                    control.AttachAutoComplete(command);
                });
        }

        /// <summary>
        /// Each group becomes one call: the entry whose property equals the configured property
        /// supplies the target control, every other index becomes an input, either the sibling
        /// control or the component's current value. A group with no such control is skipped
        /// entirely.
        /// </summary>
        private void Process(Action<IAutoCompleteControl, BaseComponentConfigElement, bool, IDictionary<string, object>> process)
        {
            IDictionary<string, object> inputs;
            IAutoCompleteControl currCtrl;
            bool isCodeDef;
            foreach (var topLevel in _listToSetup)
            {
                // The code definition config is one object for every request. Its moniker is set
                // below and read by the callback, so other requests wait for its lock meanwhile.
                lock (topLevel.Value.Config)
                foreach (var attachGroups in topLevel.Value.Groups)
                {
                    inputs = new Dictionary<string, object>();
                    currCtrl = null;
                    isCodeDef = false;

                    // Gather inputs and the single control to be called with bind...
                    foreach (var item in attachGroups.Value)
                    {
                        if (item.Value.Property == topLevel.Value.Config.Property)
                        {
                            currCtrl = item.Value.Control;
                            isCodeDef = item.Value.IsCodeDefintion;

                            // As the code definition query could have more than one block of code
                            // matching a combined code line, it is best at this stage to update the
                            // map with the code definition configuration.
                            if (isCodeDef)
                            {
                                // Code definition nodes share one config object, so its moniker is
                                // overwritten with this key before the callback reads it; the
                                // config reflects the last group processed.
                                topLevel.Value.Config.Moniker = topLevel.Key;
                            }
                        } else if (item.Value.Control != null)
                        {
                            // A second index with the same property in one group would throw here,
                            // since Add rejects duplicate keys.
                            inputs.Add(item.Value.Property, item.Value.Control);
                        } else if (item.Value.Component != null)
                        {
                            inputs.Add(item.Value.Property, item.Value.Component.GetProperty(item.Value.Property));
                        }
                    }

                    if (currCtrl != null)
                    {
                        if (Welririx.Core.Security.UserSecurityService.IsCurrentUserAvailable)
                        {
                            // "UserKey" is only added when a user is available; the callback must
                            // cope with its absence.
                            inputs.Add("UserKey", Welririx.Core.Security.UserSecurityService.CurrentUser.UserKey);
                        }

                        process.Invoke(currCtrl, topLevel.Value.Config, isCodeDef, inputs);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first over the whole tree; controls without a bind or with autocomplete disabled
        /// are skipped but their children are still visited.
        /// </summary>
        private void SetupContainers(Control ctrl)
        {
            var control = ctrl as IAutoCompleteControl;
            if (control != null && control.Bind != null && control.Bind.Length > 0 && !control.DisableAutoComplete)
            {
                SetupControl(control);
            }

            if (ctrl.Controls.Count > 0)
            {
                foreach (Control c in ctrl.Controls)
                {
                    SetupContainers(c);
                }
            }
        }

        private AutoCompleteComponent CreateCodeDefinitionNode(IComponentCode component)
        {

            var node = new AutoCompleteComponent();
            node.Indexes = new List<string>();
            node.Groups = new Dictionary<string, Dictionary<string, AutoCompleteNode>>();
            node.Config = _codeDefConfig;
            if (_codeDefConfig.Indexes != null)
            {
                node.Indexes.AddRange(_codeDefConfig.Indexes.GetIndexes());
            } else
            {
                node.Indexes.Add(_codeDefConfig.Property);
            }            

            return node;
        }

        /// <summary>
        /// Registers one bind step. Component-code instances that have no configured entry get a
        /// code definition node on first sight, keyed by their moniker. Only a bind that is one of
        /// the node's indexes and a licensed component are recorded.
        /// </summary>
        private void AddToList(string id, string moniker, IComponent component, string bind, IAutoCompleteControl control)
        {
            var nodeExist = _listToSetup.ContainsKey(moniker);
            var codeDefInst = component as IComponentCode;
            if (!nodeExist && _codeDefConfig != null && _codeDefConfig.Enabled && codeDefInst != null && codeDefInst.IsLicensed)
            {
                _listToSetup.Add(moniker, CreateCodeDefinitionNode(codeDefInst));
                nodeExist = true;
            }

            if (nodeExist)
            {
                var topLevel = _listToSetup[moniker];
                if (topLevel.Indexes.Contains(bind) && component.IsLicensed)
                {
                    // Setup the groups for the nodes
                    Dictionary<string, AutoCompleteNode> lastGroup = null;
                    // A new group pre-fills every index with this component, so indexes without a
                    // control still supply values through Process.
                    if (!topLevel.Groups.ContainsKey(id))
                    {
                        lastGroup = new Dictionary<string, AutoCompleteNode>();
                        topLevel.Groups.Add(id, lastGroup);

                        foreach (string index in topLevel.Indexes)
                        {
                            lastGroup.Add(index, new AutoCompleteNode { Property = index, Component = component });
                        }
                    } else
                    {
                        lastGroup = topLevel.Groups[id];
                    }

                    var node = lastGroup[bind];
                    node.Component = component; // Always update the component to set a value
                    node.Property = bind;
                    // The control is attached only where its full bind equals this path, so a
                    // component reached through several paths gets the control on just one node.
                    if (control.Bind == id + "." + bind)
                    {
                        node.Control = control;
                        node.IsCodeDefintion = (codeDefInst != null);
                    }
                }
            }
        }


        // When traveling down bind, keep notes:...
        // Make the id unique

        private void GatherComponentsToAutoComplete(string id, IComponent component, string bind, IAutoCompleteControl control)
        {
            // Component level 1
            var moniker = Moniker.GetMonikerName(component.GetType());
            AddToList(id, moniker, component, bind, control);

            if (bind.Contains("."))
            {
                // Component level 2
                var index = bind.IndexOf(".");
                var propertyFirst = bind.Substring(0, index);
                var propertySecond = bind.Substring(index + 1);

                var comp = component.GetProperty(propertyFirst) as IComponent;
                if (comp != null)
                {
                    var collection = comp as IComponentCollection;
                    if (collection != null)
                    {
                        // For a collection an unloaded new child stands in, so its moniker and
                        // properties can be read without fetching records.
                        comp = collection.NewChild(false);
                        comp.AutoLoad = false;
                    }

                    moniker = Moniker.GetMonikerName(comp.GetType());
                    AddToList(id + "." + propertyFirst, moniker, comp, propertySecond, control);                    

                    if (propertySecond.Contains("."))
                    {
                        // Component level 3+
                        GatherComponentsToAutoComplete(id + "." + propertyFirst, comp, propertySecond, control);
                    }
                }
            }
        }

        private Func<string, IComponent> _getComponentInstance;
        /// <summary>
        /// Lookup and creation run under one lock, so two threads never create the same component
        /// and a concurrent refresh cannot interleave. Collections are limited to one record.
        /// </summary>
        private IComponent CreateComponentInstance(string moniker)
        {
            IComponent component = null;
            lock (_monikersCache)
            {
                if (!_monikersCache.TryGetValue(moniker, out component))
                {
                    component = ServerApplication.NewComponent(moniker, Welririx.Core.Security.UserSecurityService.CurrentUser);
                    var collection = component as IComponentCollection;
                    if (collection != null)
                    {
                        collection.MaxRecords = 1;
                    }

                    _monikersCache.Add(moniker, component);
                }
            }                

            return component;
        }

        private void SetupControl(IAutoCompleteControl control)
        {
            // If the largest object has no connections in which only the lower ones have, we cant do anything!
            string bind = control.Bind;

            // Currency, date and date-time edit boxes never get suggestions.
            var autoCompleteEditBox = true;
            var editBox = control as EditBox;
            if (editBox != null)
            {
                var type = editBox.FormatType;
                autoCompleteEditBox = (
                    type != EditBox.TextFormats.Currency &&
                    type != EditBox.TextFormats.Date &&
                    type != EditBox.TextFormats.DateAndTime);
            }

            //  Go from largest to smallest object in relationship...
            //
            if (bind.Contains("."))
            {
                if (autoCompleteEditBox)
                {
                    try
                    {
                        string propertyFirst = String.Empty;
                        string propertySecond = String.Empty;


                        if (bind.Contains("["))
                        {
                            // This is used when having a moniker in [] and the property has a dot (.) in it!
                            var match = _bindRegex.Match(bind);
                            propertyFirst = match.Groups[1].Value;
                            propertySecond = match.Groups[2].Value;
                        } else
                        {
                            var index = bind.IndexOf('.');
                            propertyFirst = bind.Substring(0, index);
                            propertySecond = bind.Substring(index + 1);
                        }                      

                        // Lets initialize largest object...   
                        var component = _getComponentInstance.Invoke(propertyFirst);
                        if(component == null && !String.IsNullOrEmpty(control.Moniker))
                        {
                            component = CreateComponentInstance(control.Moniker);
                        }

                        if(component != null)
                        {
                            GatherComponentsToAutoComplete(propertyFirst, component, propertySecond, control);
                        }                        
                    }
                    catch (Exception)
                    {
						if (Debugger.IsAttached)
						{
							Debugger.Break();
						}
                    }
                }
            }           
        }
    }
}
