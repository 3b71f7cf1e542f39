/*
 * Gathers every IControlCommand for one control into one block: it looks the control up once into
 * a uniquely named variable and, if found, renders each command against that alias.
 */
using System.Collections;

using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
  /// <summary>
  /// Summary description for MultipleCommand.
  /// </summary> 
  /// <filepath>Applets\Utilities\Controls\MultipleCommand.cs</filepath>
  public class MultipleCommand : Command
  {
	private ArrayList m_Commands;
	private readonly string m_ControlClientId;
	private readonly bool m_IsInNavigationBar;
	private readonly string m_ControlAlias;
	/// <summary>
	/// Shared by all instances, so aliases run _temp0, _temp1 and so on across the process.
	/// </summary>
	private static int m_UniqueIndex;
	private IControlCommand m_SingleCommand;

	public MultipleCommand(string clientId, bool isInNavigationBar)
	{
	  m_ControlClientId = clientId;
		m_ControlAlias = "_temp" + m_UniqueIndex++;
	m_IsInNavigationBar = isInNavigationBar;
	}

	public string ControlClientId
	{
	  get{ return m_ControlClientId; }
	}

	public void Add(IControlCommand command)
	{
	// The first command is kept alone; a second one creates the list holding both, and Render uses
	// the list once it exists.
	if(m_SingleCommand == null)
	{
	  m_SingleCommand = command;
	  return;
	}
	if(m_Commands == null)
	{
	  m_Commands = new  ArrayList();
	  m_Commands.Add(m_SingleCommand);
	}
	m_Commands.Add(command);
	}

	protected override void Render(HtmlTextWriter writer)
	{
	  if(m_SingleCommand != null)
		{
		  writer.WriteLine("/////// Commands for {0}",m_ControlClientId);
		  // cview is the view variable from CommandContainer's per-view function; without a
		  // document the alias is null and the guarded commands are skipped.
		  writer.WriteLine("var {0} = cview.document ? cview.getControl({1}) : null;",m_ControlAlias,JSUtils.Quote(m_ControlClientId));
		  writer.Write("if ({0}){{",m_ControlAlias);
		  try
		  {
			if(m_Commands == null)
				{
			  m_SingleCommand.SetClientAlias(m_ControlAlias);
			  ((Command)m_SingleCommand).RenderControl(writer);
			}
			else
			{
			  foreach(IControlCommand cmd in m_Commands)
				{
				  cmd.SetClientAlias(m_ControlAlias);
				  ((Command)cmd).RenderControl(writer);
				}
			}
		  }
		  finally
		  {
			writer.WriteLine("}");
		  }
		}
	}
  }
}
