using System;
using Welririx.Core.Business;

namespace Welririx.AssetManagement
{
    /// <summary>
    /// A row of ASSETMANAGEMENT.ASSETTYPE. Its values are read when first asked for once the type number is set.
    /// </summary>
    public class AssetTypeDefinition : Component, IAssetType
    {
        public int AssetType
        {
            get { object k = PrimaryKey; return k == null ? 0 : Convert.ToInt32(k); }
            set { Clear(); PrimaryKey = value; }
        }

        public string FullDisplayName { get { return Column("FULLDISPLAYNAME") as string; } }
        public string AppletMoniker { get { return Column("APPLETMONIKER") as string; } }
        public string License { get { return Column("LICENSE") as string; } }
        /// <summary>The moniker of the component that holds the assets' own rows.</summary>
        public string DetailMoniker { get { return Column("DETAILMONIKER") as string; } }

        public bool IsSystemType()
        {
            return true.Equals(Column("SYSTEMTYPE"));
        }

        private object Column(string name)
        {
            if (!IsLoaded && AutoLoad && !IsEmptyValue(PrimaryKey)) LoadByKey();
            return Value(name);
        }
    }
}
