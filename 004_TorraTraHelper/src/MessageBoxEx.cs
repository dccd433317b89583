using System;
using System.Collections.Generic;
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
        private PictureBox iconBox;
        private Label messageLabel;
        private CheckBox comboCB;
        private List<Button> buttons = new List<Button>();

        public MessageBoxEx(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            InitializeComponent();
            this.Text = caption;
            messageLabel.Text = text;
            SetIcon(icon);
            SetButtons(buttons);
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
                case MessageBoxIcon.Question:       iconBox.Image = SystemIcons.Question.ToBitmap(); break;
                default:                            iconBox.Visible = false; break;
            }
        }

        private void SetButtons(MessageBoxButtons buttonSet)
        {
            switch (buttonSet)
            {
                case MessageBoxButtons.OKCancel:
                    AddButton("Cancel", DialogResult.Cancel); AddButton("OK", DialogResult.OK); break;
                case MessageBoxButtons.YesNo:
                    AddButton("No", DialogResult.No); AddButton("Yes", DialogResult.Yes); break;
                case MessageBoxButtons.YesNoCancel:
                    AddButton("Cancel", DialogResult.Cancel); AddButton("No", DialogResult.No); AddButton("Yes", DialogResult.Yes); break;
                case MessageBoxButtons.RetryCancel:
                    AddButton("Cancel", DialogResult.Cancel); AddButton("Retry", DialogResult.Retry); break;
                case MessageBoxButtons.AbortRetryIgnore:
                    AddButton("Ignore", DialogResult.Ignore); AddButton("Retry", DialogResult.Retry); AddButton("Abort", DialogResult.Abort); break;
                default:
                    AddButton("OK", DialogResult.OK); break;
            }
        }

        private void AddButton(string text, DialogResult result)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.Size = new Size(75, 23);
            buttons.Add(button);
            this.Controls.Add(button);
            if (result == DialogResult.Cancel || buttons.Count == 1)
                this.CancelButton = button;
            this.AcceptButton = button;
        }

        /// <summary>
        /// Sizes the box to its text; the check box goes under the text and the buttons, added
        /// from the right, under it.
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
            int x = width - 12;
            foreach (Button button in buttons)
            {
                x -= button.Width;
                button.Location = new Point(x, y);
                x -= 6;
            }
            this.ClientSize = new Size(width, y + 23 + 12);
            base.OnLoad(e);
        }

        private void InitializeComponent()
        {
            this.iconBox        = new PictureBox();
            this.messageLabel   = new Label();
            this.comboCB        = new CheckBox();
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
            this.comboCB.Visible    = false;
            // 
            // MessageBoxEx
            // 
            this.ClientSize         = new Size( 300, 100 );
            this.Controls.Add( this.iconBox );
            this.Controls.Add( this.messageLabel );
            this.Controls.Add( this.comboCB );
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
