using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ctreeACEMonitor.Tests.FormTests;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// The toolbar's snapshot collection: the server logs snapshots until it is stopped.
    /// </summary>
    public class CollectSnapshotsTests
    {
        [Fact]
        public void SnapshotsWithFunctionTimingsAreLoggedEveryIntervalUntilStopped()
        {
            string file = Path.Combine(StandInServer.Folder, "snapshot.txt");
            // Yields no lines rather than throwing until the server has created the file, so the
            // polling below can start at once.
            Func<string[]> logged = () => File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            File.Delete(file);
            try
            {
                ServerTabsTests.LoggedOn(form =>
                {
                    ToolStripButton button = Get<ToolStripButton>(form, "collectSnapshotsButton");
                    // Checked is set by hand because the handler is called directly rather than
                    // through a click on the button.
                    button.Checked = true;
                    using (Answer<Form>(box =>
                    {
                        ((Snapshots)box).snapshotInterval.Value = 1;
                        ((Snapshots)box).logFuncTimingsCB.Checked = true;
                        box.DialogResult = DialogResult.OK;
                    }))
                        Call(form, "collectSnapshotsButton_Click", button, EventArgs.Empty);
                    Assert.Equal("Stop Snapshots", button.Text);
                    SystemMonitorTests.PumpUntil(() => logged().Count(l => l.StartsWith("snapshot ")) >= 2);

                    button.Checked = false;
                    Call(form, "collectSnapshotsButton_Click", button, EventArgs.Empty);
                    SystemMonitorTests.PumpUntil(() => !Get<BackgroundWorker>(form, "backgroundWorker3").IsBusy);
                    string[] lines = logged();
                    // 1.5 seconds is longer than the one-second interval, so a collection still
                    // running would add at least one line during this wait.
                    System.Threading.Thread.Sleep(1500);
                    Assert.Equal(lines.Length, logged().Length);
                    Assert.Contains(lines, l => l.StartsWith("function ") && l.Contains(" ctSNAPSHOT calls "));
                    Assert.Equal("Start Snapshots", button.Text);
                });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
