using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.Extensions;
using Welririx.Core.Messaging;
using Welririx.Core.Messaging.Configuration;
using Welririx.Core.Prefs;
using Welririx.CDR;
using Welririx.UI.Web.Adapter;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using CheckBox = Welririx.UI.Web.Controls.CheckBox;
using Page = System.Web.UI.Page;

namespace Welririx.UI.Web
{
    /// <summary>
    /// VisualApplet is the base class for VisualApplets which act as applets underneath a UI context
    /// </summary>
    public abstract partial class VisualApplet : Applet, IBusinessObjectPages
    {
        #region constants

        private const string m_StateID_MapID = "_MAPID";
        private const string m_StateID_CurrentViewUrl = "_CURRENTVIEWURL";
        private const string m_StateID_AppletStVal = "_APPLETSTVAL";
        private const string m_StateID_PageValidationMode = "_PAGEVALIDATIONMODE";

        /// <summary>
        /// The applet method to initialize a display, usually called from the User Interface
        /// </summary>

        public const string InitViewMethodName = "InitView";

        /// <summary>
        /// The applet method to cleanup request objects
        /// </summary>

        public const string CleanUpMethodName = "CleanUp";

        public const string KillAppletInstanceName = "KillAppletInstance";

        public const string ChildClosedMethodName = "ChildClosed";

        private const string TriggerAttachmentEDMSInquireKey = "TriggerAttachmentEDMSInquire";

        #endregion constants

        #region properties

        #region private get properties
        public VisualContext VContext
        {
            get { return Context as VisualContext; }
        }

        public System.Collections.Hashtable ControlValues
        {
            get
            {
                Hashtable controlValues = null;
                if (VContext != null)
                {
                    controlValues = VContext.ControlValues;
                }
                return controlValues;
            }
        }

        protected override bool ValidateComponentListExists
        {
            get { return true; }
        }

        private HttpSessionState Session
        {
            get
            {
                HttpSessionState session = null;
                if (VContext != null)
                {
                    session = VContext.Session;
                }
                return session;
            }
        }
        #endregion private get properties
        #region protected get properties

        protected IWelririxPage Page
        {
            get
            {
                IWelririxPage p = null;
                if (VContext != null)
                {
                    p = VContext.Page;
                }
                return p;
            }
        }

        /// <summary>
        /// The virtual path of the aspx that the control is located on
        /// </summary>
        protected virtual string PageUrl => null; // can be a method or property getting the path to the page associated with the applet

        protected string PagePath
        {
            get
            {
                string pagePath = null;
                // With no context or moniker the result is null, and it is still logged at trace
                // level.
                if (VContext != null && VContext.Moniker != null)
                {
                    pagePath = VContext.AppPath;
                    if (!string.IsNullOrEmpty(VContext.Moniker.PagePath))
                    {
                        pagePath = Utilities.UrlCombine(new[] { pagePath, VContext.Moniker.PagePath });
                    }
                    // notice that we also compose PagePath with a UI Context association "PAD"
                    // the value of the PAD association is a "deep path" below a "page path"
                    string dp = (string)VContext.Moniker.Associations["pad"];
                    if (!string.IsNullOrEmpty(dp) && ServerApplication.IsPagePathDeep)
                    {
                        pagePath = Utilities.UrlCombine(new[] { pagePath, dp });
                    }
                }
                ServerApplication.LogEntry("VisualApplet.PagePath", ResultSeverity.Trace, 0, pagePath);
                return pagePath;
            }
        }

        #endregion protected get properties

        #region public get properties

        public override bool IsClean
        {
            get
            {
                return ((State & AppletState.Clean) == AppletState.Clean);
            }
            set
            {
                // Any real change of the clean flag resets the processed-state marker, so page
                // state is worked out again afterwards.
                if (value != IsClean)
                {
                    _hasProcessedState = false;
                }

                if (value)
                {
                    State |= AppletState.Clean;
                }
                else
                {
                    State &= ~AppletState.Clean;
                }
            }
        }
        #endregion public get properties
        #region public set/get properties

        public PageValidationMode PageValidationMode
        {
            get
            {
                // When no mode has been set, validation is Disabled.
                return m_PageValidationMode ?? PageValidationMode.Disabled;
            }
            set
            {
                m_PageValidationMode = value;
            }
        }

        public string RedirectUrl
        {
            get
            {
                return m_RedirectUrl;
            }
            set
            {
                m_RedirectUrl = value;
            }
        }

        /// <summary>
        /// indicates if the business view will be presented in its own window.
        /// </summary>
        public bool PerformToWindow
        {
            // it indicates if call to business views will result in the views to be displayed in a child window
            get { return m_ToWindow; }
            set { m_ToWindow = value; }
        }
        #endregion public set/get properties
        #region protected set/get properties

