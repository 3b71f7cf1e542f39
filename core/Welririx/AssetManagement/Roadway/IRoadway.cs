using System;
using Welririx.Core.Business;

namespace Welririx.AssetManagement.Roadway
{
    public interface IRoadway : IAsset
    {
        double RoadwayLengthInFeet { get; }
    }

    /// <summary>A roadway attribute over a stretch of the roadway (feet from its start), with its schematic icon and value.</summary>
    public interface IRWAttribute : IComponent
    {
        int RoadwayAttributeKey { get; }
        string SchematicIcon { get; }
        double FeetFromEntity { get; }
        double FeetToEntity { get; }
        string CharacterFieldValue { get; }
        DateTime DateFieldValue { get; }
        double FloatFieldValue { get; }
    }

    public interface IRWAttributeCollection : IComponentCollection
    {
    }
}
