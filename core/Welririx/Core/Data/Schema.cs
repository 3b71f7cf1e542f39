using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welririx.Core.Data
{
    /// <summary>A column of a component's table; its common id is the column's name.</summary>
    public class SchemaColumn
    {
        public string Name { get; internal set; }
        public string CommonID { get { return Name; } }
        /// <summary>The moniker of the component that a foreign key column points at, or empty.</summary>
        public string FKeyAsCommonID { get; internal set; }
        /// <summary>The character length, 0 when the column has none.</summary>
        public int Length { get; internal set; }
        /// <summary>The database type name in capitals (VARCHAR, INT4, TIMESTAMP, ...).</summary>
        public string DataType { get; internal set; }
        /// <summary>Whether the database gives the column its value (a serial or identity column).</summary>
        public bool IsGenerated { get; internal set; }
    }

    public class SchemaColumnCollection : List<SchemaColumn>
    {
        public SchemaColumn GetByName(string name)
        {
            return this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The column of a common id (case does not matter); a dotted id names the column after the last dot.</summary>
        public SchemaColumn GetByCommonId(string commonId)
        {
            if (commonId == null) return null;
            return GetByName(commonId) ?? GetByName(commonId.Substring(commonId.LastIndexOf('.') + 1));
        }
    }

    /// <summary>
    /// The table behind a component moniker (from METADATA.DBTABLE): its SQL name, key column, the column that
    /// holds the parent's key for a collection, and its columns (from the database catalog).
    /// </summary>
    public class SchemaTable
    {
        public string Moniker { get; internal set; }
        public string CollectionMoniker { get; internal set; }
        public string Name { get; internal set; }
        public string ParentColumn { get; internal set; }
        public ArrayList PrimaryKeyColl { get; internal set; }
        public SchemaColumnCollection Columns { get; internal set; }
        public string KeyColumn { get { return (string)PrimaryKeyColl[0]; } }
    }

    /// <summary>What a component's row holds.</summary>
    public class DataStore
    {
        private readonly SchemaTable m_Table;
        public DataStore(SchemaTable table) { m_Table = table; }
        public bool ColumnExists(string name) { return m_Table != null && m_Table.Columns.GetByCommonId(name) != null && !string.IsNullOrEmpty(name) && name.IndexOf('.') < 0; }
    }

    /// <summary>The tables a query reads: the first is the one it starts from.</summary>
    public class CDBSchema
    {
        public CDBSchema(string family) { Family = family; Tables = new List<SchemaTable>(); Paths = new List<string>(); }
        public string Family { get; private set; }
        public List<SchemaTable> Tables { get; private set; }
        /// <summary>The dotted property paths whose tables are joined.</summary>
        public List<string> Paths { get; private set; }
    }

    /// <summary>Reads the tables of component monikers, keeping what it read for the connection.</summary>
    public class SchemaLoader
    {
        private static readonly Dictionary<string, SchemaTable> s_Cache = new Dictionary<string, SchemaTable>(StringComparer.OrdinalIgnoreCase);
        private readonly CDBProvider m_Provider;

        public SchemaLoader(CDBProvider provider) { m_Provider = provider; }

        public Result GenerateSchemaByCommonID(string family, string compName, ref CDBSchema schema)
        {
            SchemaTable table;
            Result r = LoadByCommonID(family, compName, out table);
            if (r.IsSuccess)
            {
                schema = new CDBSchema(family);
                schema.Tables.Add(table);
            }
            return r;
        }

        /// <summary>Adds the tables that a dotted path ("Comp.Fk.Fk2") reaches through foreign keys.</summary>
        public Result AddToSchemaByCommonID(string family, string path, ref CDBSchema schema)
        {
            if (schema == null) return new Result(this, 2020, ResultSeverity.Error, "No schema to add " + path + " to.");
            string[] parts = path.Split('.');
            SchemaTable table;
            Result r = LoadByCommonID(family, parts[0], out table);
            for (int i = 1; r.IsSuccess && i < parts.Length; i++)
            {
                SchemaColumn column = table.Columns.GetByName(parts[i]);
                if (column == null || string.IsNullOrEmpty(column.FKeyAsCommonID))
                    return new Result(this, 2021, ResultSeverity.Error, path + ": " + parts[i] + " does not name another component.");
                r = Load(column.FKeyAsCommonID, out table);
                if (r.IsSuccess && !schema.Tables.Contains(table)) schema.Tables.Add(table);
            }
            if (r.IsSuccess && !schema.Paths.Contains(path)) schema.Paths.Add(path);
            return r;
        }

        /// <summary>The table of a component named by family and component name ("Welririx." may be left off).</summary>
        public Result LoadByCommonID(string family, string compName, out SchemaTable table)
        {
            Result r = Load(family + "." + compName, out table);
            if (r.HasFailed && !family.StartsWith("Welririx.", StringComparison.Ordinal))
                r = Load("Welririx." + family + "." + compName, out table);
            return r;
        }

        /// <summary>The collection named <paramref name="name"/> whose rows hold a key of <paramref name="parentMoniker"/> in their parent column (null when there is none).</summary>
        public Result FindChildCollection(string parentMoniker, string name, out string moniker)
        {
            moniker = null;
            DataSet ds;
            Result r = DataServices.ExecSQL(m_Provider, "SELECT COLLECTIONMONIKER FROM METADATA.DBTABLE WHERE PARENTCOLUMN IS NOT NULL AND LOWER(COLLECTIONMONIKER) LIKE '%.' || LOWER(@name)",
                new DBParameterCollection { new DBParameter("@name", name) }, out ds);
            if (r.HasFailed || r.IsNoDataFound) return r;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                SchemaTable table;
                if (Load((string)row[0], out table).IsSuccess && string.Equals(table.Columns.GetByName(table.ParentColumn).FKeyAsCommonID, parentMoniker, StringComparison.OrdinalIgnoreCase))
                    moniker = (string)row[0];
            }
            return Result.Success;
        }

        /// <summary>The table of a component or collection moniker.</summary>
        public Result Load(string moniker, out SchemaTable table)
        {
            table = null;
            if (m_Provider == null) return new Result(this, 2024, ResultSeverity.Error, "No data provider to read the table of " + moniker + " through.");
            string key = m_Provider.ConnectionString + "|" + moniker;
            lock (s_Cache)
                if (s_Cache.TryGetValue(key, out table)) return Result.Success;

            var p = new DBParameterCollection { new DBParameter("@moniker", moniker) };
            DataSet ds;
            Result r = DataServices.ExecSQL(m_Provider,
                "SELECT MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN FROM METADATA.DBTABLE WHERE LOWER(MONIKER) = LOWER(@moniker) OR LOWER(COLLECTIONMONIKER) = LOWER(@moniker)", p, out ds);
            if (r.HasFailed) return r;
            if (r.IsNoDataFound) return new Result(this, 2022, ResultSeverity.Error, "No table is set for the component " + moniker + ".");
            DataRow row = ds.Tables[0].Rows[0];
            table = new SchemaTable
            {
                Moniker = (string)row["MONIKER"],
                CollectionMoniker = row["COLLECTIONMONIKER"] as string,
                Name = (string)row["TABLENAME"],
                ParentColumn = row["PARENTCOLUMN"] as string,
                PrimaryKeyColl = new ArrayList { ((string)row["KEYCOLUMN"]).ToLowerInvariant() },
                Columns = new SchemaColumnCollection()
            };

            string[] name = table.Name.ToLowerInvariant().Split('.');
            p = new DBParameterCollection { new DBParameter("@schema", name.Length > 1 ? name[0] : "public"), new DBParameter("@table", name[name.Length - 1]) };
            r = DataServices.ExecSQL(m_Provider,
                "SELECT c.column_name, UPPER(c.udt_name) AS datatype, COALESCE(c.character_maximum_length, 0) AS length, " +
                "(SELECT d.moniker FROM information_schema.key_column_usage k " +
                " JOIN information_schema.referential_constraints rc ON rc.constraint_schema = k.constraint_schema AND rc.constraint_name = k.constraint_name " +
                " JOIN information_schema.table_constraints u ON u.constraint_schema = rc.unique_constraint_schema AND u.constraint_name = rc.unique_constraint_name " +
                " JOIN METADATA.DBTABLE d ON LOWER(d.tablename) = u.table_schema || '.' || u.table_name " +
                " WHERE k.table_schema = c.table_schema AND k.table_name = c.table_name AND k.column_name = c.column_name LIMIT 1) AS fkey, " +
                "(c.is_identity = 'YES' OR COALESCE(c.column_default, '') LIKE 'nextval(%') AS generated " +
                "FROM information_schema.columns c WHERE c.table_schema = @schema AND c.table_name = @table ORDER BY c.ordinal_position", p, out ds);
            if (r.HasFailed) return r;
            foreach (DataRow c in ds.Tables[0].Rows)
                table.Columns.Add(new SchemaColumn { Name = (string)c[0], DataType = (string)c[1], Length = Convert.ToInt32(c[2]), FKeyAsCommonID = c[3] as string ?? string.Empty, IsGenerated = (bool)c[4] });
            if (table.Columns.Count == 0) return new Result(this, 2023, ResultSeverity.Error, "The table " + table.Name + " of " + moniker + " has no columns.");
            lock (s_Cache) s_Cache[key] = table;
            return Result.Success;
        }
    }
}
