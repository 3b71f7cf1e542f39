using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Xunit;

namespace ServerControls.Tests.Session
{
    /// <summary>
    /// The database session store (Core.SESSIONDATA) through SessionUtils: values of an applet instance and of the session,
    /// in the signed-in session of a request of the site.
    /// </summary>
    public class SessionStoreTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public SessionStoreTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>An applet instance in the signed-in session of the request (its session id is "test").</summary>
        private static VisualApplet Applet()
        {
            var page = SignedIn.Page();
            VisualApplet applet;
            VisualApplet.GetAppletInstance(out applet, new VisualContext(null, page, null, null, "Welririx.UI.Web.ChoicePageApplet"), page.CurrentUser, false).Assert();
            return applet;
        }

        /// <summary>The rows of the sessions "test" and "other" (session:applet or "-":key), in the order they were made.</summary>
        private static string Rows(IAccessUser user)
        {
            System.Data.DataSet rows;
            // Rows are ordered by SESSIONDATAKEY, so the string follows the order of insertion.
            // Only the sessions "test" and "other" are read.
            DataServices.ExecSQL(user.UsersDefaultProvider, "SELECT SESSIONID, APPLETID, DATAKEY FROM CORE.SESSIONDATA WHERE SESSIONID IN ('test', 'other') ORDER BY SESSIONDATAKEY",
                null, out rows).Assert();
            var seen = new System.Collections.Generic.List<string>();
            // Each row is written as session, then "applet" or "-", then key. A null APPLETID
            // marks a value of the session itself.
            foreach (System.Data.DataRow row in rows.Tables[0].Rows) seen.Add(row[0] + ":" + (row[1] is System.DBNull ? "-" : "applet") + ":" + row[2]);
            return string.Join(",", seen);
        }

        private static void Forget(IAccessUser user)
        {
            // Tests call this before they start so rows left by earlier runs do not show up in
            // Rows, and most call it again at the end.
            DataServices.ExecSQLNonSelect(user.UsersDefaultProvider, "DELETE FROM CORE.SESSIONDATA WHERE SESSIONID IN ('test', 'other')", null);
        }

        [Fact]
        public void A_value_of_an_applet_instance_is_kept_in_the_database_read_back_and_deleted_with_the_instances_values()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                Forget(applet.CurrentUser);
                SessionUtils.SetDatabaseSessionValue(applet, "filter", new System.Collections.Generic.List<int> { 3, 5 }).Assert();
                var kept = SessionUtils.GetDatabaseSessionValue<System.Collections.Generic.List<int>>(applet, "filter");
                string stored = Rows(applet.CurrentUser);
                SessionUtils.DeleteAllDatabaseSessionValues(applet).Assert();
                // After the delete, the read gives nothing, which prints as "[]". Rows is then
                // empty, which leaves the trailing space in the expected string.
                return string.Join("+", kept) + " " + stored + " [" + SessionUtils.GetDatabaseSessionValue(applet, "filter") + "] " + Rows(applet.CurrentUser);
            });

            Assert.Equal("3+5 test:applet:filter [] ", seen);
        }

        [Fact]
        public void Setting_no_value_deletes_the_kept_one_and_stores_nothing_new()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                Forget(applet.CurrentUser);
                SessionUtils.SetDatabaseSessionValue(applet, "a", "x").Assert();
                // Setting null removes the existing "a".
                SessionUtils.SetDatabaseSessionValue(applet, "a", null).Assert();
                // Setting null under a key that was never set adds no row.
                SessionUtils.SetDatabaseSessionValue(applet, "b", null).Assert();
                return "[" + Rows(applet.CurrentUser) + "] [" + SessionUtils.GetDatabaseSessionValue(applet, "a") + "]";
            });

            Assert.Equal("[] []", seen);
        }

        [Fact]
        public void Setting_a_value_kept_twice_under_one_key_leaves_one()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                IAccessUser user = applet.CurrentUser;
                Forget(user);
                SessionUtils.SetDatabaseSessionValue(applet, "a", "x").Assert();
                // This copies the row straight in SQL to make a duplicate under one key. The next
                // set must collapse the two rows into one.
                DataServices.ExecSQLNonSelect(user.UsersDefaultProvider, "INSERT INTO CORE.SESSIONDATA (SESSIONID, APPLETID, DATAKEY, DATAVALUE) " +
                    "SELECT SESSIONID, APPLETID, DATAKEY, DATAVALUE FROM CORE.SESSIONDATA WHERE SESSIONID = 'test'", null).Assert();
                string twice = Rows(user);
                SessionUtils.SetDatabaseSessionValue(applet, "a", "x").Assert();
                string once = Rows(user);
                Forget(user);
                return twice + " " + once;
            });

            Assert.Equal("test:applet:a,test:applet:a test:applet:a", seen);
        }

        [Fact]
        public void Deleting_the_values_of_a_session_deletes_those_of_its_applets_and_leaves_other_sessions()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                IAccessUser user = applet.CurrentUser;
                Forget(user);
                string key;
                // The session overload makes the key itself and hands it back. The test expects 32
                // lowercase hex digits.
                SessionUtils.SetDatabaseSessionValue(applet.VContext.Session, user, out key, 42).Assert();
                SessionUtils.SetDatabaseSessionValue(applet, "a", "x").Assert();
                // This row belongs to another session and has no applet id. It must survive the
                // delete.
                DataServices.ExecSQLNonSelect(user.UsersDefaultProvider, "INSERT INTO CORE.SESSIONDATA (SESSIONID, DATAKEY) VALUES ('other', 'k')", null).Assert();
                object kept = SessionUtils.GetDatabaseSessionValue(applet.VContext.Session, user, key);
                SessionUtils.DeleteAllDatabaseSessionValues(applet.VContext.Session, user).Assert();
                string left = Rows(user);
                Forget(user);
                return kept + " " + System.Text.RegularExpressions.Regex.IsMatch(key, "^[0-9a-f]{32}$") + " " + left;
            });

            Assert.Equal("42 True other:-:k", seen);
        }

        [Fact]
        public void A_value_set_again_replaces_the_kept_one()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                Forget(applet.CurrentUser);
                SessionUtils.SetDatabaseSessionValue(applet, "a", "first").Assert();
                SessionUtils.SetDatabaseSessionValue(applet, "a", "second").Assert();
                object value = SessionUtils.GetDatabaseSessionValue(applet, "a");
                Forget(applet.CurrentUser);
                return (string)value;
            });

            Assert.Equal("second", seen);
        }

        [Fact]
        public void A_value_of_the_session_and_one_of_an_applet_under_the_same_key_are_kept_apart()
        {
            string seen = SignedIn.In(m_Site, () =>
            {
                VisualApplet applet = Applet();
                IAccessUser user = applet.CurrentUser;
                Forget(user);
                SessionUtils.SetDatabaseSessionValue(applet, "a", "applet").Assert();
                // The same key "a" is used at session level, apart from the applet's "a".
                SessionUtils.SetDatabaseSessionValue(applet.VContext.Session, user, "a", "session").Assert();
                string values = SessionUtils.GetDatabaseSessionValue(applet, "a") + " " + SessionUtils.GetDatabaseSessionValue(applet.VContext.Session, user, "a");
                Forget(user);
                return values;
            });

            Assert.Equal("applet session", seen);
        }
    }
}
