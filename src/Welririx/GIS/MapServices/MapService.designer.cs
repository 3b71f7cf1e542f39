namespace Welririx.GIS.MapServices {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void BatchGenerateTilesCompletedEventHandler(object sender, BatchGenerateTilesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GenerateImageCompletedEventHandler(object sender, GenerateImageCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GenerateLegendImageCompletedEventHandler(object sender, GenerateLegendImageCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GenerateOverviewImageCompletedEventHandler(object sender, GenerateOverviewImageCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetConfigHelpCompletedEventHandler(object sender, GetConfigHelpCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetFeaturesCompletedEventHandler(object sender, GetFeaturesCompletedEventArgs e);
}
