using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.AssetManagement
{
    /// <summary>A row of ASSETMANAGEMENT.ASSET: an asset of a type.</summary>
    public class Asset : Component, IAsset
    {
        public int AssetKey
        {
            get { object k = PrimaryKey; return k == null ? 0 : Convert.ToInt32(k); }
            set { PrimaryKey = value; }
        }

        public IBaseAsset Detail
        {
            get
            {
                var type = GetProperty("AssetType") as AssetTypeDefinition;
                if (type == null || type.IsNullRec || string.IsNullOrEmpty(type.DetailMoniker)) return null;
                var detail = ServerApplication.NewComponent(type.DetailMoniker, UserInfo) as IBaseAsset;
                if (detail == null) return null;
                detail.PrimaryKey = AssetKey;
                return detail.LoadByKey().IsSuccess ? detail : null;
            }
        }
    }

    /// <summary>A row of an asset's own kind, keyed by the asset's key; its type is the asset's.</summary>
    public class BaseAsset : Component, IBaseAsset
    {
        public IAssetType AssetType
        {
            get
            {
                IComponent asset = ServerApplication.NewComponent(typeof(Asset).FullName, UserInfo);
                asset.PrimaryKey = PrimaryKey;
                asset.LoadByKey();
                return asset.GetProperty("AssetType") as IAssetType;
            }
        }
    }
}
