/*
 * Drives the Memory usage tab on a logged-on form. A second connection, made and then dropped
 * through mCtree and ctmon, must turn the connections value from Coral to LightGreen. Collecting
 * the ticked counter must then append lines to memtest.txt in the server folder until collection
 * stops. The file is deleted whatever the outcome.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The Memory usage tab: its colours and the collection of the ticked counters into a file.
    /// </summary>
    public class MemoryUsageTests
    {
        [Fact]
        public void ColoursFollowTheMemoryAndTickedCountersAreCollectedUntilStopped()
        {
            string file = Path.Combine(StandInServer.Folder, "memtest.txt");
            try
            {
                ServerTabsTests.LoggedOn(form =>
                {
                    Call(form, "DisplayMemoryUsage");
                    DataGridView grid = Get<DataGridView>(form, "MemUseGrid");
                    DataGridViewRow connections = ServerTabsTests.Row(grid, 1, "connections");
                    Assert.Equal("TOTAL", grid.Rows[grid.Rows.Count - 1].Cells[1].Value);

                    // A second instance, registered and logged on as GUEST, adds a connection, and
                    // the switch back to CtId comes before each DisplayMemoryUsage.
                    Assert.Equal(0, mCtree.RegisterCtree("MemoryUser"));
                    Assert.Equal(0, ctmon.Logon("GUEST", "guest", "TESTSERVER"));
                    mCtree.SwitchCtree("CtId");
                    Call(form, "DisplayMemoryUsage");
                    Assert.Equal(Color.Coral, connections.Cells[2].Style.BackColor);
                    Assert.Equal(Color.White, ServerTabsTests.Row(grid, 1, "files").Cells[2].Style.BackColor);
                    mCtree.UnRegisterCtree("MemoryUser");
                    mCtree.SwitchCtree("CtId");
                    Call(form, "DisplayMemoryUsage");
                    Assert.Equal(Color.LightGreen, connections.Cells[2].Style.BackColor);

                    // Ticks the connections counter and samples it once a second into memtest.txt,
                    // named relative to the server folder.
                    connections.Cells[0].Value = true;
                    Get<NumericUpDown>(form, "MemorySamplingRate").Value = 1;
                    Get<TextBox>(form, "MemorySamplingFileName").Text = "memtest.txt";
                    CheckBox collect = Get<CheckBox>(form, "memCollectButton");
                    collect.Checked = true;
                    Call(form, "memCollectButton_Click", collect, EventArgs.Empty);
                    Assert.Equal("Stop Collecting", collect.Text);
                    // Waits for at least two samples, which shows that writing repeats.
                    SystemMonitorTests.PumpUntil(() => File.Exists(file) && File.ReadAllLines(file).Length >= 2);
                    // no file named: the server's error, not an exception
                    Assert.NotEqual(0, ctmon.MemStat(ctmon.MEMSTAT_MODE.SCREEN_TRACKING, null, 0, 1));

                    collect.Checked = false;
                    Call(form, "memCollectButton_Click", collect, EventArgs.Empty);
                    // After stopping, the worker must finish, a further 1.5 s must add no lines,
                    // and every line must hold a first field, the counter name and two numbers.
                    SystemMonitorTests.PumpUntil(() => !Get<BackgroundWorker>(form, "backgroundWorker4").IsBusy);
                    string[] lines = File.ReadAllLines(file);
                    System.Threading.Thread.Sleep(1500);
                    Assert.Equal(lines.Length, File.ReadAllLines(file).Length);
                    Assert.All(lines, line => Assert.Matches(@"^\S+ connections \d+ \d+$", line));
                });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
