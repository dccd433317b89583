/*
 * Runs the form as a plugin: the host's BeforeConnection handler supplies the connection values,
 * and showing the form must log on without the connect dialog, which is counted if it appears.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class PluginTests
    {
        [Fact]
        public void AHostHandsTheConnectionValuesAndTheMonitorConnectsWithoutTheDialog()
        {
            int dialogs = 0;
            using (new UserSettings())
            using (new OpenFilesFolder())   // a file limit: Form1_Activated lists the open files
            using (Form1 form = new Form1())
            using (FormTests.Answer<ServerConnect>(dialog => { dialogs++; dialog.Close(); }))
            {
                IPlugin plugin = form;
                plugin.SetIsPlugin();
                plugin.BeforeConnection += () => new ConnectValues { CommonConnect = true, ServerName = "TESTSERVER", UserName = "ADMIN", UserPassword = "secret", MachineName = "", IsamPort = "6597" };
                form.Show();
                // Pumps messages for up to five seconds, because the logon happens in the form's
                // own events after Show.
                for (Stopwatch time = Stopwatch.StartNew(); !plugin.IsLogged && time.ElapsedMilliseconds < 5000; )
                    Application.DoEvents();

                Assert.Equal(0, dialogs);
                Assert.True(plugin.IsLogged);
                Assert.Equal("TESTSERVER", plugin.ConnectionString);
                Assert.Equal("Server Monitor", plugin.PluginName);
                Assert.NotNull(plugin.GetImages());
                ToolStrip toolStrip = FormTests.Get<ToolStrip>(form, "toolStrip1");
                Assert.True(toolStrip.Visible);
                // HideToolBar returns null and hides the tool strip.
                Assert.Null(plugin.HideToolBar());
                Assert.False(toolStrip.Visible);
                FormTests.Call(form, "Logoff");
            }
        }
    }
}
