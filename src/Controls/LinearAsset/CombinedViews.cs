namespace Welririx.UI.Web.Controls.LinearAsset
{
    /// <summary>
    /// Which of the viewer's main rows the browser reports collapsed (the rows' order: GIS, then schematic).
    /// </summary>
    public enum CombinedViews
    {
        GISCollapsed,
        SchematicCollapsed
    }
}
