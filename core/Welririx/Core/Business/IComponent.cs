using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>What can be read of a business component: a row of the table its moniker names.</summary>
    public interface IReadOnlyComponent
    {
        string MonikerName { get; }
        string PrettyName { get; }
        string TablesProductFamily { get; }
        object PrimaryKey { get; set; }
        IAccessUser UserInfo { get; }
        bool IsLoaded { get; }
        bool IsNullRec { get; }
        bool IsNullRecOrEmpty { get; }
        object GetProperty(string name);
        T GetProperty<T>(string name);
        bool IsSystemProperty(string name);
        bool IsNull(string name);
        bool IsPropertyNull(string name);
        SchemaTable GetTheSchemaTable();
        CDBProvider GetProvider();
        Result Clear();
    }

    /// <summary>A business component: a row that is loaded by key, changed through its properties and saved.</summary>
    public interface IComponent : IReadOnlyComponent
    {
        Component Parent { get; set; }
        bool AutoLoad { get; set; }
        bool IsEffective { get; }
        bool IsLicensed { get; }
        DateTime LastModifiedDateTime { get; }
        IList IDColumns { get; }
        DataStore UnderlyingDataStore { get; }
        Result SetProperty(string name, object value);
        Result Load();
        Result LoadByKey();
        Result LoadByID();
        Result Add();
        Result Update();
        Result Delete();
        Result Clear(bool clearChildren);
        Result CopyFrom(IReadOnlyComponent source);
        Result CheckInDatabase();
        bool IsDirty();
        bool IsDirty(string name);
        void SetClean();
        void SetClean(string name);
        Result BeginTransaction();
        Result CommitTransaction();
        Result RollBackTransaction();
        Result LoadPersonalizedComponent(string moniker, out IEnhancedComponent component);
    }

    /// <summary>The rows under a parent key.</summary>
    public interface IComponentCollection : IComponent, ICollection
    {
        IComponent this[int index] { get; }
        int MaxRecords { get; set; }
        IComponent NewChild();
        IComponent NewChild(bool addToCollection);
        Result Add(IComponent child);
        Result Remove(IComponent child);
        Result Load(bool clear, bool loadChildren);
        Result Load(DBOperativeCollection where);
        Result SetOrderBy(string property, OrderByDirection direction);
        Result Sort();
        Result Sort(Comparison<IComponent> comparison);
    }

    /// <summary>A component that extends another one (an agency enhancement).</summary>
    public interface IEnhancedComponent : IComponent
    {
    }

    /// <summary>A code-definition component (a code table row).</summary>
    public interface IComponentCode : IComponent
    {
    }
}
