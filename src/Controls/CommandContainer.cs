/*
 * Queues Command objects during a request and writes them as one client script block when the
 * control renders. Commands are grouped by view id: each group becomes a named function that
 * fetches the view into cview, and whenViewReady runs it when the view is ready, while commands
 * aimed at one control are merged into one MultipleCommand. Bags sit on a stack of lists and are
 * emitted as arrays. Before writing, modal messages are folded into the last one, which also takes
 * navigation and order-dependent commands as its callback.
 */
using System.Collections.Specialized;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Web.Script.Serialization;
using Welririx.Core;
namespace Welririx.UI.Web.Controls 
{
	/// <summary>
	/// This class allows for the client side execution of a collection of 
	/// commands during the Page_Render method call in a System.Web.UI.Page.
	/// </summary>
	/// <filepath>Applets\Utilities\Controls\CommandContainer.cs</filepath>
	[ToolboxItem(false)]
	public class CommandContainer : WebControl 
	{
		private List<Command> m_Commands = new List<Command>();
		private string m_ViewID = string.Empty;
		public bool OnPostback{ get; set; }
		/// <summary>
		/// Index where commands not added with end are placed; a value at or past the list count
		/// means append.
		/// </summary>
		private int m_InsertPoint;
		/// <summary>
		/// Set once failed commands have been re-queued during the current render.
		/// </summary>
		private bool m_FailuresRequeued;
		/// <summary>
		/// Keyed by the client id followed by the text of the navigation-bar flag, such as
		/// grid1True, so one control gets separate entries inside and outside the navigation bar.
		/// </summary>
		private IDictionary m_ControlCommands = new HybridDictionary();

		private Stack<List<IBag>> _controlStack = new Stack<List<IBag>>();
		/// <summary>
		/// Returns a list of commands to be executed when the page is completely loaded.
		/// </summary>
		public List<Command> Items
		{
			get{ return m_Commands; }
		}

		private string m_Finish;

