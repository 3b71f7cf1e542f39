/*
 * Holds one table row as a case-insensitive map of column values, plus a snapshot taken at load or
 * save; the differences from that snapshot decide which columns Update writes. GetProperty
 * resolves a name in this order: a dotted path, a schema column, a public property, then a child
 * or child collection. A foreign key column becomes a related component, cached in Children and
 * loaded by its key. Load, Add, Update and Delete build parameterised SQL from the schema table,
 * which is fetched once by moniker, and run it through DataServices on the component's provider.
 * Enhancement components made by GetEnhancementComponent are cached with their link, and Add
 * inserts them after this row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// A row of the table that the component's moniker names (METADATA.DBTABLE). Its properties are the row's
    /// columns (by name, any case); a foreign key column reads as the component it points at, so "Type.Name"
    /// reads through it. Public properties of a subclass and the component's own children are properties too.
    /// </summary>
    public class Component : IComponent, IDisposable
    {
        /// <summary>
        /// Current values by column name in any case, so "attachmentid" and "ATTACHMENTID" share
        /// one entry; a database null is kept as null, and a column never set is absent, which
        /// reads the same.
        /// </summary>
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Snapshot of m_Values from the last Fill, SetClean or successful Update; IsDirty compares
        /// each column against it, and a column missing here counts as null.
        /// </summary>
        private readonly Dictionary<string, object> m_Clean = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string m_Moniker;
        private IAccessUser m_User;
        private CDBProvider m_Provider;
        /// <summary>
        /// Loaded lazily by GetTheSchemaTable and reset by Initialize, so a changed moniker reads
        /// its own table.
        /// </summary>
        private SchemaTable m_Table;
        /// <summary>
        /// Related components by name: referenced rows under their foreign key column's name, child
        /// collections under their component name, both created on first read; Clear(true) drops it
        /// so they are rebuilt.
        /// </summary>
        private ComponentList m_Children;
        /// <summary>The enhancement components made for this one, and the properties (this one's, theirs) that link them.</summary>
        private readonly Dictionary<string, IComponent> m_Enhancements = new Dictionary<string, IComponent>();
        /// <summary>
        /// For each enhancement id, the pair {this component's property, the enhancement's
        /// property} that Add copies across and GetEnhancementComponent checks before reusing a
        /// cached one.
        /// </summary>
        private readonly Dictionary<string, string[]> m_EnhancementLinks = new Dictionary<string, string[]>();

        public Component()
        {
            // Reference and ChildCollection load a related component only when its AutoLoad is on,
            // so new components load on first read unless a caller turns this off.
            AutoLoad = true;
        }

        /// <summary>Makes the component the given moniker's, for the user (called when it is created by moniker).</summary>
        public virtual Result Initialize(string moniker, IAccessUser user, CDBProvider provider)
        {
            m_Moniker = moniker;
            m_User = user;
            m_Provider = provider;
            m_Table = null;
            return Result.Success;
        }

        #region identity
        public virtual string MonikerName { get { return m_Moniker ?? GetType().FullName; } }
        /// <summary>
        /// The text after the last dot, e.g. "Welririx.Core.Attachments.Attachment" gives
        /// "Attachment"; a name without dots is returned whole, since LastIndexOf gives -1.
        /// </summary>
        public virtual string PrettyName { get { return MonikerName.Substring(MonikerName.LastIndexOf('.') + 1); } }

        /// <summary>The product family: the moniker less "Welririx." and the component name ("CDR.Building").</summary>
        public virtual string TablesProductFamily { get { return Moniker.GetFamilyName(MonikerName); } }

        public IAccessUser UserInfo { get { return m_User; } set { m_User = value; } }
        public virtual Component Parent { get; set; }
        public bool AutoLoad { get; set; }
        public bool IsLoaded { get; set; }
        public virtual bool IsLicensed { get { return false; } }

        public CDBProvider GetProvider()
        {
            // An explicit provider wins; otherwise the user's provider is used, except when there
            // is no user or the user is this very object, in which case the result is null rather
            // than asking itself.
            return m_Provider ?? (m_User == null || m_User == (object)this ? null : m_User.GetProvider());
        }

        public SchemaTable GetTheSchemaTable()
        {
            if (m_Table == null)
            {
                SchemaTable table;
                // The schema is looked up by moniker once and cached in m_Table; the lookup's
                // Result is passed to Assert with a message naming the moniker.
                Result r = new SchemaLoader(GetProvider()).Load(MonikerName, out table);
                r.Assert("The component " + MonikerName + " has no table");
                m_Table = table;
            }
            return m_Table;
        }

        /// <summary>
        /// Builds a new DataStore over the schema table on every read.
        /// </summary>
        public DataStore UnderlyingDataStore { get { return new DataStore(GetTheSchemaTable()); } }
        public IList IDColumns { get { return GetTheSchemaTable().PrimaryKeyColl; } }

        public ComponentList Children { get { return m_Children ?? (m_Children = new ComponentList(m_User)); } }
        #endregion

        #region properties
        public virtual object PrimaryKey
        {
            get { return Value(GetTheSchemaTable().KeyColumn); }
            // The setter goes through Store, so the key is converted to the key column's type like
            // any other column value.
            set { Store(GetTheSchemaTable().Columns.GetByName(GetTheSchemaTable().KeyColumn), value); }
        }

        public bool IsNullRec { get { return IsEmptyValue(PrimaryKey); } }
        /// <summary>
        /// IsNullRec holds for a null, empty-string or zero key; IsNullRecOrEmpty also holds when
        /// every stored value is empty, including when nothing is stored at all.
        /// </summary>
        public bool IsNullRecOrEmpty { get { return IsNullRec || m_Values.Values.All(IsEmptyValue); } }

        /// <summary>Effective when today falls between the row's EFFECTIVEDATE and EXPIREDATE(TIME), where it has them.</summary>
        public virtual bool IsEffective
        {
            get
            {
                // The start bound is inclusive and the end bound exclusive. EXPIREDATE is
                // preferred over EXPIREDATETIME, and a missing column or a null value leaves that
                // side open. E.g. an EXPIREDATE of midnight today makes the row no longer
                // effective for the rest of today.
                DateTime now = DateTime.Now;
                object from = ColumnValueOrNull("EFFECTIVEDATE");
                object to = ColumnValueOrNull("EXPIREDATE") ?? ColumnValueOrNull("EXPIREDATETIME");
                return (from == null || Convert.ToDateTime(from) <= now) && (to == null || Convert.ToDateTime(to) > now);
            }
        }

        /// <summary>When the row was last changed (its LASTMODIFIEDDATETIME column), or DateTime.MinValue.</summary>
        public virtual DateTime LastModifiedDateTime
        {
            get { object v = ColumnValueOrNull("LASTMODIFIEDDATETIME"); return v == null ? DateTime.MinValue : Convert.ToDateTime(v); }
        }

        private object ColumnValueOrNull(string name)
        {
            // Checks the schema first, so only the table's own columns count; a column the table
            // lacks reads as null.
            return GetTheSchemaTable().Columns.GetByName(name) == null ? null : Value(name);
        }

        /// <summary>The stored value of a column (null for a database null).</summary>
        protected object Value(string column)
        {
            object v;
            // A column never stored and one holding a database null both read as null here.
            return m_Values.TryGetValue(column, out v) ? v : null;
        }

        public virtual object GetProperty(string name)
        {
            // An empty name reads as null, but an unknown non-empty name throws further down.
            if (string.IsNullOrEmpty(name)) return null;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // The first segment is resolved recursively and the rest is handed on. E.g.
                // "Catalog.URIPath" on an Attachment reaches the public Catalog property, then
                // asks that catalog component for URIPath. A null along the way gives null.
                object first = GetProperty(name.Substring(0, dot));
                if (first == null) return null;
                var component = first as IReadOnlyComponent;
                return component != null ? component.GetProperty(name.Substring(dot + 1)) : ReadMember(first, name.Substring(dot + 1));
            }

            // Plain columns and the key column read as their stored value; any other column with a
            // foreign key common ID reads as the referenced component, through Reference.
            SchemaColumn column = GetTheSchemaTable().Columns.GetByName(name);
            if (column != null)
                return string.IsNullOrEmpty(column.FKeyAsCommonID) || column.Name == GetTheSchemaTable().KeyColumn ? Value(column.Name) : Reference(column);

            PropertyInfo property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Indexed properties are skipped, because GetValue with no index arguments cannot read
            // them; matching ignores case.
            if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(this, null);

            // Last come a cached child of that name, then a child collection found through the
            // schema; a name matching none of these throws ArgumentException.
            IComponent child = Children.GetByID(name) ?? ChildCollection(name);
            if (child != null) return child;
            throw new ArgumentException(MonikerName + " has no property " + name + ".");
        }

        private static object ReadMember(object source, string path)
        {
            // Walks plain .NET properties part by part; on reaching a component, it passes the
            // rest of the path, from the current part on, to that component's GetProperty.
            foreach (string part in path.Split('.'))
            {
                if (source == null) return null;
                var component = source as IReadOnlyComponent;
                if (component != null) return component.GetProperty(path.Substring(path.IndexOf(part, StringComparison.Ordinal)));
                PropertyInfo p = source.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) throw new ArgumentException(source.GetType().FullName + " has no property " + part + ".");
                source = p.GetValue(source, null);
            }
            return source;
        }

        public T GetProperty<T>(string name)
        {
            // Null reads as the type's default, so an int gives 0 and an int? gives null. Other
            // values go through Convert.ChangeType in the invariant culture: a decimal 5m read as
            // int gives 5, and an unconvertible value throws.
            object value = GetProperty(name);
            // No value reads as the type's null default: an empty string for a string.
            if (value == null) return typeof(T) == typeof(string) ? (T)(object)NullDefault.StringDefault : default(T);
            if (value is T) return (T)value;
            // For a nullable T the conversion targets the underlying type, since
            // Convert.ChangeType cannot produce a Nullable directly.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The component that a foreign key column points at, loaded by its key when first read.</summary>
        private IComponent Reference(SchemaColumn column)
        {
            object key = Value(column.Name);
            IComponent target = Children.GetByID(column.Name);
            // The referenced component is cached under the column name and re-keyed when the
            // stored key no longer matches. E.g. TYPEKEY changed from 3 to 5 clears the cached
            // component and sets its key to 5; because Clear resets IsLoaded, it is loaded again.
            if (target == null || !ValuesAreSimilar(target.PrimaryKey, key))
            {
                if (target == null)
                {
                    target = NewRelated(column.FKeyAsCommonID);
                    Children.Add(target, column.Name);
                }
                target.Clear();
                target.PrimaryKey = key;
            }
            // An empty key never loads, so a null or zero foreign key reads as an unloaded
            // component with that empty key, not as null.
            if (!IsEmptyValue(key) && !target.IsLoaded && target.AutoLoad) target.LoadByKey();
            return target;
        }

        /// <summary>A collection whose rows hold this component's key in their parent column, named by its component name.</summary>
        private IComponent ChildCollection(string name)
        {
            string moniker;
            // A failed lookup or a missing moniker gives null, so GetProperty goes on to throw for
            // the unknown name.
            if (new SchemaLoader(GetProvider()).FindChildCollection(MonikerName, name, out moniker).HasFailed || moniker == null) return null;
            IComponent collection = NewRelated(moniker);
            collection.Parent = this;
            Children.Add(collection, name);
            // Cached in Children so later reads reuse it; it is loaded only when this component
            // has a key.
            if (!IsNullRec && collection.AutoLoad) collection.Load();
            return collection;
        }

        /// <summary>A component of another moniker for the same user, reading through the same provider.</summary>
        private IComponent NewRelated(string moniker)
        {
            return ServerApplication.NewComponent(moniker, m_User, GetProvider());
        }

        public virtual Result SetProperty(string name, object value)
        {
            // Resolution follows GetProperty's order without the children step: a dotted path to a
            // component, a schema column, then a writable public property. Every failure, thrown
            // exceptions included, comes back as an ERR_SetPropertyFailure result instead of
            // throwing.
            try
            {
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    // The first segment must resolve to a component; a plain object or a null
                    // there fails.
                    var target = GetProperty(name.Substring(0, dot)) as IComponent;
                    if (target == null) return new Result(this, ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error, name + ": " + name.Substring(0, dot) + " is not a component of " + MonikerName + ".");
                    return target.SetProperty(name.Substring(dot + 1), value);
                }
                SchemaColumn column = GetTheSchemaTable().Columns.GetByName(name);
                if (column != null)
                {
                    Store(column, value);
                    return Result.Success;
                }
                PropertyInfo property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    // A value already of the property's type is set as is; otherwise it is
                    // converted to the type, or to a nullable's underlying type, e.g. "12" into an
                    // int property gives 12.
                    property.SetValue(this, value == null || property.PropertyType.IsInstanceOfType(value) ? value
                        : Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType), null);
                    return Result.Success;
                }
                return new Result(this, ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error, MonikerName + " has no property " + name + " that can be set.");
            }
            catch (Exception e)
            {
                return new Result(this, ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error, "Cannot set " + name + " of " + MonikerName + ": " + e.Message, e);
            }
        }

        /// <summary>Stores a value in a column, in the column's type; a component stands for its key.</summary>
        protected void Store(SchemaColumn column, object value)
        {
            // On a foreign key column, a component value is cached in Children, so a later
            // GetProperty returns that same object while the key matches; the column itself stores
            // only the component's key.
            var component = value as IReadOnlyComponent;
            if (component != null)
            {
                if (!string.IsNullOrEmpty(column.FKeyAsCommonID) && value is IComponent) Children[column.Name] = (IComponent)value;
                value = component.PrimaryKey;
            }
            // DBNull from the conversion is kept as null, so database nulls and unset values look
            // alike in m_Values.
            value = ColumnValue.ToColumnType(column, value);
            m_Values[column.Name] = value == DBNull.Value ? null : value;
        }

        public bool IsSystemProperty(string name)
        {
            // Only Component's own public properties count, matched in any case; dotted names and
            // PrimaryKey are excluded, although PrimaryKey is such a property.
            if (string.IsNullOrEmpty(name) || name.IndexOf('.') >= 0 || string.Equals(name, "PrimaryKey", StringComparison.OrdinalIgnoreCase)) return false;
            return typeof(Component).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null;
        }

        public bool IsNull(string name) { return IsPropertyNull(name); }

        public bool IsPropertyNull(string name)
        {
            object value = GetProperty(name);
            // A related component with an empty key also counts as null; an unknown name throws
            // from GetProperty.
            return value == null || value == DBNull.Value || (value is IReadOnlyComponent && ((IReadOnlyComponent)value).IsNullRec);
        }

        /// <summary>Null, DBNull, an empty string, or a zero number.</summary>
        public static bool IsEmptyValue(object value)
        {
            // Zero counts as empty only for int, long, short, decimal and double, so a key of 0
            // means no row; a float, a byte or false is never empty.
            if (value == null || value == DBNull.Value) return true;
            if (value is string) return ((string)value).Length == 0;
            if (value is int || value is long || value is short || value is decimal || value is double) return Convert.ToDecimal(value) == 0m;
            return false;
        }

        public static bool ValuesAreSimilar(object a, object b) { return ValuesAreSimilar(a, b, false); }

        /// <summary>Whether two values are the same once types are set aside (a component stands for its key);
        /// <paramref name="emptyIsNull"/> makes empty strings and nulls alike.</summary>
        public static bool ValuesAreSimilar(object a, object b, bool emptyIsNull)
        {
            // Components compare by their keys and DBNull counts as null before anything else;
            // with emptyIsNull an empty string becomes null too.
            if (a is IReadOnlyComponent) a = ((IReadOnlyComponent)a).PrimaryKey;
            if (b is IReadOnlyComponent) b = ((IReadOnlyComponent)b).PrimaryKey;
            if (a == DBNull.Value) a = null;
            if (b == DBNull.Value) b = null;
            if (emptyIsNull)
            {
                if (a is string && ((string)a).Length == 0) a = null;
                if (b is string && ((string)b).Length == 0) b = null;
            }
            // After that, null matches only null, so null and "" differ unless emptyIsNull is set;
            // byte arrays compare element by element.
            if (a == null || b == null) return a == null && b == null;
            if (a is byte[] && b is byte[]) return System.Linq.Enumerable.SequenceEqual((byte[])a, (byte[])b);
            // The checks run in this order: equality, a DateTime conversion when either side is a
            // date, a numeric comparison of both invariant strings, and finally ordinal text. E.g.
            // int 5 and decimal 5m fail Equals but both parse to 5 and match; "abc" and "ABC"
            // differ.
            if (a.Equals(b)) return true;
            if (a is DateTime || b is DateTime)
            {
                // A value that cannot become a date makes the pair unequal.
                try { return Convert.ToDateTime(a) == Convert.ToDateTime(b); } catch (Exception) { return false; }
            }
            decimal x, y;
            if (decimal.TryParse(Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x)
                && decimal.TryParse(Convert.ToString(b, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y))
                return x == y;
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        /// <summary>Adds a where operative for the bind's property, read through <paramref name="path"/>, when it has a value.</summary>
        public Result GetParam(string bind, string path, DBOperativeCollection where)
        {
            // The property is the part of bind after its first dot, or the whole bind when there
            // is no dot, since IndexOf's -1 plus one is 0.
            object value = GetProperty(bind.Substring(bind.IndexOf('.') + 1));
            if (value is IReadOnlyComponent) value = ((IReadOnlyComponent)value).PrimaryKey;
            // An empty value adds no condition, so an unset filter leaves the query unrestricted.
            if (!IsEmptyValue(value))
            {
                // The common ID is the text of path after ']' (all of it when there is none). A
                // string matches as a prefix, so "ab" gives LIKE "ab%"; any other value must be
                // equal.
                string commonId = path.Substring(path.IndexOf(']') + 1);
                where.Add(new IDOperativeByCommonID(TablesProductFamily, commonId, value is string ? ComparisonOperator.Like : ComparisonOperator.EqualTo, value is string ? value + "%" : value));
            }
            return Result.Success;
        }
        #endregion

        #region dirty state
        public bool IsDirty()
        {
            // Dirty when any stored column differs from the snapshot.
            return m_Values.Any(v => IsDirty(v.Key));
        }

        public bool IsDirty(string name)
        {
            object now = Value(name), then;
            m_Clean.TryGetValue(name, out then);
            // A column absent from the snapshot is compared with null, so any non-null value set
            // since loading is dirty; 5 against 5m, or "7" against 7, is not dirty, through
            // ValuesAreSimilar.
            return !ValuesAreSimilar(now, then) || (now == null) != (then == null);
        }

        public void SetClean()
        {
            m_Clean.Clear();
            // Replaces the whole snapshot with the current values, so nothing is dirty afterwards.
            foreach (var v in m_Values) m_Clean[v.Key] = v.Value;
        }

        public void SetClean(string name)
        {
            // Marks one column clean, so Update leaves it out until it changes again.
            m_Clean[name] = Value(name);
        }
        #endregion

        #region persistence
        public virtual Result Load()
        {
            // An empty key returns NoDataFound without a query.
            return IsEmptyValue(PrimaryKey) ? Result.NoDataFound : LoadByKey();
        }

        public Result LoadByID() { return LoadByKey(); }

        /// <summary>Reads the row of the component's key; NoDataFound when there is none.</summary>
        public virtual Result LoadByKey()
        {
            SchemaTable table = GetTheSchemaTable();
            object key = PrimaryKey;
            if (IsEmptyValue(key)) return Result.NoDataFound;
            DataSet ds;
            // The key is bound as a parameter, and only the first row returned is taken; on
            // NoDataFound or failure the current values stay as they were.
            Result r = DataServices.ExecSQL(GetProvider(), "SELECT * FROM " + table.Name + " WHERE " + table.KeyColumn + " = @key",
                new DBParameterCollection { new DBParameter("@key", key) }, out ds);
            if (r.IsSuccess && !r.IsNoDataFound) Fill(ds.Tables[0].Rows[0]);
            return r;
        }

        /// <summary>Takes the values of a row read from the component's table; the component is then loaded and clean.</summary>
        public void Fill(DataRow row)
        {
            // All previous values are dropped first; then every column of the result set is taken,
            // even ones the schema lacks.
            m_Values.Clear();
            foreach (DataColumn c in row.Table.Columns)
                m_Values[c.ColumnName] = row.IsNull(c) ? null : row[c];
            IsLoaded = true;
            SetClean();
        }

        /// <summary>Inserts the row (the key is the database's when it is not set or the database numbers the rows) and reads back what was stored.</summary>
        public virtual Result Add()
        {
            SchemaTable table = GetTheSchemaTable();
            // A child row with no value in its parent column takes its parent's key before the
            // insert.
            if (Parent != null && table.ParentColumn != null && IsEmptyValue(Value(table.ParentColumn)))
                m_Values[table.ParentColumn] = Parent.PrimaryKey;
            var names = new List<string>();
            var p = new DBParameterCollection();
            foreach (SchemaColumn column in table.Columns)
            {
                object v = Value(column.Name);
                // Null columns are left out, so database defaults apply; the key is left out when
                // it is empty or generated, so the database assigns it. E.g. with a generated key
                // ID, NAME "x" and NOTE null, this gives INSERT INTO T (NAME) VALUES (@p0)
                // RETURNING *.
                if (v == null || (column.Name == table.KeyColumn && (IsEmptyValue(v) || column.IsGenerated))) continue;
                names.Add(column.Name);
                p.Add(new DBParameter("@p" + p.Count, v));
            }
            string sql = names.Count == 0 ? "INSERT INTO " + table.Name + " DEFAULT VALUES RETURNING *"
                : "INSERT INTO " + table.Name + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", p.Select(x => x.Name)) + ") RETURNING *";
            DataSet ds;
            Result r = DataServices.ExecSQL(GetProvider(), sql, p, out ds);
            // RETURNING * gives back the stored row, generated key included, and Fill takes it. An
            // insert that returns no row still counts as success, leaving the values unrefreshed.
            if (r.IsSuccess && !r.IsNoDataFound) Fill(ds.Tables[0].Rows[0]);
            r = r.IsNoDataFound ? Result.Success : r;
            // The enhancement components made for it that are not in the database are added too, linked to what it now holds.
            foreach (var e in m_Enhancements)
                if (r.IsSuccess && !e.Value.IsLoaded)
                {
                    // Each enhancement not yet loaded gets this component's linking property, read
                    // after Fill so it sees a generated key, and is then inserted; the first
                    // failure stops the rest.
                    r = e.Value.SetProperty(m_EnhancementLinks[e.Key][1], GetProperty(m_EnhancementLinks[e.Key][0]));
                    if (r.IsSuccess) r = e.Value.Add();
                }
            return r;
        }

        /// <summary>Writes the changed columns (and the time, to a LASTMODIFIEDDATETIME column) to the row of the key; NoDataFound when the row is gone.</summary>
        public virtual Result Update()
        {
            SchemaTable table = GetTheSchemaTable();
            if (IsEmptyValue(PrimaryKey)) return new Result(this, 2040, ResultSeverity.Error, "A " + PrettyName + " without a key cannot be updated.");
            var sets = new StringBuilder();
            // The WHERE key comes from the snapshot when it has one, so a changed PrimaryKey
            // renames the row. E.g. loaded with key 7 and set to 8, it runs SET ID = @p1 WHERE ID
            // = @key with @key bound to 7.
            var p = new DBParameterCollection { new DBParameter("@key", m_Clean.ContainsKey(table.KeyColumn) && !IsEmptyValue(m_Clean[table.KeyColumn]) ? m_Clean[table.KeyColumn] : PrimaryKey) };
            foreach (SchemaColumn column in table.Columns)
                if (IsDirty(column.Name))
                {
                    // Only dirty columns are written; with none, nothing runs and no timestamp is
                    // set.
                    if (sets.Length > 0) sets.Append(", ");
                    sets.Append(column.Name).Append(" = @p").Append(p.Count);
                    p.Add(new DBParameter("@p" + p.Count, Value(column.Name)));
                }
            if (sets.Length == 0) return Result.Success;
            SchemaColumn stamp = table.Columns.GetByName("LASTMODIFIEDDATETIME");
            // The stamp is set here unless the caller changed it. Its ticks are cut to a multiple
            // of 10, that is to whole microseconds, and the new value is also kept in m_Values.
            if (stamp != null && !IsDirty(stamp.Name))
            {
                DateTime now = DateTime.Now;
                m_Values[stamp.Name] = new DateTime(now.Ticks - now.Ticks % 10);
                sets.Append(", ").Append(stamp.Name).Append(" = @p").Append(p.Count);
                p.Add(new DBParameter("@p" + p.Count, m_Values[stamp.Name]));
            }
            Result r = DataServices.ExecSQLNonSelect(GetProvider(), "UPDATE " + table.Name + " SET " + sets + " WHERE " + table.KeyColumn + " = @key", p);
            // On success the whole row becomes the snapshot, so a second Update with no changes
            // runs nothing; after NoDataFound the changes stay dirty.
            if (r.IsSuccess && !r.IsNoDataFound) SetClean();
            return r;
        }

        public virtual Result Delete()
        {
            SchemaTable table = GetTheSchemaTable();
            // An empty key returns NoDataFound without a query; on success all values and children
            // are cleared.
            if (IsEmptyValue(PrimaryKey)) return Result.NoDataFound;
            Result r = DataServices.ExecSQLNonSelect(GetProvider(), "DELETE FROM " + table.Name + " WHERE " + table.KeyColumn + " = @key",
                new DBParameterCollection { new DBParameter("@key", PrimaryKey) });
            if (r.IsSuccess) Clear();
            return r;
        }

        /// <summary>Whether the component's key is a row of its table: error 2005 when it is not (an empty key passes).</summary>
        public Result CheckInDatabase()
        {
            if (IsEmptyValue(PrimaryKey)) return Result.Success;
            SchemaTable table = GetTheSchemaTable();
            object found;
            Result r = DataServices.ExecSQLScalar(GetProvider(), "SELECT 1 FROM " + table.Name + " WHERE " + table.KeyColumn + " = @key",
                new DBParameterCollection { new DBParameter("@key", PrimaryKey) }, out found);
            // Only NoDataFound becomes error 2005; any other failure of the query is returned as
            // it is.
            if (r.IsNoDataFound) return new Result(this, 2005, ResultSeverity.Error, "No " + PrettyName + " has the key " + PrimaryKey + ".");
            return r;
        }

        public Result Clear() { return Clear(true); }

        public virtual Result Clear(bool clearChildren)
        {
            // The values, the snapshot and the loaded flag go, while the moniker, user, schema
            // table and enhancement cache stay; dropping the children makes cached references and
            // collections be rebuilt on their next read.
            m_Values.Clear();
            m_Clean.Clear();
            IsLoaded = false;
            if (clearChildren && m_Children != null) m_Children = null;
            return Result.Success;
        }

        /// <summary>Takes every value (the key too) and the loaded and clean state of another component.</summary>
        public virtual Result CopyFrom(IReadOnlyComponent source)
        {
            // Only a Component source is accepted; its entries are copied into this component's
            // own dictionaries, while children, parent and enhancements are not copied.
            var other = source as Component;
            if (other == null) return new Result(this, 2041, ResultSeverity.Error, "Only a component's values can be copied.");
            m_Values.Clear();
            foreach (var v in other.m_Values) m_Values[v.Key] = v.Value;
            m_Clean.Clear();
            foreach (var v in other.m_Clean) m_Clean[v.Key] = v.Value;
            IsLoaded = other.IsLoaded;
            return Result.Success;
        }

        public Result BeginTransaction() { return GetProvider().BeginTransaction(); }
        public Result CommitTransaction() { return GetProvider().Commit(); }
        public Result RollBackTransaction() { return GetProvider().Rollback(); }
        #endregion

        #region enhancements
        /// <summary>The personalised (agency) extension of this component, named by its moniker, keyed by this component's key.</summary>
        public Result LoadPersonalizedComponent(string moniker, out IEnhancedComponent component)
        {
            IComponent found;
            // Links this component's key to the enhancement's key; a found component that is not
            // an IEnhancedComponent gives error 2042 and a null out value.
            Result r = GetEnhancementComponent("PrimaryKey", null, moniker, out found, m_User);
            component = found as IEnhancedComponent;
            if (r.IsSuccess && component == null && found != null)
                r = new Result(this, 2042, ResultSeverity.Error, moniker + " is not an enhancement component.");
            return r;
        }

        /// <summary>
        /// The component of <paramref name="childMoniker"/> whose <paramref name="childProperty"/> (its key when null)
        /// holds this component's <paramref name="parentProperty"/>: the one made before while it still links to that
        /// value, else a new one, loaded when this component was read from the database and the value is set. It is kept,
        /// and added with this component (see <see cref="Add"/>).
        /// </summary>
        public Result GetEnhancementComponent(string parentProperty, string childProperty, string childMoniker, out IComponent component, IAccessUser user)
        {
            // The cache id joins the moniker and both property names, e.g. "M|PrimaryKey|" for a
            // key-to-key link. "PrimaryKey" is not a column name, so GetProperty resolves it
            // through the public property step.
            parentProperty = string.IsNullOrEmpty(parentProperty) ? "PrimaryKey" : parentProperty;
            object value = GetProperty(parentProperty);
            if (value is IReadOnlyComponent) value = ((IReadOnlyComponent)value).PrimaryKey;
            string id = childMoniker + "|" + parentProperty + "|" + childProperty;
            // A cached enhancement is reused only while its linking property still matches this
            // component's value; otherwise a new one replaces it in the cache.
            if (m_Enhancements.TryGetValue(id, out component) && ValuesAreSimilar(component.GetProperty(m_EnhancementLinks[id][1]), value)) return Result.Success;
            component = ServerApplication.NewComponent(childMoniker, user ?? m_User);
            if (component == null) return new Result(this, 2043, ResultSeverity.Error, "No component " + childMoniker + ".");
            m_Enhancements[id] = component;
            // A null childProperty, "PrimaryKey", or the enhancement's key column name all mean a
            // key-to-key link.
            if (string.IsNullOrEmpty(childProperty) || string.Equals(childProperty, "PrimaryKey", StringComparison.OrdinalIgnoreCase)
                || string.Equals(childProperty, component.GetTheSchemaTable().KeyColumn, StringComparison.OrdinalIgnoreCase))
            {
                m_EnhancementLinks[id] = new[] { parentProperty, "PrimaryKey" };
                component.PrimaryKey = value;
                // The enhancement is read from the database only when the value is set and this
                // component was itself loaded, so an unsaved component gets an empty enhancement
                // for Add to insert.
                return IsEmptyValue(value) || !IsLoaded ? Result.Success : component.LoadByKey();
            }
            m_EnhancementLinks[id] = new[] { parentProperty, childProperty };
            Result r = component.SetProperty(childProperty, value);
            if (r.IsSuccess && !IsEmptyValue(value) && IsLoaded)
            {
                SchemaTable table = component.GetTheSchemaTable();
                DataSet ds;
                // The enhancement's row is found by the linking column, with the column's name
                // taken from the schema, and the first row found is filled in. No row leaves the
                // enhancement holding only the link value, and this still counts as success.
                r = DataServices.ExecSQL(component.GetProvider(), "SELECT * FROM " + table.Name + " WHERE " + table.Columns.GetByName(childProperty).Name + " = @v",
                    new DBParameterCollection { new DBParameter("@v", ColumnValue.ToColumnType(table.Columns.GetByName(childProperty), value)) }, out ds);
                if (r.IsSuccess && !r.IsNoDataFound && component is Component) ((Component)component).Fill(ds.Tables[0].Rows[0]);
                if (r.IsNoDataFound) r = Result.Success;
            }
            return r;
        }
        #endregion

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            // With no values it gives an empty string without touching the schema; otherwise it
            // gives the key in the invariant culture, or an empty string when the key is null.
            object key = m_Values.Count == 0 ? null : PrimaryKey;
            return key == null ? string.Empty : Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A component that extends another one (an agency enhancement).</summary>
    public class EnhancedComponent : Component, IEnhancedComponent
    {
    }
}
