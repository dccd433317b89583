using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// A message box with an optional "do not show again" check box (shown when ComboText is set).
    /// Show is modal.
    /// </summary>
    public class MessageBoxEx : Form
    {
        protected PictureBox iconBox;
        protected Label messageLabel;
        private CheckBox comboCB;
        private Button okButton;

        public MessageBoxEx(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            InitializeComponent();
            this.Text = caption;
            messageLabel.Text = text;
            SetIcon(icon);
        }

        public MessageBoxEx(string text, string caption)
            : this(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None)
        {
        }

        /// <summary>
        /// A connection error box: the error number and, when fh.txt in the current folder holds
        /// it, its description. fh.txt is read as Form1.LoadErrorDescriptions reads it: lines
        /// starting with '/' are comments; an entry is a line starting with the error number,
        /// the rest of that line and the lines after it up to an empty line being its text.
        /// </summary>
        public MessageBoxEx(int errorCode, string caption)
            : this("Connection failed - Error: " + errorCode + ErrorDescription(errorCode), caption, MessageBoxButtons.OK, MessageBoxIcon.Error)
        {
        }

        private static string ErrorDescription(int errorCode)
        {
            if (!File.Exists("fh.txt"))
                return "";
            string description = "";
            using (StreamReader reader = File.OpenText("fh.txt"))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("/") || line.Length == 0)
                        continue;
                    string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, 2);
                    int number;
                    if (!int.TryParse(parts[0], out number) || number != errorCode)
                        continue;
                    if (parts.Length > 1)
                        description = parts[1].Trim() + " ";
                    while ((line = reader.ReadLine()) != null && line.Length > 0)
                        description = description + line + " ";
                    break;
                }
            }
            return description.Length > 0 ? "\n\n" + description.Trim() : "";
        }

        /// <summary>
        /// Text of the "do not show again" check box; the box is shown only when it is set.
        /// </summary>
        public string ComboText
        {
            get { return comboCB.Text; }
            set { comboCB.Text = value; }
        }

        public bool ComboStatus
        {
            get { return comboCB.Checked; }
        }

        public new DialogResult Show()
        {
            return ShowDialog();
        }

        private void SetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:          iconBox.Image = SystemIcons.Error.ToBitmap(); break;
                case MessageBoxIcon.Warning:        iconBox.Image = SystemIcons.Warning.ToBitmap(); break;
                case MessageBoxIcon.Information:    iconBox.Image = SystemIcons.Information.ToBitmap(); break;
                default:                            iconBox.Visible = false; break;
            }
        }

        /// <summary>
        /// Sizes the box to its text; the check box goes under the text and the OK button, on the
        /// right, under it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            int y = Math.Max(iconBox.Image != null ? iconBox.Bottom : 0, messageLabel.Bottom) + 16;
            int width = Math.Max(300, messageLabel.Right + 16);
            comboCB.Visible = !string.IsNullOrEmpty(comboCB.Text);
            if (comboCB.Visible)
            {
                comboCB.Location = new Point(12, y);
                y = comboCB.Bottom + 8;
                width = Math.Max(width, comboCB.Right + 16);
            }
            okButton.Location = new Point(width - 12 - okButton.Width, y);
            this.ClientSize = new Size(width, y + okButton.Height + 12);
            base.OnLoad(e);
        }

        private void InitializeComponent()
        {
            this.iconBox        = new PictureBox();
            this.messageLabel   = new Label();
            this.comboCB        = new CheckBox();
            this.okButton       = new Button();
            this.SuspendLayout();
            // 
            // iconBox
            // 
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
            // comboCB
            // 
            this.comboCB.AutoSize   = true;
            this.comboCB.Name       = "comboCB";
            this.comboCB.TabIndex   = 1;
            this.comboCB.Visible    = false;
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 0;
            this.okButton.Text          = "OK";
            // 
            // MessageBoxEx
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.okButton;
            this.ClientSize         = new Size( 300, 100 );
            this.Controls.Add( this.iconBox );
            this.Controls.Add( this.messageLabel );
            this.Controls.Add( this.comboCB );
            this.Controls.Add( this.okButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "MessageBoxEx";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
