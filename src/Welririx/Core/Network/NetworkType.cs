namespace Welririx.Core.Network
{
    /// <summary>
    /// NetworkType default should not be used for the mileage calculation.
    /// </summary>
    public enum NetworkType { NotSet=0, Sewer, IndustrialWaste, Storm, Water }

} // namespace Welririx.Core.Network
