using Welririx.Core.Business;

namespace Welririx.AssetManagement
{
    /// <summary>A kind of asset: its code, the applet that shows it and whether the product defines it.</summary>
    public interface IAssetType : IComponent
    {
        int AssetType { get; set; }
        string AppletMoniker { get; }
        string FullDisplayName { get; }
        bool IsSystemType();
    }

    public interface IBaseAsset : IComponent
    {
        IAssetType AssetType { get; }
    }

    /// <summary>An asset record; Detail is the record of its own kind (a roadway, a sign, ...).</summary>
    public interface IAsset : IBaseAsset
    {
        int AssetKey { get; set; }
        IBaseAsset Detail { get; }
    }

    /// <summary>An asset of a kind an agency defined; it stands on a product asset of a default kind.</summary>
    public interface IAgencyDefinedAsset : IBaseAsset
    {
        IComponent GetDefaultAsset();
    }
}
