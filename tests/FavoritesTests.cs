using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;
using static ctreeACEMonitor.Tests.ServerTabsTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The Favorites tab: counters added from the snapshot tabs, functions over them, the .dat file
    /// they are saved to and the .csv file they are recorded to.
    /// </summary>
    public class FavoritesTests
    {
        /// <summary>
        /// A form logged on and set up as the program does once it is connected (Form1_Activated);
        /// Dispose logs off.
        /// </summary>
        internal sealed class Connected : IDisposable
        {
            public readonly Form1 Form = FormTests.NewForm("ADMIN", "secret");

            public Connected()
            {
                // The test fails at construction if logging on is refused, so no test body ever
                // runs against a form without a connection.
                Assert.True((bool)FormTests.Call(Form, "Login", false));
                FormTests.Call(Form, "SetupCategories");
                FormTests.Call(Form, "SetupFilesStatsCounters");
                FormTests.Call(Form, "SetupGrids");
                FormTests.Call(Form, "InitLockTypes");
            }

            /// <summary>
            /// Logs off before disposing, so the connection is closed while the form still exists.
            /// </summary>
            public void Dispose()
            {
                FormTests.Call(Form, "Logoff");
                Form.Dispose();
            }
        }

        /// <summary>
        /// Answers the boxes the form opens while the returned timer runs: a file dialog gets
        /// fileName and its Open or Save button, the function description box gets description and
        /// OK; any other box is closed and its texts added to shown.
        /// </summary>
        internal static Timer AnswerDialogs(string fileName, string description, List<string> shown)
        {
            // The description box is recognised by its type before anything else. A file dialog is
            // recognised by a Save or Open button, with the mnemonic ampersand removed first so
            // that "&Save" also matches.
            return FormTests.Answer<Form>(box =>
            {
                List<Control> controls = Controls(box).ToList();
                Button button = controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Save" || b.Text.Replace("&", "") == "Open");
                if (box is UDFDescription)
                {
                    ((UDFDescription)box).textBox1.Text = description;
                    box.DialogResult = DialogResult.OK;
                }
                else if (button != null)
                {
                    // First throws if the box has no combo box in DropDown style, so a file dialog
                    // without an editable name box fails the test.
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                    button.PerformClick();
                }
                else
                {
                    // Each closed box adds one entry of its control texts joined with "|". Closing
                    // it lets the handler that opened it return.
                    shown.Add(string.Join("|", controls.Select(c => c.Text)));
                    box.Close();
                }
            });
        }

        /// <summary>
        /// Walks the control tree depth first, each parent before its children, so controls nested
        /// in panels or group boxes are found too. It is lazy, which is why the caller copies it
        /// with ToList.
        /// </summary>
        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Selects the rows of grid whose cell in column holds one of names.
        /// </summary>
        private static void Select(DataGridView grid, int column, params string[] names)
        {
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows)
                row.Selected = names.Contains(row.Cells[column].Value);
        }

        /// <summary>
        /// Adds scttot_call and sctlokcur from the system snapshot tab and sets a function over them.
        /// </summary>
        private static DataGridView AddCountersAndFunction(Form1 form, string function, string description)
        {
            Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabSysSnp");
            // The counter name is in column 1 of the snapshot grid and in column 2 of the
            // favourites grid, so the same two names are selected in both.
            Select(Get<DataGridView>(form, "SysSnapGrid"), 1, "scttot_call", "sctlokcur");
            FormTests.Call(form, "addToFavoritesToolStripMenuItem_Click", null, EventArgs.Empty);
            DataGridView favorites = Get<DataGridView>(form, "FavSnapGrid");
            Select(favorites, 2, "scttot_call", "sctlokcur");
            // No file name is needed because only the description box is expected. The function's
            // menu item is passed as sender, and it is the only argument that differs between
            // functions.
            using (AnswerDialogs(null, description, new List<string>()))
                FormTests.Call(form, "setFunctionToolStripMenuItem_Click", Get<ToolStripMenuItem>(form, function), EventArgs.Empty);
            return favorites;
        }

        [Fact]
        public void FavoritesWithAFunctionAreSavedAndLoadedInANewRun()
        {
            // Round-trips a percent function through the .dat file and then loads it into a
            // second, freshly connected form.
            string file = Path.Combine(StandInServer.Folder, "favorites.dat");
            string formula;
            using (Connected connected = new Connected())
            {
                Form1 form = connected.Form;
                DataGridView favorites = AddCountersAndFunction(form, "percentToolStripMenuItem", "locks per call");
                // In the favourites grid, column 2 holds the counter name or formula, column 3 the
                // category or row type, column 4 the description and column 5 the value.
                DataGridViewRow udf = Row(favorites, 3, "UDF");
                formula = udf.Cells[2].Value.ToString();
                // Only the " (%) " part of the formula is checked, since the rest depends on the
                // two counters chosen.
                Assert.Contains(" (%) ", formula);
                Assert.Equal("locks per call", udf.Cells[4].Value);
                using (AnswerDialogs(file, null, new List<string>()))
                    FormTests.Call(form, "saveFavButton_Click", null, EventArgs.Empty);
            }
            // The file has one line per row: "category|counter" for counters, and
            // "UDF|category|formula|description" for a function, e.g. "UDF|System|… (%) …|locks
            // per call".
            Assert.Equal(new[] { "System|scttot_call", "System|sctlokcur", "UDF|System|" + formula + "|locks per call" },
                File.ReadAllLines(file));

            using (Connected connected = new Connected())
            {
                Form1 form = connected.Form;
                using (AnswerDialogs(file, null, new List<string>()))
                    FormTests.Call(form, "loadFavButton_Click", null, EventArgs.Empty);
                DataGridView favorites = Get<DataGridView>(form, "FavSnapGrid");
                // Loading keeps the saved order, so the formula comes back as the third row after
                // the two counters.
                Assert.Equal(new[] { "scttot_call", "sctlokcur", formula }, favorites.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value));
                DataGridViewRow udf = Row(favorites, 3, "UDF");
                Assert.Equal("locks per call", udf.Cells[4].Value);
                // Values are computed after loading: the percent ends in % and the plain counter's
                // value is not empty.
                Assert.EndsWith("%", udf.Cells[5].Value.ToString());
                Assert.NotEqual("", Row(favorites, 2, "scttot_call").Cells[5].Value);
            }
        }

        [Fact]
        public void RecordingWritesARowOfValuesAndRatesPerRefreshExceptWhilePaused()
        {
            // Starts recording and refreshes twice. It pauses across a third refresh, resumes for
            // a fourth, and ends with a second start click, which writes the End Time line.
            string file = Path.Combine(StandInServer.Folder, "favorites.csv");
            using (Connected connected = new Connected())
            {
                Form1 form = connected.Form;
                Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabSysSnp");
                Select(Get<DataGridView>(form, "SysSnapGrid"), 1, "scttot_call", "sctlokcur");
                FormTests.Call(form, "addToFavoritesToolStripMenuItem_Click", null, EventArgs.Empty);
                using (AnswerDialogs(file, null, new List<string>()))
                    FormTests.Call(form, "startRecButton_Click", null, EventArgs.Empty);
                FormTests.Call(form, "RefreshFavorites", Form1.FAVORITES_UPDATE_MODE.BOTH);
                FormTests.Call(form, "RefreshFavorites", Form1.FAVORITES_UPDATE_MODE.BOTH);
                FormTests.Call(form, "pauseRecButton_Click", null, EventArgs.Empty);
                FormTests.Call(form, "RefreshFavorites", Form1.FAVORITES_UPDATE_MODE.BOTH);
                FormTests.Call(form, "pauseRecButton_Click", null, EventArgs.Empty);
                FormTests.Call(form, "RefreshFavorites", Form1.FAVORITES_UPDATE_MODE.BOTH);
                FormTests.Call(form, "startRecButton_Click", null, EventArgs.Empty);
            }

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Counters Names", lines[2]);
            Assert.Equal("System|scttot_call;;System|sctlokcur;", lines[3]);
            Assert.Equal("Current Value;Value / Sec.;Current Value;Value / Sec.", lines[6]);
            Assert.Equal("", lines[7]);
            Assert.StartsWith("End Time = ", lines[11]);
            Assert.Equal(12, lines.Length);
            // a row per refresh but the paused one: calls and calls per second, locks held now (no rate)
            string[][] rows = lines.Skip(8).Take(3).Select(l => l.Split(';')).ToArray();
            // Each row becomes a filled/empty pattern of four cells. The fourth cell, the
            // per-second rate of sctlokcur, must stay empty.
            Assert.All(rows, r => Assert.Equal(new[] { true, true, true, false }, r.Select(v => v.Length > 0)));
            // scttot_call grows with every refresh, so the first cell strictly rises over the
            // three rows. The line count, not this check, is what shows the paused refresh wrote
            // nothing.
            Assert.True(double.Parse(rows[0][0]) < double.Parse(rows[1][0]) && double.Parse(rows[1][0]) < double.Parse(rows[2][0]));
        }

        [Fact]
        public void RemovingAResetModeCounterLeavesTheFunctionOverIt()
        {
            using (Connected connected = new Connected())
            {
                Form1 form = connected.Form;
                DataGridView favorites = AddCountersAndFunction(form, "sumToolStripMenuItem", "sum");
                // Only scttot_call is selected, so only it gets reset mode. A description is
                // supplied in case the handler asks for one.
                Select(favorites, 2, "scttot_call");
                using (AnswerDialogs(null, "calls since reset", new List<string>()))
                    FormTests.Call(form, "setResetModeToolStripMenuItem_Click", null, EventArgs.Empty);
                // Reset mode adds a separate RESETTABLE row for the counter; the Statistics row
                // stays, as the check after removal shows.
                Assert.Equal("scttot_call", Row(favorites, 3, "RESETTABLE").Cells[2].Value);

                // The current cell is placed on the RESETTABLE row so that this row is the one
                // removed.
                favorites.CurrentCell = Row(favorites, 3, "RESETTABLE").Cells[1];
                FormTests.Call(form, "removeFromFavoriteToolStripMenuItem_Click", null, EventArgs.Empty);
                // Only the RESETTABLE row goes. The two counters and the sum function over them
                // keep their order.
                Assert.Equal(new[] { "Statistics", "Locks", "UDF" }, favorites.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[3].Value));
            }
        }
    }
}
