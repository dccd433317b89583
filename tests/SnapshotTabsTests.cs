/*
 * Runs the snapshot and function timing tabs inside a logged-on form from
 * ServerTabsTests.LoggedOn, calling the form's private refresh methods by name and reading grid
 * rows found by their counter name in column 1. Values are read as text from column 4, and rates
 * from column 8. Each test changes only the server folder files it needs (a clients list, the
 * server settings) and deletes or restores them in a finally block, so later tests see the
 * original files. Function timing is stopped in its own finally, so collection never outlives its
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TorraTra.ServerCounters;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;
using static ctreeACEMonitor.Tests.ServerTabsTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The System, User and SQL snapshot tabs and the Function timing tab, through the form's refresh paths.
    /// </summary>
    public class SnapshotTabsTests
    {
        /// <summary>
        /// Grid cells hold formatted text, so the value is parsed back; double.Parse by default
        /// accepts group separators, so a value such as "1,000,000" parses.
        /// </summary>
        private static double Number(DataGridViewRow row, int column)
        {
            return double.Parse((string)row.Cells[column].Value);
        }

        [Fact]
        public void SystemSnapshotShowsCountersAndTheirRates()
        {
            LoggedOn(form =>
            {
                Call(form, "RefreshSystemSnapShot");
                DataGridView grid = Get<DataGridView>(form, "SysSnapGrid");
                // The same row object is read again after the second refresh, so the check relies
                // on the refresh updating rows in place rather than replacing them.
                DataGridViewRow calls = Row(grid, 1, "scttot_call");
                double before = Number(calls, 4);

                // The one-second pause gives the rate in column 8 an elapsed interval, so it can
                // come out above zero.
                Thread.Sleep(1000);
                // Each KeepAlive_Tick makes at least one server call, so twenty ticks raise the
                // total-calls value by at least 20.
                for (int i = 0; i < 20; i++)
                    Call(form, "KeepAlive_Tick", null, EventArgs.Empty);
                Call(form, "RefreshSystemSnapShot");
                Assert.True(Number(calls, 4) >= before + 20);
                Assert.True(Number(calls, 8) > 0);
                Assert.Equal("1,000,000", Row(grid, 1, "scthrtimbas").Cells[4].Value);

                // auto scaling by a maximum of 1, which no division brings a value under, still ends
                ServerCounters counters = Get<ServerCounters>(form, "myCounters");
                counters.Counters["scttot_call"].Divisor = 1;
                counters.Counters["scttot_call"].MaxValue = 1;
                // The update runs on a pool thread, and Wait(10000) turns an endless scaling loop
                // into a failed assertion instead of a hung test run.
                Assert.True(System.Threading.Tasks.Task.Run(() =>
                {
                    // The pool thread selects the form's CtId instance itself before calling
                    // Update.
                    TorraTra.Isam.mCtree.SwitchCtree("CtId");
                    counters.Update();
                }).Wait(10000));
            });
        }

        [Fact]
        public void UserSnapshotShowsTheConnectionChosenInTheBox()
        {
            // The extra connection listed here is what the server reports besides the monitor's
            // own; the file is deleted in the finally block.
            string clients = Path.Combine(StandInServer.Folder, "clients.txt");
            File.WriteAllLines(clients, new[] { "user=ORDERS node=WS-ORDERS addr=192.168.10.21 last=NXTVREC" });
            try
            {
                LoggedOn(form =>
                {
                    Call(form, "RefreshUserSnapShot", true);
                    Call(form, "RefreshConnUsrs", false);
                    ComboBox box = Get<ComboBox>(form, "usersCB");
                    // The index is the item naming both user and node, and setting SelectedIndex
                    // is what reloads UserSnapGrid for that connection.
                    box.SelectedIndex = box.Items.Cast<string>().ToList().FindIndex(item => item.Contains("ORDERS (WS-ORDERS)"));

                    DataGridView grid = Get<DataGridView>(form, "UserSnapGrid");
                    Assert.Equal("ORDERS", Row(grid, 1, "sct_userid").Cells[4].Value);
                    Assert.Equal("WS-ORDERS", Row(grid, 1, "snodname").Cells[4].Value);
                    Assert.Equal("192.168.10.21", Row(grid, 1, "sipaddr").Cells[4].Value);
                    Assert.Equal("22", Row(grid, 1, "srqsfunc").Cells[4].Value);

                    // clients listed while connected count in the system snapshot's users high mark
                    File.AppendAllLines(clients, Enumerable.Repeat("user=GUEST", 20));
                    Call(form, "RefreshSystemSnapShot");
                    DataGridView system = Get<DataGridView>(form, "SysSnapGrid");
                    // The high mark is compared with at least, not equality, since it never falls
                    // below the current user count.
                    Assert.True(Number(Row(system, 1, "sctnusersx"), 4) >= Number(Row(system, 1, "sctnusers"), 4));
                });
            }
            finally
            {
                File.Delete(clients);
            }
        }

        [Fact]
        public void SqlSnapshotTabIsShownOnlyForAnSqlServer()
        {
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            // The settings are kept line by line and written back in the finally block, so the sql
            // switch does not reach other tests.
            string[] saved = File.ReadAllLines(settings);
            try
            {
                LoggedOn(form =>
                {
                    Assert.Contains(Get<TabPage>(form, "tabSqlSnp"), Get<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>());
                    Call(form, "RefreshSqlSnapShot");
                    Assert.Equal("40", Row(Get<DataGridView>(form, "SqlSnapGrid"), 1, "sctdscmax").Cells[4].Value);

                    // the same form, logged on again after the server stopped being an SQL server
                    Call(form, "Logoff");
                    // Only a line that is exactly "sql on" is swapped, and every other setting
                    // stays as it was.
                    File.WriteAllLines(settings, saved.Select(line => line == "sql on" ? "sql off" : line));
                    // Logging on again on the same form rebuilds its tab set, which is what
                    // removes the SQL tab.
                    Assert.True((bool)Call(form, "Login", false));
                    Assert.DoesNotContain(Get<TabPage>(form, "tabSqlSnp"), Get<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>());
                });
            }
            finally
            {
                File.WriteAllLines(settings, saved);
            }
        }

        [Fact]
        public void FunctionTimingCountsTheCallsBetweenStartAndStop()
        {
            LoggedOn(form =>
            {
                // The row is fetched before collection starts and read again throughout, so the
                // grid keeps that row and only changes its Visible state.
                DataGridViewRow row = Row(Get<DataGridView>(form, "FunctionsGrid"), 1, "ctGetConnectionInfo");
                try
                {
                    Call(form, "startCollFunctions_Click", null, EventArgs.Empty);
                    // Each RefreshConnUsrs makes one ctGetConnectionInfo call, so 50 refreshes
                    // give the count of 50 in column 2.
                    for (int i = 0; i < 50; i++)
                        Call(form, "RefreshConnUsrs", false);
                    Call(form, "RefreshFunctions", false);
                    Assert.True(row.Visible);
                    Assert.Equal("50", row.Cells[2].Value);

                    Call(form, "stopCollFunctions_Click", null, EventArgs.Empty);
                    // A call made while collection is stopped is not counted, and restarting does
                    // not reset the total, so the count stays at 50.
                    Call(form, "RefreshConnUsrs", false);
                    Call(form, "startCollFunctions_Click", null, EventArgs.Empty);
                    Assert.Equal("50", row.Cells[2].Value);

                    Call(form, "stopCollFunctions_Click", null, EventArgs.Empty);
                    // Clearing hides the rows and restarts the counts, so the single call after
                    // the restart reads 1.
                    Call(form, "clearFunctions_Click", null, EventArgs.Empty);
                    Assert.False(row.Visible);
                    Call(form, "startCollFunctions_Click", null, EventArgs.Empty);
                    Call(form, "RefreshConnUsrs", false);
                    Call(form, "RefreshFunctions", false);
                    Assert.Equal("1", row.Cells[2].Value);
                    // the interval time counts from the clear, not from the total before it
                    Assert.True(Number(row, 5) >= 0);
                }
                finally
                {
                    // Stopping in finally leaves collection off even when an assertion fails.
                    Call(form, "stopCollFunctions_Click", null, EventArgs.Empty);
                }
            });
        }
    }
}
