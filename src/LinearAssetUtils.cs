using System;
using System.Security.Principal;
using Welririx.AssetManagement.Roadway;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.UI.Web
{
	/// <summary>
	/// Helpers for roadway positions: how two intervals overlap, and conversion between distance
	/// marker values and feet from the start of the roadway.
	/// </summary>
	public class LinearAssetUtils
	{
		#region Intervals
		/// <summary>
		/// Indicates the 12 different overlap types between intervals A and B.
		/// </summary>
		public enum IntervalOverlapType : int
		{
			/// <summary>
			/// B is completely after A
			/// </summary>
			BAfterA = 0,
			/// <summary>
			/// A is completely after B
			/// </summary>
			AAfterB = BAfterA + 1,
			/// <summary>
			/// A is before B, B is after A, but B starts before A ends
			/// </summary>
			BBeginOverlapsAEnd = 16,
			/// <summary>
			/// B is before A, A is after B, but A starts before B ends
			/// </summary>
			ABeginOverlapsBEnd = BBeginOverlapsAEnd + 1,
			/// <summary>
			/// B is completely within A
			/// </summary>
			BWithinA = 50,
			/// <summary>
			/// A is completely within B
			/// </summary>
			AWithinB = BWithinA + 1,
			/// <summary>
			/// The beginnings are the same (though B is longer) and A is completely within B
			/// </summary>
			BeginsCoincideBLonger = 56,
			/// <summary>
			/// The beginnings are the same (though A is longer) and B is completely within A
			/// </summary>
			BeginsCoincideALonger = BeginsCoincideBLonger + 1,
			/// <summary>
			/// The ends are the same (though A is longer) and B is completely within A
			/// </summary>
			EndsCoincideALonger = 52,
			/// <summary>
			/// The ends are the same (though B is longer) and A is completely within B
			/// </summary>
			EndsCoincideBLonger = EndsCoincideALonger + 1,
			/// <summary>
			/// A and B are identical
			/// </summary>
			TotalCoincide = 60
		}

		/// <summary>
		/// Finds how the intervals overlap
		/// </summary>
		/// <param name="aBegin">Interval A begin</param>
		/// <param name="aEnd">Interval A end</param>
		/// <param name="bBegin">Interval B begin</param>
		/// <param name="bEnd">Interval B end</param>
		/// <param name="overlapBegin">Overlap interval begin</param>
		/// <param name="overlapEnd">Overlap interval end</param>
		/// <returns>Overlap type between A and B</returns>
		public static IntervalOverlapType FindIntervalOverlap(double aBegin, double aEnd, double bBegin, double bEnd, 
															out double overlapBegin, out double overlapEnd)
		{
			if (aBegin > aEnd)
			{
				throw new ArgumentException("aBegin must not be larger than aEnd", "aBegin");
			}
			if (bBegin > bEnd)
			{
				throw new ArgumentException("bBegin must not be larger than bEnd", "bBegin");
			}

			IntervalOverlapType type;
			// The pair is ordered so that A starts first, or on a tied start ends no later. All
			// cases below depend on that order.
			bool originalOrder = (aBegin < bBegin)
									|| ((aBegin == bBegin) && (aEnd <= bEnd));
			if (!originalOrder)
			{
				double temp;
				// Switch up the intervals if B comes first
				temp = aBegin;
				aBegin = bBegin;
				bBegin = temp;

				temp = aEnd;
				aEnd = bEnd;
				bEnd = temp;
			}

			// From here on, we may act as if A comes before B or
			// they both start at the same time and A ends before B

			if (aBegin == bBegin)
			{
				// Same beginnings for starters
				if (aEnd == bEnd)
				{
					// Then they're the same, total intervals
					overlapBegin = aBegin;
					overlapEnd = aEnd;
					type = IntervalOverlapType.TotalCoincide;
				}
				else
				{
					// No check for aEnd < bEnd since sort guarantees it
					overlapBegin = aBegin;
					overlapEnd = aEnd;
					type = IntervalOverlapType.BeginsCoincideBLonger;
				}
			}
			else if (aEnd == bEnd)
			{
				// No check for sort guarantees aBegin < bBegin
				overlapBegin = bBegin;
				overlapEnd = bEnd;
				type = IntervalOverlapType.EndsCoincideALonger;
			}
			else if (bBegin < aEnd)
			{
				// Here, we know that aBegin < bBegin and aEnd != bEnd
				// so all there is to check are within and overlap
				if (bEnd < aEnd)
				{
					overlapBegin = bBegin;
					overlapEnd = bEnd;
					type = IntervalOverlapType.BWithinA;
				}
				else
				{
					overlapBegin = bBegin;
					overlapEnd = aEnd;
					type = IntervalOverlapType.BBeginOverlapsAEnd;
				}
			}
			else
			{
				// Disjoint intervals, touching ends included, report an empty overlap with begin
				// set to +infinity and end to -infinity.
				overlapBegin = Double.PositiveInfinity;
				overlapEnd = Double.NegativeInfinity;
				type = IntervalOverlapType.BAfterA;
			}

			// Each swapped-role value is its base value plus one, so a swap is undone with a
			// single increment.
			if (!originalOrder) type++;			

			return type;
		}
		#endregion

		#region Distance Marker
		/// <summary>
		/// Converts whatever position along the given roadway to a linear distance marker value within a valid
		/// distance marker.
		/// </summary>
		/// <param name="roadwayKey">Roadway</param>
		/// <param name="distMarkerKey">Key to the Distance Marker</param>
		/// <param name="distMarkerValue">Value within the Distance Marker to be converted into feet from roadway beginning</param>
		/// <param name="feet">(out) Feet from roadway beginning corresponding to the distance marker value</param>
		/// <param name="userInfo">Access user</param>
		/// <returns>Success or failure result</returns>
		public static Result GetFeetFromDistanceMarker(int roadwayKey, int distMarkerKey, double distMarkerValue, IAccessUser userInfo, out double feet)
		{
			feet = 0;

			IAttachedDistanceMarkerCollection colAttachedDM = (IAttachedDistanceMarkerCollection)
				ServerApplication.NewComponent("Welririx.AssetManagement.Roadway.AttachedDistanceMarkerCollection", userInfo);
			colAttachedDM.DistanceMarker = distMarkerKey;
			colAttachedDM.Roadway = roadwayKey;
			Result rslt = colAttachedDM.Load();
			if (rslt.IsSuccess)
			{
				IAttachedDistanceMarker attDM = null;
				// Ranges include both ends, so the first loaded range that contains the value wins
				// when ranges share an endpoint.
				for (int i = 0; i < colAttachedDM.Count && attDM == null; i++)
				{
					IAttachedDistanceMarker currentAttDM = (IAttachedDistanceMarker)(colAttachedDM[i]);
					if (currentAttDM.DistanceMarkerFrom <= distMarkerValue &&
						currentAttDM.DistanceMarkerTo >= distMarkerValue)
						attDM = currentAttDM;
				}

				// A value outside every range gives a warning with feet set to 0.
				if (attDM == null)
				{
					//Value not found within the distance marker ranges...
					rslt = new Result(0, ResultSeverity.Warning, "Distance Marker value not found in any existing range.");
				}
				else
				{
					// Linear interpolation inside the range. A marker span of 0 to 1 over feet 0
					// to 5280, with value 0.5, gives 2640 feet. A zero-width marker range yields a
					// non-finite ratio.
					double ratio = (attDM.FeetToEntity - attDM.FeetFromEntity) / (attDM.DistanceMarkerTo - attDM.DistanceMarkerFrom);
					double diffMarker = (distMarkerValue - attDM.DistanceMarkerFrom);
					feet = attDM.FeetFromEntity + (diffMarker * ratio);
				}
			}
			else
				rslt = Result.NoDataFound; //Cancel any messages if we're not implementing the control at all...

			return rslt;
		}

		/// <summary>
		/// Finds a valid DistanceMarker to lead to the given feet from roadway beginning.
		/// </summary>
		/// <remarks>
		/// If the supplied DistanceMarker key is valid and covers the feet location, the function
		/// just looks up the matching roadway piece and returns it.
		/// </remarks>
		/// <param name="roadwayKey">Roadway</param>
		/// <param name="supposedDMKey">Suggestion for the Distance Marker</param>
		/// <param name="feet">Feet from roadway beginning</param>
		/// <param name="distMarkerKey">Key of the Distance Marker that explains the location</param>
		/// <param name="dmPoint">Value of the Distance Marker that corresponds to the feet location</param>
		/// <param name="userInfo">Access user</param>
		/// <returns>Result.Success if succeeded</returns>
		public static Result GetDistanceMarkerPointFromFeet(int roadwayKey, int supposedDMKey, double feet, IAccessUser userInfo,
			out int distMarkerKey, out double dmPoint)
		{
			distMarkerKey = 0;
			dmPoint = 0;

			// Only the type of the suggested marker is used; the matching range can belong to any
			// marker of that type on the roadway.
			IDistanceMarker distMarker = (IDistanceMarker)ServerApplication.NewComponent("Welririx.AssetManagement.Roadway.DistanceMarker", userInfo);
			distMarker.DistanceMarkerKey = supposedDMKey;
			Result result = distMarker.LoadByKey();

			if (result.IsSuccess)
			{
				int distMarkType = distMarker.DistMarkTypeKey.DistMarkTypeKey;
				IAttachedDistanceMarkerCollection colAttachedDM = (IAttachedDistanceMarkerCollection)
					ServerApplication.NewComponent("Welririx.AssetManagement.Roadway.AttachedDistanceMarkerCollection", userInfo);
				colAttachedDM.DistanceMarkerType = distMarkType;
				colAttachedDM.Roadway = roadwayKey;
				result += colAttachedDM.Load();

				if (result.IsSuccess)
				{
					IAttachedDistanceMarker attDM = null;
					for (int i = 0; i < colAttachedDM.Count && attDM == null; i++)
					{
						IAttachedDistanceMarker currentAttDM = (IAttachedDistanceMarker)(colAttachedDM[i]);
						if (currentAttDM.FeetFromEntity <= feet &&
							currentAttDM.FeetToEntity >= feet)
							attDM = currentAttDM;
					}

					if (attDM == null)
					{
						//Value not found within the distance marker ranges...
						result = new Result(0, ResultSeverity.Warning,
							"There is no Distance Marker which covers this location on the roadway.");
					}
					else
					{
						// The key returned is that of the marker whose range covers the feet
						// value, which may differ from supposedDMKey.
						distMarkerKey = attDM.DistanceMarker.DistanceMarkerKey;
						// This is the inverse of GetFeetFromDistanceMarker: with the same range,
						// 2640 feet gives 0.5.
						double ratio = (attDM.DistanceMarkerTo - attDM.DistanceMarkerFrom) / (attDM.FeetToEntity - attDM.FeetFromEntity);
						double diffMarker = (feet - attDM.FeetFromEntity);
						dmPoint = attDM.DistanceMarkerFrom + (diffMarker * ratio);
					}
				}
				else
				{
					// Only a failed collection load is turned into NoDataFound. A failed load of
					// the suggested marker returns its own result unchanged.
					result = Result.NoDataFound; //Cancel any messages if we're not implementing the control at all...
				}
			}
			return result;
		}
		#endregion
	}
}
