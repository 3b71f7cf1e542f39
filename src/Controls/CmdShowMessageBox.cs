/*
 * Builds a modal message box command that renders as a single openMessageBox(...) client call. The
 * two system-error constructors fix the type, buttons and tech-support address and build an HTML
 * error text. The second of them also names an error file and saves the error through
 * VisualApplet.SaveErrorMessage. The general constructors take type, size, buttons and an optional
 * server callback. setTitle supplies a default or localized title, PrependMessage and
 * SetCallbackCommands change state before rendering, and Render turns any callback commands into a
 * script function before writing Script.
 */
namespace Welririx.UI.Web.Controls
{
    using Welririx.Core;
    using Welririx.Core.ConfigurationNew.Derived.Welririx8;
    using Welririx.UI.Web.Events;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web.UI;

    public class CmdShowMessageBox : Command, IQuickStringCommand, IUserMessageCommand
    {
        /// <summary>
        /// Applet instance id, moniker name and method name of the callback delegate, set only when
        /// a callback is given; otherwise they stay null.
        /// </summary>
        private string m_AppletID;
        private List<Command> m_CallbackCommands;
        private string m_Err;
        private string m_ErrMsg;
        /// <summary>
        /// Comma-separated button names; it starts empty so that the first button added gets no
        /// leading comma.
        /// </summary>
        private string m_Buttons = "";
        /// <summary>
        /// Script text passed unquoted as the last openMessageBox argument; Render resets it and
        /// swaps in a function literal when callback commands exist.
        /// </summary>
        private string m_CallbackScript = "undefined";
        private string m_File;
        private int m_Height = -1;
        private string m_http;
        private string m_Message;
        private string m_Method;
        private string m_Moniker;
        private IWelririxPage m_Page;
        private bool m_Resizable;
        private string m_Title;
        private string m_TechSupportEmail;
        private int m_Width = -1;
        private MessageBoxType m_Type = MessageBoxType.Message;
        private string m_Detail;
        private string m_Icon;

        /// <summary>
        /// setTitle runs before any title is stored, so m_Title is still null and the box always
        /// gets the SystemError default or its localized form. Newlines in title and msg become
        /// &lt;br&gt; so they break lines in the HTML message.
        /// </summary>
        public CmdShowMessageBox(string root, string path, string file, string title, string msg, string detail, IWelririxPage page)
        {
            this.m_Type = MessageBoxType.SystemError;
            this.setTitle(this.m_Type);
            this.m_Buttons = "TechSupport,Print,Spacer,Close";
            this.m_TechSupportEmail = ServerApplication.SysConfig.ErrorAddress;
            this.m_http = path;
            this.m_File = file;
            this.m_Err = title.Replace("\n", "<br>");
            this.m_ErrMsg = msg.Replace("\n", "<br>");
            this.m_Message = "An error has occurred. Contact technical support.<br><br>" + this.m_Err + "<br>" + this.m_ErrMsg;
        }

        /// <summary>
        /// Unlike the constructor above, this one derives the error file name and log URL itself
        /// and saves the error; page must be a System.Web.UI.Page, since it is cast to reach
        /// Request.
        /// </summary>
        public CmdShowMessageBox(string title, string msg, string detail, IWelririxPage page)
        {
            this.m_Type = MessageBoxType.SystemError;
            this.setTitle(this.m_Type);
            this.m_Buttons = "TechSupport,Print,Spacer,Close";
            this.m_TechSupportEmail = ServerApplication.SysConfig.ErrorAddress;
            this.m_Err = title.Replace("\n", "<br>");
            this.m_ErrMsg = msg.Replace("\n", "<br>");
            this.m_Message = "An error has occurred. Contact technical support.<br><br>" + this.m_Err + "<br>" + this.m_ErrMsg;
            this.m_Detail = detail;
            this.m_Page = page;
            DateTime now = DateTime.Now;
            var request = ((Page)page).Request;
            // The name is the local time parts written without padding and followed by err.XML, so
            // a month of 3 is written as 3, not 03.
            this.m_File = string.Format("{0}{1}{2}-{3}{4}{5}{6}err.XML", new object[] { now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond });
            string path = "/Log/";
            string str3 = "http://";
            // For a localhost request the machine name replaces the host in the log URL; the
            // application path follows either way, then /Log/.
            if (request.Url.Host.ToLower() != "localhost")
            {
                str3 = str3 + request.Url.Host + request.ApplicationPath;
            }
            else
            {
                str3 = str3 + Environment.MachineName + request.ApplicationPath;
            }
            this.m_http = str3 + path;
            Result result = VisualApplet.SaveErrorMessage(string.Empty, string.Empty, detail, title, msg, this.m_File, str3 + path, page);
            // On a failed save the shown message becomes the failure code and description plus the
            // original msg, and an exception replaces the detail with its escaped text followed by
            // the original detail.
            if (result.HasFailed)
            {
                this.m_Message = string.Format("Error saving message ({0}):{1}::{2}", result.Code, result.Description, msg);
                if (result.Exception != null)
                {
                    this.m_Detail = JSUtils.EscapeString(string.Format("&lt;SEM&gt;{0}&lt;/SEM&gt;<BR>Error:{1}", result.Exception.ToString(), detail));
                }
            }
        }

