using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// An error box that, while auto refresh is on, offers to suspend it so the same error does
    /// not come back on every refresh.
    /// </summary>
    public class MessageBoxSuspend : Form
    {
        private PictureBox iconBox;
        private Label messageLabel;
        private CheckBox suspendCB;
        private Button okButton;

        public MessageBoxSuspend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true when the user chose to stop auto refresh.
        /// </summary>
        public bool ShowDialog(string message, bool timerWasEnabled)
        {
            messageLabel.Text = message;
            suspendCB.Visible = timerWasEnabled;
            int y = Math.Max(iconBox.Bottom, messageLabel.Bottom) + 16;
            if (timerWasEnabled)
            {
                suspendCB.Location = new Point(12, y);
                y = suspendCB.Bottom + 8;
            }
            int width = Math.Max(300, messageLabel.Right + 16);
            okButton.Location = new Point(width - 12 - okButton.Width, y);
            this.ClientSize = new Size(width, y + okButton.Height + 12);
            ShowDialog();
            return timerWasEnabled && suspendCB.Checked;
        }

        private void InitializeComponent()
        {
            this.iconBox        = new PictureBox();
            this.messageLabel   = new Label();
            this.suspendCB      = new CheckBox();
            this.okButton       = new Button();
            this.SuspendLayout();
            // 
            // iconBox
            // 
            this.iconBox.Image      = SystemIcons.Error.ToBitmap();
            this.iconBox.Location   = new Point( 12, 12 );
            this.iconBox.Name       = "iconBox";
            this.iconBox.Size       = new Size( 32, 32 );
            this.iconBox.SizeMode   = PictureBoxSizeMode.StretchImage;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize      = true;
            this.messageLabel.Location      = new Point( 56, 14 );
            this.messageLabel.MaximumSize   = new Size( 420, 0 );
            this.messageLabel.Name          = "messageLabel";
            // 
            // suspendCB
            // 
            this.suspendCB.AutoSize = true;
            this.suspendCB.Name     = "suspendCB";
            this.suspendCB.TabIndex = 1;
            this.suspendCB.Text     = "Suspend auto refresh";
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 0;
            this.okButton.Text          = "OK";
            // 
            // MessageBoxSuspend
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.okButton;
            this.ClientSize         = new Size( 300, 100 );
            this.Controls.Add( this.iconBox );
            this.Controls.Add( this.messageLabel );
            this.Controls.Add( this.suspendCB );
            this.Controls.Add( this.okButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "MessageBoxSuspend";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Error";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
