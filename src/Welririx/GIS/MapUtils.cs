using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.GISLib;

namespace Welririx.GIS
{
    public static class MapUtils
    {
        /// <summary>
        /// False for null, blank text and empty collections.
        /// </summary>
        public static bool HasValue(object p_oValue)
        {
            if (p_oValue is string)
            {
                return ((string)p_oValue).Trim().Length > 0;
            }
            if (p_oValue is ICollection)
            {
                return ((ICollection)p_oValue).Count > 0;
            }
            return p_oValue != null;
        }

        /// <summary>
        /// A record key: a number above 0, or other non-blank text.
        /// </summary>
        public static bool ValidKey(object p_oKey)
        {
            double dKey;
            if (!HasValue(p_oKey))
            {
                return false;
            }
            return !double.TryParse(Convert.ToString(p_oKey, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dKey) || dKey > 0;
        }

        /// <summary>
        /// Equal ignoring case, where a "*" on either side stands for any text.
        /// </summary>
        public static bool KeyValueMatch(string p_sKey, string p_sValue)
        {
            if (p_sKey == null || p_sValue == null)
            {
                return false;
            }
            return string.Equals(p_sKey, p_sValue, StringComparison.OrdinalIgnoreCase) ||
                   WildcardMatch(p_sKey, p_sValue) || WildcardMatch(p_sValue, p_sKey);
        }

        private static bool WildcardMatch(string p_sPattern, string p_sValue)
        {
            return p_sPattern.Contains("*") &&
                   Regex.IsMatch(p_sValue, "^" + Regex.Escape(p_sPattern).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Whether a list separated by ';' or ',' holds the value ("*" holds every value).
        /// </summary>
        public static bool ListContains(string p_sList, string p_sValue)
        {
            return p_sList != null && p_sList.Split(';', ',').Any(s => KeyValueMatch(s.Trim(), p_sValue));
        }

        /// <summary>
        /// Distance along the line from its first point to each point: 0 for the first.
        /// </summary>
        public static IEnumerable<double> Distances(List<MapPoint> p_oPoints)
        {
            double dDistance = 0.0;
            for (int i = 0; i < p_oPoints.Count; i++)
            {
                if (i > 0)
                {
                    double dX = p_oPoints[i].X - p_oPoints[i - 1].X;
                    double dY = p_oPoints[i].Y - p_oPoints[i - 1].Y;
                    dDistance += Math.Sqrt(dX * dX + dY * dY);
                }
                yield return dDistance;
            }
        }

        /// <summary>
        /// The last index of the ascending values whose value is not above p_dValue (0 when all are).
        /// </summary>
        public static int SeekInsertAfterIndex(double[] p_rgValues, double p_dValue)
        {
            int iIndex = 0;
            while (iIndex + 1 < p_rgValues.Length && p_rgValues[iIndex + 1] <= p_dValue)
            {
                iIndex++;
            }
            return iIndex;
        }

        public static MapPoint Interpolate(MapPoint p_oFrom, MapPoint p_oTo, double p_dRatio)
        {
            return new MapPoint(p_oFrom.X + (p_oTo.X - p_oFrom.X) * p_dRatio,
                                p_oFrom.Y + (p_oTo.Y - p_oFrom.Y) * p_dRatio,
                                p_oFrom.Z + (p_oTo.Z - p_oFrom.Z) * p_dRatio);
        }

        /// <summary>
        /// The properties a component of this kind is located through; by default itself.
        /// </summary>
        public static string[] GetSelfLocatingProperties(IComponent p_oComp)
        {
            IGISComponent oGISComp = p_oComp as IGISComponent;
            return (oGISComp != null && oGISComp.LocatingProperties != null) ?
                   oGISComp.LocatingProperties :
                   new string[] { "__this__" };
        }

        public static void ThrowException(string p_sMessage, Exception p_oException)
        {
            throw new ApplicationException(p_sMessage, p_oException);
        }
    }

    public static class MapApplicationUtils
    {
        public enum MapRequestType
        {
            GetFeatures
        }

        public static void SetException(ref Result p_oResult, Exception p_oException, string p_sMethod)
        {
            p_oResult += new Result(typeof(MapApplication), 0, ResultSeverity.Error,
                                    "Exception in " + p_sMethod + ": " + p_oException.Message, p_oException);
        }

        /// <summary>
        /// Logs a request sent to the map service, at Debug level.
        /// </summary>
        public static void LogMapRequest(MapRequestType p_eType, string p_sRequest, string p_sDetail)
        {
            Log(p_eType + " request: " + p_sRequest + (p_sDetail == null ? "" : " " + p_sDetail));
        }

        public static void LogMapResponse(MapRequestType p_eType, string p_sResponse)
        {
            Log(p_eType + " response: " + p_sResponse);
        }

        private static void Log(string p_sMessage)
        {
            if (ServerApplication.IsLogging(ResultSeverity.Debug))
            {
                ServerApplication.LogEntry("MapApplication", ResultSeverity.Debug, 0, p_sMessage);
            }
        }
    }
}
