using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The files history tab: a file's transaction history and the record of a history row.
    /// </summary>
    public class FilesHistoryTests
    {
        [Fact]
        public void AFileListsItsAddsUpdatesAndDeletesAndShowsTheRecordsFields()
        {
            string folder = StandInServer.Folder;
            File.WriteAllLines(Path.Combine(folder, "parts.def"), new[] {
                "record fixed", "field partno INT4", "field name FSTRING 12", "field qty INT2", "index partno nodup partno" });
            File.WriteAllText(Path.Combine(folder, "parts.dat"), "1|bolt|40\n3|washer|7\n");
            // These five entries give six grid rows, because the update yields both a new and an
            // old image. The last entry's transaction number, 3000000000, is larger than
            // int.MaxValue.
            File.WriteAllLines(Path.Combine(folder, "history.txt"), new[] {
                "2026-03-01T10:00:00 1 add parts.dat 0 ADMIN CONSOLE 1 | 1|bolt|50",
                "2026-03-01T10:01:00 2 add parts.dat 100 GUEST LAPTOP 2 | 2|nut|15",
                "2026-03-01T10:02:00 3 update parts.dat 0 GUEST LAPTOP 2 | 1|bolt|40",
                "2026-03-01T10:03:00 4 delete parts.dat 100 ADMIN CONSOLE 1 | 2|nut|15",
                "2026-03-01T10:04:00 3000000000 add parts.dat 10 ADMIN CONSOLE 1 | 3|washer|7" });

            using (Form1 form = FormTests.NewForm("ADMIN", "secret"))
            {
                Assert.True((bool)FormTests.Call(form, "Login", false));
                FormTests.Call(form, "SetupHistoryGrid");
                DataGridView grid = FormTests.Get<DataGridView>(form, "filesHistoryGrid");
                ToolStripStatusLabel status = FormTests.Get<ToolStripStatusLabel>(form, "readyToolStripStatusLabel");

                // all data files with Data checked, as the tab opens
                FormTests.Call(form, "refreshBT_Click", null, null);
                Assert.StartsWith("Ready", status.Text);
                // Six rows for parts.dat with every data file listed: four single entries plus two
                // for the update.
                Assert.Equal(6, grid.Rows.Cast<DataGridViewRow>().Count(r => (string)r.Cells["filename"].Value == "parts.dat"));

                FormTests.Get<TextBox>(form, "fileMaskTB").Text = "parts.*";
                FormTests.Get<RadioButton>(form, "maskRB").Checked = true;
                TreeView tree = FormTests.Get<TreeView>(form, "filesHistTreeView");
                // Node text is the full path, and the index file is listed as a child node of its
                // data file.
                Assert.Equal(Path.Combine(folder, "parts.dat"), tree.Nodes[0].Text);
                Assert.Equal(Path.Combine(folder, "parts.idx"), tree.Nodes[0].Nodes[0].Text);

                tree.SelectedNode = tree.Nodes[0];
                // the tree has no window here, so its AfterSelect is called as the tree would
                FormTests.Call(form, "filesHistTreeView_AfterSelect", tree, null);
                // Newest first: the washer add, the delete's old image, the update's new then old
                // image, then the nut and bolt adds.
                Assert.Equal(new[] { "New Record Image", "Old Image FF Filled", "New Record Image", "Old Record Image",
                    "New Record Image", "New Record Image" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["trntyp"].Value));
                Assert.Equal(new[] { "ADMIN", "ADMIN", "GUEST", "GUEST", "GUEST", "ADMIN" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["usrname"].Value));
                // The boxed cell value must be a long, since a boxed int never equals 3000000000L;
                // the value is above int.MaxValue (2147483647).
                Assert.Equal(3000000000L, grid.Rows[0].Cells["tranno"].Value);

                // the record of a row while the connection is gone: the error in the status bar
                FormTests.Call(form, "Logoff");
                grid.Rows[1].Selected = true;
                FormTests.Call(form, "viewRecordToolStripMenuItem_Click", null, null);
                Assert.StartsWith("Error - Cannot Open File", status.Text);
                // Logs on again so that the same row can then be opened successfully.
                Assert.True((bool)FormTests.Call(form, "Login", false));

                grid.Rows[1].Selected = true;
                List<string> fields = new List<string>();
                // A timer ticking every 100 ms on the UI thread reads and closes each open
                // ViewRecord. This lets the view call return with the fields already collected.
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // ToList copies the open forms first, because Close removes a form from
                        // Application.OpenForms while it is being enumerated.
                        foreach (ViewRecord view in Application.OpenForms.OfType<ViewRecord>().ToList())
                        {
                            foreach (DataGridViewRow row in view.dataGridView1.Rows)
                                fields.Add(row.Cells[1].Value + "=" + row.Cells[2].Value);
                            view.Close();
                        }
                    };
                    timer.Start();
                    FormTests.Call(form, "viewRecordToolStripMenuItem_Click", null, null);
                }
                // Row 1 is the delete of part 2, so the record shown is the deleted nut: 2|nut|15.
                Assert.Equal(new[] { "partno=2", "name=nut", "qty=15" }, fields);
                FormTests.Call(form, "Logoff");
            }
        }
    }
}
