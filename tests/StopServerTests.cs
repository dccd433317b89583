/*
 * Adds an ADMIN group with member ADMIN to the server settings and stops the server from two forms
 * in turn. GUEST is refused with a message containing "Error :589" and the form stays logged on,
 * showing its own connection as current. ADMIN, with a one-second delay, sees the form disconnect
 * at once, and a login 1.5 seconds later fails with a message containing "Error: 133". The
 * settings file is restored in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// Stop server with its delay: the server stops and the monitor shows itself disconnected; refused to a
    /// user outside group ADMIN, the monitor logs on again.
    /// </summary>
    public class StopServerTests
    {
        [Fact]
        public void TheServerStopsAfterTheDelayAndTheMonitorIsDisconnected()
        {
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            string[] saved = File.ReadAllLines(settings);
            // The appended lines make ADMIN the one member of group ADMIN, which is the membership
            // the stop is checked against.
            File.AppendAllLines(settings, new[] { "group ADMIN Administrators", "member ADMIN ADMIN" });
            try
            {
                // a user outside group ADMIN is refused and the monitor logs on again
                using (Form1 form = NewForm("GUEST", "guest"))
                {
                    Assert.True((bool)Call(form, "Login", false));
                    Call(form, "SetupCategories");
                    List<string> refused = new List<string>();
                    // The stop dialog is answered with OK, and the refusal's message box text is
                    // collected into refused instead of waiting for an answer.
                    using (Answer<StopForm>(box => box.DialogResult = DialogResult.OK))
                    using (AnswerMessageBoxes(refused))
                        Call(form, "stopToolStripButton_Click", null, EventArgs.Empty);
                    Assert.Contains(refused, text => text.Contains("Error :589"));
                    Assert.True(form.IsLogged);
                    Assert.Equal("Connected as : GUEST", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").Text);
                    // The first connection row shows the monitor's own connection marked Current
                    // after it logs on again.
                    Assert.Equal("GUEST (Current)", Get<DataGridView>(form, "ConnUsrsGrid").Rows[0].Cells[1].Value);
                    Call(form, "Logoff");
                }

                using (Form1 form = NewForm("ADMIN", "secret"))
                {
                    Assert.True((bool)Call(form, "Login", false));
                    using (Answer<StopForm>(box => { box.Delay.Value = 1; box.DialogResult = DialogResult.OK; }))
                        Call(form, "stopToolStripButton_Click", null, EventArgs.Empty);
                    // The form shows itself disconnected as soon as the click returns, before the
                    // one-second delay has passed.
                    Assert.False(form.IsLogged);
                    Assert.Equal("Disconnected", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").Text);
                    Assert.True(Get<ToolStripButton>(form, "connectToolStripButton").Enabled);

                    // 1.5 seconds is longer than the one-second delay, so the server has stopped
                    // by the time of the next login.
                    Thread.Sleep(1500);
                    List<string> shown = new List<string>();
                    using (AnswerMessageBoxes(shown))
                        Assert.False((bool)Call(form, "Login", false));
                    Assert.Contains(shown, text => text.Contains("Error: 133"));
                }
            }
            finally
            {
                File.WriteAllLines(settings, saved);
            }
        }
    }
}
