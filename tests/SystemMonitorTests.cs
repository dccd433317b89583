/*
 * Covers the System monitor tab's worker. PumpUntil runs the message loop so that grid updates
 * reach SysMonGrid, and WaitForTheReader polls the connection list until a SYSMON call shows as
 * active. The first test logs a second registered instance, OtherMonitor, on as the active
 * monitor; the forced start takes over and cancels it, a killed connection and a logoff show up as
 * messages, and stopping ends the worker. The second test closes a disconnected form and waits for
 * the worker's call to end. Both unregister CtIdSM in finally, so no worker is left waiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The System monitor tab: the main monitor's worker, its messages and its stop.
    /// </summary>
    public class SystemMonitorTests
    {
        /// <summary>
        /// Runs the form's message loop until done() holds, for at most 10 seconds.
        /// </summary>
        internal static void PumpUntil(Func<bool> done)
        {
            // The stopwatch bounds the wait to 10 seconds, and the final assertion checks done()
            // once more, so a condition met on the last pass still passes and a timeout fails
            // instead of hanging.
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                // DoEvents processes pending messages, so controls updated through the message
                // queue catch up between polls.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Waits until the monitor worker waits in SYSMON: its connection shows an active SYSMON call.
        /// </summary>
        private static DataGridView WaitForTheReader(Form1 form)
        {
            DataGridView users = Get<DataGridView>(form, "ConnUsrsGrid");
            PumpUntil(() =>
            {
                Call(form, "RefreshConnUsrs", false);
                // Column 4 holds the connection's current function and column 5 whether that call
                // is active.
                return users.Rows.Cast<DataGridViewRow>().Any(r => (string)r.Cells[4].Value == "SYSMON" && (string)r.Cells[5].Value == "yes");
            });
            return users;
        }

        [Fact]
        public void ForcedStartTakesOverTheActiveMonitorListsItsMessagesAndStops()
        {
            string clients = Path.Combine(StandInServer.Folder, "clients.txt");
            File.WriteAllLines(clients, new[] { "user=ORDERS node=WS-ORDERS addr=192.168.10.21" });
            StringBuilder message = new StringBuilder(256);
            try
            {
                ServerTabsTests.LoggedOn(form =>
                {
                    // another connection is the main monitor's reader
                    Assert.Equal(0, mCtree.RegisterCtree("OtherMonitor"));
                    Assert.Equal(0, ctmon.Logon("GUEST", "guest", "TESTSERVER"));
                    // The first SYSMON_ON on this instance is expected to return 156, after which
                    // the forced start finds a monitor already active.
                    Assert.Equal(156, ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_ON, 0, message));
                    // Switching back makes the form's later calls use its own CtId instance again.
                    mCtree.SwitchCtree("CtId");

                    DataGridView grid = Get<DataGridView>(form, "SysMonGrid");
                    // Each message reads as the code in column 2 and the text in column 3 joined
                    // by a space.
                    Func<string[]> messages = () => grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value + " " + r.Cells[3].Value).ToArray();
                    Call(form, "forcedStartMainMonitorButton_Click", null, EventArgs.Empty);
                    PumpUntil(() => messages().Length == 4);
                    Assert.Equal(new[] { "0 Monitoring Started", "560 Monitor Already Active", "760 Stopping Active Monitor", "0 Monitoring Started" }, messages());

                    DataGridView users = WaitForTheReader(form);
                    mCtree.SwitchCtree("OtherMonitor");
                    // The other instance's next SYSMON returns 128 with the cancel text, which
                    // shows that the forced start took the monitor over.
                    Assert.Equal(128, ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_ON, 0, message));
                    Assert.Equal("Main monitor cancelled", message.ToString());
                    ctmon.Logof();
                    mCtree.UnRegisterCtree("OtherMonitor");
                    mCtree.SwitchCtree("CtId");

                    users.ClearSelection();
                    // Only the ORDERS row is selected, so the kill reaches that connection alone.
                    ServerTabsTests.Row(users, 1, "ORDERS").Selected = true;
                    Call(form, "killSelectedConnectionToolStripMenuItem_Click", null, EventArgs.Empty);
                    PumpUntil(() => messages().Length == 6);
                    // The GUEST logoff at index 4 is the other instance's Logof, listed before the
                    // kill at index 5.
                    Assert.StartsWith("2 Logoff: user GUEST", messages()[4]);
                    Assert.StartsWith("3 Connection killed: user ORDERS", messages()[5]);

                    Call(form, "stopMainMonitorButton_Click", null, EventArgs.Empty);
                    PumpUntil(() => Get<Button>(form, "startMainMonitorButton").Enabled);
                    // Stopping adds two messages with code 128, and every message, old and new, is
                    // marked MAIN in column 1.
                    Assert.Equal(new[] { "128 Main monitor cancelled", "128 Thread Terminated" }, messages().Skip(6));
                    Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal("MAIN", r.Cells[1].Value));
                });
            }
            finally
            {
                // a worker still waiting in SYSMON would keep the test host from exiting
                mCtree.UnRegisterCtree("CtIdSM");
                // Unregistered again here as well, so a failed assertion before the in-test
                // cleanup does not leave the instance registered.
                mCtree.UnRegisterCtree("OtherMonitor");
                File.Delete(clients);
            }
        }

        [Fact]
        public void ClosingTheFormDisconnectedEndsTheMonitorsWaitingCall()
        {
            try
            {
                using (Form1 form = NewForm("ADMIN", "secret"))
                {
                    // as a host's plug-in, so that closing saves no window settings
                    form.SetIsPlugin();
                    Assert.True((bool)Call(form, "Login", false));
                    Call(form, "startMainMonitorButton_Click", null, EventArgs.Empty);
                    WaitForTheReader(form);
                    // Logging off first means the form closes while disconnected, and the start
                    // button being enabled again shows that the worker's waiting call ended.
                    Call(form, "Logoff");
                    Call(form, "Form1_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                    PumpUntil(() => Get<Button>(form, "startMainMonitorButton").Enabled);
                }
            }
            finally
            {
                mCtree.UnRegisterCtree("CtIdSM");
            }
        }
    }
}
