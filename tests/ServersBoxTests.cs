/*
 * Drives the server list end to end: the form loads, its server list is saved to a file in the
 * settings folder that the form is then pointed at, and a scripted ServerManager dialog renames
 * the default server, adds two entries and removes the second before confirming. The test then
 * reloads that file to check what was kept, checks that the toolbar combo box was refilled and
 * still has the first entry chosen, and selects the second entry to confirm that its port and user
 * reach the form, a login and the connection string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TorraTra.Helper;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class ServersBoxTests
    {
        /// <summary>
        /// Reads a private instance field of the dialog by reflection, so the test can drive
        /// controls the dialog does not expose; a misspelled name makes GetField return null and
        /// the call throws.
        /// </summary>
        private static T Field<T>(ServerManager manager, string name)
        {
            return (T)typeof(ServerManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        [Fact]
        public void TheManagerEditsTheListAndTheBoxLoadsTheChosenServer()
        {
            using (UserSettings settings = new UserSettings())
            using (Form1 form = new Form1())
            {
                FormTests.Call(form, "Form1_Load", null, EventArgs.Empty);
                // Without MONO_IOMAP, Mono writes the Windows-style path Form1_Load makes (...\TorraTra\Tools\...)
                // as one file name but reads it as folders: the list goes to a plain path instead.
                string file = Path.Combine(settings.Folder, "ACEServers.xml");
                ACEServers.Save(FormTests.Get<ctreeACEServers>(form, "servers"), file);
                // Pointing xmlFilename at the saved copy means the file the test reloads after the
                // dialog closes holds the dialog's result.
                FormTests.Set(form, "xmlFilename", file);
                ToolStripComboBox box = FormTests.Get<ToolStripComboBox>(form, "serversCB");
                Assert.Equal(new object[] { "Default Server" }, box.Items.Cast<object>());

                // The handler scripts the dialog that serversTSB_Click shows, and it covers only
                // that one call inside the using.
                using (FormTests.Answer<ServerManager>(manager =>
                {
                    Field<TextBox>(manager, "serverNameTB").Text = "TESTSERVER";
                    // The rename is committed with changeButton before the fields are reused for
                    // the additions, which is what makes the first saved item's ServerName read
                    // TESTSERVER.
                    Field<Button>(manager, "changeButton").PerformClick();
                    Field<TextBox>(manager, "friendlyNameTB").Text = "Test by port";
                    // Index 1 of connectByCB is the port choice, as the UsePort check on the saved
                    // entry shows, and the host is left empty for it.
                    Field<ComboBox>(manager, "connectByCB").SelectedIndex = 1;
                    Field<TextBox>(manager, "isamPortTB").Text = "6597";
                    Field<TextBox>(manager, "hostTB").Text = "";
                    Field<TextBox>(manager, "userNameTB").Text = "GUEST";
                    Field<CheckBox>(manager, "preferredCB").Checked = true;
                    Field<Button>(manager, "addButton").PerformClick();
                    // The second added entry, not preferred, is removed by removeButton straight
                    // after, so the saved list ends with exactly two entries.
                    Field<TextBox>(manager, "friendlyNameTB").Text = "Spare";
                    Field<CheckBox>(manager, "preferredCB").Checked = false;
                    Field<Button>(manager, "addButton").PerformClick();
                    Field<Button>(manager, "removeButton").PerformClick();
                    Field<Button>(manager, "okButton").PerformClick();
                }))
                    FormTests.Call(form, "serversTSB_Click", null, EventArgs.Empty);

                ctreeACEServers saved = ACEServers.Load(file);
                Assert.Equal(new[] { "Default Server", "Test by port" }, saved.Items.Select(s => s.FriendlyName));
                Assert.Equal("TESTSERVER", saved.Items[0].ServerName);
                Assert.True(saved.Items[1].IsPreferred && saved.Items[1].UsePort);
                Assert.False(saved.Items[0].IsPreferred);
                Assert.Equal(new object[] { "Default Server", "Test by port" }, box.Items.Cast<object>());
                // After refilling, the box keeps the first entry chosen, so serverName still comes
                // from it and not from the newly added preferred entry.
                Assert.Equal("Default Server", box.Text);
                Assert.Equal("TESTSERVER", FormTests.Get<string>(form, "serverName"));

                // Choosing the second entry copies its port and user settings into the form's
                // fields that Login reads.
                box.SelectedIndex = 1;
                Assert.True(FormTests.Get<bool>(form, "useIsamPort"));
                Assert.Equal("6597", FormTests.Get<string>(form, "isamPort"));
                Assert.Equal("GUEST", FormTests.Get<string>(form, "userName"));
                FormTests.Set(form, "userPassword", new System.Text.StringBuilder("guest"));
                // Message box text is collected into the empty list, so none waits for an answer
                // during the login.
                using (FormTests.AnswerMessageBoxes(new System.Collections.Generic.List<string>()))
                    Assert.True((bool)FormTests.Call(form, "Login", false));
                // With a port connection, the connection string is "#" followed by the port, here
                // "#6597".
                Assert.Equal("#6597", form.ConnectionString);
                FormTests.Call(form, "Logoff");
            }
        }
    }
}
