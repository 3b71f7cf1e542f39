/*
 * Holds one name and value pair for a script array; both start as empty strings, and the
 * constructor and setters store whatever they receive, null included.
 */
namespace Welririx.UI.Web.Controls
{
	public class ScriptArrayReference
	{
		private string m_strArrayName = string.Empty;
		private string m_strArrayValue = string.Empty;

		public ScriptArrayReference()
		{
		}

		public ScriptArrayReference(string strArrayName, string strArrayValue)
		{
			m_strArrayName = strArrayName;
			m_strArrayValue = strArrayValue;
		}

		public string ArrayName
		{
			get { return m_strArrayName; }
			set { m_strArrayName = value; }
		}

		public string ArrayValue
		{
			get { return m_strArrayValue; }
			set { m_strArrayValue = value; }
		}
	}
}
