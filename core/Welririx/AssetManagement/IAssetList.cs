using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.AssetManagement
{
    /// <summary>The asset types an asset control offers: those of a list or family, and more given by number.</summary>
    public interface IAssetList
    {
        string ListId { get; set; }
        List<int> AdditionalTypeIds { get; }
        /// <summary>The list's row, or null when the id names no list.</summary>
        IComponent ListConfiguration { get; }
        IAssetTypeList CreateAssetTypeList();
    }

    public interface IAssetTypeList
    {
        /// <summary>The types that need no licence or whose licence the agency purchased.</summary>
        IEnumerable<IAssetType> PurchasedAssetTypes { get; }
    }
}
