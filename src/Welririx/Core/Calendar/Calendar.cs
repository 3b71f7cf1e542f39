/*
 * Models calendar entries at two levels. Summary items carry a day and a display text. An internal
 * collection groups them by day inside a half-open date range, records holiday days and writes
 * everything out as a JavaScript object literal. SetDateRange must run before any item is added,
 * because the range filters each Add and cannot change once a day holds items. Detail items carry
 * a start and an end, keys, employee and type data and a list of map components, and they sort by
 * start time with later starts first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;


namespace Welririx.Core.Calendar {
    public class SummaryCalendarItem {
        private readonly string m_sDisplayText;
        private readonly DateTime m_dtDate;

        public SummaryCalendarItem ( DateTime dtDate, string sDisplayText ) {
            m_sDisplayText = sDisplayText;
            // Only the day is kept, so items for the same day share one key in the collection.
            m_dtDate = dtDate.Date;
        }

        public string DisplayText {
            get { return m_sDisplayText; }
        }

        public DateTime Date {
            get { return m_dtDate; }
        }
    }

    /// <summary>
    /// Holds summary items grouped per day and the holiday days, both within the range set by
    /// SetDateRange.
    /// </summary>
    internal class SummaryCalendarItemCollection : ICalendarItemCollection, ISummaryCalendarItemCollection {
        /// <summary>
        /// Maps each day's packed integer from DateToInt to an ArrayList of that day's items.
        /// </summary>
        private readonly IDictionary m_oInner;
        private DateTime m_dtBeginRange, m_dtEndRange;
        /// <summary>
        /// Used as a set of holiday day integers; only the keys are read, so adding the same
        /// holiday twice leaves one entry.
        /// </summary>
        private IDictionary m_oHolidayList;

        public SummaryCalendarItemCollection () {
            m_oInner = new Hashtable ();
            m_oHolidayList = new HybridDictionary ();
        }

        /// <summary>
        /// The bounds are stored in order whichever way they arrive, so swapped arguments give the
        /// same range. Once any day holds items, a further call throws InvalidOperationException,
        /// since items already filtered against the old range would not be checked again.
        /// </summary>
        internal void SetDateRange ( DateTime dtBeginRange, DateTime dtEndRange ) {
            if ( m_oInner.Count == 0 ) {
                m_dtBeginRange = dtBeginRange <= dtEndRange ? dtBeginRange : dtEndRange;
                m_dtEndRange = dtEndRange > dtBeginRange ? dtEndRange : dtBeginRange;
            } else {
                throw new InvalidOperationException ( "Cannot change date range once items are added" );
            }
        }

        #region ISummaryCalendarItemCollection Members
        void ISummaryCalendarItemCollection.Add ( SummaryCalendarItem oItem ) {
            Add ( oItem );
        }
        #endregion

        private void Add ( SummaryCalendarItem oItem ) {
            // The range includes its begin and excludes its end, and items outside it are dropped
            // without error. Before SetDateRange both bounds are DateTime.MinValue, so every item
            // is dropped.
            if ( oItem.Date >= m_dtBeginRange && oItem.Date < m_dtEndRange ) {
                int iDate = DateToInt ( oItem.Date );
                IList oItemList = m_oInner [ iDate ] as IList;
                if ( oItemList == null ) {
                    // Each day's list is created on first use, and every item for that day is kept
                    // in the order it arrived, duplicates included.
                    m_oInner [ iDate ] = oItemList = new ArrayList ();
                }

                oItemList.Add ( oItem );
            }
        }

        #region ICalendarItemCollection Members
        /// <summary>
        /// The holiday day is recorded even when Add drops the item as out of range.
        /// </summary>
        void ICalendarItemCollection.AddHoliday ( SummaryCalendarItem oItem ) {
            Add ( oItem );
            m_oHolidayList [ DateToInt ( oItem.Date.Date ) ] = "";
        }
        #endregion

        internal string ToJavascript () {
            StringBuilder oJsItList = new StringBuilder ();
            oJsItList.Append ( "{" );

            // The end is written as the last day inside the range, one day before the exclusive
            // EndRange. The result has the shape
            // {start:N,end:N,dates:[{date:N,items:[{disp:...}]}],holidays:[N]}.
            oJsItList.AppendFormat ( "start:{0},end:{1},", DateToInt ( m_dtBeginRange ), DateToInt ( m_dtEndRange.AddDays ( -1 ) ) );
            oJsItList.Append ( "dates:[" );

            bool bFirstDate = true;
            // Hashtable enumeration yields the days in no set order, not sorted by date.
            foreach ( DictionaryEntry oItemListEntry in m_oInner ) {
                if ( !bFirstDate ) oJsItList.Append ( "," );
                bFirstDate = false;

                int iDate = (int) oItemListEntry.Key;
                IList oItemList = (IList) oItemListEntry.Value;

                oJsItList.Append ( "{" );
                oJsItList.AppendFormat ( "date:{0},", iDate.ToString () );
                oJsItList.Append ( "items:[" );
                bool bFirstItem = true;

                foreach ( SummaryCalendarItem oItem in oItemList ) {
                    if ( !bFirstItem ) oJsItList.Append ( "," );
                    bFirstItem = false;
                    oJsItList.AppendFormat ( "{{disp:{0}}}", JSUtils.Quote ( oItem.DisplayText ) );
                }

                oJsItList.Append ( "]" );
                oJsItList.Append ( "}" );
            }

            oJsItList.Append ( "]" );

            // add holidays
            oJsItList.Append ( ",holidays:[" );
            bool bFirstHoliday = true;
            // Holiday keys are the same packed day integers used for dates and are written as bare
            // numbers.
            foreach ( DictionaryEntry oHoliday in m_oHolidayList ) {
                if ( !bFirstHoliday ) oJsItList.Append ( "," );
                bFirstHoliday = false;
                oJsItList.Append ( oHoliday.Key.ToString () );
            }

            oJsItList.Append ( "]" );
            oJsItList.Append ( "}" );

            return oJsItList.ToString ();
        }

        /// <summary>
        /// Packs a day into one integer that sorts like the date: year times 10000 plus month times
        /// 100 plus day, so month 3 and day 7 add 307 to the scaled year.
        /// </summary>
        private static int DateToInt ( DateTime dtDate ) {
            return 10000 * dtDate.Year + 100 * dtDate.Month + dtDate.Day;
        }

        public DateTime BeginRange {
            get {
                return m_dtBeginRange;
            }
        }

        public DateTime EndRange {
            get {
                return m_dtEndRange;
            }
        }
    }


    /// <summary>
    /// A timed calendar entry whose End is never earlier than Start; every constructor and the End
    /// setter clamp it.
    /// </summary>
    public class DetailCalendarItem : IComparable {
        #region Member variables

        private string m_sDisplayText;

        private readonly DateTime m_dtBeginTime;
        private DateTime m_dtEndTime;

        private string m_sAppletMoniker;
        private readonly string m_sKey;
        private string m_sVisibleKey;
        private string m_sEmployeeId, m_sEmployeeName;
        private string m_sItemType;
        /// <summary>
        /// Priority starts as an empty string rather than null.
        /// </summary>
        private string m_sPriority = "";

        // List of components to associate map lines for
        private List<Core.Business.IComponent> m_MapComponents = new List<Core.Business.IComponent> ();
        #endregion

        #region Constructors
        /// <summary>
        /// Starts as a zero-length entry with End equal to Start and rescheduling turned off.
        /// </summary>
        public DetailCalendarItem ( string sKey,
                                     DateTime dtStart,
                                     string sDisplayText ) {
            m_sDisplayText = sDisplayText;
            m_dtBeginTime = dtStart;
            m_dtEndTime = dtStart;
            m_sKey = sKey;
            CanReschedule = false;
        }

        public DetailCalendarItem ( string sKey,
                                     DateTime dtStart,
                                     DateTime dtEnd,
                                     string sItemType,
                                     string sEmployeeId,
                                     string sDisplayText )
            : this ( sKey, dtStart, sDisplayText ) {
            // An end before the start is clamped to the start, which gives a zero-length entry.
            m_dtEndTime = dtEnd > m_dtBeginTime ? dtEnd : m_dtBeginTime;
            m_sItemType = sItemType;
            m_sEmployeeId = sEmployeeId;
        }

        public DetailCalendarItem ( string sKey,
                                     string sVisibleKey,
                                     DateTime dtStart,
                                     DateTime dtEnd,
                                     string sItemType,
                                     string sEmployeeId,
                                     string sDisplayText )
            : this ( sKey, dtStart, sDisplayText ) {
            m_dtEndTime = dtEnd > m_dtBeginTime ? dtEnd : m_dtBeginTime;
            m_sItemType = sItemType;
            m_sVisibleKey = sVisibleKey;
            m_sEmployeeId = sEmployeeId;
        }

        public DetailCalendarItem ( string sKey,
                                     DateTime dtStart,
                                     DateTime dtEnd,
                                     string sItemType,
                                     string sEmployeeId,
                                     string sDisplayText,
                                     Core.Business.IComponent mapComp )
            : this ( sKey, dtStart, dtEnd, sItemType, sEmployeeId, sDisplayText ) {
            // mapComp is added exactly as passed, so a null argument puts a null entry in the
            // list.
            MapComponents.Add ( mapComp );
        }
        #endregion

        #region Public properties
        // Should the item be allowed to be moved on the calendar via drag and drop
        public bool CanReschedule {
            get;
            set;
        }

        public string DisplayText {
            get { return m_sDisplayText; }
            set { m_sDisplayText = value; }
        }

        public DateTime Start {
            get { return m_dtBeginTime; }
        }

        public DateTime End {
            get { return m_dtEndTime; }
            set {
                m_dtEndTime = value;
                if ( m_dtBeginTime > m_dtEndTime ) m_dtEndTime = m_dtBeginTime;
            }
        }

        public string EmployeeId {
            get { return m_sEmployeeId; }
            set { m_sEmployeeId = value; }
        }

        public string EmployeeName {
            get { return m_sEmployeeName; }
            set { m_sEmployeeName = value; }
        }

        public string AppletMoniker {
            get { return m_sAppletMoniker; }
            set { m_sAppletMoniker = value; }
        }

        public string Key {
            get { return m_sKey; }
        }

        public string VisibleKey {
            get {
                // Falls back to Key when no visible key was set or it is empty.
                if ( m_sVisibleKey == null || m_sVisibleKey == string.Empty ) return m_sKey;
                return m_sVisibleKey;
            }
            set { m_sVisibleKey = value; }
        }

        public string Priority {
            get { return m_sPriority; }
            set { m_sPriority = value; }
        }

        public string ItemType {
            get { return m_sItemType; }
            set { m_sItemType = value; }
        }

        public List<Core.Business.IComponent> MapComponents {
            get { return m_MapComponents; }
        }
        #endregion




        #region IComparable Members
        /// <summary>
        /// Compares the other item's start with this item's start, so an ascending sort puts later
        /// starts first. A null sorts before any item because this returns 1, and any other type
        /// throws ArgumentException.
        /// </summary>
        int IComparable.CompareTo ( object obj ) {
            if ( obj == null ) return 1;
            if ( obj is DetailCalendarItem ) {
                DetailCalendarItem rhs = (DetailCalendarItem) obj;
                return rhs.m_dtBeginTime.CompareTo ( m_dtBeginTime );
            }

            throw new ArgumentException ( "Cannot compare objects of different types." );
        }
        #endregion
    }
}
