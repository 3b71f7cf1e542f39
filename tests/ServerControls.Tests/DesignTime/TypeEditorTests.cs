/*
 * Drives the controls' type editors the way the property grid does, through PropertyGridEntry.
 * Each test puts a control on a Welririx Page whose Applet is ChoicePageApplet and makes an entry
 * for one property. It passes a callback that plays the user's actions once the dialog or
 * drop-down is shown. Finally it checks the value the editor gives back and what the callback saw
 * in the dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Welririx.Core.Attachments;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;
using Button = System.Windows.Forms.Button;
using CheckBox = Welririx.UI.Web.Controls.CheckBox;
using GroupBox = Welririx.UI.Web.Controls.GroupBox;
using Label = Welririx.UI.Web.Controls.Label;
using Page = Welririx.UI.Web.Controls.Page;
using Splitter = Welririx.UI.Web.Controls.Splitter;
using WebButton = Welririx.UI.Web.Controls.Button;
using WebGrid = Welririx.UI.Web.Controls.Grid;

namespace ServerControls.Tests.DesignTime
{
    /// <summary>
    /// The type editors of the controls' properties and their dialogs, driven as Visual Studio's property grid drives
    /// them: the editor that the property names edits the value through the editor service, and the user acts in the
    /// dialog or drop-down that it shows.
    /// </summary>
    public class TypeEditorTests
    {
        /// <summary>
        /// The applet name the pages carry; the dialogs show it after "Applet: ".
        /// </summary>
        private static readonly string Applet = typeof(ChoicePageApplet).FullName;

        /// <summary>
        /// The control is added to a page that names the applet, so an editor that looks through
        /// the control's page finds it.
        /// </summary>
        private static T OnPage<T>(T control) where T : System.Web.UI.Control
        {
            new Page { Applet = Applet }.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The named child is cast to a Windows Forms Button (aliased above) so that PerformClick
        /// can close the dialog with that button's result.
        /// </summary>
        private static Button ButtonOf(Control dialog, string name) => (Button)dialog.Controls[name];

        [Fact]
        public void The_rule_editor_lists_the_rules_of_the_pages_applet_and_gives_back_the_one_chosen()
        {
            // OnSelectRuleId starts as Rule_SwapTab so the test can check that the dialog opens
            // with it preselected.
            WebGrid grid = OnPage(new WebGrid { ID = "Notes", OnSelectRuleId = "Rule_SwapTab" });
            string[] labels = null, rules = null;
            string preselected = null;
            var entry = new PropertyGridEntry(grid, "OnSelectRuleId", dialog =>
            {
                labels = new[] { dialog.Text, dialog.Controls["lblApplet"].Text, dialog.Controls["lblEvent"].Text };
                var list = (ComboBox)dialog.Controls["RuleList"];
                rules = list.Items.Cast<string>().ToArray();
                preselected = (string)list.SelectedItem;
                list.SelectedItem = "DefaultSaveRule";
                // OK closes the modal dialog, and the editor then returns the item selected just
                // before.
                ButtonOf(dialog, "btnOK").PerformClick();
            });

            Assert.Equal("DefaultSaveRule", entry.Edit(grid.OnSelectRuleId));
            Assert.Equal(new[] { "Choose Rule", "Applet: " + Applet, "Event: OnSelectRuleId" }, labels);
            Assert.Equal("Rule_SwapTab", preselected);
            // The list holds only rules: InitView, ToString and property getters (get_ methods)
            // must not appear.
            Assert.DoesNotContain(rules, r => r == "InitView" || r == "ToString" || r.StartsWith("get_"));
        }

        [Fact]
        public void The_bind_dialog_shows_a_types_members_as_a_tree_and_gives_back_the_dotted_path_of_the_one_chosen()
        {
            // Through the bind editor: the dialog of the page's applet; cancelled, the bind stays.
            EditBox box = OnPage(new EditBox { ID = "Catalog", Bind = "Catalog.CatalogID" });
            string applet = null;
            var entry = new PropertyGridEntry(box, "Bind", dialog =>
            {
                applet = dialog.Controls["lblApplet"].Text;
                // Cancel leaves the bind as it was, so Edit returns the old value.
                ButtonOf(dialog, "btnCancel").PerformClick();
            });
            Assert.Equal("Catalog.CatalogID", entry.Edit(box.Bind));
            Assert.Equal("Applet: " + Applet, applet);

            // The dialog of a bound type (an interface: its base interfaces' members too) opens on the current bind; the
            // user opens a member and picks one of its members.
            string selected = null;
            // The dialog binds against IAttachment and opens on the current bind; Result is read
            // after it closes.
            var bindDialog = new BindDialog(box, BindDialog.BindType.Primitive, typeof(IAttachment), box.Bind);
            entry = new PropertyGridEntry(box, "Bind", dialog =>
            {
                var tree = (TreeView)dialog.Controls["Properties"];
                // The tree's FullPath uses a backslash separator, so the bind Catalog.CatalogID
                // opens as Catalog\CatalogID.
                selected = tree.SelectedNode.FullPath;
                TreeNode business = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "BusinessObject");
                // The member is expanded before one of its members is picked; the dotted Result
                // follows the path BusinessObject → PrettyName.
                business.Expand();
                tree.SelectedNode = business.Nodes.Cast<TreeNode>().Single(n => n.Text == "PrettyName");
                ButtonOf(dialog, "btnOk").PerformClick();
            });
            Assert.Equal(DialogResult.OK, entry.ShowDialog(bindDialog));
            Assert.Equal("Catalog\\CatalogID", selected);
            Assert.Equal("BusinessObject.PrettyName", bindDialog.Result);

            // A check box binds to a Boolean.
            CheckBox check = OnPage(new CheckBox { ID = "Empty" });
            // A null current bind: the top-level Boolean member IsNullRec is picked directly.
            bindDialog = new BindDialog(check, BindDialog.BindType.Primitive, typeof(IAttachment), null);
            entry = new PropertyGridEntry(check, "Bind", dialog =>
            {
                var tree = (TreeView)dialog.Controls["Properties"];
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "IsNullRec");
                ButtonOf(dialog, "btnOk").PerformClick();
            });
            Assert.Equal(DialogResult.OK, entry.ShowDialog(bindDialog));
            Assert.Equal("IsNullRec", bindDialog.Result);
        }

        [Fact]
        public void The_drop_down_editors_list_the_ids_of_a_controls_children_and_give_back_the_one_clicked()
        {
            string[] listed = null;
            // The callback records each listed item's text and selects the item at the click
            // index. An editor passed in is used in place of the one the property's attribute
            // names.
            object Pick(object instance, string property, object value, int click, System.Drawing.Design.UITypeEditor editor = null)
            {
                var entry = new PropertyGridEntry(instance, property, control =>
                {
                    var list = (ListBox)control;
                    listed = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    list.SelectedIndex = click;
                });
                return (editor ?? entry.Editor).EditValue(entry, entry, value);
            }

            // A grid's column, from the grid or from one of its columns.
            WebGrid grid = OnPage(new WebGrid { ID = "Notes" });
            grid.Columns.Add(new GridColumn { ID = "NOTE", DisplayName = "Note" });
            grid.Columns.Add(new GridColumn { ID = "DISPLAYORDER", DisplayName = "Order" });
            // Columns are listed as "ID (DisplayName)", and click 1 gives DISPLAYORDER.
            Assert.Equal("DISPLAYORDER", Pick(grid, "SortColumn", "NOTE", 1));
            Assert.Equal(new[] { "NOTE (Note)", "DISPLAYORDER (Order)" }, listed);
            // From a column, ZoomColumn lists its grid's columns; click 0 gives NOTE.
            Assert.Equal("NOTE", Pick(grid.Columns[1], "ZoomColumn", "", 0));

            // A group box's edit box (its collapsed title) and button.
            var groupBox = OnPage(new GroupBox { ID = "Main" });
            groupBox.Controls.Add(new EditBox { ID = "NAME" });
            groupBox.Controls.Add(new Label { ID = "CAPTION" });
            groupBox.Controls.Add(new EditBox { ID = "STATUS" });
            groupBox.Controls.Add(new WebButton { ID = "Save" });
            Assert.Equal("STATUS", Pick(groupBox, "CollapseTitleControl", "NAME", 1));
            // The label and the button are left out, so only the two edit boxes are listed.
            Assert.Equal(new[] { "NAME", "STATUS" }, listed);
            // The header-button editor lists the buttons, and Save is the only one, at index 0.
            Assert.Equal("Save", Pick(groupBox, "HeaderButtonStrings", "", 0, new GroupBoxButtonSelectionEditor()));

            // A splitter's group box.
            var splitter = OnPage(new Splitter { ID = "Split" });
            splitter.Controls.Add(new GroupBox { ID = "Left" });
            splitter.Controls.Add(new GroupBox { ID = "Right" });
            Assert.Equal("Right", Pick(splitter, "RightSideGroupBox", "", 1, new SplitterSelector()));
            // Only the splitter's group boxes are listed, in the order they were added.
            Assert.Equal(new[] { "Left", "Right" }, listed);
        }

        [Fact]
        public void The_search_ranges_collection_editor_shows_its_edit_boxes_and_keeps_the_order_the_user_gives_them()
        {
            var range = OnPage(new SearchRange { ID = "Opened" });
            range.Items.Add(new EditBox { ID = "From" });
            range.Items.Add(new EditBox { ID = "To" });
            int members = 0;
            var entry = new PropertyGridEntry(range, "Items", form =>
            {
                // The collection editor's form has a single ListBox, holding the two edit boxes.
                var list = form.Controls.OfType<ListBox>().Single();
                members = list.Items.Count;
                // The selection is cleared first so that only the second item is selected when Up
                // moves it.
                list.ClearSelected();
                list.SelectedIndex = 1;
                form.Controls.OfType<Button>().Single(b => b.Text == "Up").PerformClick();
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            });

            // The editor gives back the same collection, reordered in place, so From and To swap.
            Assert.Same(range.Items, entry.Edit(range.Items));
            Assert.Equal(2, members);
            Assert.Equal(new[] { "To", "From" }, range.Items.Cast<EditBox>().Select(b => b.ID));
        }

        [Fact]
        public void The_menu_command_and_tree_node_editors_give_the_value_back()
        {
            // Each passes the edit to the base editor, which keeps the value (it called itself until the stack overflowed).
            var command = new MenuCommand();
            // With no property, Editor reads the [Editor] on the instance's type, and the null
            // callback is fine because no dialog is shown.
            Assert.Same(command, new PropertyGridEntry(command, null, null).Edit(command));
            var node = new TreeNodeWeb();
            Assert.Same(node, new PropertyGridEntry(node, null, null).Edit(node));
        }
    }
}
