/*
 * Checks that Help > Contents passes the shipped HTML help file to the viewer named by
 * MONO_HELP_VIEWER; a shell script stands in as the viewer and records its arguments in a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ctreeACEMonitor.Tests
{
    public class HelpMenuTests
    {
        [Fact]
        public void ContentsOpensTheShippedHelpFileInTheMonoHelpViewer()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string viewer = Path.Combine(folder, "viewer"), shown = Path.Combine(folder, "shown");
            Directory.CreateDirectory(folder);
            // The script writes to a .tmp file and then renames it, so the test never reads a
            // half-written file.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > \"" + shown + ".tmp\" && mv \"" + shown + ".tmp\" \"" + shown + "\"\n");
            Process.Start("chmod", "+x " + viewer).WaitForExit();
            string saved = Environment.GetEnvironmentVariable("MONO_HELP_VIEWER");
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
            try
            {
                using (Form1 form = new Form1())
                    FormTests.Call(form, "contentsToolStripMenuItem_Click", null, EventArgs.Empty);
                // Polls up to 100 times at 100 ms, about ten seconds, because the viewer runs as a
                // separate process.
                for (int i = 0; i < 100 && !File.Exists(shown); i++)
                    Thread.Sleep(100);
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ctreeACEMonitor.html"), File.ReadAllText(shown).Trim());
            }
            finally
            {
                // The variable is restored and the folder removed even when the assertion fails.
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", saved);
                Directory.Delete(folder, true);
            }
        }
    }
}
