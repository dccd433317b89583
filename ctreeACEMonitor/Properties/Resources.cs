/*
 * Supplies two 16 x 16 bitmaps made in code, each built on its first read and then kept in a
 * static field for the rest of the run.
 */
using System.Drawing;

namespace ctreeACEMonitor.Properties
{
    // Images of the program, drawn in code: blank 16 x 16 placeholders.
    internal static class Resources
    {
        private static Bitmap onIcon;
        private static Bitmap offIcon;

        internal static Bitmap OnIcon
        {
            get
            {
                // After the first read, every later read returns this same object.
                if (onIcon == null)
                    onIcon = new Bitmap(16, 16);
                return onIcon;
            }
        }

        internal static Bitmap OffIcon
        {
            get
            {
                if (offIcon == null)
                    offIcon = new Bitmap(16, 16);
                return offIcon;
            }
        }
    }
}
