using System;

namespace Welririx.Core.Configuration
{
    /// <summary>A unit of length (the viewers' rulers and the map's coordinates), by its length in meters.</summary>
    public class LinearUnit
    {
        public static readonly LinearUnit Meters = new LinearUnit("Meters", 1.0);
        public static readonly LinearUnit Feet = new LinearUnit("Feet", 0.3048);

        private LinearUnit(string unitName, double meters)
        {
            UnitName = unitName;
            m_Meters = meters;
        }

        private readonly double m_Meters;

        public string UnitName { get; private set; }

        internal double LengthInMeters { get { return m_Meters; } }

        /// <summary>The unit of that name ("meters", "feet"; case ignored), or null.</summary>
        internal static LinearUnit FromName(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "meters": case "meter": return Meters;
                case "feet": case "foot": return Feet;
                default: return null;
            }
        }

        public override string ToString() { return UnitName; }
    }

    public static class UnitOfMeasure
    {
        /// <summary>The length in <paramref name="to"/> units of <paramref name="value"/> <paramref name="from"/> units.</summary>
        public static double Convert(double value, LinearUnit from, LinearUnit to)
        {
            return from == to ? value : value * from.LengthInMeters / to.LengthInMeters;
        }
    }
}
