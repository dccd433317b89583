/*
 * Checks options that outlive a form. UserSettings empties the monitor's registry key and points
 * XDG_CONFIG_HOME at a new folder, so registry values and the server list start empty, and it
 * restores both on Dispose. The first test turns on auto connect and remember password, then
 * starts a second form that must log on from those values with no connect dialog. The second test
 * checks the refresh button, the rate set in the Options dialog and the auto-refresh toggle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// Keeps a test off the user's own settings: the values of the monitor's registry key are put aside
    /// and put back on Dispose, and the server list (ACEServers.xml) goes to a folder of the test's own.
    /// </summary>
    internal sealed class UserSettings : IDisposable
    {
        private const string KeyName = @"Software\TorraTra\ctreeACEMonitor";
        private readonly Dictionary<string, object> saved = new Dictionary<string, object>();
        private readonly string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";

        /// <summary>
        /// Every existing value is copied and then deleted, so the test starts from an empty key;
        /// Dispose restores the values from this copy.
        /// </summary>
        internal UserSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                foreach (string name in key.GetValueNames())
                {
                    saved[name] = key.GetValue(name);
                    key.DeleteValue(name);
                }
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        internal object Value(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
                return key.GetValue(name);
        }

        public void Dispose()
        {
            // Values the test wrote are cleared before the saved ones are set back, so nothing
            // from the test stays in the key.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                foreach (KeyValuePair<string, object> item in saved)
                    key.SetValue(item.Key, item.Value);
            }
            Directory.Delete(Folder, true);
        }
    }

    public class OptionsTests
    {
        [Fact]
        public void AutoConnectAndRememberPasswordConnectTheNextStartWithoutTheDialog()
        {
            using (UserSettings settings = new UserSettings())
            {
                using (Form1 form = FormTests.NewForm("ADMIN", "secret"))
                {
                    Assert.True((bool)FormTests.Call(form, "Login", false));
                    // Each handler turns its option on, and the registry then holds it as 1.
                    FormTests.Call(form, "autoConnectToolStripMenuItem_Click", null, EventArgs.Empty);
                    FormTests.Call(form, "remPwdToolStripMenuItem_Click", null, EventArgs.Empty);
                    FormTests.Call(form, "Logoff");
                }
                Assert.Equal(1, settings.Value("AutoConnect"));
                Assert.Equal(1, settings.Value("RememberPassword"));

                // The next start, before any server list is written (a listed server's password reads empty:
                // its keys are withheld, and Form1_Load takes the listed server's values over the registry's).
                List<string> shown = new List<string>();
                int dialogs = 0;
                using (new OpenFilesFolder())   // a file limit: Form1_Activated lists the open files
                using (Form1 next = new Form1())
                using (FormTests.AnswerMessageBoxes(shown))
                using (FormTests.Answer<ServerConnect>(dialog => { dialogs++; dialog.Close(); }))
                {
                    // Form1_Load and Form1_Activated are called directly, as on start; the dialog
                    // count must stay at zero, because the stored settings alone connect.
                    FormTests.Call(next, "Form1_Load", null, EventArgs.Empty);
                    FormTests.Call(next, "Form1_Activated", null, EventArgs.Empty);
                    Assert.Equal(0, dialogs);
                    Assert.True(next.IsLogged);
                    Assert.Equal("TESTSERVER", next.ConnectionString);
                    Assert.True(FormTests.Get<ToolStripMenuItem>(next, "remPwdToolStripMenuItem").Checked);
                    FormTests.Call(next, "Logoff");
                }
            }
        }

        [Fact]
        public void RefreshRefreshesAndTheOptionsDialogSetsTheRateThatTheButtonTurnsOnAndOff()
        {
            using (UserSettings settings = new UserSettings())
            using (Form1 form = FormTests.NewForm("ADMIN", "secret"))
            {
                Assert.True((bool)FormTests.Call(form, "Login", false));
                DataGridView users = FormTests.Get<DataGridView>(form, "ConnUsrsGrid");
                // ADMIN's own row appears only after the refresh button is clicked, which proves
                // that the button refreshes the grid.
                Func<DataGridViewRow, bool> admin = row => ("" + row.Cells[1].Value).StartsWith("ADMIN");
                Assert.DoesNotContain(users.Rows.Cast<DataGridViewRow>(), row => admin(row));
                FormTests.Get<ToolStripButton>(form, "refreshToolStripButton").PerformClick();
                Assert.Contains(users.Rows.Cast<DataGridViewRow>(), row => admin(row));

                // A rate of 2 from the dialog becomes a 2000 ms timer interval, turns on the timer
                // and the auto-refresh button, and is stored as AutoRefresh.
                using (FormTests.Answer<Options>(options => { options.RefreshRate.Value = 2; options.DialogResult = DialogResult.OK; }))
                    FormTests.Call(form, "autoRefreshToolStripMenuItem_Click", null, EventArgs.Empty);
                Timer timer = FormTests.Get<Timer>(form, "timer1");
                ToolStripButton autoRefresh = FormTests.Get<ToolStripButton>(form, "autoRefreshToolStripButton");
                Assert.Equal(2000, timer.Interval);
                Assert.True(timer.Enabled && autoRefresh.Enabled && autoRefresh.Checked);
                Assert.Equal(2, settings.Value("AutoRefresh"));

                // The button then turns the timer off and on again.
                autoRefresh.PerformClick();
                Assert.False(timer.Enabled);
                autoRefresh.PerformClick();
                Assert.True(timer.Enabled);
                FormTests.Call(form, "Logoff");
            }
        }
    }
}
