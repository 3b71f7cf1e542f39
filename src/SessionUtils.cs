using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.SessionState;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;



namespace Welririx.UI.Web
{
    /// <summary>
    /// Helpers for two stores. Database entries are keyed by session id, applet or instance id and
    /// key. ASP.NET session entries are keyed by a name built from applet id and name.
    /// </summary>
    public static class SessionUtils
    {

        /// <summary>
        /// Joins applet id and name in session keys. For example, applet "A1" and name "Grid" give
        /// "A1|-_-|Grid".
        /// </summary>
        public const string SessionSeparator = "|-_-|";

        /// <summary>
        /// Stores a value in the database session store for the applet's session and instance.
        /// </summary>
        /// <param name="applet">The applet whose session, instance and user are used</param>
        /// <param name="key">generated key stored in the session object for later extraction</param>
        /// <param name="value">value to store associated with the key provided</param>
        public static Result SetDatabaseSessionValue(VisualApplet applet, string key, object value)
        {
            // The context's instance id is stored as the entry's applet id, so each instance keeps
            // its own values.
            return SetDatabaseSessionValue(
                applet.VContext.Session.SessionID,
                applet.VContext.InstanceId,
                key,
                value,
                applet.CurrentUser);
        }

        /// <summary>
        /// Retrieves a value from the database session store for the applet's session and instance.
        /// </summary>
        /// <param name="applet">The applet whose session, instance and user are used</param>
        /// <param name="key">generated key stored in the session object for later extraction</param>
        public static object GetDatabaseSessionValue(VisualApplet applet, string key)
        {
            object obj;

            Result result = GetDatabaseSessionValue(
                applet.VContext.Session,
                applet.VContext.InstanceId,
                key,
                applet.CurrentUser,
                out obj);
            // A failed Result is rethrown as a ResultException, so callers get either the value or
            // an exception.
            if (result.HasFailed)
            {
                throw new ResultException(result);
            }
            return obj;
        }

        public static T GetDatabaseSessionValue<T>(VisualApplet applet, string key)
        {
            // An entry that is not found yields null. With a value type T, unboxing null throws,
            // so use a reference or nullable type.
            return (T)SessionUtils.GetDatabaseSessionValue(applet, key);
        }

        /// <summary>
        /// Stores a value in the database session store.
        /// </summary>
        /// <param name="session">The asp.net session object</param>
        /// <param name="user">The current user executing the command </param>
        /// <param name="key">generated key stored in the session object for later extraction</param>
        /// <param name="value">value to store associated with the key provided</param>
        public static Result SetDatabaseSessionValue(System.Web.SessionState.HttpSessionState session, IAccessUser user, string key, object value)
        {
            // Session-only overloads pass a null applet id. Their entries are therefore kept apart
            // from applet-scoped entries that use the same key.
            return SetDatabaseSessionValue(session.SessionID, null, key, value, user);
        }

        /// <summary>
        /// Stores a value in the database session store under a newly generated key.
        /// </summary>
        /// <param name="session">The asp.net session object</param>
        /// <param name="user">The current user executing the command </param>
        /// <param name="key">generated key stored in the session object for later extraction</param>
        /// <param name="value">value to store associated with the key provided</param>
        public static Result SetDatabaseSessionValue(System.Web.SessionState.HttpSessionState session, IAccessUser user, out string key, object value)
        {
            // The key is a new Guid without dashes, always 32 hex characters.
            key = Guid.NewGuid().ToString().Replace("-", string.Empty);
            return SetDatabaseSessionValue(session.SessionID, null, key, value, user);
        }

        /// <summary>
        /// Retrieves a value from the database session store.
        /// </summary>
        /// <param name="session">The asp.net session object</param>
        /// <param name="user">The current user executing the command </param>
        /// <param name="key">generated key stored in the session object for later extraction</param>
        public static object GetDatabaseSessionValue(System.Web.SessionState.HttpSessionState session, IAccessUser user, string key)
        {
            object obj;

            Result result = GetDatabaseSessionValue(
                session,
                null,
                key,
                user,
                out obj);

            if (result.HasFailed)
            {
                throw new ResultException(result);
            }
            return obj;
        }

        public static T GetDatabaseSessionValue<T>(HttpSessionState session, IAccessUser user, string key)
        {
            return (T)SessionUtils.GetDatabaseSessionValue(session, user, key);
        }





        /// <summary>
        /// Deletes all of the entries in the database originating from the session identification
        /// </summary>
        /// <param name="session">The asp.net session object</param>
        /// <param name="user">The current user executing the command </param>
        public static Result DeleteAllDatabaseSessionValues(HttpSessionState session, IAccessUser user)
        {
            ISessionDataCollection sessions;

            Result result = Result.Success;

            sessions = (ISessionDataCollection)ServerApplication.NewComponent("Welririx.Core.SessionDataCollection", user);

            // Loads every entry of the session whatever its applet id. If the load fails, nothing
            // is deleted and the load result is returned.
            result = sessions.Load(session.SessionID);

            if (result.IsSuccess)
            {
                foreach (ISessionData data in sessions)
                {
                    // Delete results are combined with +=, so one failed delete shows in the
                    // returned result while the rest are still attempted.
                    result += data.Delete();
                }
            }
            return result;
        }


