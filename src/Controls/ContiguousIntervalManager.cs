/*
 * Keeps the whole number line split into contiguous, non-overlapping intervals, each tagged with
 * an object, so that each new insertion overwrites whatever it covers. The list starts as one
 * interval from negative to positive infinity with no object. Insert trims, splits or removes
 * existing pieces so the list stays sorted and gapless. Enumeration hands out the stored interval
 * objects themselves.
 */
using System;
using System.Collections;

namespace Welririx.UI.Web.Controls
{
	public class ContiguousIntervalManager : IEnumerable
	{
		#region ContiguousInterval

		private class ContiguousInterval : IContiguousInterval
		{
			private object m_Thing;
			private double m_Begin;
			private double m_End;
			
			internal ContiguousInterval(double begin, double end, object linkedObject)
			{
				m_Begin = begin;
				m_End = end;
				m_Thing = linkedObject;
			}
			
			public object LinkedObject{ get { return m_Thing; } }

			public double Begin { get { return m_Begin; } set { m_Begin = value; } }

			public double End { get { return m_End; } set { m_End = value; } }

			public override string ToString()
			{
				return string.Format("[{0}-{2}-{1}]", m_Begin, m_End, m_Thing);
			}
		}

		#endregion ContiguousInterval

		/// <summary>
		/// Sorted by Begin. Each entry's End equals the next entry's Begin, and the first and last
		/// pieces keep the infinite ends, so the search loops in Insert always find a piece.
		/// </summary>
		private ArrayList m_List;

		public ContiguousIntervalManager()
		{	
			m_List = new ArrayList();
			// Add a gigantic infinite interval:
			m_List.Add(new ContiguousInterval(Double.NegativeInfinity, Double.PositiveInfinity, null));
		}

		/// <summary>
		/// Example from the initial list: inserting A over 10–20 finds the infinite piece at both
		/// ends and splits it into null up to 10, then A, then null from 20. Inserting B over 15–30
		/// then trims A to end at 15, moves the tail to start at 30 and places B between them.
		/// Pieces lying wholly inside the new range are removed. Empty or reversed ranges, where
		/// Begin is not below End, are ignored.
		/// </summary>
		private void Insert(ContiguousInterval feature)
		{
			if (feature.Begin < feature.End)
			{
				int firstSplitPoint = 0;
				ContiguousInterval startFeature = null;
				for (int i = 0; i < m_List.Count; i++) 
				{
					startFeature = (ContiguousInterval)m_List[i];
					if (startFeature.End >= feature.Begin)
					{
						firstSplitPoint = i;
						break;
					}
				}

				int secondSplitPoint = m_List.Count - 1;
				ContiguousInterval endFeature = null;
				for (int i = m_List.Count - 1; i >= 0; i--)
				{
					endFeature = (ContiguousInterval)m_List[i];
					if (endFeature.Begin <= feature.End)
					{
						secondSplitPoint = i;
						break;
					}
				}

				if (startFeature == endFeature)
				{
					ContiguousInterval last = new ContiguousInterval(feature.End, startFeature.End, startFeature.LinkedObject);
					m_List.Insert(firstSplitPoint + 1, last);
					startFeature.End = feature.Begin;
				}
				else
				{
					startFeature.End = feature.Begin;
					endFeature.Begin = feature.End;
					if ((firstSplitPoint) < (secondSplitPoint - 1))
					{
						m_List.RemoveRange(firstSplitPoint + 1, secondSplitPoint - firstSplitPoint - 1);
					}
				}
				m_List.Insert(firstSplitPoint + 1, feature);
			}
		}

		public void Insert(object linkedObject, double begin, double end)
		{
			Insert(new ContiguousInterval(begin, end, linkedObject));
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		#endregion

		#region Object Overrides

		public override string ToString()
		{
			string str = "";
			foreach (ContiguousInterval ci in m_List)
			{
				str += ci.ToString();
			}
			return str;
		}

		#endregion
	}
}
