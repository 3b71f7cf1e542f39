/*
 * Carries an array of key objects for selection events; the close, next and previous event infos
 * pass their keys straight through.
 */
namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// Summary description for SelectionEventInfo.
	/// </summary>
	public class SelectionEventInfo : EventInfo
	{

		private object[] m_Keys;
		
		public object[] Keys
		{
			get{ return m_Keys; }
			set{ m_Keys = value; }
		}

		/// <summary>
		/// Because of params, calling with no arguments stores an empty array, not null.
		/// </summary>
		public SelectionEventInfo(params object[] keys)
		{
			m_Keys = keys;
		}
	}
}
