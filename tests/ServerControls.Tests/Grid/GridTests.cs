/*
 * Drives the record page's notes grid end to end through the RecordSite fixture. Each test creates
 * a record with notes numbered from 1 and opens it on a page under its own view id. It then posts
 * a grid state built by Grid, with insert, change, delete or filter elements, and compares both
 * the notes stored for the record and the script sent back. Dataset cuts the refreshed rows out of
 * that script so they can be compared in order. Every test deletes its records in finally, so a
 * failed assertion leaves no notes for the next test.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ServerControls.Tests.Grid
{
    /// <summary>
    /// The record page's notes grid (NotesGrid, bound to Record.RecordNoteCollection): its rows through the grid state, and the
    /// rows the browser posts back with the grid's rule (HandleGridEvents) saved to START.RECORDNOTE, each answered by the
    /// grid's refresh (CmdModifyGrid) with the posted sort, filter and page.
    /// </summary>
    public class GridTests : IClassFixture<RecordSite>
    {
        private readonly RecordSite m_Site;

        public GridTests(RecordSite site)
        {
            m_Site = site;
        }

        /// <summary>The page's notes grid as the browser posts it (GridStateConverter's form), inside the record's component.</summary>
        internal static string Grid(string apid, string dataId, string attributes, string rows)
        {
            // The applet id goes on both COMP and GRID, and the data id read from the opened page
            // goes in did. NOTE is the primary column, so changes and deletions name a row by its
            // note text. The attributes string is inserted as it stands, for example
            // "scl='DISPLAYORDER' sas='False'" for the sort.
            return "<DATA><COMP id='Record' apid='" + apid + "'><GRID name='NotesGrid' apid='" + apid + "' monk='" + RecordSite.Monk +
                   "' dest='Record.RecordNoteCollection' did='" + dataId + "' " + attributes + "><COLS><COL id='NOTE' bind='NOTE' type='System.String' primary='true'/>" +
                   "<COL id='DISPLAYORDER' bind='DISPLAYORDER' type='System.Int32'/></COLS>" + rows + "</GRID></COMP></DATA>";
        }

        /// <summary>Opens the record on its page: the applet id and the grid's data id.</summary>
        private string[] Open(int record, string vid, out string html)
        {
            string apid = m_Site.OpenRecord(record);
            html = m_Site.Page(apid, vid);
            // The data id is taken from the page's 'DataID' entry; if that entry is missing, the
            // failed match gives an empty string.
            return new[] { apid, Regex.Match(html, "'DataID': \"([^\"]+)\"").Groups[1].Value };
        }

        /// <summary>The rows of the grid refresh in the answer.</summary>
        private static string Dataset(string script)
        {
            // The lazy match stops at the first "],'SessionID'", so only the refresh's row array
            // is captured; on no match, the assert fails and shows the whole script.
            Match refresh = Regex.Match(script, @"'dataset': \[(.*?)\],'SessionID'");
            Assert.True(refresh.Success, script);
            return refresh.Groups[1].Value;
        }

        [Fact]
        public void The_notes_grid_shows_the_notes_and_a_posted_new_note_is_saved_and_sent_back_with_them()
        {
            int record = RecordSite.NewRecord("Grid add", "Plans received.");
            try
            {
                string html;
                string[] ids = Open(record, "VID_21", out html);
                // Before the post, the page holds the record's single note with display order 1.
                Assert.Contains("'dataset': [{'NOTE': \"Plans received.\",'DISPLAYORDER': 1}]", html);

                // The arguments are the applet id, the rule, the view id, the control name and the
                // posted grid state, with no extra parameters.
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_21", "NotesGrid",
                    Grid(ids[0], ids[1], "", "<INS auto='true'><ADD id='NOTE' val='Permit issued.'/><ADD id='DISPLAYORDER' val='2'/></INS>"), null);

                // Notes lists the stored rows as "note:order" pairs joined by commas.
                Assert.Equal("Plans received.:1,Permit issued.:2", RecordSite.Notes(record));
                Assert.Contains("var grid = GetView('VID_21').getControl('NotesGrid', 'ipsDataGrid');if(grid) grid.refresh({'removeAllRows': true,'keyColumn': \"NOTE\"", script);
                Assert.Contains("'acceptEdits': true", script);
                Assert.Equal("{'NOTE': \"Plans received.\",'DISPLAYORDER': 1},{'NOTE': \"Permit issued.\",'DISPLAYORDER': 2}", Dataset(script));
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void A_changed_note_is_written_and_the_refresh_comes_in_the_posted_sort_order()
        {
            int record = RecordSite.NewRecord("Grid change", "One", "Two", "Three");
            try
            {
                string html;
                string[] ids = Open(record, "VID_22", out html);
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_22", "NotesGrid",
                    Grid(ids[0], ids[1], "scl='DISPLAYORDER' sas='False'", "<CHG auto='true'><UPD id='NOTE' val='One'/><UPD id='DISPLAYORDER' val='7'/></CHG>"), null);

                Assert.Equal("Two:2,Three:3,One:7", RecordSite.Notes(record));
                Assert.Equal("{'NOTE': \"One\",'DISPLAYORDER': 7},{'NOTE': \"Three\",'DISPLAYORDER': 3},{'NOTE': \"Two\",'DISPLAYORDER': 2}", Dataset(script));
                Assert.Contains("'sortOptions': [{'id': \"DISPLAYORDER\",'sortOptions': {'sortAsc': false,", script);
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void A_deleted_note_is_deleted_and_left_out_of_the_refresh()
        {
            int record = RecordSite.NewRecord("Grid delete", "One", "Two");
            try
            {
                string html;
                string[] ids = Open(record, "VID_23", out html);
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_23", "NotesGrid",
                    Grid(ids[0], ids[1], "", "<DLT val='One' type='System.String' auto='True'/>"), null);

                Assert.Equal("Two:2", RecordSite.Notes(record));
                Assert.Equal("{'NOTE': \"Two\",'DISPLAYORDER': 2}", Dataset(script));
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void A_new_note_repeating_a_note_of_the_unique_key_column_is_refused_with_a_message_and_not_saved()
        {
            int record = RecordSite.NewRecord("Grid unique", "One");
            try
            {
                string html;
                string[] ids = Open(record, "VID_24", out html);
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_24", "NotesGrid",
                    Grid(ids[0], ids[1], "", "<INS auto='true'><ADD id='NOTE' val='One'/><ADD id='DISPLAYORDER' val='2'/></INS>"), null);

                // The second "One" is refused, the stored note stays alone, and no refresh is sent
                // after the validation message.
                Assert.Equal("One:1", RecordSite.Notes(record));
                Assert.Contains("setValidationMsg(\"NotesGrid!NOTE\",\"Note must have a unique value\"", script);
                Assert.DoesNotContain("grid.refresh", script);
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void Changed_notes_are_saved_together_or_not_at_all()
        {
            int record = RecordSite.NewRecord("Grid batch", "One", "Two");
            try
            {
                string html;
                string[] ids = Open(record, "VID_25", out html);
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_25", "NotesGrid", Grid(ids[0], ids[1], "",
                    "<CHG auto='true'><UPD id='NOTE' val='One'/><UPD id='DISPLAYORDER' val='5'/></CHG><CHG auto='true'><UPD id='NOTE' val='Two'/><UPD id='DISPLAYORDER' val='second'/></CHG>"), null);

                Assert.Equal("One:1,Two:2", RecordSite.Notes(record));
                Assert.Contains("openErrorMsg(", script);
                Assert.DoesNotContain("grid.refresh", script);
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void Deleting_a_note_that_is_not_in_the_grid_fails_and_the_other_deletion_is_undone()
        {
            int record = RecordSite.NewRecord("Grid missing", "One", "Two");
            try
            {
                string html;
                string[] ids = Open(record, "VID_26", out html);
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_26", "NotesGrid", Grid(ids[0], ids[1], "",
                    "<DLT val='One' type='System.String' auto='True'/><DLT val='Gone' type='System.String' auto='True'/>"), null);

                // "Gone" is not in the grid, and the deletion of "One" is undone with it.
                Assert.Equal("One:1,Two:2", RecordSite.Notes(record));
                Assert.Contains("item with a key of Gone", script);
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void The_refresh_sends_the_posted_page_of_a_long_list_with_its_paging()
        {
            // This creates thirty notes, "Note 1" to "Note 30", with display orders 1 to 30.
            int record = RecordSite.NewRecord("Grid pages", Enumerable.Range(1, 30).Select(i => "Note " + i).ToArray());
            try
            {
                string html;
                string[] ids = Open(record, "VID_27", out html);
                // cpg='1' asks for page 1, sorted by DISPLAYORDER ascending. After Note 30 moves
                // to order 31, the expected page is the 26th to 30th rows.
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_27", "NotesGrid", Grid(ids[0], ids[1], "cpg='1' scl='DISPLAYORDER' sas='True'",
                    "<CHG auto='true'><UPD id='NOTE' val='Note 30'/><UPD id='DISPLAYORDER' val='31'/></CHG>"), null);

                Assert.Contains("'currentPage': 1,", script);
                Assert.Contains("'currentlyPaging': true", script);
                // Range(26, 4) gives Notes 26 to 29 with their own orders, followed by Note 30 at
                // its new order 31.
                Assert.Equal(string.Join(",", Enumerable.Range(26, 4).Select(i => "{'NOTE': \"Note " + i + "\",'DISPLAYORDER': " + i + "}")) + ",{'NOTE': \"Note 30\",'DISPLAYORDER': 31}", Dataset(script));
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void The_refresh_leaves_out_the_rows_that_the_posted_filter_refuses()
        {
            int record = RecordSite.NewRecord("Grid filter", "One", "Two", "Three", "Four");
            try
            {
                string html;
                string[] ids = Open(record, "VID_28", out html);
                // The filter's '>=' is escaped as &gt;= inside the XML attribute. "One" changed to
                // 5 passes the filter, and "Two" at order 2 is left out.
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_28", "NotesGrid", Grid(ids[0], ids[1], "",
                    "<FLT id='DISPLAYORDER' op='&gt;=' val='3'/><CHG auto='true'><UPD id='NOTE' val='One'/><UPD id='DISPLAYORDER' val='5'/></CHG>"), null);

                string rows = Dataset(script);
                // Counting 'NOTE' counts the rows. Each row is then checked with Contains because
                // no sort is posted, so the order is not fixed.
                Assert.Equal(3, Regex.Matches(rows, "'NOTE'").Count);
                Assert.Contains("{'NOTE': \"One\",'DISPLAYORDER': 5}", rows);
                Assert.Contains("{'NOTE': \"Three\",'DISPLAYORDER': 3}", rows);
                Assert.Contains("{'NOTE': \"Four\",'DISPLAYORDER': 4}", rows);
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void A_filtered_refresh_keeps_the_posted_sort()
        {
            int record = RecordSite.NewRecord("Grid filter sort", "One", "Two", "Three", "Four");
            try
            {
                string html;
                string[] ids = Open(record, "VID_29", out html);
                // scl='NOTE' with no sas sorts ascending by note text: Four, One, Three.
                string script = m_Site.Post(ids[0], "HandleGridEvents", "VID_29", "NotesGrid", Grid(ids[0], ids[1], "scl='NOTE'",
                    "<FLT id='DISPLAYORDER' op='&gt;=' val='3'/><CHG auto='true'><UPD id='NOTE' val='One'/><UPD id='DISPLAYORDER' val='5'/></CHG>"), null);

                Assert.Equal("{'NOTE': \"Four\",'DISPLAYORDER': 4},{'NOTE': \"One\",'DISPLAYORDER': 5},{'NOTE': \"Three\",'DISPLAYORDER': 3}", Dataset(script));
            }
            finally
            {
                RecordSite.Delete(record);
            }
        }

        [Fact]
        public void The_next_record_shows_its_own_notes_in_the_grid()
        {
            int record = RecordSite.NewRecord("Grid first", "First A", "First B");
            int next = RecordSite.NewRecord("Grid next", "Second A");
            try
            {
                string html;
                string[] ids = Open(record, "VID_30", out html);
                // The next-button rule is posted with an empty grid and two parameters, the next
                // record's key and False. The answer refreshes the grid with that record's notes.
                string script = m_Site.Post(ids[0], "InfoNextButtonClicked", "VID_30", "NextButton", Grid(ids[0], ids[1], "", ""),
                    "<PARAM val='" + next + "' type='System.Int32'/><PARAM val='False' type='System.Boolean'/>");

                Assert.Equal("{'NOTE': \"Second A\",'DISPLAYORDER': 1}", Dataset(script));
            }
            finally
            {
                RecordSite.Delete(record);
                RecordSite.Delete(next);
            }
        }
    }
}
