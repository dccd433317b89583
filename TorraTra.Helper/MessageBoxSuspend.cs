using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// An error box that, while auto refresh is on, offers to suspend it so the same error does
    /// not come back on every refresh.
    /// </summary>
    public class MessageBoxSuspend : MessageBoxEx
    {
        public MessageBoxSuspend()
            : base("", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)
        {
        }

        /// <summary>
        /// Returns true when the user chose to stop auto refresh.
        /// </summary>
        public bool ShowDialog(string message, bool timerWasEnabled)
        {
            messageLabel.Text = message;
            if (timerWasEnabled)
                ComboText = "Suspend auto refresh";
            ShowDialog();
            return timerWasEnabled && ComboStatus;
        }
    }
}
