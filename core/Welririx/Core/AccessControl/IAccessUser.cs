using System;
using System.Security.Principal;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Prefs;

namespace Welririx.Core.AccessControl
{
    /// <summary>A user of the application: a row of Core.USERS, with rights through its roles.</summary>
    public interface IAccessUser : IComponent
    {
        int UserKey { get; set; }
        string UserName { get; }
        Employee Employee { get; }
        UserPreferences Preferences { get; }
        /// <summary>The provider the user signed in through.</summary>
        CDBProvider UsersDefaultProvider { get; }
        bool HasAccess(int accessId);
        bool HaveAccRight(string right, string alternative);
        bool HasLicense(string license);
        bool HasPurchasedServerLicense(string license);
        bool HasAssignedServerLicense(string license);
        Result GetRoleKeys(ref int[] roleKeys);
        IAccessUser CloneUser();
        Result LoadByNTUserName(IIdentity identity);
        Result Login(IIdentity identity, string sessionId, bool autoLogin);
        Result Logout(IIdentity identity, string sessionId, bool endSession);
    }

    /// <summary>A role that rights are granted to: a row of Core.ACCESSROLE.</summary>
    public interface IAccessRole : IComponent
    {
        int RoleKey { get; set; }
        string RoleName { get; }
    }

    /// <summary>The employee a user is, from the user's row.</summary>
    public class Employee
    {
        public Employee(string employeeId, string fullName)
        {
            EmployeeID = employeeId;
            Contact = new EmployeeContact(fullName);
        }

        public string EmployeeID { get; private set; }
        public EmployeeContact Contact { get; private set; }
    }

    public class EmployeeContact
    {
        public EmployeeContact(string fullName) { Identity = new ContactIdentity(fullName); }
        public ContactIdentity Identity { get; private set; }
    }

    public class ContactIdentity
    {
        public ContactIdentity(string fullName) { FullName = fullName; }
        public string FullName { get; private set; }
    }
}
