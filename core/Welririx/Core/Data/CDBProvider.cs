using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace Welririx.Core.Data
{
    /// <summary>The database products the code tells apart; only Oracle takes ':name' parameters.</summary>
    public enum PlatformVendor
    {
        SqlServer,
        Oracle,
        PostgreSQL
    }

    /// <summary>
    /// A named database connection (PostgreSQL through Npgsql). Commands run on a pooled connection that is
    /// opened for the command; between Begin and Commit/Rollback one connection and its transaction are held.
    /// </summary>
    public class CDBProvider
    {
        private NpgsqlConnection m_Connection;
        private NpgsqlTransaction m_Transaction;
        private int m_TransactionDepth;

        public CDBProvider(string name, string connectionString)
        {
            Name = name;
            ConnectionString = connectionString;
        }

        public string Name { get; private set; }
        public string ConnectionString { get; private set; }
        public PlatformVendor PlatformVendor { get { return PlatformVendor.PostgreSQL; } }
        public bool InTransaction { get { return m_Transaction != null; } }

        /// <summary>Starts a transaction; nested calls join the open one and only the outermost Commit commits.</summary>
        public Result BeginTransaction()
        {
            try
            {
                if (m_Transaction == null)
                {
                    m_Transaction = Open().BeginTransaction();
                    m_TransactionDepth = 0;
                }
                m_TransactionDepth++;
                return Result.Success;
            }
            catch (Exception e) { return new Result(this, 2001, ResultSeverity.Error, e); }
        }

        public Result Begin() { return BeginTransaction(); }

        public Result Commit()
        {
            if (m_Transaction == null) return Result.Success;
            if (--m_TransactionDepth > 0) return Result.Success;
            try { m_Transaction.Commit(); return Result.Success; }
            catch (Exception e) { return new Result(this, 2002, ResultSeverity.Error, e); }
            finally { EndTransaction(); }
        }

        public Result Rollback()
        {
            if (m_Transaction == null) return Result.Success;
            try { m_Transaction.Rollback(); return Result.Success; }
            catch (Exception e) { return new Result(this, 2003, ResultSeverity.Error, e); }
            finally { EndTransaction(); }
        }

        private void EndTransaction()
        {
            m_Transaction.Dispose();
            m_Transaction = null;
            m_TransactionDepth = 0;
            CloseConnection();
        }

        /// <summary>Gives the connection back to the pool, rolling back a transaction left open.</summary>
        public Result CloseConnection()
        {
            if (m_Transaction != null) return Rollback();
            if (m_Connection != null)
            {
                m_Connection.Dispose();
                m_Connection = null;
            }
            return Result.Success;
        }

        private NpgsqlConnection Open()
        {
            if (m_Connection == null)
            {
                m_Connection = new NpgsqlConnection(ConnectionString);
            }
            if (m_Connection.State != ConnectionState.Open) m_Connection.Open();
            return m_Connection;
        }

        /// <summary>Runs <paramref name="work"/> with a command for the SQL on an open connection.</summary>
        internal T Run<T>(string sql, DBParameterCollection parameters, Func<NpgsqlCommand, T> work)
        {
            var connection = Open();
            try
            {
                using (var command = new NpgsqlCommand(Dialect(sql), connection, m_Transaction))
                {
                    if (parameters != null)
                        foreach (DBParameter p in parameters)
                            command.Parameters.Add(new NpgsqlParameter(p.Name.TrimStart('@', ':'), p.Value ?? DBNull.Value));
                    return work(command);
                }
            }
            finally
            {
                if (m_Transaction == null) CloseConnection();
            }
        }

        private static readonly Regex s_DeleteWithoutFrom = new Regex(@"^\s*DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase);

        /// <summary>The SQL Server form "DELETE table WHERE ..." that the code writes, as PostgreSQL takes it.</summary>
        private static string Dialect(string sql)
        {
            return s_DeleteWithoutFrom.Replace(sql, "DELETE FROM ");
        }
    }
}
