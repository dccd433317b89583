using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// Stop server with its delay: the server stops and the monitor shows itself disconnected.
    /// </summary>
    public class StopServerTests
    {
        public StopServerTests()
        {
            Assert.NotNull(StandInServer.Folder);
        }

        [Fact]
        public void TheServerStopsAfterTheDelayAndTheMonitorIsDisconnected()
        {
            string settings = Path.Combine(StandInServer.Folder, "server.txt");
            string[] saved = File.ReadAllLines(settings);
            File.AppendAllLines(settings, new[] { "group ADMIN Administrators", "member ADMIN ADMIN" });
            try
            {
                using (Form1 form = NewForm("ADMIN", "secret"))
                {
                    Assert.True((bool)Call(form, "Login", false));
                    using (Answer<Form>(box => { ((StopForm)box).Delay.Value = 1; box.DialogResult = DialogResult.OK; }))
                        Call(form, "stopToolStripButton_Click", null, EventArgs.Empty);
                    Assert.False(form.IsLogged);
                    Assert.Equal("Disconnected", Get<ToolStripStatusLabel>(form, "connToolStripStatusLabel").Text);
                    Assert.True(Get<ToolStripButton>(form, "connectToolStripButton").Enabled);

                    // within the delay the server still takes a logon, which ends with the stop
                    Assert.Equal(0, mCtree.RegisterCtree("BeforeStop"));
                    Assert.Equal(0, ctmon.Logon("GUEST", "guest", "TESTSERVER"));
                    Thread.Sleep(1500);
                    Assert.Equal(7, ctmon.KeepAlive());
                    mCtree.UnRegisterCtree("BeforeStop");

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
