/*
 * Keys for map drawing parameters: service config, component moniker and key, distance range,
 * image size and the generation flag.
 */
namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for enumMapDrawerGeneratorParams.
    /// </summary>
    public enum enumMapDrawerGeneratorParams
    {
        MapServiceConfig,
        CompMoniker,
        CompKey,
        DistanceFrom,
        DistanceTo,
        ImageWidth,
        ImageHeight,
        GenerationFlag
    }
}
