using System;
using System.Configuration;
using System.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.CodeDefinitionAccess;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core
{
    /// <summary>Providers, components and users.</summary>
    public static partial class ServerApplication
    {
        /// <summary>A provider for the connection string of that name (connectionStrings, else appSettings).</summary>
        public static Result GetProvider(string name, out CDBProvider provider)
        {
            provider = null;
            ConnectionStringSettings setting = string.IsNullOrEmpty(name) ? null : ConfigurationManager.ConnectionStrings[name];
            string connection = setting != null ? setting.ConnectionString : string.IsNullOrEmpty(name) ? null : ConfigurationManager.AppSettings[name];
            if (string.IsNullOrEmpty(connection))
                return new Result(typeof(ServerApplication), 2080, ResultSeverity.Error, "No connection string is set for the data provider \"" + name + "\".");
            provider = new CDBProvider(name, connection);
            return Result.Success;
        }

        /// <summary>A new user component reading its row through the provider.</summary>
        public static Result NewUserComponent(CDBProvider provider, out IAccessUser user)
        {
            var accessUser = new AccessUser();
            Result r = accessUser.Initialize(typeof(AccessUser).FullName, null, provider);
            user = accessUser;
            return r;
        }

        /// <summary>
        /// A new component of the moniker for the user: of the class of that full name among the loaded assemblies,
        /// else a plain component (or collection) of the table that METADATA.DBTABLE sets for the moniker.
        /// </summary>
        public static IComponent NewComponent(string moniker, IAccessUser user)
        {
            return NewComponent(moniker, user, null);
        }

        /// <summary>A new component of the moniker reading through the provider (the user's when it is null).</summary>
        internal static IComponent NewComponent(string moniker, IAccessUser user, CDBProvider provider)
        {
            Type type;
            if (provider == null && user != null) provider = user.GetProvider();
            IComponent component = null;
            if (GetType(moniker, out type).IsSuccess && typeof(IComponent).IsAssignableFrom(type) && !type.IsAbstract)
                component = (IComponent)Activator.CreateInstance(type);
            else if (provider != null)
            {
                SchemaTable table;
                if (new SchemaLoader(provider).Load(moniker, out table).IsSuccess)
                    component = string.Equals(table.CollectionMoniker, moniker, StringComparison.OrdinalIgnoreCase) ? new ComponentCollection()
                        : moniker.StartsWith(AgencyName + ".", StringComparison.Ordinal) ? new EnhancedComponent() : new Component();
            }
            if (component == null)
            {
                LogEntry(typeof(ServerApplication).FullName, ResultSeverity.Error, 2081, "No component " + moniker + " could be made.");
                return null;
            }
            if (component is Component) ((Component)component).Initialize(moniker, user, provider);
            return component;
        }

        /// <summary>A new component of the moniker under the parent (a collection of the parent's rows, or one row of it).</summary>
        public static IComponent NewComponent(string moniker, Component parent, IAccessUser user)
        {
            IComponent component = NewComponent(moniker, user);
            if (component != null) component.Parent = parent;
            return component;
        }

        public static T NewComponent<T>() where T : IReadOnlyComponent
        {
            return NewComponent<T>(UserSecurityService.CurrentUser);
        }

        /// <summary>A new component of the class T names, or of the first loaded class that implements T.</summary>
        public static T NewComponent<T>(IAccessUser user) where T : IReadOnlyComponent
        {
            Type type = typeof(T);
            if (type.IsInterface || type.IsAbstract)
            {
                T found = Resolve<T>();
                if (found == null) return default(T);
                type = found.GetType();
            }
            return (T)NewComponent(type.FullName, user);
        }

        /// <summary>
        /// The provider, product family and table that a search for a bound value reads: the table of the component
        /// that the bind's foreign key names, else the moniker's own; and whether it is a code table (Core.CODEDEFINITION).
        /// </summary>
        public static Result GetProductFamilyTableName(CDBProvider provider, string moniker, string bind, out string providerName,
            out string productFamily, out string tableName, out bool isCodeDefinitionTable)
        {
            providerName = provider.Name;
            productFamily = tableName = null;
            isCodeDefinitionTable = false;
            var loader = new SchemaLoader(provider);
            SchemaTable table;
            Result r = loader.Load(moniker, out table);
            if (r.HasFailed) return r;
            SchemaColumn column = string.IsNullOrEmpty(bind) ? null : table.Columns.GetByCommonId(bind);
            if (column != null && !string.IsNullOrEmpty(column.FKeyAsCommonID))
            {
                r = loader.Load(column.FKeyAsCommonID, out table);
                if (r.HasFailed) return r;
            }
            productFamily = Moniker.GetFamilyName(table.Moniker);
            tableName = table.Name;
            object found;
            r = DataServices.ExecSQLScalar(provider, "SELECT 1 FROM Core.CODEDEFINITION WHERE LOWER(TABLENAME) = LOWER(@table)",
                new DBParameterCollection { new DBParameter("@table", tableName) }, out found);
            isCodeDefinitionTable = found != null;
            return r.IsNoDataFound ? Result.Success : r;
        }

        /// <summary>The rights a code table's codes need; item is null when the table is not a code table.</summary>
        public static Result GetCodeDefinitionTableAccessItems(string providerName, string productFamily, string tableName, out CodeDefAccessItem item)
        {
            item = null;
            CDBProvider provider;
            Result r = GetProvider(providerName, out provider);
            if (r.HasFailed) return r;
            DataSet ds;
            r = DataServices.ExecSQL(provider, "SELECT ADDACCESS, EDITACCESS, DELETEACCESS FROM Core.CODEDEFINITION WHERE LOWER(TABLENAME) = LOWER(@table)",
                new DBParameterCollection { new DBParameter("@table", tableName) }, out ds);
            if (r.IsSuccess && !r.IsNoDataFound)
            {
                DataRow row = ds.Tables[0].Rows[0];
                item = new CodeDefAccessItem { AddAccess = Convert.ToInt32(row[0]), EditAccess = Convert.ToInt32(row[1]), DeleteAccess = Convert.ToInt32(row[2]) };
            }
            return r.IsNoDataFound ? Result.Success : r;
        }
    }
}
