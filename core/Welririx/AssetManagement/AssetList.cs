/*
 * Works out which asset types an asset control offers the current user. ListConfiguration loads
 * the list's row by ListId. CreateAssetTypeList reads the list's items and merges their type
 * numbers with AdditionalTypeIds. It then loads the type definitions whose number is among them or
 * whose family equals ListId, ordered by number, and keeps those that need no licence or whose
 * licence the user purchased.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.AssetManagement
{
    /// <summary>
    /// The asset types of a list (ASSETMANAGEMENT.ASSETTYPELIST and its items) or of a family (the types'
    /// FAMILY), with the types added by number; read for the current user.
    /// </summary>
    public class AssetList : IAssetList
    {
        private const string Family = "Welririx.AssetManagement";
        private readonly List<int> m_Additional = new List<int>();

        public string ListId { get; set; }
        public List<int> AdditionalTypeIds { get { return m_Additional; } }

        public IComponent ListConfiguration
        {
            get
            {
                IComponent list = ServerApplication.NewComponent(Family + ".AssetTypeList", UserSecurityService.CurrentUser);
                list.PrimaryKey = ListId;
                // An empty ListId skips the load and gives null; otherwise only a NoDataFound
                // result turns the row into null.
                return string.IsNullOrEmpty(ListId) || list.LoadByKey().IsNoDataFound ? null : list;
            }
        }

        public IAssetTypeList CreateAssetTypeList()
        {
            IAccessUser user = UserSecurityService.CurrentUser;
            // Copied so that the AddRange below leaves AdditionalTypeIds unchanged between calls.
            var ids = new List<int>(m_Additional);
            var items = (IComponentCollection)ServerApplication.NewComponent(Family + ".AssetTypeListItemCollection", user);
            // A null ListId is sent as an empty string.
            items.SetProperty("ListId", ListId ?? "").Assert();
            items.Load().Assert();
            ids.AddRange(items.Cast<IComponent>().Select(i => i.GetProperty<int>("AssetType.AssetType")));

            // Distinct only trims the In list; for example, additional {3,5} plus items {5,7}
            // become {3,5,7}.
            var either = new DBOperativeCollection { new IDOperativeByCommonID(Family, "AssetTypeDefinition.AssetType", ComparisonOperator.In, ids.Distinct().ToArray()) };
            // The family condition is added only for a non-empty ListId, so one id can match both
            // a list and a family.
            if (!string.IsNullOrEmpty(ListId)) either.Add(new IDOperativeByCommonID(Family, "AssetTypeDefinition.Family", ComparisonOperator.EqualTo, ListId));
            var types = (IComponentCollection)ServerApplication.NewComponent(Family + ".AssetTypeDefinitionCollection", user);
            types.SetOrderBy("AssetType", OrderByDirection.ASC);
            types.Load(new DBOperativeCollection { new IDOpNestCollection(either, Concatinator.And, Concatinator.Or) }).Assert();
            // A null user keeps only licence-free types, and AccessUser grants no purchased
            // licence, so with it the same holds.
            return new AssetTypeList(types.Cast<AssetTypeDefinition>()
                .Where(t => string.IsNullOrEmpty(t.License) || (user != null && user.HasPurchasedServerLicense(t.License))).ToList());
        }

        private class AssetTypeList : IAssetTypeList
        {
            private readonly List<AssetTypeDefinition> m_Types;
            public AssetTypeList(List<AssetTypeDefinition> types) { m_Types = types; }
            public IEnumerable<IAssetType> PurchasedAssetTypes { get { return m_Types; } }
        }
    }
}
