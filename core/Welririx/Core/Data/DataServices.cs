/*
 * Runs SQL through a CDBProvider and turns the outcome into a Result: selects fill a DataSet,
 * other statements report the rows they touched, and scalar queries return one value. Each method
 * hands provider.Run a callback that works on the prepared command, maps a zero count or a missing
 * value to NoDataFound, and turns any exception into an error Result whose text ends with the SQL
 * in brackets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace Welririx.Core.Data
{
    /// <summary>A named value for a parameter of a SQL statement ('@NAME' in the SQL).</summary>
    public class DBParameter
    {
        public DBParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; set; }
    }

    public class DBParameterCollection : List<DBParameter>
    {
    }

    /// <summary>Runs SQL on a provider.</summary>
    public static class DataServices
    {
        public static Result ExecSQL(CDBProvider provider, string sql, DBParameterCollection parameters, out DataSet data)
        {
            data = new DataSet();
            return ExecSQL(provider, sql, 0, parameters, ref data);
        }

        /// <summary>Fills <paramref name="data"/> with the rows of a select (at most <paramref name="maxRecords"/>, 0 for all).</summary>
        public static Result ExecSQL(CDBProvider provider, string sql, int maxRecords, DBParameterCollection parameters, ref DataSet data)
        {
            if (data == null) data = new DataSet();
            // A ref parameter cannot be used inside a lambda, so the callback works on this local,
            // which refers to the same DataSet.
            var target = data;
            try
            {
                int rows = provider.Run(sql, parameters, command =>
                {
                    // Names follow the DataSet pattern Table, Table1, Table2: with two tables
                    // already in the set, the new one is named Table2.
                    var table = new DataTable("Table" + (target.Tables.Count == 0 ? "" : target.Tables.Count.ToString()));
                    using (var reader = command.ExecuteReader())
                    {
                        // Column types come from the reader, so the table holds typed values; only
                        // the first result set is read.
                        for (int i = 0; i < reader.FieldCount; i++)
                            table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        var values = new object[reader.FieldCount];
                        // The limit is tested before Read, so with maxRecords 10 the eleventh row
                        // is never fetched; 0 or less reads every row.
                        while ((maxRecords <= 0 || table.Rows.Count < maxRecords) && reader.Read())
                        {
                            // Rows.Add builds a new row from the array's values, so one buffer
                            // serves every row.
                            reader.GetValues(values);
                            table.Rows.Add(values);
                        }
                    }
                    // The table is added only after reading ends, so a failure partway through
                    // adds no half-filled table to the set.
                    target.Tables.Add(table);
                    return table.Rows.Count;
                });
                // The callback returns the number of rows it kept, and a count of zero from Run is
                // reported as NoDataFound.
                return rows == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(DataServices), 2010, ResultSeverity.Error, e.Message + " [" + sql + "]", e);
            }
        }

        /// <summary>Runs an INSERT, UPDATE or DELETE; NoDataFound when no row was touched.</summary>
        public static Result ExecSQLNonSelect(CDBProvider provider, string sql, DBParameterCollection parameters)
        {
            int count;
            return ExecSQLNonSelect(provider, sql, parameters, out count);
        }

        public static Result ExecSQLNonSelect(CDBProvider provider, string sql, DBParameterCollection parameters, out int count)
        {
            count = 0;
            try
            {
                count = provider.Run(sql, parameters, command => command.ExecuteNonQuery());
                return count == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(DataServices), 2011, ResultSeverity.Error, e.Message + " [" + sql + "]", e);
            }
        }

        /// <summary>The first column of the first row, or null.</summary>
        public static Result ExecSQLScalar(CDBProvider provider, string sql, DBParameterCollection parameters, out object value)
        {
            // An out parameter cannot be set inside the lambda either, so the value passes through
            // this local.
            object found = null;
            try
            {
                provider.Run(sql, parameters, command => found = command.ExecuteScalar());
                value = found == DBNull.Value ? null : found;
                // A NULL in the first cell and a query with no rows both give null and
                // NoDataFound, so callers cannot tell them apart.
                return value == null ? Result.NoDataFound : Result.Success;
            }
            catch (Exception e)
            {
                value = null;
                return new Result(typeof(DataServices), 2012, ResultSeverity.Error, e.Message + " [" + sql + "]", e);
            }
        }
    }
}
