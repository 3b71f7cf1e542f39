using System;
using Welririx.Core.Business;
using Welririx.GIS;

namespace Welririx.Start
{
    /// <summary>
    /// The start's record (START.RECORD). The map places it by itself: through the dataset configured
    /// for its moniker, else by its XCOORD/YCOORD.
    /// </summary>
    public partial class Record : Component, IGISComponent
    {
        public double GPSXCoordinate { get { return Coordinate("XCOORD"); } }
        public double GPSYCoordinate { get { return Coordinate("YCOORD"); } }
        public double GPSZCoordinate { get { return 0.0; } }
        public string LocateProperty { get { return null; } }
        public string[] LocatingProperties { get { return null; } }

        private double Coordinate(string p_sColumn)
        {
            object oValue = Value(p_sColumn);
            return (oValue == null) ? 0.0 : Convert.ToDouble(oValue);
        }
    }
}
