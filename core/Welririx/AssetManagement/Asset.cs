using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.GIS;

namespace Welririx.AssetManagement
{
    /// <summary>
    /// A row of ASSETMANAGEMENT.ASSET: an asset of a type. The map finds it through its own kind's row (Detail).
    /// </summary>
    public class Asset : Component, IAsset, IGISComponent
    {
        public int AssetKey
        {
            get { object k = PrimaryKey; return k == null ? 0 : Convert.ToInt32(k); }
            set { PrimaryKey = value; }
        }

        public virtual IAssetType AssetType { get { return GetProperty("AssetType") as IAssetType; } }

        /// <summary>The row of the component that the asset's type names, keyed by the asset's key; null when there is none.</summary>
        public virtual IBaseAsset Detail
        {
            get
            {
                var type = AssetType as AssetTypeDefinition;
                if (type == null || type.IsNullRec || string.IsNullOrEmpty(type.DetailMoniker)) return null;
                var detail = ServerApplication.NewComponent(type.DetailMoniker, UserInfo) as IBaseAsset;
                if (detail == null) return null;
                detail.PrimaryKey = AssetKey;
                return detail.LoadByKey().IsSuccess ? detail : null;
            }
        }

        public double GPSXCoordinate { get { return 0.0; } }
        public double GPSYCoordinate { get { return 0.0; } }
        public double GPSZCoordinate { get { return 0.0; } }
        public virtual string LocateProperty { get { return "Detail"; } }
        public string[] LocatingProperties { get { return null; } }
    }
}
