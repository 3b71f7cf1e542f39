using Welririx.Core.Business;

namespace Welririx.AssetManagement
{
    /// <summary>A type of asset: the applet that shows its assets and its display name.</summary>
    public interface IAssetType : IComponent
    {
        /// <summary>The type's number (its key).</summary>
        int AssetType { get; set; }
        string FullDisplayName { get; }
        string AppletMoniker { get; }
        /// <summary>Whether the product defines the type (false for a type the agency configured).</summary>
        bool IsSystemType();
    }

    /// <summary>A component of an asset's own kind (a roadway, ...): a row keyed by the asset's key.</summary>
    public interface IBaseAsset : IComponent
    {
        IAssetType AssetType { get; }
    }

    /// <summary>An asset: its type and the row of its own kind.</summary>
    public interface IAsset : IComponent
    {
        int AssetKey { get; set; }
        /// <summary>The row of the asset's own kind (the component its type names), or null.</summary>
        IBaseAsset Detail { get; }
    }

    /// <summary>An asset of a type that the agency defined.</summary>
    public interface IAgencyDefinedAsset : IBaseAsset
    {
        /// <summary>The asset that the agency-defined one extends.</summary>
        IComponent GetDefaultAsset();
    }
}