        protected bool InViewPage
        {
            // VA set by the VA while executing a view proc
            get
            {
                return m_InViewPage;
            }
            set
            {
                m_InViewPage = value;
            }
        }
        #endregion protected set/get properties
        #region private/internal get properties

        internal string FirstControlID
        {
            get
            {
                var firstControlId = string.Empty;
                // An explicitly forced focus control takes precedence over the first control
                // found. With neither set, the result is an empty string, never null.
                if (m_ForcedFirstFocusControl != null)
                {
                    firstControlId = m_ForcedFirstFocusControl.ClientID;
                }
                else if (m_FirstCtrl != null)
                {
                    firstControlId = m_FirstCtrl.ClientID;
                }
                return firstControlId;
            }
        }
        #endregion private/internal get properties
        #region protected set/get properties

        protected Control FirstFocusControl
        {
            get
            {
                return m_ForcedFirstFocusControl;
            }
            set
            {
                m_ForcedFirstFocusControl = value;
            }
        }
        #endregion protected set/get properties

        private ControlPreferenceService _prefService;

        protected override PreferenceService PreferenceService
        {
            get
            {
                // The service is created lazily once per applet and keyed by the moniker name. It
                // stays null while there is no context.
                if (_prefService == null && Context != null)
                {
                    _prefService = new ControlPreferenceService(Context.Moniker.MonikerName);
                }
                return _prefService;
            }
        }

        protected T GetPreferenceService<T>() where T : PreferenceService
        {
            // This is a direct cast, so it throws if the service is not of type T.
            return (T)PreferenceService;
        }

        #endregion properties

        #region variables

        private bool m_BaseCalled;
        private bool m_InCleanUpApplet;
        private object m_StateValue;
        private bool m_InViewPage;
        private bool m_InInitView;
        private string m_RedirectUrl;
        private Control m_FirstCtrl;
        private Control m_ForcedFirstFocusControl;
        private static System.Collections.Hashtable m_ProtectedStateIDs = new System.Collections.Hashtable();

        private PageValidationMode? m_PageValidationMode;

        private static IConfiguration _messagingConfig = null;
        private static ContextPublishingConfigElement _contextPublishingConfig = null;

        private bool _hasProcessedState;
        private CmdSetPageState _pageStateCommand;
        #endregion variables

        #region constructors

        static VisualApplet()
        {
            // These state ids are reserved so that applet state storage cannot overwrite them.
            m_ProtectedStateIDs = Applet.GatherReservedStorageIdentifiers();

            m_ProtectedStateIDs.Add(m_StateID_CurrentViewUrl, "1");
            m_ProtectedStateIDs.Add(m_StateID_AppletStVal, "1");

            // Messaging and publishing config are read once per AppDomain. A change to these
            // settings needs a restart before it takes effect.
            if (ServerApplication.SysConfig.IsContextPublishingEnabled)
            {
                var config = (ContextPublishingConfig)ServerApplication.ConfigContext.GetConfig("CONTEXTPUBLISHING");
                if (config != null)
                {
                    _contextPublishingConfig = config.Config;
                }

                _messagingConfig = MessagingConfigurationFactory.Instance;
            }
        }
        #endregion constructors

        #region public methods

        // ##### Stateless Applet
        // the stateless applet is only used to either use functionality of the applet or to store objects in the applet context for optimization

        /// <summary>
        /// Calls a method on a stateless applet
        /// </summary>
        /// <param name="moniker">applet moniker</param>
        /// <param name="method">name of method or delegate/eventProc</param>
        /// <param name="args">optional arguments</param>
        /// <returns></returns>
        protected Result CallStatelessAppletMethod(string moniker, string method, params object[] args)
        {
            var apid = (string)null;
            // Passing a null instance id and no state means a fresh instance is used that is not
            // persisted.
            return CallEventProc(ref apid, moniker, method, (string)null, (string)null, VContext.Page, (EventDelegate)null, false, args);
        }

        /// <summary>
        /// Calls a method on a stateless applet
        /// </summary>
        /// <param name="apid">applet instance identifier</param>
        /// <param name="moniker">UIContext moniker that contains the applet</param>
        /// <param name="method">method name</param>
        /// <param name="data"></param>
        /// <param name="src"></param>
        /// <param name="page">Core.IWelririxPage instance (e.g. IWelririxPage)</param>
        /// <param name="event">EventDelegate that intercepts WriteOnly ObjectFunctionServices AddEvent methodCalls</param>
        /// <param name="args">-</param>
        /// <returns></returns>
        public static Result CallEventProc(string aid, string moniker, string method, string data, string src, IWelririxPage page, EventDelegate @event = null, params object[] args)
        {
            return VisualApplet.CallEventProc(ref aid, moniker, method, data, src, page, @event, true, args);
        }

