using System;
using System.IO;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// Fills a Tools menu with the other programs found beside the running one. Each item's text
    /// is the program's file name without ".exe"; the caller starts Text + ".exe" from the program's folder.
    /// </summary>
    public class ExternalTools
    {
        public void SetMenu(ToolStripMenuItem menu)
        {
            string self = Path.GetFileName(Application.ExecutablePath);
            foreach (string file in Directory.GetFiles(Application.StartupPath, "*.exe"))
            {
                string name = Path.GetFileName(file);
                if (string.Equals(name, self, StringComparison.OrdinalIgnoreCase))
                    continue;
                menu.DropDownItems.Add(new ToolStripMenuItem(Path.GetFileNameWithoutExtension(file)));
            }
        }
    }
}
