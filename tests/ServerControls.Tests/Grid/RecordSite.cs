using System;
using System.Data;
using System.Linq;
using System.Web;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Core.Data;

namespace ServerControls.Tests.Grid
{
    /// <summary>
    /// The start's record page (Record.aspx, Welririx.Start.RecordApplet) in an <see cref="AgencySite"/>, one browser session:
    /// Open.aspx opens the applet on a record (the first rule of the browser), Rule.aspx runs a rule as the rule endpoint
    /// (ProcessMessage) does with the posted fields, here given in the query.
    /// </summary>
    public sealed class RecordSite : IDisposable
    {
        public const string Monk = "Welririx.Start.RecordApplet";
        public AgencySite Site { get; private set; }

        public RecordSite()
        {
            Site = new AgencySite();
        }

        /// <summary>Opens the record applet on the record: its instance id.</summary>
        public string OpenRecord(int key)
        {
            return Site.Get("Open.aspx", "monk=" + Monk + "&args=" + Enc("<PARAM val='" + key + "' type='System.Int32'/>"));
        }

        /// <summary>The record page of the applet instance.</summary>
        public string Page(string apid, string vid)
        {
            return Site.Get("Record.aspx", "monk=" + Monk + "&apid=" + Enc(apid) + "&vid=" + vid);
        }

        /// <summary>The script answering the rule.</summary>
        public string Post(string apid, string method, string vid, string src, string data, string args)
        {
            return Site.Get("Rule.aspx", "monk=" + Monk + "&apid=" + Enc(apid) + "&method=" + method + "&vid=" + vid +
                (src == null ? "" : "&src=" + Enc(src)) + (data == null ? "" : "&data=" + Enc(data)) + (args == null ? "" : "&args=" + Enc(args)));
        }

        /// <summary>A new record of the start with the notes (in display order): its key. <see cref="Delete"/> takes it away.</summary>
        public static int NewRecord(string name, params string[] notes)
        {
            CDBProvider provider = SignedIn.Clerk().UsersDefaultProvider;
            object key;
            DataServices.ExecSQLScalar(provider, "INSERT INTO START.RECORD (NAME, STATUS, RECORDTYPE) VALUES (@n, 'Open', 1) RETURNING RECORDKEY",
                new DBParameterCollection { new DBParameter("@n", name) }, out key).Assert();
            for (int i = 0; i < notes.Length; i++)
                DataServices.ExecSQLNonSelect(provider, "INSERT INTO START.RECORDNOTE (RECORDKEY, NOTE, DISPLAYORDER) VALUES (@k, @n, @o)",
                    new DBParameterCollection { new DBParameter("@k", key), new DBParameter("@n", notes[i]), new DBParameter("@o", i + 1) }).Assert();
            return (int)key;
        }

        /// <summary>The record's notes as "note:order", in display order.</summary>
        public static string Notes(int record)
        {
            DataSet data;
            DataServices.ExecSQL(SignedIn.Clerk().UsersDefaultProvider, "SELECT NOTE, DISPLAYORDER FROM START.RECORDNOTE WHERE RECORDKEY = @k ORDER BY DISPLAYORDER, NOTE",
                new DBParameterCollection { new DBParameter("@k", record) }, out data);
            return data == null ? "" : string.Join(",", System.Linq.Enumerable.Select(data.Tables[0].Rows.Cast<System.Data.DataRow>(), r => r[0] + ":" + r[1]));
        }

        public static void Delete(int record)
        {
            DataServices.ExecSQLNonSelect(SignedIn.Clerk().UsersDefaultProvider, "DELETE FROM START.RECORD WHERE RECORDKEY = @k",
                new DBParameterCollection { new DBParameter("@k", record) });
        }

        private static string Enc(string s) { return HttpUtility.UrlEncode(s); }

        public void Dispose() { Site.Dispose(); }
    }
}