        public CmdShowMessageBox(MessageBoxType type, string title, string msg, string icon, int width, int height, bool resizeable, EventDelegate callback = null, params MessageBoxButton[] msgButtons)
        {
            // A Debug box in Production mode returns at once, leaving every field at its
            // initializer: type Message, empty buttons, width and height -1, and a null title and
            // message.
            if (!((type != MessageBoxType.Debug) || (ServerApplication.SysConfig.RuntimeMode != Welririx8Config.RuntimeModes.Production)))
            {
                return;
            }
            this.m_Type = type;
            this.m_Title = title;
            // Windows line endings are replaced first; replacing \n first would leave a stray \r
            // before each <br>.
            this.m_Message = msg.Replace("\r\n", "<br>");
            this.m_Message = this.m_Message.Replace("\n", "<br>");
            this.m_Icon = icon;
            this.m_Width = width;
            this.m_Height = height;
            this.m_Resizable = resizeable;
            // setTitle only fills in a title when the caller passed null or empty, so an explicit
            // title is kept.
            this.setTitle(type);
            // Buttons are joined in the given order, so Ok then Cancel gives Ok,Cancel. An
            // explicit null array gives the default Spacer,Close, while passing no buttons gives
            // an empty array and leaves the list empty.
            if (msgButtons != null)
            {
                foreach (MessageBoxButton button in msgButtons)
                {
                    if (this.m_Buttons.Length > 0)
                    {
                        this.m_Buttons = this.m_Buttons + ",";
                    }
                    this.m_Buttons = this.m_Buttons + button.ToString();
                }
            }
            else
            {
                this.m_Buttons = "Spacer,Close";
            }
            // The callback must be an instance method of a VisualApplet: its target is cast to
            // read the instance id and moniker, and only the method name is kept, not the
            // delegate.
            if (callback != null)
            {
                this.m_AppletID = ((VisualApplet)callback.Target).Context.InstanceId;
                this.m_Moniker = ((VisualApplet)callback.Target).Context.Moniker.MonikerName;
                this.m_Method = callback.Method.Name;
            }
            this.m_TechSupportEmail = ServerApplication.SysConfig.ErrorAddress;
        }

        /// <summary>
        /// Matches the constructor above, except that useConfigFiles chooses between the configured
        /// error address and an empty tech-support address.
        /// </summary>
        public CmdShowMessageBox(MessageBoxType type, string title, string msg, string icon, int width, int height, bool resizeable, bool useConfigFiles, EventDelegate callback = null, params MessageBoxButton[] msgButtons)
        {
            if (!((type != MessageBoxType.Debug) || (ServerApplication.SysConfig.RuntimeMode != Welririx8Config.RuntimeModes.Production)))
            {
                return;
            }
            this.m_Type = type;
            this.m_Title = title;
            this.m_Message = msg.Replace("\r\n", "<br>");
            this.m_Message = this.m_Message.Replace("\n", "<br>");
            this.m_Icon = icon;
            this.m_Width = width;
            this.m_Height = height;
            this.m_Resizable = resizeable;
            this.setTitle(type);
            if (msgButtons != null)
            {
                foreach (MessageBoxButton button in msgButtons)
                {
                    if (this.m_Buttons.Length > 0)
                    {
                        this.m_Buttons = this.m_Buttons + ",";
                    }
                    this.m_Buttons = this.m_Buttons + button.ToString();
                }
            }
            else
            {
                this.m_Buttons = "Spacer,Close";
            }
            if (callback != null)
            {
                this.m_AppletID = ((VisualApplet)callback.Target).Context.InstanceId;
                this.m_Moniker = ((VisualApplet)callback.Target).Context.Moniker.MonikerName;
                this.m_Method = callback.Method.Name;
            }
            if (useConfigFiles)
            {
                this.m_TechSupportEmail = ServerApplication.SysConfig.ErrorAddress;
            }
            else
            {
                this.m_TechSupportEmail = "";
            }
        }

