using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.AssetManagement.Roadway
{
    /// <summary>
    /// A row of ASSETMANAGEMENT.ROADWAY, keyed by its asset's key; its type is its asset's. It is the record of its
    /// own kind (no Detail) and the map finds it by itself.
    /// </summary>
    public class Roadway : Asset, IRoadway
    {
        public override IAssetType AssetType
        {
            get
            {
                IComponent asset = ServerApplication.NewComponent(typeof(Asset).FullName, UserInfo);
                asset.PrimaryKey = PrimaryKey;
                return asset.LoadByKey().IsSuccess ? asset.GetProperty("AssetType") as IAssetType : null;
            }
        }

        public override IBaseAsset Detail { get { return null; } }
        public override string LocateProperty { get { return null; } }

        public double RoadwayLengthInFeet { get { return Convert.ToDouble(Value("ROADWAYLENGTHINFEET") ?? 0.0); } }
    }

    /// <summary>A row of ASSETMANAGEMENT.RWATTRIBUTE; its value is a text, a date or a number.</summary>
    public class RWAttribute : Component, IRWAttribute
    {
        public int RoadwayAttributeKey { get { return Convert.ToInt32(PrimaryKey ?? 0); } }
        public string SchematicIcon { get { return Value("SCHEMATICICON") as string ?? ""; } }
        public double FeetFromEntity { get { return Convert.ToDouble(Value("FEETFROMENTITY") ?? 0.0); } }
        public double FeetToEntity { get { return Convert.ToDouble(Value("FEETTOENTITY") ?? 0.0); } }
        public string CharacterFieldValue { get { return Value("CHARACTERFIELDVALUE") as string ?? ""; } }
        public DateTime DateFieldValue { get { return (DateTime?)Value("DATEFIELDVALUE") ?? NullDefault.DateTimeDefault; } }
        public double FloatFieldValue { get { return Convert.ToDouble(Value("FLOATFIELDVALUE") ?? 0.0); } }
    }

    public class RWAttributeCollection : ComponentCollection, IRWAttributeCollection
    {
    }

    /// <summary>A row of ASSETMANAGEMENT.DISTANCEMARKER.</summary>
    public class DistanceMarker : Component, IDistanceMarker
    {
        public int DistanceMarkerKey
        {
            get { return Convert.ToInt32(PrimaryKey ?? 0); }
            set { PrimaryKey = value; }
        }

        public IDistMarkType DistMarkTypeKey { get { return (IDistMarkType)GetProperty("DistMarkTypeKey"); } }
    }

    /// <summary>A row of ASSETMANAGEMENT.DISTMARKTYPE.</summary>
    public class DistMarkType : Component, IDistMarkType
    {
        public int DistMarkTypeKey { get { return Convert.ToInt32(PrimaryKey ?? 0); } }
    }

    /// <summary>A row of ASSETMANAGEMENT.ATTACHEDDISTANCEMARKER.</summary>
    public class AttachedDistanceMarker : Component, IAttachedDistanceMarker
    {
        public double DistanceMarkerFrom { get { return Convert.ToDouble(Value("DISTANCEMARKERFROM") ?? 0.0); } }
        public double DistanceMarkerTo { get { return Convert.ToDouble(Value("DISTANCEMARKERTO") ?? 0.0); } }
        public double FeetFromEntity { get { return Convert.ToDouble(Value("FEETFROMENTITY") ?? 0.0); } }
        public double FeetToEntity { get { return Convert.ToDouble(Value("FEETTOENTITY") ?? 0.0); } }
        public IDistanceMarker DistanceMarker { get { return (IDistanceMarker)GetProperty("DistanceMarker"); } }
    }

    /// <summary>The ranges on a roadway in order of their feet from the roadway's start.</summary>
    public class AttachedDistanceMarkerCollection : ComponentCollection, IAttachedDistanceMarkerCollection
    {
        private int m_Type;

        public AttachedDistanceMarkerCollection()
        {
            SetOrderBy("FeetFromEntity", OrderByDirection.ASC);
        }

        public int Roadway { set { SetProperty("Roadway", value).Assert(); } }
        public int DistanceMarker { set { SetProperty("DistanceMarker", value).Assert(); } }
        /// <summary>Narrows the ranges to markers of this type (0 for any).</summary>
        public int DistanceMarkerType { set { m_Type = value; } }

        public override Result Load()
        {
            if (m_Type == 0) return base.Load();
            return Load(new DBOperativeCollection { new IDOperativeByCommonID("Welririx.AssetManagement.Roadway",
                "AttachedDistanceMarker.DistanceMarker.DistMarkTypeKey", ComparisonOperator.EqualTo, m_Type) });
        }
    }
}
