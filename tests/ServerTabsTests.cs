using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TorraTra.Isam;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The Connected users, System configuration and IO performance tabs, through the form's refresh paths.
    /// </summary>
    public class ServerTabsTests
    {
        /// <summary>
        /// Single throws unless exactly one row has that text in the column, so a missing or
        /// duplicate row fails the test.
        /// </summary>
        internal static DataGridViewRow Row(DataGridView grid, int column, string text)
        {
            return grid.Rows.Cast<DataGridViewRow>().Single(r => text.Equals(r.Cells[column].Value));
        }

        /// <summary>
        /// Runs body on a form logged on as ADMIN and set up as the program does, and logs off whatever happens.
        /// </summary>
        internal static void LoggedOn(Action<Form1> body)
        {
            // Disposing the connection logs off even when body throws.
            using (FavoritesTests.Connected connected = new FavoritesTests.Connected())
                body(connected.Form);
        }

        [Fact]
        public void ConnectedUsersListsConnectionsAndTerminatesOne()
        {
            string clients = Path.Combine(StandInServer.Folder, "clients.txt");
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            string[] saved = File.ReadAllLines(settings);
            // Two connections: ORDERS, with an address, a node and a last call, and a node-only
            // entry, CHECKPOINT.
            File.WriteAllLines(clients, new[] { "user=ORDERS node=WS-ORDERS addr=192.168.10.21 last=NXTVREC", "node=CHECKPOINT" });
            try
            {
                LoggedOn(form =>
                {
                    Call(form, "RefreshUserSnapShot", true);
                    Get<CheckBox>(form, "showInternalCB").Checked = true;
                    DataGridView grid = Get<DataGridView>(form, "ConnUsrsGrid");
                    // The current connection is the first row and is marked (Current).
                    Assert.Equal("ADMIN (Current)", grid.Rows[0].Cells[1].Value);
                    DataGridViewRow orders = Row(grid, 1, "ORDERS");
                    Assert.Equal(new object[] { "192.168.10.21", "WS-ORDERS", "NXTVREC" }, new[] { orders.Cells[2].Value, orders.Cells[3].Value, orders.Cells[4].Value });

                    ContextMenuStrip menu = Get<ContextMenuStrip>(form, "KillConnectionMenuStrip");
                    grid.ClearSelection();
                    // The menu text follows the selected row: CHECKPOINT cannot be terminated and
                    // ORDERS can; terminating ORDERS removes its row, while CHECKPOINT stays
                    // exactly once.
                    Row(grid, 3, "CHECKPOINT").Selected = true;
                    Call(form, "KillConnectionMenuStrip_Opening", menu, new CancelEventArgs());
                    Assert.Equal("This connection cannot be terminated", menu.Items[0].Text);

                    grid.ClearSelection();
                    orders.Selected = true;
                    Call(form, "KillConnectionMenuStrip_Opening", menu, new CancelEventArgs());
                    Assert.Equal("Terminate this connection", menu.Items[0].Text);
                    Call(form, "killSelectedConnectionToolStripMenuItem_Click", menu.Items[0], EventArgs.Empty);
                    Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[1].Value == "ORDERS");
                    Assert.Single(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[3].Value == "CHECKPOINT");

                    // a server without ctGetConnectionInfo: rows kept and updated, the current one once
                    File.AppendAllText(settings, "cfg 239 0\n");
                    // Logging off and on again applies the appended cfg line; the second refresh
                    // must add no rows, and the status line must report two ISAM connections.
                    Call(form, "Logoff");
                    Assert.True((bool)Call(form, "Login", false));
                    Call(form, "RefreshUserSnapShot", true);
                    Call(form, "RefreshConnUsrs", false);
                    Call(form, "RefreshConnUsrs", false);
                    Assert.Single(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[1].Value == "ADMIN (Current)");
                    Assert.Equal("Total Connections = 2 ( SQL = 0 - ISAM = 2 )", Get<ToolStripStatusLabel>(form, "miscToolStripStatusLabel").Text);
                });
            }
            finally
            {
                File.Delete(clients);
                File.WriteAllLines(settings, saved);
            }
        }

        [Fact]
        public void SystemConfigurationShowsValuesAndDecodesTheFeatureFlags()
        {
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            string[] saved = File.ReadAllLines(settings);
            // Appends a cfg setting whose value the grid shows as 13 in the FEACHK row, with three
            // active flags named in the tooltip.
            File.AppendAllText(settings, "cfg 208 19\n");
            try
            {
                LoggedOn(form =>
                {
                    Call(form, "RefreshSystemConfig");
                    DataGridView grid = Get<DataGridView>(form, "SysCfgGrid");
                    Assert.Equal("16", Row(grid, 1, "USERS").Cells[4].Value);
                    DataGridViewRow flags = Row(grid, 1, "FEACHK");
                    Assert.Equal("13", flags.Cells[4].Value);

                    // Scrolls the row into view so the cell has a display rectangle, then moves
                    // the mouse 2 pixels inside it to set the tooltip text.
                    grid.FirstDisplayedScrollingRowIndex = flags.Index;
                    Rectangle cell = grid.GetCellDisplayRectangle(4, flags.Index, false);
                    Call(form, "SysCfgGrid_MouseMove", grid, new MouseEventArgs(MouseButtons.None, 0, cell.X + 2, cell.Y + 2, 0));
                    Assert.Equal("Active Flags : \n\nplusName ( +name in PRM/TMPIIDXX )\nhugeFile ( huge file support )\n"
                        + "flexFile ( flex file limit support )\n", flags.Cells[4].ToolTipText);
                });
            }
            finally
            {
                File.WriteAllLines(settings, saved);
            }
        }

        [Fact]
        public void IoPerformanceCountsTheServersFileWork()
        {
            string data = Path.Combine(StandInServer.Folder, "iowork.dat"), definition = Path.Combine(StandInServer.Folder, "iowork.def");
            File.WriteAllLines(definition, new[] { "field code FSTRING 8", "index code nodup code" });
            File.WriteAllLines(data, new[] { "A1", "B2" });
            try
            {
                LoggedOn(form =>
                {
                    Call(form, "RefreshIOPerformances");
                    DataGridView grid = Get<DataGridView>(form, "IoPerfGrid");
                    // The counters are read as text and parsed before the file work, so the later
                    // readings can be compared with them.
                    double reads = double.Parse((string)Row(grid, 1, "Read operations").Cells[2].Value);
                    double bytes = double.Parse((string)Row(grid, 1, "Bytes read").Cells[2].Value);

                    // Opening and closing iowork.dat as file number 30 must raise both the read
                    // count and the bytes read.
                    Assert.Equal(0, mCtree.OpenCtFile(30, "iowork.dat", FILE_MODE.ctNORMOPEN));
                    Assert.Equal(0, mCtree.CloseCtFile(30));
                    Call(form, "RefreshIOPerformances");
                    Assert.True(double.Parse((string)Row(grid, 1, "Read operations").Cells[2].Value) > reads);
                    Assert.True(double.Parse((string)Row(grid, 1, "Bytes read").Cells[2].Value) > bytes);
                });
            }
            finally
            {
                // The table files are removed whatever the outcome.
                File.Delete(data);
                File.Delete(definition);
            }
        }
    }
}
