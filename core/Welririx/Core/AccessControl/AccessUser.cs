using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Prefs;

namespace Welririx.Core.AccessControl
{
    /// <summary>
    /// A user: its row of Core.USERS (USERKEY, USERNAME, NTUSERNAME, EMPLOYEEID, FULLNAME, PREFERENCES, LASTLOGIN),
    /// its roles (Core.USERROLE) and the rights granted to them (Core.ROLERIGHT, named in Core.ACCESSRIGHT).
    /// No licence is held by anyone.
    /// </summary>
    public class AccessUser : Component, IAccessUser
    {
        private HashSet<int> m_Rights;
        private HashSet<string> m_NamedRights;
        private UserPreferences m_Preferences;

        public override Result Initialize(string moniker, IAccessUser user, CDBProvider provider)
        {
            Result r = base.Initialize(moniker, user ?? this, provider);
            UserInfo = user ?? this;
            return r;
        }

        public int UserKey
        {
            get { object k = PrimaryKey; return k == null ? 0 : Convert.ToInt32(k); }
            set { PrimaryKey = value; m_Rights = null; m_NamedRights = null; m_Preferences = null; }
        }

        public string UserName { get { return Value("USERNAME") as string; } }

        public Employee Employee
        {
            get { return IsNullRec ? null : new Employee(Value("EMPLOYEEID") as string ?? string.Empty, Value("FULLNAME") as string ?? UserName); }
        }

        public UserPreferences Preferences { get { return m_Preferences ?? (m_Preferences = new UserPreferences(this)); } }

        public CDBProvider UsersDefaultProvider { get { return GetProvider(); } }

        /// <summary>Whether one of the user's roles holds the right.</summary>
        public bool HasAccess(int accessId)
        {
            if (m_Rights == null) LoadRights();
            return m_Rights.Contains(accessId);
        }

        /// <summary>Whether one of the user's roles holds a right of either name.</summary>
        public bool HaveAccRight(string right, string alternative)
        {
            if (m_NamedRights == null) LoadRights();
            return (right != null && m_NamedRights.Contains(right)) || (alternative != null && m_NamedRights.Contains(alternative));
        }

        private void LoadRights()
        {
            var rights = new HashSet<int>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DataSet ds;
            Result r = DataServices.ExecSQL(GetProvider(),
                "SELECT DISTINCT a.ACCESSKEY, a.NAME FROM Core.USERROLE ur JOIN Core.ROLERIGHT rr ON rr.ROLEKEY = ur.ROLEKEY " +
                "JOIN Core.ACCESSRIGHT a ON a.ACCESSKEY = rr.ACCESSKEY WHERE ur.USERKEY = @userkey",
                new DBParameterCollection { new DBParameter("@userkey", UserKey) }, out ds);
            r.Assert("The rights of " + UserName + " could not be read");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                rights.Add(Convert.ToInt32(row[0]));
                if (!row.IsNull(1)) names.Add((string)row[1]);
            }
            m_Rights = rights;
            m_NamedRights = names;
        }

        public Result GetRoleKeys(ref int[] roleKeys)
        {
            DataSet ds;
            Result r = DataServices.ExecSQL(GetProvider(), "SELECT ROLEKEY FROM Core.USERROLE WHERE USERKEY = @userkey ORDER BY ROLEKEY",
                new DBParameterCollection { new DBParameter("@userkey", UserKey) }, out ds);
            if (r.IsSuccess) roleKeys = ds.Tables[0].Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row[0])).ToArray();
            return r;
        }

        /// <summary>No licence is granted; a null or empty name asks for none.</summary>
        public bool HasLicense(string license) { return string.IsNullOrEmpty(license); }
        public bool HasPurchasedServerLicense(string license) { return false; }
        public bool HasAssignedServerLicense(string license) { return false; }

        /// <summary>A copy of the user (same row, provider and preferences) for another thread or request.</summary>
        public IAccessUser CloneUser()
        {
            var clone = new AccessUser();
            clone.Initialize(MonikerName, null, UsersDefaultProvider);
            clone.CopyFrom(this);
            clone.m_Rights = m_Rights;
            clone.m_NamedRights = m_NamedRights;
            return clone;
        }

        /// <summary>Loads the user whose NTUSERNAME is the identity's name (without its domain); NoDataFound when none is.</summary>
        public Result LoadByNTUserName(IIdentity identity)
        {
            string name = identity == null ? null : identity.Name;
            if (string.IsNullOrEmpty(name)) return Result.NoDataFound;
            DataSet ds;
            Result r = DataServices.ExecSQL(GetProvider(), "SELECT * FROM Core.USERS WHERE LOWER(NTUSERNAME) = LOWER(@name) OR LOWER(NTUSERNAME) = LOWER(@short)",
                new DBParameterCollection { new DBParameter("@name", name), new DBParameter("@short", name.Substring(name.LastIndexOf('\\') + 1)) }, out ds);
            if (r.IsSuccess && !r.IsNoDataFound)
            {
                Fill(ds.Tables[0].Rows[0]);
                m_Rights = null;
                m_NamedRights = null;
                m_Preferences = null;
            }
            return r;
        }

        /// <summary>Records the sign-in time of the loaded user.</summary>
        public Result Login(IIdentity identity, string sessionId, bool autoLogin)
        {
            if (IsNullRec) return new Result(this, 2060, ResultSeverity.Error, "No user is loaded to sign in.");
            return DataServices.ExecSQLNonSelect(GetProvider(), "UPDATE Core.USERS SET LASTLOGIN = @now WHERE USERKEY = @userkey",
                new DBParameterCollection { new DBParameter("@now", DateTime.Now), new DBParameter("@userkey", UserKey) });
        }

        /// <summary>Gives back the user's connection; the session itself is ended by the caller.</summary>
        public Result Logout(IIdentity identity, string sessionId, bool endSession)
        {
            return UsersDefaultProvider == null ? Result.Success : UsersDefaultProvider.CloseConnection();
        }
    }

    /// <summary>A role: a row of Core.ACCESSROLE (ROLEKEY, ROLENAME).</summary>
    public class AccessRole : Component, IAccessRole
    {
        public int RoleKey
        {
            get { object k = PrimaryKey; return k == null ? 0 : Convert.ToInt32(k); }
            set { PrimaryKey = value; }
        }

        public string RoleName { get { return Value("ROLENAME") as string; } }
    }
}