		/// <summary>
		/// A script to be executed when all commands have been executed.
		/// </summary>
		public string FinishScript
		{
			get{ return m_Finish; }
			set{ m_Finish = value; }
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public CommandContainer()
		{
			ID = "CmdContainer1";  
		}

		public T RunWithinView<T>(string viewId, Func<T> func)
		{
			string temp = m_ViewID;
			m_ViewID = viewId;
			T result = func();
			m_ViewID = temp;
			return result;
		}
		
		public string ControlInitWithinContext(Action context, bool ReadOnly = false)
		{
			// A fresh list is pushed so bags added by context land in it; it is then popped and
			// rendered as an array.
			_controlStack.Push(new List<IBag>());
			context();
			return RenderControlInitialization(ReadOnly);
		}

		public void Add (IBag bag)
		{
			if (_controlStack.Count == 0)
			{
				_controlStack.Push(new List<IBag>());
			}
			bag.Add("onPostback", OnPostback, true, "");
			_controlStack.Peek().Add(bag);  
		}

		/// <summary>
		/// Adds a command to the list of commands to be executed upon 
		/// a page render.
		/// </summary>
		public Result Add(Command cmd, bool end, string fallbackViewId = "")
		{
			// View id priority: the page's ViewId, which is also remembered, then the stored
			// m_ViewID, then fallbackViewId.
			string viewId = m_ViewID;
			string sourceViewId = String.Empty;
			cmd.OnPostBack = OnPostback;
			if (Page is IWelririxPage)
			{
				IWelririxPage hPage = (IWelririxPage) Page;
				if (!string.IsNullOrEmpty(hPage.ViewId))
				{
					viewId = hPage.ViewId;
					m_ViewID = viewId;
				}
				sourceViewId = hPage.SourceViewId ?? "";
			}
			if(string.IsNullOrEmpty(viewId)) 
				viewId= fallbackViewId;
			cmd.Parent = this;
			return Add(cmd, viewId, sourceViewId, end);
		}

		/// <summary>
		/// Adds a command to the list of commands to be executed for 
		/// a view when the page renders.
		/// </summary>
		/// <param name="cmd">Command</param>
		public Result Add(Command cmd, string viewId, string sourceViewId, bool end)
		{
			// The encoded id is what later serves as group key and in the generated function
			// names.
			viewId = HttpUtility.UrlEncode(viewId);
			cmd.ViewId = viewId;
			cmd.SourceViewId = sourceViewId;
			cmd.OnPostBack = OnPostback;
			cmd.Page = Page;
			if(cmd is IControlCommand)
			{
				IControlCommand icmd = (IControlCommand)cmd;
				string id = icmd.ControlClientId;
				bool isNavBar = icmd.IsInNavigationBar;
				// Only the first command for a key creates a MultipleCommand and takes a slot in
				// the list; later ones join it, so they render at that first position.
				MultipleCommand mcmd = m_ControlCommands[id + isNavBar] as MultipleCommand;
				if(mcmd != null)
					mcmd.Add(icmd);
				else
				{
					mcmd = new MultipleCommand(id, isNavBar);
					mcmd.ViewId = viewId;
					mcmd.SourceViewId = sourceViewId;
					m_ControlCommands.Add(id + isNavBar, mcmd);
					mcmd.Add(icmd);
					if ((end)||(m_InsertPoint>=m_Commands.Count))
						m_Commands.Add(mcmd);
					else
						m_Commands.Insert(m_InsertPoint,mcmd); // insert here partially before the other control updates.
				}
			}
			else
			{
				// Inserting does not advance m_InsertPoint: with point 2 and list [A,B,C], adding
				// D then E gives [A,B,E,D,C].
				if ((end)||(m_InsertPoint>=m_Commands.Count))
					m_Commands.Add(cmd);
				else
					m_Commands.Insert(m_InsertPoint,cmd);
				if(!(cmd is IQuickStringCommand) && 
					!Controls.IsReadOnly)
					Controls.Add(cmd);
			}
			cmd.Parent = this;
			return Result.Success;
		}

		private void RenderViewIndependent(HtmlTextWriter writer)
		{
			IEnumerable<Command> viewIndependantCommands = m_Commands.Where(cmd => cmd is IViewIndependent);

			foreach (Command cmd in viewIndependantCommands)
			{
				cmd.RenderControl(writer);
			}
		}

		private void RenderCommands(HtmlTextWriter writer, string finish)
		{
			RenderViewIndependent(writer);
			IEnumerable<IGrouping<string, Command>> byViewId = m_Commands.GroupBy(x => x.ViewId ?? string.Empty);
			bool hasFailures = false;
			List<Command> failedCommands = new List<Command>();
			foreach (var groupCmd in byViewId)
			{
				foreach (Command cmd in groupCmd)
				{
					if (cmd is IControlCreationIndependent)
						cmd.RenderControl(writer);
				}

				var renderedControlScript = false;
				try
				{
					// For key v1 this writes _namesOfFunctions.push('controlDependentCmd_v1'); var
					// controlDependentCmd_v1 = function () {var cview=GetView('v1'); and the
					// group's remaining commands follow inside.
					writer.Write("_namesOfFunctions.push('controlDependentCmd_{0}'); var controlDependentCmd_{0} = function () {{"
						+"var cview=GetView('{0}'); ", groupCmd.Key);
					foreach (Command cmd in groupCmd)
					{
						var sc = !(cmd is IControlCreationIndependent) && !(cmd is IViewIndependent);
						if (sc)
						{
							cmd.RenderControl(writer);
							renderedControlScript = true;
						}	
					}
				}
				catch (Exception e)
				{
					hasFailures = true;
					VisualApplet.OpenErrorBox(e, (IWelririxPage)Page);
					// The error box that OpenErrorBox has just added is the last command; it is
					// shown in the next pass.
					failedCommands.Add(m_Commands.Last());
				}
				finally
				{
					// The function is closed even after an exception, so the script stays well
					// formed; it is scheduled only if something was written into it.
					writer.WriteLine("};");
					if (renderedControlScript)
					{
						// With a finish script the array also holds a function running it, giving
						// whenViewReady([controlDependentCmd_v1 , function () { done(); }],
						// 'v1');.
						var scr = string.Format("[controlDependentCmd_{0} {1}]", groupCmd.Key, 
							!string.IsNullOrWhiteSpace(finish) ? ", function () { "+finish+" }" : "");
								writer.Write("whenViewReady({1}, '{0}');", groupCmd.Key, scr);  
					} 
				}
			}

			m_Commands.Clear();
			m_ControlCommands.Clear();
			// Failures are re-queued at most once per RenderContent call: a CmdFinish, then each
			// error box, added through the page.
			if (hasFailures && !m_FailuresRequeued)
			{
				m_FailuresRequeued = true;
				CmdFinish cf = new CmdFinish();
				((IWelririxPage)Page).AddCommand(cf);
				foreach (Command failedCmd in failedCommands)
				{
					((IWelririxPage)Page).AddCommand(failedCmd);
				}
			}
		}
		public void RenderContent(HtmlTextWriter writer, bool includeScriptTag = true)
		{
			if (m_Commands.Count > 0 || _controlStack.Count > 0)
			{
				if (includeScriptTag)
					writer.Write("<SCRIPT>");
				// The whole block runs only if the back button was not used and the window is not
				// unloading; otherwise the else branch may show an alert.
				writer.Write("if (!this.backButtonUsed && instance.windowUnloading == undefined){");
				m_FailuresRequeued = false;
				ManageModalMessages();
				try
				{
					// When there are commands, this leaves m_InsertPoint equal to their count, so
					// commands added during rendering are appended.
					for (int i = 0; i < m_Commands.Count; i++)
					{
						var cmd = m_Commands[i];
						m_InsertPoint = i + 1;
					}
				}
				catch (Exception e)
				{
					m_Commands.Clear();
					m_ControlCommands.Clear();
					VisualApplet.OpenErrorBox(e, (IWelririxPage)Page);
				}

				finally
				{
					RenderControlAndCommands(writer);
					writer.Write("}\nelse\n{\n");
					writer.Write("if( instance.windowUnloading == undefined )alert('Use the navigation features in this application instead of the browser navigation.');}");
					if (includeScriptTag)
						writer.Write("</SCRIPT>");
				}
			}

		}

		private void RenderControlAndCommands(HtmlTextWriter writer)
		{

			if (_controlStack.Count > 0)
			{
				writer.Write("whenViewReady({0}, '{1}');", RenderControlInitialization(false), HttpUtility.UrlEncode(m_ViewID));
			}
			if (m_Commands.Count > 0)
			{
				RenderCommands(writer, m_Finish);
				// Recursion picks up commands added while rendering, such as re-queued error
				// boxes, and stops once a pass adds none.
				RenderControlAndCommands(writer);

			}
		}

		private string RenderControlInitialization(bool ReadOnly = false)
		{
			List<string> resultBags = new List<string>();
			
			var Bags = _controlStack.Pop();
			// With ReadOnly the popped bags are also appended to the list below, so they are
			// emitted again with it; that list must exist, or Peek throws
			// InvalidOperationException.
			if (ReadOnly)
			{
				//secured bags listed recently will be 
				//processed with the last poped on the stack.
				_controlStack.Peek().AddRange(Bags);
			}

			string result = "[]";
			foreach (IBag b in Bags)
			{
				resultBags.Add(b.ToString());
			}
			if (Bags.Count > 0)
				result = "[" + string.Join(",", resultBags.ToArray()) + "]";
			return result;
		}

	   protected override void Render(HtmlTextWriter writer)
	   {
			RenderContent(writer);
	   }

		#region Modal Message Handling
		private void ManageModalMessages()
		{
			List<IUserMessageCommand> allModalMessages = m_Commands.Cast<Command>().OfType<IUserMessageCommand>().Where(y => y.ImposeModal).ToList();
			if (allModalMessages.Count() > 0)
			{
				IUserMessageCommand last = allModalMessages.Last();
				// Earlier messages are removed and prepended in turn, so for A, B, C the last
				// message reads B<br>A<br>C.
				foreach (Command message in allModalMessages)
				{
					if (message != last)
					{
						m_Commands.Remove(message);
						last.PrependMessage((IUserMessageCommand)message);
					}
				}

				//handle callback commands that should be executed after the message has been accepted by user
				var commands = m_Commands.Cast<Command>().Where(x => x is ISequenceDependentCommand || 
					((x is ILocationCommand) && (!(x is CmdSwapContentBase) && !((ILocationCommand) x).OpensNewWindow)));
				// Deferred are order-dependent commands and location commands that are neither
				// CmdSwapContentBase nor open a new window; they leave the list and run from the
				// message's callback after the user accepts.
				if (commands.Count() > 0)
				{
					var danglingCmds = commands.ToList();
					danglingCmds.ForEach(x=>m_Commands.Remove(x));
					last.SetCallbackCommands(danglingCmds);
				}		
			}
		}
		#endregion //Modal Message Handling

	}
}