        /// <summary>
        /// Deletes all of the entries in the database originating from the applet's session and instance
        /// </summary>
        /// <param name="applet">The applet whose session, instance and user are used</param>
        public static Result DeleteAllDatabaseSessionValues(VisualApplet applet)
        {
            ISessionDataCollection sessions;

            Result result = Result.Success;

            sessions = (ISessionDataCollection)ServerApplication.NewComponent("Welririx.Core.SessionDataCollection", applet.CurrentUser);

            // Only entries of this session and this instance are loaded and deleted.
            result = sessions.Load(applet.VContext.Session.SessionID, applet.VContext.InstanceId);

            if (result.IsSuccess)
            {
                foreach (ISessionData data in sessions)
                {
                    result += data.Delete();
                }
            }
            return result;
        }


        public static T GetSessionValue<T>(string appletId, string name)
        {
            T obj = default(T);
            // Outside an HTTP request this logs an error and returns default(T) instead of
            // throwing.
            if (HttpContext.Current != null)
            {
                
                // A stored value of another type makes this cast throw InvalidCastException.
                obj = (T)HttpContext.Current.Session[SessionUtils.CreateSessionIdString(appletId, name)];
            }
            else
            {
                ServerApplication.LogEntry("SessionUtils.GetSessionValue", ResultSeverity.Error, 0, "Session is NULL");
            }

            return obj;
        }

        public static void SetSessionValue(string appletId, string name, object value)
        {
            if (HttpContext.Current != null)
            {

                HttpContext.Current.Session[SessionUtils.CreateSessionIdString(appletId, name)] = value;
            }
            else
            {
                ServerApplication.LogEntry("SessionUtils.GetSessionValue", ResultSeverity.Error, 0, "Session is NULL");
            }
        }

        /// <summary>
        /// Works as an upsert. It updates the first matching row or adds a new one, deletes the row
        /// when value is null, and removes extra matching rows.
        /// </summary>
        private static Result SetDatabaseSessionValue(string sessionId, string appletId, string key, object value, IAccessUser user)
        {
            Result result = Result.Success;
            ISessionDataCollection dataCollection
                = (ISessionDataCollection)ServerApplication.NewComponent("Welririx.Core.SessionDataCollection", user);

            // Check to see if any entries exist in the database
            result = dataCollection.Load(sessionId, appletId, key);

            bool newItem = false;

            ISessionData data = null;
            // When rows exist, the first loaded row is the one kept and written.
            if (result.IsSuccess && !result.IsNoDataFound)
            {
                data = (ISessionData)dataCollection[0];
                newItem = false;
            }
            else if (result.IsNoDataFound)
            {
                // Create a new sessionData object depending on whether or not an entry exists in the database
                data = (ISessionData)ServerApplication.NewComponent("Welririx.Core.SessionData", user);
                data.SessionId = sessionId;
                data.AppletId = appletId;
                data.DataKey = key;
                newItem = true;
            }


            // Both branches require a successful load. Otherwise data may still be null and the
            // load result is returned unchanged. A null value on a new item writes nothing.
            if (result.IsSuccess && value == null)
            {
                if (!newItem)
                {
                    result = data.Delete();
                }
                // if it is a new item and we are removing the value, then don't save it to the database.
            }
            else if (result.IsSuccess)
            {
                data.DataValue = value;

                if (newItem)
                {
                    result = data.Add();
                }
                else
                {
                    result = data.Update();
                }
            }

            // if more than one entry returned previously, delete the duplicate entries
            if (result.IsSuccess)
            {
                // Rows after the first are duplicates for the same session, applet and key. For
                // example, with three rows loaded, rows 1 and 2 are deleted. Their results are
                // combined with +=.
                for (int i = 1; i < dataCollection.Count; i++)
                {
                    result += dataCollection[i].Delete();
                }
            }

            return result;
        }

        public static string CreateSessionIdString(string appletId, string name)
        {
            return string.Format("{0}{1}{2}", appletId, SessionSeparator, name);
        }

        private static Result GetDatabaseSessionValue(System.Web.SessionState.HttpSessionState session, string appletId, string key, IAccessUser user, out object value)
        {
            Result result = Result.Success;
            string sessionId = session.SessionID;
            // Check to see if any entries exist in the database
            ISessionDataCollection data = (ISessionDataCollection)ServerApplication.NewComponent("Welririx.Core.SessionDataCollection", user);
            result = data.Load(sessionId, appletId, key);

            if (result.IsNoDataFound)
            {
                value = null;
            }
            else if (result.IsSuccess)
            {
                // If several rows match, only the first row's value is returned.
                value = ((ISessionData)data[0]).DataValue;
            }
            else
            {
                value = null;
            }

            return result;
        }
    }
}