        /// <summary>
        /// Each callback command renders into a private invariant-culture buffer, and the combined
        /// output becomes the body of an anonymous function passed to openMessageBox; with no
        /// commands the callback stays undefined.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.m_CallbackScript = "undefined";
            if (this.m_CallbackCommands != null)
            {
                StringBuilder builder = new StringBuilder();
                HtmlTextWriter writer2 = new HtmlTextWriter(new StringWriter(builder, CultureInfo.InvariantCulture));
                this.m_CallbackCommands.ForEach(x => x.RenderControl(writer2));
                this.m_CallbackScript = "function() { " + builder.ToString() + "}";
            }
            writer.WriteLine(this.Script);
        }

        /// <summary>
        /// Acts only when no title is set. It picks an English default and a string identifier from
        /// the type, then looks up the localized string for that identifier. The localized text
        /// wins only if the lookup succeeds and returns non-empty text; if Strings is null or the
        /// lookup throws, the default stays.
        /// </summary>
        private void setTitle(MessageBoxType type)
        {
            string identifier = "";
            if ((this.m_Title == null) || (this.m_Title.Length <= 0))
            {
                if (type == MessageBoxType.Critical)
                {
                    identifier = "CriticalTitleID";
                    this.m_Title = "Critical Message";
                }
                else if (type == MessageBoxType.Debug)
                {
                    identifier = "DebugTitleID";
                    this.m_Title = "Debug Message";
                }
                else if (type == MessageBoxType.Error)
                {
                    identifier = "ErrorTitleID";
                    this.m_Title = "Error Message";
                }
                else if (type == MessageBoxType.Informational)
                {
                    identifier = "InformationalTitleID";
                    this.m_Title = "Informational Message";
                }
                else if (type == MessageBoxType.Message)
                {
                    identifier = "MessageTitleID";
                    this.m_Title = "Message";
                }
                else if (type == MessageBoxType.Question)
                {
                    identifier = "QuestionTitleID";
                    this.m_Title = "Question";
                }
                else if (type == MessageBoxType.SystemError)
                {
                    identifier = "SystemErrorTitleID";
                    this.m_Title = "System Error";
                }
                else if (type == MessageBoxType.Warning)
                {
                    identifier = "WarningTitleID";
                    this.m_Title = "Warning Message";
                }
                else
                {
                    identifier = "MessageTitleID";
                    this.m_Title = "Message";
                }
                try
                {
                    Result result = Result.Success;
                    string str2 = null;
                    if (ServerApplication.Strings != null)
                    {
                        result = ServerApplication.Strings.LoadLocalString(ref str2, this, identifier, new string[0]);
                    }
                    if (result.IsSuccess && ((str2 != null) && (str2.Length > 0)))
                    {
                        this.m_Title = str2;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public bool ImposeModal
        {
            get
            {
                return true;
            }
        }

        public string Message
        {
            get
            {
                return this.m_Message;
            }
        }

        /// <summary>
        /// The other command's message goes first, followed by a line break, so A prepended to B
        /// gives A&lt;br&gt;B.
        /// </summary>
        public void PrependMessage(IUserMessageCommand msg)
        {
            this.m_Message = msg.Message + "<br>" + this.m_Message;
        }

        public void SetCallbackCommands(List<Command> cmds)
        {
            this.m_CallbackCommands = cmds;
        }

        /// <summary>
        /// Every string argument is escaped and single-quoted. Width, height and the callback
        /// script are written bare, the resizable flag is written quoted as True or False, and a
        /// literal null sits just before the callback.
        /// </summary>
        public string Script
        {
            get
            {
                return string.Format("openMessageBox('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}',{13},{14},'{15}',null,{16});", new object[] { JSUtils.EscapeString(this.m_Type.ToString()), JSUtils.EscapeString(this.m_Title), JSUtils.EscapeString(this.m_Message), JSUtils.EscapeString(this.m_Icon), JSUtils.EscapeString(this.m_Buttons), JSUtils.EscapeString(this.m_AppletID), JSUtils.EscapeString(this.m_Moniker), JSUtils.EscapeString(this.m_Method), JSUtils.EscapeString(this.m_TechSupportEmail), JSUtils.EscapeString(this.m_http), JSUtils.EscapeString(this.m_File), JSUtils.EscapeString(this.m_Err), JSUtils.EscapeString(this.m_ErrMsg), this.m_Width, this.m_Height, this.m_Resizable, this.m_CallbackScript });
            }
        }

        public enum MessageBoxType
        {
            Critical,
            Debug,
            Error,
            Informational,
            Message,
            Question,
            SystemError,
            Warning
        }

        public enum MessageBoxButton
        {
            Abort,
            Cancel,
            Close,
            Complete,
            Finish,
            Ignore,
            Load,
            No,
            Ok,
            Print,
            Save,
            Select,
            Skip,
            Spacer,
            TechSupport,
            Retry,
            Yes,
            OkCancel,
            RetryCancel,
            YesNo,
            YesNoCancel,
            Override
        }
    }
}
