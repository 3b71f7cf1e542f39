/*
 * Tests how the server dispatches handlers stored as CORE.AGENCYEVENT rows, each row naming a
 * class and a static method. AddHandler inserts a row pointing at a method of the nested Handlers
 * class and returns the key the insert generated. RemoveHandlers deletes a moniker's rows in a
 * finally block, so the shared database keeps no rows from a test. Each test runs inside the
 * fixture site's domain through AgencySite.Run and returns what it saw as one string, which is
 * then compared outside.
 */
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Xunit;

namespace ServerControls.Tests.Agency
{
    /// <summary>The agency event handlers of Core.AGENCYEVENT that formulas and the agency extensions run.</summary>
    public class AgencyEventTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public AgencyEventTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>
        /// The methods the rows name. Each takes its arguments from the call, and the chain methods
        /// record themselves in the list they are given.
        /// </summary>
        public static class Handlers
        {
            public static bool IsBig(IReadOnlyDictionary<string, int> sizes, string name) { return sizes[name] > 10; }
            public static void First(List<string> calls) { calls.Add("first"); }
            /// <summary>
            /// The failing Result it returns is what stops the chain before Third.
            /// </summary>
            public static Result Second(List<string> calls) { calls.Add("second"); return new Result(1, ResultSeverity.Error, "second failed"); }
            public static void Third(List<string> calls) { calls.Add("third"); }
        }

        /// <summary>
        /// eventName may be null, as for a handler a formula calls by its key instead of by event;
        /// RETURNING HANDLERKEY gives back the generated key.
        /// </summary>
        private static int AddHandler(IAccessUser user, string moniker, string eventName, string method)
        {
            object key;
            DataServices.ExecSQLScalar(user.UsersDefaultProvider,
                "INSERT INTO CORE.AGENCYEVENT (MONIKER, EVENTNAME, CLASSNAME, METHODNAME) VALUES (@m, @e, @c, @f) RETURNING HANDLERKEY",
                new DBParameterCollection { new DBParameter("@m", moniker), new DBParameter("@e", eventName), new DBParameter("@c", typeof(Handlers).FullName), new DBParameter("@f", method) },
                out key).Assert();
            return (int)key;
        }

        /// <summary>
        /// Deletes every row of the moniker, whichever event it belongs to.
        /// </summary>
        private static void RemoveHandlers(IAccessUser user, string moniker)
        {
            DataServices.ExecSQLNonSelect(user.UsersDefaultProvider, "DELETE FROM CORE.AGENCYEVENT WHERE MONIKER = @m",
                new DBParameterCollection { new DBParameter("@m", moniker) }).Assert();
        }

        [Fact]
        public void A_formula_runs_its_handler_by_key_and_gives_what_it_returns()
        {
            string seen = m_Site.Run(() =>
            {
                IAccessUser user = AgencySite.Clerk();
                try
                {
                    int key = AddHandler(user, "Tests.Formula", null, "IsBig");
                    object big, small, none;
                    var sizes = new Dictionary<string, int> { { "a", 20 }, { "b", 5 } };
                    // The arguments after the out value are passed to IsBig: with "a" it is 20 >
                    // 10, true; with "b" it is 5, false.
                    ServerApplication.InvokeSpecificEvent(key, user, out big, sizes, "a").Assert();
                    ServerApplication.InvokeSpecificEvent(key, user, out small, sizes, "b").Assert();
                    // A key 1000 past the new one is expected to match no row. A call with one
                    // argument does not fit IsBig's two parameters. Both must come back as failed
                    // Results rather than exceptions, or Run would return exception text.
                    Result missing = ServerApplication.InvokeSpecificEvent(key + 1000, user, out none, sizes, "a");
                    Result wrongArity = ServerApplication.InvokeSpecificEvent(key, user, out none, sizes);
                    return big + " " + small + " " + missing.HasFailed + " " + wrongArity.HasFailed;
                }
                finally
                {
                    RemoveHandlers(user, "Tests.Formula");
                }
            });

            Assert.Equal("True False True True", seen);
        }

        [Fact]
        public void An_event_runs_the_handlers_of_its_moniker_in_key_order_until_one_fails()
        {
            string seen = m_Site.Run(() =>
            {
                IAccessUser user = AgencySite.Clerk();
                try
                {
                    // The three Tests.Record handlers are inserted in the order they are expected
                    // to run; the Tests.Other row must not run for Tests.Record.
                    AddHandler(user, "Tests.Record", "AfterSync", "First");
                    AddHandler(user, "Tests.Record", "AfterSync", "Second");
                    AddHandler(user, "Tests.Record", "AfterSync", "Third");
                    AddHandler(user, "Tests.Other", "AfterSync", "Third");
                    var calls = new List<string>();
                    object value = null;
                    // calls is each handler's single argument. Second fails, so Third is never
                    // reached and the overall result has failed.
                    Result result = ServerApplication.InvokeAllAgencyEvents("Tests.Record", "AfterSync", user, ref value, new object[] { calls });
                    // An event with no rows succeeds and adds nothing to calls.
                    Result nothing = ServerApplication.InvokeAllAgencyEvents("Tests.Record", "BeforeSync", user, ref value, new object[] { calls });
                    return string.Join(",", calls) + " " + result.HasFailed + " " + nothing.IsSuccess;
                }
                finally
                {
                    // Both monikers are removed, including the one whose handler never ran.
                    RemoveHandlers(user, "Tests.Record");
                    RemoveHandlers(user, "Tests.Other");
                }
            });

            Assert.Equal("first,second True True", seen);
        }
    }
}
