using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The Files statistics tab: a view's columns with their functions and totals, over the files
    /// of OpenFilesFolder.
    /// </summary>
    public class FilesStatsTests
    {
        /// <summary>
        /// Writes a view file as the program saves one: a column is name, width, function width,
        /// function and totals.
        /// </summary>
        private static string View(string file, params object[][] columns)
        {
            string xml = "<c-treeACEServerMonitor><FileStatCounters><Columns>";
            foreach (object[] c in columns)
                xml += string.Format("<StatCounter><Name>{0}</Name><Width>{1}</Width><FuncWidth>{2}</FuncWidth><Function>{3}</Function><Totals>{4}</Totals></StatCounter>", c);
            File.WriteAllText(OpenFilesFolder.Path(file), xml + "</Columns></FileStatCounters></c-treeACEServerMonitor>");
            return OpenFilesFolder.Path(file);
        }

        private static DataGridView LoadView(Form1 form, string file)
        {
            // LoadFileStatView must report success before SetupFilesStatsGrid builds the columns
            // and rows from the loaded view.
            Assert.True((bool)FormTests.Call(form, "LoadFileStatView", file, false));
            FormTests.Call(form, "SetupFilesStatsGrid");
            return FormTests.Get<DataGridView>(form, "filesStatsGrid");
        }

        private static string[] Row(DataGridView grid, int row)
        {
            return grid.Rows[row].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray();
        }

        private static string[] Names(DataGridView grid)
        {
            // Skips the two totals rows so that only file names are compared.
            return grid.Rows.Cast<DataGridViewRow>().Skip(2).Select(r => r.Cells[0].Value.ToString()).ToArray();
        }

        [Fact]
        public void AViewsColumnsShowTheirFunctionsAndTotalsThroughFiltersConnectionsAndSorting()
        {
            using (new OpenFilesFolder())
            using (FavoritesTests.Connected connected = new FavoritesTests.Connected())
            using (Timer boxes = FavoritesTests.AnswerDialogs(null, null, new List<string>()))
            {
                Form1 form = connected.Form;
                // Only PERCENT and VALUEXSEC add a second grid column, with the function width;
                // numrec's NONE function adds none even with a function width of 70, so five
                // columns give seven widths.
                string view = View("hcview.xml", new object[] { "File name", 150, 0, "NONE", "NONE" }, new object[] { "numrec", 60, 70, "NONE", "AVG" },
                    new object[] { "phyrec", 90, 80, "PERCENT", "SUM" }, new object[] { "nument", 70, 70, "NONE", "MAX" }, new object[] { "fredops", 70, 80, "VALUEXSEC", "MIN" });
                DataGridView grid = LoadView(form, view);
                Assert.Equal(new[] { "File name", "numrec", "phyrec", "phyrec %", "nument", "fredops", "fredops\nx Sec." }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(new[] { 150, 60, 90, 80, 70, 70, 80 }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width));
                int stock = 27, parts = 18;     // the data files' sizes
                // AVG of numrec over 3, 0 and 2 is 1.67, shown as 2; SUM of phyrec is 27 + 18 =
                // 45; MAX of nument is 3; MIN of fredops is 0; function columns have no total.
                Assert.Equal(new[] { "Totals Row - Function", "AVG", "SUM", "", "MAX", "MIN", "" }, Row(grid, 0));
                Assert.Equal(new[] { "Totals Row - Value", "2", "45", "", "3", "0", "" }, Row(grid, 1));
                // phyrec % is each data file's share: 27 / 45 gives 60.00 and 18 / 45 gives 40.00,
                // formatted with two decimals.
                Assert.Equal(new[] { "hcstock.dat", "3", stock.ToString(), (100.0 * stock / (stock + parts)).ToString("N2"), "0", "0", "" }, Row(grid, 2));
                Assert.Equal(new[] { "hcstock.idx", "0", "0", "", "3", "0", "" }, Row(grid, 3));
                Assert.Equal(new[] { "hcparts.dat", "2", parts.ToString(), (100.0 * parts / (stock + parts)).ToString("N2"), "0", "0", "" }, Row(grid, 4));

                // Unticking allCB hides hcparts.dat, unticking indexCB then hides the index, and
                // ticking SFMembersCB brings hcparts.dat back, with the phyrec total still 45.
                FormTests.Get<CheckBox>(form, "allCB").Checked = false;
                Assert.Equal(new[] { "hcstock.dat", "hcstock.idx" }, Names(grid));
                FormTests.Get<CheckBox>(form, "indexCB").Checked = false;
                Assert.Equal(new[] { "hcstock.dat" }, Names(grid));
                FormTests.Get<CheckBox>(form, "SFMembersCB").Checked = true;
                Assert.Equal(new[] { "hcstock.dat", "hcparts.dat" }, Names(grid));
                Assert.Equal("45", grid.Rows[1].Cells[2].Value);
                FormTests.Get<CheckBox>(form, "allCB").Checked = true;

                // The drop-down handler fills the user list first; choosing AUDIT with userFORB1
                // leaves the one file AUDIT holds open, and serverFORB1 returns to all files.
                ComboBox users = FormTests.Get<ComboBox>(form, "usersCB3");
                FormTests.Call(form, "usersCB3_DropDown", users, EventArgs.Empty);
                FormTests.Get<RadioButton>(form, "userFORB1").Checked = true;
                users.SelectedItem = users.Items.Cast<string>().Single(u => u.Contains("AUDIT"));
                Assert.Equal(new[] { "hcparts.dat" }, Names(grid));
                FormTests.Get<RadioButton>(form, "serverFORB1").Checked = true;

                // After a name sort and a refresh the file rows are in name order, and both totals
                // rows stay above them.
                grid.Sort(grid.Columns[0], ListSortDirection.Ascending);
                FormTests.Call(form, "RefreshFilesStats", -1);
                Assert.Equal(new[] { "hcparts.dat", "hcstock.dat", "hcstock.idx" }, Names(grid));
                Assert.Equal(new[] { "Totals Row - Function", "AVG", "SUM" }, Row(grid, 0).Take(3));
                Assert.Equal(new[] { "Totals Row - Value", "2", "45" }, Row(grid, 1).Take(3));
                // a totals row sorts first whichever of the two compared rows it is
                DataGridViewSortCompareEventArgs compare = new DataGridViewSortCompareEventArgs(grid.Columns[1], 1.0, 9.0, 2, 0);
                FormTests.Call(form, "filesStatsGrid_SortCompare", grid, compare);
                Assert.Equal(1, compare.SortResult);
                // After the sort row 2 is hcparts.dat, and the refresh must leave that file
                // selected.
                grid.Rows[2].Selected = true;
                FormTests.Call(form, "RefreshFilesStats", -1);
                Assert.Equal("hcparts.dat", grid.SelectedRows.Cast<DataGridViewRow>().Single().Cells[0].Value);

                // A width changed in the grid must be written by SaveFileStatView and read back,
                // so phyrec returns 111 wide while the other columns keep the view's widths.
                grid.Columns[2].Width = 111;
                string saved = OpenFilesFolder.Path("hcsaved.xml");
                FormTests.Call(form, "SaveFileStatView", saved);
                grid = LoadView(form, saved);
                Assert.Equal(new[] { "File name", "numrec", "phyrec", "phyrec %", "nument", "fredops", "fredops\nx Sec." }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(new[] { 150, 60, 111, 80, 70, 70, 80 }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width));

                // Select columns: a combo cell entered keeps its value, a choice in it applies
                boxes.Stop();
                // With the dialog-answering timer stopped, only this handler acts on the
                // SelectColumns box.
                using (FormTests.Answer<SelectColumns>(box =>
                {
                    DataGridView counters = box.Controls.OfType<DataGridView>().Single();
                    DataGridViewRow phyrec = counters.Rows.Cast<DataGridViewRow>().Single(r => "phyrec".Equals(r.Cells[1].Value));
                    DataGridViewRow fredbyt = counters.Rows.Cast<DataGridViewRow>().Single(r => "fredbyt".Equals(r.Cells[1].Value));
                    // Entering phyrec's cell 3 and starting an edit without making a choice must
                    // leave its value unchanged; fredbyt is ticked in cell 0 and given SUM in cell
                    // 4 through the editing combo box, and OK then applies both.
                    counters.CurrentCell = phyrec.Cells[3];
                    counters.BeginEdit(true);
                    fredbyt.Cells[0].Value = true;
                    counters.CurrentCell = fredbyt.Cells[4];
                    counters.BeginEdit(true);
                    ((ComboBox)counters.EditingControl).SelectedItem = "SUM";
                    box.AcceptButton.PerformClick();
                }))
                    FormTests.Call(form, "selectColumnsToolStripMenuItem_Click", null, EventArgs.Empty);
                // fredbyt is appended last, with SUM in the function row, and phyrec keeps its
                // percent column.
                Assert.Equal(new[] { "File name", "numrec", "phyrec", "phyrec %", "nument", "fredops", "fredops\nx Sec.", "fredbyt" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(new[] { "Totals Row - Function", "AVG", "SUM", "", "MAX", "MIN", "", "SUM" }, Row(grid, 0));
            }
        }

        [Fact]
        public void ARateIsTheChangeOverAllTheSecondsSinceThePreviousRefresh()
        {
            using (new OpenFilesFolder())
            using (FavoritesTests.Connected connected = new FavoritesTests.Connected())
            using (FavoritesTests.AnswerDialogs(null, null, new List<string>()))
            {
                Form1 form = connected.Form;
                DataGridView grid = LoadView(form, View("hcrate.xml", new object[] { "File name", 150, 0, "NONE", "NONE" }, new object[] { "phyrec", 70, 70, "VALUEXSEC", "NONE" }));
                // Sixty 9-character lines add 540 bytes to the 27 already in hcstock.dat.
                File.AppendAllText(OpenFilesFolder.Path("hcstock.dat"), string.Concat(Enumerable.Repeat("S00100|1\n", 60)));
                // the previous refresh 75 seconds ago: 540 bytes more make 7 a second
                FormTests.Set(form, "prevDT", DateTime.Now.AddSeconds(-75));
                FormTests.Call(form, "RefreshFilesStats", -1);
                // Here row 0 is a file row: phyrec is 27 + 540 = 567, and the rate is 540 / 75 =
                // 7.2, shown as 7.
                Assert.Equal(new[] { "hcstock.dat", "567", "7" }, Row(grid, 0));
            }
        }
    }
}