        public static Result CallEventProc(ref string aid, string moniker, string method, string data, string src, IWelririxPage page, EventDelegate @event, params object[] args)
        {
            return VisualApplet.CallEventProc(ref aid, moniker, method, data, src, page, @event, true, args);
        }

        public static Result CallEventProc(ref string aid, string moniker, string method, string data, string src, IWelririxPage page, EventDelegate @event, bool MaintainState, params object[] args)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page", "Page is a required parameter");
            }

            Result result;

            var controlValues = new Hashtable();

            var context = new VisualContext(src, page, controlValues, aid, moniker, data, (String)null);
            // MaintainState false makes the call stateless, and state is not saved after the
            // method runs.
            context.HasState = MaintainState;

            result = VisualApplet.CallEventProc(context, method, @event, args);
            // The instance id may be assigned while the applet is created, so it is handed back to
            // the caller through the ref parameter.
            aid = context.InstanceId;
            return result;
        }

        /// <summary>
        /// Delegate alternative of VisualApplet.CallEventProc(context, method, ed, out applet, args)
        /// </summary>
        /// <param name="context">VisualContext instance</param>
        /// <param name="method">AppletClassName.MethodName</param>
        /// <param name="ed">EventDelegate that intercepts WriteOnly ObjectFunctionServices AddEvent methodCalls</param>
        /// <param name="args">-</param>
        /// <returns></returns>
        public static Result CallEventProc(VisualContext context, string method, EventDelegate ed = null, params object[] args)
        {
            VisualApplet applet = null;
            return VisualApplet.CallEventProc(context, method, ed, out applet, args);
        }

        /// <summary>
        /// Calls an EventProc with the information in context, with a callback-delegate and intercepting optional args
        /// </summary>
        /// <param name="context">VisualContext ApplicationContext instance</param>
        /// <param name="method">AppletClassName.MethodName</param>
        /// <param name="ed">EventDelegate that intercepts WriteOnly ObjectFunctionServices AddEvent methodCalls</param>
        /// <param name="applet">instance of the VisualApplet on the page</param>
        /// <param name="args">optional arguments</param>
        /// <returns></returns>
        public static Result CallEventProc(VisualContext context, string method, EventDelegate ed, out VisualApplet applet, params object[] args)
        {
            VisualDelegate vd = null;
            if (ed != null)
            {
                vd = new VisualDelegate(ed);
            }

            return VisualApplet.CallEventProcDelegate(context, method, vd, out applet, args);
        }

        /// <summary>
        /// Links a server side delegated event
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="method">the method to call</param>
        /// <param name="parent">the parent, or need to listen</param>
        /// <param name="args">arguments for the method call</param>
        /// <returns>Result</returns>
        public static Result CallEventProcDelegate(VisualContext context, string method, VisualDelegate parent, params object[] args)
        {
            VisualApplet applet = null;
            return CallEventProcDelegate(context, method, parent, out applet, args);
        }

        /// <summary>
        /// Links a server side delegated event
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="method">the method to call</param>
        /// <param name="parent">the parent, or need to listen</param>
        /// <param name="va">out paremeter for instanceOf the new VisualApplet</param>
        /// <param name="args">arguments for the method call</param>
        /// <returns>Result</returns>
        public static Result CallEventProcDelegate(VisualContext context, string method, VisualDelegate parent, out VisualApplet va, params object[] args)
        {
            // A null context itself throws NullReferenceException here, before the argument check.
            if (context.Page == null)
            {
                throw new ArgumentNullException("context", "Context.Page is a required parameter");
            }
            if (method == null || method.Length == 0)
            {
                throw new ArgumentNullException("method", "Method name is a required parameter");
            }

            Result result;
            va = null;

            try
            {
                DateTime startTime = DateTime.Now;
                if (ServerApplication.IsLogging(ResultSeverity.Trace, "VisualApplet.CallEventProc"))
                {
                    if (args != null)
                    {
                        ServerApplication.LogEntry("VisualApplet.CallEventProc", ResultSeverity.Trace, 0,
                            string.Format("apid({0}) moniker({1}) method({2}) src({4}) args({5})",
                                context.InstanceId, context.Moniker, method, context.Data, context.SourceID, args.Length));
              
                        int argCount = 0;
                        foreach (object arg in args)
                        {
                            argCount++;

                            try
                            {
                                string tagStr = Converter.ObjectToParamTag(arg);
                                ServerApplication.LogEntry("VisualApplet.CallEventProc", ResultSeverity.Information, 0,
                                    string.Format("arg {0} = {1}", argCount, tagStr));
                            }
                            catch (Exception ex)
                            {
                                ServerApplication.LogEntry("VisualApplet.CallEventProc", ResultSeverity.Error, 0,
                                    string.Format("Error converting arg {0}({2}) to string: {1}",
                                        argCount, ex.GetType().Name, arg.GetType().Name));
                            }
                        }
                    }
                    else
                    {
                        ServerApplication.LogEntry("VisualApplet.CallEventProc", ResultSeverity.Trace, 0,
                            string.Format("apid({0}) moniker({1}) method({2}) src({4})",
                                context.InstanceId, context.Moniker, method, context.Data, context.SourceID));
                    }
                }

                result = VisualApplet.GetAppletInstance(out va, context);
                if (result.IsSuccess)
                {
                    if (va != null)
                    {
                        if (parent != null)
                        {
                            va.ParentDelegate = parent;
                        }

                        // InitView starts a new page and marks the applet clean before the method
                        // runs. The in-init flag is cleared again right after Execute returns.
                        if (method == VisualApplet.InitViewMethodName)
                        {
                            va.m_InInitView = true;
                            context.NewPagePending();
                            va.IsClean = true;
                        }
                        //execute the method.

                        result = va.Execute(method, args);

                        if (method == VisualApplet.InitViewMethodName)
                        {
                            va.m_InInitView = false;
                        }

                        // Window data is copied back into controls only after a successful
                        // non-InitView call on an applet that is not cleaned up. Page state is
                        // then set only if that copy did not fail.
                        if (!va.IsCleanedUp && result.IsSuccess && !string.IsNullOrEmpty(context.Data) && method != VisualApplet.InitViewMethodName)
                        {
                            Result iResult = ToWindowAdapter.CopyComponentValuesToControls(va, context.Data);
                            if (iResult.HasFailed)
                            {
                                result += iResult;
                            }

                            if (result.IsSuccess)
                            {
                                result += va.SetPageState();
                            }
                        }

                        // State is saved last, so that it includes the values copied above. A
                        // failed result, a cleaned-up applet or a stateless context skips the
                        // save.
                        if (result.IsSuccess && !va.IsCleanedUp && context.HasState)
                        {
                            va.SaveStateSettings();
                        }
                    }
                    else
                    {
                        result = new Result(30102, ResultSeverity.Error, "Object at " + context.Moniker
                                + " is not a VisualApplication");
                    }
                }
                else if (method == VisualApplet.KillAppletInstanceName && result.Code == 30106)
                {
                    // KillAppletInstance differs from InitView in two ways.
                    // (1) It always calls CleanUp - regardless of whether clean process handled a message or not
                    // (2) The return value is ignored by ProcessMessage - so any dialog that may appear
                    //     actually would be screen scraped later

                    ServerApplication.LogEntry(ResultSeverity.Warning,
                                               string.Format("Unable to locate parent for cleanup instance call. InstanceId: {0}",
                                                             context.InstanceId));

                    // The cleanup context takes its instance id from the first argument and its
                    // moniker from the second. This call therefore requires at least two
                    // arguments, and a shorter array throws here.
                    var cleanupContext = new VisualContext(context.SourceID, context.Page, context.ControlValues,
                        Converter.CastToString(args[0]), Converter.CastToString(args[1]), context.Data);

                    result = VisualApplet.CallEventProc(cleanupContext, VisualApplet.CleanUpMethodName, (EventDelegate)null, null);
                }

                if (ServerApplication.IsLogging(ResultSeverity.Trace, "VisualApplet.CallEventProc"))
                {
                    DateTime endTime = DateTime.Now;
                    TimeSpan duration = endTime - startTime;

                    ServerApplication.LogEntry("VisualApplet.CallEventProc", ResultSeverity.Trace, 0,
                       string.Format("Leaving apid({0}) moniker({1}) method({2}) result({3}) time({4} sec)",
                           context.InstanceId, context.Moniker, method, result.ToString(), duration.TotalSeconds));

                }

                // Context messages are published only for successful calls. The method name serves
                // as the publishing event.
                if (result.IsSuccess)
                {
                    PublishMessages(va, method, null);
                }
            }
            catch (ResultException rex)
            {
                result = rex.Result;
            }
            catch (Exception ex)
            {
                // Wrapping the exception in a TargetInvocationException can cause
                // a thread aborted exception to not be handled correctly.
                // A redirect can throw a ThreadAbortException, which can end up inside a TargetException.
                // We don't necessarily want to report it as a high severity as it would mask other real issues.
                //
                // This traps the exception to log information and ensure that the actual exception encountered is the one that is reported and logged
                var ex2 = ex.GetBaseException();
                if (ex2 is ResultException rEx)
                {
                    result = rEx.Result;
                }
                else
                {
                    var exMsg = ex2 == null ? string.Empty : ex2.Message;
                    string message;
                    if (context.Moniker != null)
                    {
                        message = string.Format("Calling {0} on {1} ({2}): {3}",
                            method, context.Moniker.MonikerName, context.InstanceId, exMsg);
                    }
                    else
                    {
                        message = string.Format("Calling {0} {1}: {2}", method, context.InstanceId, exMsg);
                    }

                    var continueLogging = true;
                    var innerEx = ex;
                    // The whole inner-exception chain is walked. A ThreadAbortException anywhere
                    // in it, as a redirect can cause, lowers the logged severity from Critical to
                    // Trace.
                    do
                    {
                        if (innerEx is System.Threading.ThreadAbortException)
                        {
                            //Any ThreadAbortException is only logged at trace level
                            continueLogging = false;
                            break;
                        }

                        innerEx = innerEx.InnerException;
                    } while (innerEx != null);

                    // Log the original exception instead of the wrapped version.
                    result = new Result(30107, continueLogging ? ResultSeverity.Critical : ResultSeverity.Trace, message, ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if any configuration has been set to publish context messages for the given event and only publishes those without access restrictions
        /// </summary>
        /// <param name="applet">The applet context</param>
        /// <param name="event">The moniker's context event</param>
        /// <param name="data">Component Data</param>
        /// <param name="additionalVariables">Additional variables to be added to the message to be processed</param>
        public static void PublishMessages(VisualApplet applet, string @event, IComponent data, IDictionary<string, Object> additionalVariables = null)
        {
            // Publishing is a no-op unless it is enabled and the static constructor loaded a
            // publishing config. Failures inside are logged as warnings and never propagate to the
            // caller.
            if (ServerApplication.SysConfig.IsContextPublishingEnabled && _contextPublishingConfig != null)
            {
                if (applet == null)
                {
                    throw new ArgumentNullException("applet", "Applet cannot be null.");
                }

                try
                {
                    var moniker = applet.Context.Moniker.MonikerName;
                    var messageConfigs = _contextPublishingConfig.GetMessage(@event, moniker);
                    if (messageConfigs != null && messageConfigs.Count() > 0)
                    {
                        ServerApplication.LogEntry("VisualApplet.PublishMessages", ResultSeverity.Trace, 0,
                            string.Format("This context message is configured for publication: Event: {0}, Moniker: {1}", @event, moniker));

                        foreach (var messageConfig in messageConfigs)
                        {
                            VisualApplet.PublishMessage(applet, messageConfig, data, additionalVariables);
                        }

                    }
                    else
                    {
                        ServerApplication.LogEntry("VisualApplet.PublishMessages", ResultSeverity.Trace, 0,
                            string.Format("This context message is not configured for publication: Event: {0}, Moniker: {1}", @event, moniker));
                    }
                }
                catch (Exception ex)
                {
                    ServerApplication.LogEntry(ResultSeverity.Warning, Converter.ExceptionToString(ex));
                }
            }
        }
        /// <summary>
        /// Publishes the given context message configuration without checking if the user has any certain rights
        /// </summary>
        /// <param name="applet">The applet context</param>
        /// <param name="messageConfig">The required configuration options to publish the context</param>
        /// <param name="data">Component Data</param>
        /// <param name="additionalVariables">Additional variables to be added to the message to be processed</param>
        public static void PublishMessage(VisualApplet applet, MessageConfigElement messageConfig, IComponent data, IDictionary<string, Object> additionalVariables = null)
        {
            if (applet == null)
            {
                throw new ArgumentNullException("applet", "Applet cannot be null.");
            }

            if (messageConfig == null)
            {
                throw new ArgumentNullException("messageConfig", "Message Configuration cannot be null.");
            }

            var appletConfig = messageConfig.Applets.FirstOrDefault(a => a.Moniker == applet.Context.Moniker.MonikerName);

            //Register the message to be published
            if (messageConfig.AccessId == 0 || applet.HasRight(messageConfig.AccessId))
            {
                // When no data is passed, the component is looked up by id. An applet-level
                // component id takes precedence over the message-level one.
                if (data == null && applet.CompList != null)
                {
                    if (appletConfig != null && !String.IsNullOrWhiteSpace(appletConfig.CompList))
                    {
                        data = applet.CompList.GetByID(appletConfig.CompList);
                    }
                    else if (!String.IsNullOrWhiteSpace(messageConfig.CompList))
                    {
                        data = applet.CompList.GetByID(messageConfig.CompList);
                    }
                }

                // If no configured component was found, the first component in the list is used.
                // If nothing is found at all, the send throws.
                if (data == null && applet.CompList.Count > 0)
                {
                    data = applet.CompList.First();
                }

                if (data == null)
                {
                    throw new System.IO.InvalidDataException("Configuration for message resulted in no data to publish");
                }

                var messageMoniker = data.MonikerName;
                // A message-level moniker wins over an applet-level one. Without either, the
                // data's own moniker name is used.
                if (!String.IsNullOrWhiteSpace(messageConfig.MessageMoniker))
                {
                    messageMoniker = messageConfig.MessageMoniker;
                }
                else if (appletConfig != null && !String.IsNullOrWhiteSpace(appletConfig.MessageMoniker))
                {
                    messageMoniker = appletConfig.MessageMoniker;
                }

                var message = MessageFactory.CreateOutboundMessage(data, MessageTrigger.ContextPublish, messageMoniker, MessageVerb.Publish);

                message.Variables.Add("page", applet.Page);
                message.Variables.Add("applet", applet);
                message.Variables.Add("accountingEntity", _messagingConfig.GetAccountingEntityId());
                message.Variables.Add("lid", _messagingConfig.GetFromLogicalId());
                message.Variables.Add("locationID", _messagingConfig.GetLocationId());
                message.Variables.Add("bodId", GetBusinessDocumentId(messageMoniker, data));

                if (additionalVariables != null)
                {
                    foreach (var item in additionalVariables)
                    {
                        // Extra variables are added after the standard ones. A key that repeats a
                        // standard name such as "page" or "bodId" meets the dictionary's
                        // duplicate-key rule.
                        message.Variables.Add(item);
                    }
                }

                MessagingService.Send(message);
            }
        }

        /// <summary>
        /// Get business document id for business view columns.
        /// </summary>
        /// <param name="moniker">moniker name</param>
        /// <param name="data">data row.</param>
        /// <returns>business document id</returns>
        private static string GetBusinessDocumentId(string moniker, IComponent data)
        {
            // The id is the primary key as a string unless one of the type rules below replaces
            // it. With no data it stays at the string default.
            var bId = NullDefault.StringDefault;

            if (data != null)
            {
                bId = data.PrimaryKey.ToString();

                var typeName = data.GetType().FullName;
                // Business document ids are chosen by the runtime type's full name. For an asset
                // management service inspection the id is the asset type followed by the primary
                // key. For example, asset type 3 and key 512 give "3-512".
                if (typeName.Contains("Welririx.AssetManagement.") && typeName.EndsWith("ServiceInspection"))
                {
                    var assetType = data.GetProperty<int>("Asset.AssetType.AssetType");

                    bId = assetType.ToString() + "-" + data.PrimaryKey.ToString();
                }
                else if (typeName.Contains("Welririx.CDR."))
                {
                    if (data is ICommonApplication)
                    {
                        var cApp = data as ICommonApplication;
                        bId = cApp.Application.ApplicationKey.ToString();
                    }
                    else if (typeName.EndsWith(".Review") || typeName.EndsWith(".Inspection") || typeName.EndsWith("Hearing"))
                    {
                        // The property path to the owning application depends on the product
                        // family. A family not listed here keeps the plain primary key set above.
                        switch (data.TablesProductFamily)
                        {
                            case "CDR.Building": bId = data.GetProperty("BuildingApplication.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.BusinessLicense": bId = data.GetProperty("LicenseApplication.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.CodeEnforcement": bId = data.GetProperty("Case.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.Project": bId = data.GetProperty("ProjectApplication.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.TradeLicense": bId = data.GetProperty("TradeLicense.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.Use": bId = data.GetProperty("UseApplication.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString(); break;
                            case "CDR.Planning":
                                // Planning hearings reach the application through a different
                                // association than other planning records, so the type name is
                                // checked again here.
                                if (typeName.EndsWith("Hearing"))
                                {
                                    bId = data.GetProperty("Application.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString();
                                }
                                else
                                {
                                    bId = data.GetProperty("PlanningApplication.Application.ApplicationKey") + "-" + data.PrimaryKey.ToString();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return bId;
        }

        /// <summary>
        /// Subclasses can override whether window data is copied when populating. The default
        /// returns the flag unchanged.
        /// </summary>
        protected virtual bool GetCopyFlag(bool copyFlag)
        {
            return copyFlag;
        }

        /// <summary>
        /// Internal helper function
        /// </summary>
        /// <param name="applet"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static Result GetAppletInstance(out VisualApplet applet, VisualContext context)
        {
            // Binds by default, using the page's current user.
            return VisualApplet.GetAppletInstance(out applet, context, context.Page.CurrentUser, true);
        }

        /// <summary>
        /// Updated:
        /// This method will serve a special case where we just need applet instance being created without populating any data.
        /// </summary>
        /// <param name="applet"></param>
        /// <param name="context"></param>
        /// <param name="bind"></param>
        /// <returns></returns>
        public static Result GetAppletInstance(out VisualApplet applet, VisualContext context, Boolean bind)
        {
            return VisualApplet.GetAppletInstance(out applet, context, context.Page.CurrentUser, bind);
        }
        
        public static Result GetAppletInstance(out VisualApplet visualApplet, VisualContext context, IAccessUser CurrentUser, Boolean bind)
        {
            visualApplet = null;

            Result result;
            Applet applet;
            result = CreateApplet(out applet, CurrentUser, context);
            if (result.IsSuccess)
            {
                visualApplet = applet as VisualApplet;
                // Binding from window data runs only when the bind flag is set and data exists.
                // With bind false the applet is created empty.
                if (bind && !string.IsNullOrEmpty(context.Data))
                {
                    var prvSource = visualApplet.VContext.SourceID;
                    // populates both CompList and Control Values from WindowData
                    result = FromWindowAdapter.PopulateControlValuesAndCompList(visualApplet, context.Data, visualApplet.GetCopyFlag(true));
                    // Populating from window data can replace the context's source id, so the
                    // earlier value is put back afterwards.
                    if (visualApplet.VContext.SourceID != prvSource)
                    {
                        // as loading components from window, sometimes the comp from window will overwirte the source id from the context unintentionally..so need to set it back to the original one
                        visualApplet.VContext.SetSource(prvSource);
                    }
                }
            }
            return result;
        }

        protected T FindControl<T>(string id)
        {
            return (T)FindControl(id);
        }

        /// <summary>
        /// Looks up a Control on the associated page by ID
        /// </summary>
        /// <param name="id">The Control ID name</param>
        /// <returns>
        /// The matching Control or Null if none match
        /// </returns>
        protected object FindControl(string id)
        {
            object control = null;

            // The search goes through the page, then the page's descendants, then each command's
            // children. The first match wins, and an empty id or a missing page gives null.
            if (!string.IsNullOrEmpty(id) && Page != null)
            {
                // look in page
                control = ((Page)Page).FindControl(id);

                // look in page's children
                if (control == null)
                {
                    control = FindControlChild((Page)Page, id);
                }

                // look in buttons
                if (control == null)
                {
                    foreach (Command cmd in Page.Commands.Items)
                    {
                        control = FindControlChild(cmd, id);
                        if (control != null)
                        {
                            break;
                        }
                    }
                }
            }

            return control;
        }

        protected IEnumerable<T> FindControlsByType<T>() where T : Control
        {
            if (Page == null)
            {
                return new List<T>();
            }

            // Walks every descendant of the page, not only its top-level controls.
            return ((Page)Page).Controls.Cast<Control>().Descendants(x => x.Controls.Cast<Control>()).OfType<T>();
        }

        public T GetControlValue<T>(string id)
        {
            return (T)GetControlValue(id);
        }

        public object GetControlValue(string id)
        {
            object value = null;
            // Posted control values take precedence. Live controls are read only while a view
            // procedure is running.
            if (ControlValues.ContainsKey(id))
            {
                value = ControlValues[id];
            }
            else
            {
                if (m_InViewPage)
                {
                    Control control = GetByID(id);
                    if (control != null)
                    {
                        if (control is EditBox)
                        {
                            value = ((EditBox)control).Text;
                        }
                        else if (control is CheckBox)
                        {
                            value = ((CheckBox)control).Checked;
                        }
                        else if (control is DropDownBox)
                        {
                            value = ((DropDownBox)control).SelectedItem;
                        }
                        else if (control is SubProcessBox)
                        {
                            value = ((SubProcessBox)control).Inner;
                        }
                        else if (control is RadioButtonArray)
                        {
                            value = ((RadioButtonArray)control).Value;
                        }

                        // This check is separate from the chain above. A control that is not a Map
                        // logs a warning even when its value was read.
                        if (control is Map)
                        {
                            value = ((Map)control).State;
                        }
                        else
                        {
                            ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30103,
                                "ID " + id + " is not a recognized control (" + control.GetType().FullName + ")");
                        }
                    }
                    else
                    {
                        ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30100,
                            "ID " + id + " is not in Controls for reading");
                    }
                }
                else
                {
                    ServerApplication.LogEntry("VisualApplet.GetControlValue", ResultSeverity.Warning, 30100,
                        "ID " + id + " is not in control list for reading");
                }
            }
            return value;
        }

        /// <summary>
        /// Aligns WebControl children of a Panel or Tab
        /// </summary>
        /// <param name="id">WebControl Control ID name</param>
        /// <param name="initialTop">The top starting position for the children</param>
        /// <param name="left">The left alignment for the children</param>
        protected void AlignChildControls(string id, int initialTop, int left)
        {
            var parentControl = FindControl(id) as WebControl;

            if (parentControl != null)
            {
                const double defaultControlHeight = 20.0;
                const double ControlVerticalSpacing = 4.0;

                // Children are stacked downward from initialTop, using each child's height plus
                // 4px spacing. A child with no height counts as 20px. For example, at top 10 with
                // heights 0 and 30, the children are placed at 10 and 34.
                var top = Convert.ToDouble(initialTop);

                foreach (var childControl in parentControl.Controls)
                {
                    // Hidden children and children styled display:none take up no space in the
                    // stack.
                    if (childControl is WebControl && IsControlVisible(childControl as WebControl))
                    {
                        var childWebControl = childControl as WebControl;

                        childWebControl.Style["top"] = top.ToString() + "px";
                        childWebControl.Style["left"] = left.ToString() + "px";

                        var height = GetControlHeight(childWebControl);
                        if (height == 0)
                        {
                            height = defaultControlHeight;
                        }

                        top += height + ControlVerticalSpacing;
                    }
                }
            }
            else
            {
                // A missing id, or a control that is not a WebControl, throws instead of being
                // ignored.
                throw new ResultException(new Result(-1, ResultSeverity.Error, "Unable to find id: " + id));
            }
        }

        double GetControlHeight(WebControl control)
        {
            // The inline style height takes precedence over the Height property. The result is
            // rounded up, so 20.2 becomes 21.
            var height = GetStyleAsInteger(control, "height");
            if (height == 0)
            {
                height = Convert.ToDouble(control.Height.Value);
            }

            return Math.Ceiling(height);
        }

        double GetStyleAsInteger(WebControl control, string style)
        {
            var value = control.Style[style];
            if (!string.IsNullOrEmpty(value))
            {
                // TrimEnd removes any trailing 'p' or 'x' characters, not only the "px" suffix. A
                // value in other units such as "em" fails the double conversion.
                value = value.TrimEnd("px".ToCharArray());
            }

            if (!string.IsNullOrEmpty(value))
            {
                return Convert.ToDouble(value);
            }

            return 0;
        }

        bool IsControlVisible(WebControl control)
        {
            var isVisible = false;
            var displayStyle = control.Style["display"];
            if (!string.IsNullOrEmpty(displayStyle))
            {
                displayStyle = displayStyle.ToLower();
            }

            if (control.Visible && displayStyle != "none")
            {
                isVisible = true;
            }
            return isVisible;
        }

        /// <summary>
        /// Returns the decorated name for a control given its undecorated id.
        /// Use this function when you are working outside the restrictions of a
        /// NamingContainer
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected string GetDecoratedName(string id)
        {
            string decoratedName = null;
            string searchStr = "_" + id;
            Control control = GetByID(id);
            if (control != null)
            {
                decoratedName = control.ClientID;
            }
            else
            {
                IDictionaryEnumerator enumerator = ControlValues.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string key = enumerator.Key.ToString();
                    // When no live control exists, the posted keys are searched. The last key
                    // equal to the id or ending in "_" plus the id wins.
                    if (key == id || key.EndsWith(searchStr))
                    {
                        decoratedName = key;
                    }
                }
            }
            return decoratedName;
        }

        /// <summary>
        /// Returns the decorated name for a control given its undecorated id.
        /// Use this function when you are working outside the restrictions of a
        /// NamingContainer
        /// </summary>
        /// <param name="ControlID"></param>
        /// <returns></returns>
        protected string GetChildDecoratedName(string ControlID)
        {
            string DecoratedName = null;
            string bases = this.VContext.Bases;
            XmlDocument doc = new XmlDocument();
            // Setting the resolver to null stops external entities from being resolved while the
            // bases XML loads.
            doc.XmlResolver = null;
            doc.LoadXml(this.VContext.Bases);
            XmlNodeList nodeList = null;
            nodeList = doc.SelectNodes("descendant::NODE");
            foreach (XmlNode node in nodeList)
            {
                // Every NODE must carry an id, and one without it throws. The first id ending with
                // ControlID is returned, so a shorter id can match a longer one.
                if (node.Attributes["id"] == null)
                    throw new Exception("BASES/NODE node is missing an \"id\" attribute.");
                if (node.Attributes["id"].Value.EndsWith(ControlID))
                {
                    DecoratedName = node.Attributes["id"].Value;
                    break;
                }
            }
            return DecoratedName;
        }

        protected T GetControlValueContaining<T>(string id)
        {return (T)GetControlValueContaining(id);}
        #endregion public methods
    }
}
