namespace Welririx.GIS
{
    /// <summary>
    /// The map application as other modules see it.
    /// </summary>
    public interface IGISMapApplication
    {
    }
}
