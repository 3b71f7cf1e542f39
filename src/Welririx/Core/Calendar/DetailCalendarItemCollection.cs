using System;
using System.Collections;
using System.Collections.Generic;

namespace Welririx.Core.Calendar
{
    /// <summary>
    /// The detail items of a date range (begin included, end excluded), in the order added. An item is kept when
    /// any part of it falls in the range. Whether items may be dragged applies to those added later as well.
    /// </summary>
    public class DetailCalendarItemCollection : IDetailCalendarItemCollection
    {
        private readonly List<DetailCalendarItem> m_oItems = new List<DetailCalendarItem>();
        private readonly Dictionary<string, bool> m_oCanReschedule = new Dictionary<string, bool>();
        private bool? m_bCanReschedule;

        public DetailCalendarItemCollection(DateTime dtBeginRange, DateTime dtEndRange)
        {
            BeginRange = dtBeginRange <= dtEndRange ? dtBeginRange : dtEndRange;
            EndRange = dtEndRange > dtBeginRange ? dtEndRange : dtBeginRange;
        }

        public DateTime BeginRange { get; private set; }
        public DateTime EndRange { get; private set; }

        public int Count
        {
            get { return m_oItems.Count; }
        }

        public void Add(DetailCalendarItem oItem)
        {
            if (oItem.Start >= EndRange || (oItem.End <= BeginRange && oItem.Start < BeginRange)) return;
            bool bCan;
            if (oItem.ItemType != null && m_oCanReschedule.TryGetValue(oItem.ItemType, out bCan)) oItem.CanReschedule = bCan;
            else if (m_bCanReschedule.HasValue) oItem.CanReschedule = m_bCanReschedule.Value;
            m_oItems.Add(oItem);
        }

        public void SetCanReschedule(bool value)
        {
            m_bCanReschedule = value;
            m_oCanReschedule.Clear();
            foreach (DetailCalendarItem oItem in m_oItems) oItem.CanReschedule = value;
        }

        public void SetCanReschedule(bool value, string type)
        {
            m_oCanReschedule[type] = value;
            foreach (DetailCalendarItem oItem in m_oItems)
                if (oItem.ItemType == type) oItem.CanReschedule = value;
        }

        public IEnumerator GetEnumerator()
        {
            return m_oItems.GetEnumerator();
        }
    }
}
