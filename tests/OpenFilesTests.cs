using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    /// <summary>
    /// Two data files and two other clients holding them open, with record locks, in the test
    /// server folder; a file limit in its settings. Removed again, and the settings put back, on
    /// Dispose.
    /// </summary>
    internal sealed class OpenFilesFolder : IDisposable
    {
        private static readonly string[] Files = { "hcstock.def", "hcstock.dat", "hcparts.def", "hcparts.dat", "clients.txt" };
        /// <summary>
        /// Read in the field initializer, before the constructor appends the file limit, so Dispose
        /// writes back exactly this text.
        /// </summary>
        private readonly string settings = File.ReadAllText(Path("server.txt"));

        public OpenFilesFolder()
        {
            File.AppendAllText(Path("server.txt"), "files 100\n");
            File.WriteAllText(Path("hcstock.def"), "record fixed\nfield code FSTRING 6\nfield qty INT4\nindex code nodup code\n");
            // Each line is 9 characters, so hcstock.dat holds 27 bytes and hcparts.dat 18, the
            // sizes the Files statistics tests compute with.
            File.WriteAllText(Path("hcstock.dat"), "S00001|5\nS00002|7\nS00003|1\n");
            File.WriteAllText(Path("hcparts.def"), "record fixed\nsuper 2\nfield code FSTRING 6\nfield qty INT4\n");
            File.WriteAllText(Path("hcparts.dat"), "P00001|2\nP00002|4\n");
            File.WriteAllText(Path("clients.txt"),
                "user=CLERK node=WS-1 addr=10.0.0.5 files=hcstock.dat,hcstock.idx,hcparts.dat locks=hcparts.dat:0:9\n" +
                "user=AUDIT node=WS-2 addr=10.0.0.6 files=hcparts.dat locks=hcparts.dat:9:6\n");
        }

        /// <summary>
        /// Named Path, so the framework's method must be called here as System.IO.Path.
        /// </summary>
        internal static string Path(string file)
        {
            return System.IO.Path.Combine(StandInServer.Folder, file);
        }

        public void Dispose()
        {
            foreach (string file in Files)
                File.Delete(Path(file));
            File.WriteAllText(Path("server.txt"), settings);
        }
    }

    /// <summary>
    /// The Open files tab: the open files of the server or of one connection, and for the chosen
    /// file its users, its locks and its file snapshot.
    /// </summary>
    public class OpenFilesTests
    {
        private static string[] Column(DataGridView grid, int column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        [Fact]
        public void AConnectionsFileShowsItsUsersLocksAndSnapshot()
        {
            using (new OpenFilesFolder())
            using (FavoritesTests.Connected connected = new FavoritesTests.Connected())
            {
                Form1 form = connected.Form;
                DataGridView files = FormTests.Get<DataGridView>(form, "openFilesGrid");
                FormTests.Call(form, "RefreshOpenFiles", -1);
                Assert.Equal(new[] { "hcstock.dat", "hcstock.idx", "hcparts.dat" }, Column(files, 1));
                Assert.Equal(new[] { "D", "I", "MD" }, Column(files, 2));

                ComboBox users = FormTests.Get<ComboBox>(form, "usersCB2");
                FormTests.Call(form, "usersCB2_DropDown", users, EventArgs.Empty);
                FormTests.Get<RadioButton>(form, "userFORB").Checked = true;
                // Choosing AUDIT with userFORB leaves only the file it holds open.
                users.SelectedItem = users.Items.Cast<string>().Single(u => u.Contains("AUDIT"));
                Assert.Equal(new[] { "hcparts.dat" }, Column(files, 1));
                Assert.Equal("0", files.Rows[0].Cells[3].Value);

                // Making the file row current fills the users grid: both clients hold hcparts.dat,
                // with 2 and 0 in column 4.
                files.CurrentCell = files.Rows[0].Cells[1];
                DataGridView fileUsers = FormTests.Get<DataGridView>(form, "fileUsersGrid");
                Assert.Equal(new[] { "CLERK", "AUDIT" }, Column(fileUsers, 2));
                Assert.Equal(new[] { "2", "0" }, Column(fileUsers, 4));

                FormTests.Get<RadioButton>(form, "locksRB").Checked = true;
                DataGridView locks = FormTests.Get<DataGridView>(form, "fileLocksGrid");
                // Locks follow the clients.txt entries: offsets 0 and 9 with lengths 9 and 6, each
                // with its client.
                Assert.Equal(new[] { "0", "9" }, Column(locks, 1));
                Assert.Equal(new[] { "9 - WXL", "6 - RDL" }, Column(locks, 2));
                Assert.Equal(new[] { "CLERK", "AUDIT" }, Column(locks, 4));

                FormTests.Get<RadioButton>(form, "snapshotRB").Checked = true;
                DataGridView snapshot = FormTests.Get<DataGridView>(form, "fileSnapGrid");
                string Value(string counter) => snapshot.Rows.Cast<DataGridViewRow>().Single(r => counter.Equals(r.Cells[1].Value)).Cells[4].Value.ToString();
                // The snapshot's phyrec must equal the file's length on disk, numrec its two lines
                // and fusrcnt its two users.
                Assert.Equal(new FileInfo(OpenFilesFolder.Path("hcparts.dat")).Length.ToString(), Value("phyrec"));
                Assert.Equal("2", Value("numrec"));
                Assert.Equal("2", Value("fusrcnt"));

                // Rewriting clients.txt removes AUDIT, so refreshing the task bound to that
                // connection must show the server's error, which is captured from the box's
                // controls before the box is closed.
                File.WriteAllText(OpenFilesFolder.Path("clients.txt"), "user=CLERK node=WS-1 files=hcstock.dat\n");
                string shown = null;
                using (FormTests.Answer<TorraTra.Helper.MessageBoxSuspend>(box => { shown = string.Join("|", box.Controls.Cast<Control>().Select(c => c.Text)); box.Close(); }))
                    FormTests.Call(form, "RefreshOpenFiles", FormTests.Get<int>(form, "currentOpenFileTaskID"));
                Assert.Contains("Error : 97\r\nBad User Identifier", shown);
            }
        }
    }
}
