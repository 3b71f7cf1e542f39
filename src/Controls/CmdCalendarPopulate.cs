using System;
using System.Web.UI;

using Welririx.Core.Calendar;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Fills a monthly calendar control with items
	/// </summary>
	public class CmdCalendarPopulate : Command, IControlCommand
	{
		#region Fields

		private string					m_sClientAlias;
		private string					m_sControlId;
		private bool					m_bClearAllFirst	= false;
		private SummaryCalendarItemCollection
										m_oItems;

		#endregion

		/// <summary>
		/// Construct the command object
		/// </summary>
		/// <param name="sControlId">Client id of the calendar control</param>
		/// <param name="dtBeginRange">Start of the date range</param>
		/// <param name="dtEndRange">End of the date range</param>
		public CmdCalendarPopulate(string sControlId, DateTime dtBeginRange, DateTime dtEndRange)
		{
			m_sControlId = sControlId;
            m_oItems = new SummaryCalendarItemCollection();
			// The date range is held by the item collection that gets rendered.
			m_oItems.SetDateRange(dtBeginRange, dtEndRange);
		}

		#region "IControlCommand implementation"

        /// <summary>
        /// Callers fill this collection after construction. It is serialized only at render, so
        /// later additions still appear.
        /// </summary>
        public ICalendarItemCollection Items
        {
            get { return m_oItems; }
        }

		string IControlCommand.ControlClientId
		{
			get { return m_sControlId; }
		}

		void IControlCommand.SetClientAlias(string alias)
		{
			m_sClientAlias = alias;
		}

		bool IControlCommand.IsInNavigationBar
		{
			// This command is never placed in the navigation bar.
			get { return false; }
		}

		public bool ClearAllFirst
		{
			get { return m_bClearAllFirst; }
			set { m_bClearAllFirst = value; }
		}

		#endregion

		#region "ICommand implementation"

		protected override void Render(HtmlTextWriter writer)
		{
			if (m_bClearAllFirst)
			{
				// The clear call is written before the add, so the client drops old items before
				// receiving new ones.
				writer.WriteLine("cview.getControl('{0}', 'ipsMonthlyCalendar').clearAll();", m_sControlId);
			}

			writer.WriteLine("cview.getControl('{0}', 'ipsMonthlyCalendar').addItems({1});", 
				m_sControlId, m_oItems.ToJavascript());
		}

		#endregion

	}
}
