/*
 * Holds one script snippet with its type, plus a typed list of snippets that ScriptManager walks
 * when registering client blocks and startup scripts. When no type is passed to the constructor,
 * Type keeps the enum's zero value.
 */
using System.Collections;

namespace Welririx.UI.Web.Controls
{
	public class ScriptSnippetReference : CollectionBase
	{
		private SnippetReferenceType m_Type;
		private string m_strText = string.Empty;

		public ScriptSnippetReference()
		{
		}

		public ScriptSnippetReference(string text)
		{
			m_strText = text;
		}

		public ScriptSnippetReference(string text, SnippetReferenceType type)
		{
			m_strText = text;
			m_Type = type;
		}

		public string Script
		{
			get
			{
				return m_strText;
			}
			set
			{
				m_strText = value;
			}
		}

		public SnippetReferenceType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}
	}

	public class ScriptSnippetCollection : CollectionBase
	{
		public void Add(ScriptSnippetReference item)
		{
			List.Add(item);
		}
	
		public void Remove(ScriptSnippetReference item)
		{
			List.Remove(item);
		}
	
		public ScriptSnippetReference this[int i]
		{ 
			get { return List[i] as ScriptSnippetReference; }
			set { List[i] = value; }
		}
	}
}
