/*
 * Turns select, where, order-by and group-by operative lists into one PostgreSQL SELECT over a
 * starting table (alias t0) and runs it through DataServices. BuildSelect resets the per-query
 * state, then Column resolves each dotted common id through SchemaLoader and adds a LEFT JOIN for
 * each foreign-key path it has not seen yet. Condition and Comparison turn where operatives into
 * text with numbered parameters, which ColumnValue converts to each column's type. Select and
 * SelectPaged run the SQL with the parameters that BuildSelect has just collected, so the two
 * calls stay paired on one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data
{
    /// <summary>
    /// Builds and runs the SQL of a query given as operative lists over a schema: the first table is the one the
    /// query starts from (t0); dotted common ids join the tables their foreign keys name.
    /// </summary>
    public class DataSource
    {
        private CDBSchema m_Schema;
        private CDBProvider m_Provider;
        /// <summary>
        /// Maps each foreign-key path prefix, such as Comp.Fk, to its join alias, ignoring case, so
        /// every operative that walks the same path reuses one join.
        /// </summary>
        private readonly Dictionary<string, string> m_Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly StringBuilder m_Joins = new StringBuilder();
        private DBParameterCollection m_Parameters;

        /// <summary>The most rows a select returns (0 for no limit).</summary>
        public int MaxRecords { get; set; }

        public Result Init(CDBSchema schema, CDBProvider provider)
        {
            // Only the schema is checked here; a null provider shows up later, when SchemaLoader
            // cannot read a table.
            if (schema == null || schema.Tables.Count == 0) return new Result(this, 2030, ResultSeverity.Error, "The data source has no schema.");
            m_Schema = schema;
            m_Provider = provider;
            return Result.Success;
        }

        public Result Select(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy, ref DataSet data)
        {
            string sql;
            // MaxRecords becomes LIMIT in the SQL, so ExecSQL is given 0 and does not cut the rows
            // a second time.
            Result r = BuildSelect(select, where, orderBy, null, 0, MaxRecords, out sql);
            if (r.IsSuccess) r = DataServices.ExecSQL(m_Provider, sql, 0, m_Parameters, ref data);
            return r;
        }

        public Result Select_AsSingleTable(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy,
            DBOperativeCollection groupBy, int maxRecords, out DataSetPager data)
        {
            string sql;
            return SelectPaged(select, where, orderBy, groupBy, 0, maxRecords, out data, out sql);
        }

        internal Result SelectPaged(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy,
            DBOperativeCollection groupBy, int skip, int maxRecords, out DataSetPager data, out string sql)
        {
            data = null;
            Result r = BuildSelect(select, where, orderBy, groupBy, skip, maxRecords, out sql);
            var ds = new DataSet();
            if (r.IsSuccess) r = DataServices.ExecSQL(m_Provider, sql, 0, m_Parameters, ref ds);
            if (r.IsSuccess) data = new DataSetPager(ds);
            return r;
        }

        /// <summary>
        /// Runs a search: the table comes from the family and first segment of the first operative; the rows from the
        /// one-based <paramref name="startRecord"/>, at most <paramref name="maxRecords"/>.
        /// </summary>
        public static Result GetSearchResults(out DataSetPager dset, out string sql, int? startRecord, int? maxRecords,
            DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy, CDBProvider provider)
        {
            dset = null;
            sql = null;
            // Only common-id operatives count here, nested ones included; a where list made only
            // of free-form SQL finds no field and fails with 2031.
            var first = Operatives(select).Concat(Operatives(where)).Concat(Operatives(orderBy)).FirstOrDefault();
            if (first == null) return new Result(typeof(DataSource), 2031, ResultSeverity.Error, "A search needs at least one field.");

            var loader = new SchemaLoader(provider);
            CDBSchema schema = null;
            // For Comp.Column, the table of component Comp becomes the start table, so every other
            // operative must start from Comp as well.
            Result r = loader.GenerateSchemaByCommonID(first.Family, first.QualifiedCommonID.Split('.')[0], ref schema);
            var source = new DataSource();
            if (r.IsSuccess) r = source.Init(schema, provider);
            if (r.IsSuccess)
                r = source.SelectPaged(select, where, orderBy, null, Math.Max((startRecord ?? 1) - 1, 0), maxRecords ?? 0, out dset, out sql);
            return r;
        }

        private static IEnumerable<IDOperativeByCommonID> Operatives(DBOperativeCollection list)
        {
            // Walks nests depth first and yields only common-id operatives; free-form SQL has no
            // column to yield.
            if (list == null) yield break;
            foreach (IDOperative op in list)
            {
                if (op is IDOperativeByCommonID) yield return (IDOperativeByCommonID)op;
                else if (op is IDOpNestCollection)
                    foreach (var inner in Operatives(((IDOpNestCollection)op).Operatives)) yield return inner;
            }
        }

        private Result BuildSelect(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderBy,
            DBOperativeCollection groupBy, int skip, int maxRecords, out string sql)
        {
            sql = null;
            // Aliases, joins and parameters belong to one statement, so each build starts with
            // them empty.
            m_Aliases.Clear();
            m_Joins.Clear();
            m_Parameters = new DBParameterCollection();
            try
            {
                var columns = new List<string>();
                // Select columns are resolved first, so their joins take the lowest aliases (t1,
                // t2, ...) before those of the where, order-by and group-by lists.
                foreach (var op in Operatives(select))
                    columns.Add(Column(op) + " AS \"" + op.QualifiedCommonID.Replace("\"", "") + "\"");
                string condition = Condition(where, Concatinator.And);
                var order = Operatives(orderBy).Select(op => Column(op) + (op.Direction == OrderByDirection.DES ? " DESC" : "")).ToList();
                var group = Operatives(groupBy).Select(Column).ToList();

                // The text is assembled only after every list has been resolved, because where,
                // order-by and group-by columns can add joins that must appear after FROM:
                // selecting Comp.Fk.Col with a where on Comp.Status = 5 gives SELECT t1.Col AS
                // "Comp.Fk.Col" FROM the start table t0 LEFT JOIN the Fk target t1 ON t1.key =
                // t0.Fk WHERE t0.Status = @p0.
                var text = new StringBuilder("SELECT ");
                // With no select operatives, every column of the start table is returned and none
                // from joined tables.
                text.Append(columns.Count == 0 ? "t0.*" : string.Join(", ", columns));
                text.Append(" FROM ").Append(m_Schema.Tables[0].Name).Append(" t0").Append(m_Joins);
                if (condition.Length > 0) text.Append(" WHERE ").Append(condition);
                if (group.Count > 0) text.Append(" GROUP BY ").Append(string.Join(", ", group));
                if (order.Count > 0) text.Append(" ORDER BY ").Append(string.Join(", ", order));
                if (maxRecords > 0) text.Append(" LIMIT ").Append(maxRecords.ToString(CultureInfo.InvariantCulture));
                if (skip > 0) text.Append(" OFFSET ").Append(skip.ToString(CultureInfo.InvariantCulture));
                sql = text.ToString();
                return Result.Success;
            }
            catch (ArgumentException e)
            {
                // Only ArgumentException, which Column throws for an id it cannot resolve, becomes
                // error 2032; any other exception reaches the caller.
                return new Result(this, 2032, ResultSeverity.Error, e.Message, e);
            }
        }

        /// <summary>
        /// Joins the parts of one list with joiner and wraps nests in parentheses: for [A,
        /// nest(outer Or, inner And: B, C)] the text is A OR (B AND C). The joiner before the first
        /// part is dropped, because nothing comes before it.
        /// </summary>
        private string Condition(DBOperativeCollection list, Concatinator joiner)
        {
            var text = new StringBuilder();
            if (list == null) return string.Empty;
            foreach (IDOperative op in list)
            {
                string part;
                string concat = joiner == Concatinator.And ? "AND" : "OR";
                if (op is IDOpFreeForm)
                {
                    part = ((IDOpFreeForm)op).Sql.Trim();
                    // A leading AND or OR, in any case and followed by a space, is taken off the
                    // free-form text and used as its joiner instead, so free-form OR x = 1 placed
                    // after A gives A OR x = 1.
                    foreach (string word in new[] { "AND ", "OR " })
                        if (part.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                        {
                            concat = word.Trim().ToUpperInvariant();
                            part = part.Substring(word.Length);
                        }
                }
                else if (op is IDOpNestCollection)
                {
                    var nest = (IDOpNestCollection)op;
                    part = Condition(nest.Operatives, nest.Inner);
                    if (part.Length > 0) part = "(" + part + ")";
                    concat = nest.Outer == Concatinator.And ? "AND" : "OR";
                }
                else part = Comparison((IDOperativeByCommonID)op);
                // Empty parts, such as an empty nest or blank free-form text, are skipped so that
                // no joiner is left dangling.
                if (part.Length == 0) continue;
                if (text.Length > 0) text.Append(' ').Append(concat).Append(' ');
                text.Append(part);
            }
            return text.ToString();
        }

        private string Comparison(IDOperativeByCommonID op)
        {
            SchemaColumn column;
            string name = Column(op, out column);
            object value = op.Value;
            switch (op.Operator)
            {
                case ComparisonOperator.Is: return name + " IS NULL";
                case ComparisonOperator.IsNot: return name + " IS NOT NULL";
                case ComparisonOperator.In:
                    var items = new List<string>();
                    // A value that is not IEnumerable becomes the only item; each item gets its
                    // own parameter, converted to the column's type.
                    foreach (object item in (value as IEnumerable) ?? new[] { value })
                        items.Add(Parameter(column, item));
                    // An empty list gives 1 = 0, which matches no row, because IN () is not valid
                    // SQL.
                    return items.Count == 0 ? "1 = 0" : name + " IN (" + string.Join(", ", items) + ")";
            }
            // A null value cannot be compared with = in SQL, so NotEqualTo becomes IS NOT NULL and
            // every other operator becomes IS NULL.
            if (value == null || value == DBNull.Value)
                return name + (op.Operator == ComparisonOperator.NotEqualTo ? " IS NOT NULL" : " IS NULL");
            if (op.Operator == ComparisonOperator.Like)
                return "CAST(" + name + " AS TEXT) ILIKE " + Parameter(null, value.ToString());
            // EqualTo, and any operator not named here, maps to =.
            string sign = op.Operator == ComparisonOperator.NotEqualTo ? "<>" : op.Operator == ComparisonOperator.GreaterThan ? ">"
                : op.Operator == ComparisonOperator.GreaterThanOrEqual ? ">=" : op.Operator == ComparisonOperator.LessThan ? "<"
                : op.Operator == ComparisonOperator.LessThanOrEqual ? "<=" : "=";
            return name + " " + sign + " " + Parameter(column, value);
        }

        private string Parameter(SchemaColumn column, object value)
        {
            string name = "@p" + m_Parameters.Count.ToString(CultureInfo.InvariantCulture);
            m_Parameters.Add(new DBParameter(name, ColumnValue.ToColumnType(column, value)));
            return name;
        }

        private string Column(IDOperativeByCommonID op)
        {
            SchemaColumn column;
            return Column(op, out column);
        }

        /// <summary>The SQL name of the column that a common id names, adding the joins its path needs.</summary>
        private string Column(IDOperativeByCommonID op, out SchemaColumn column)
        {
            string[] parts = op.QualifiedCommonID.Split('.');
            if (parts.Length < 2) throw new ArgumentException("The common id " + op.QualifiedCommonID + " names no column.");
            var loader = new SchemaLoader(m_Provider);
            SchemaTable table;
            Result r = loader.LoadByCommonID(op.Family, parts[0], out table);
            if (r.HasFailed) throw new ArgumentException(r.Description);
            string alias = "t0";
            // Every id must start from the schema's first table, since only that table is in FROM,
            // as t0.
            if (!string.Equals(table.Moniker, m_Schema.Tables[0].Moniker, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(op.QualifiedCommonID + " does not start from " + m_Schema.Tables[0].Moniker + ".");
            string path = parts[0];
            // For Comp.Fk.Fk2.Col, Fk adds t1 joined on t0.Fk, Fk2 adds t2 joined on t1.Fk2, and
            // the result is t2.Col; a later id through Comp.Fk reuses t1.
            for (int i = 1; i < parts.Length - 1; i++)
            {
                SchemaColumn fk = table.Columns.GetByName(parts[i]);
                if (fk == null || string.IsNullOrEmpty(fk.FKeyAsCommonID))
                    throw new ArgumentException(op.QualifiedCommonID + ": " + parts[i] + " does not name another component.");
                path += "." + parts[i];
                SchemaTable target;
                r = loader.Load(fk.FKeyAsCommonID, out target);
                if (r.HasFailed) throw new ArgumentException(r.Description);
                string next;
                // Aliases are keyed by path rather than by table, so two different paths to the
                // same table get separate joins.
                if (!m_Aliases.TryGetValue(path, out next))
                {
                    next = "t" + (m_Aliases.Count + 1).ToString(CultureInfo.InvariantCulture);
                    m_Aliases[path] = next;
                    // LEFT JOIN keeps start rows whose foreign key is null or has no match; their
                    // joined columns come back null.
                    m_Joins.AppendFormat(" LEFT JOIN {0} {1} ON {1}.{2} = {3}.{4}", target.Name, next, target.KeyColumn, alias, fk.Name);
                }
                alias = next;
                table = target;
            }
            column = table.Columns.GetByName(parts[parts.Length - 1]);
            if (column == null) throw new ArgumentException(op.QualifiedCommonID + ": " + table.Name + " has no column " + parts[parts.Length - 1] + ".");
            return alias + "." + column.Name;
        }
    }

    /// <summary>Turns values into the type that a column holds.</summary>
    public static class ColumnValue
    {
        public static object ToColumnType(SchemaColumn column, object value)
        {
            if (value == null || value == DBNull.Value) return DBNull.Value;
            // With no column, as for ILIKE patterns, the value is passed on unchanged.
            if (column == null) return value;
            // An empty string for a column that does not hold text becomes DBNull instead of a
            // failed conversion.
            if (value is string && ((string)value).Length == 0 && column.DataType != "VARCHAR" && column.DataType != "TEXT" && column.DataType != "BPCHAR")
                return DBNull.Value;
            var culture = CultureInfo.InvariantCulture;
            switch (column.DataType)
            {
                case "INT2": return Convert.ToInt16(value, culture);
                case "INT4": return Convert.ToInt32(value, culture);
                case "INT8": return Convert.ToInt64(value, culture);
                case "NUMERIC": return Convert.ToDecimal(value, culture);
                case "FLOAT4": case "FLOAT8": return Convert.ToDouble(value, culture);
                // The strings Y and N map to true and false; other strings go to bool.Parse, which
                // reads true or false in any case and throws otherwise.
                case "BOOL": return value is string ? (object)((string)value == "Y" || bool.Parse((string)value == "N" ? "false" : (string)value)) : Convert.ToBoolean(value, culture);
                // A value that is already a DateTime passes through; strings are read in the
                // current culture, unlike the numbers above.
                case "DATE": case "TIMESTAMP": case "TIMESTAMPTZ": return value is DateTime ? value : Convert.ToDateTime(value, CultureInfo.CurrentCulture);
                // Booleans are written as Y and N, the same letters that the BOOL case reads.
                case "VARCHAR": case "TEXT": case "BPCHAR": return value is bool ? ((bool)value ? "Y" : "N") : Convert.ToString(value, culture);
                default: return value;
            }
        }
    }
}
