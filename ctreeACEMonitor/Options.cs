/*
 * Fixed dialog where the user picks an auto refresh interval between 0 and 3600 seconds and closes
 * it with OK or Cancel, including by Enter or Escape.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Sets the auto refresh rate in seconds; 0 turns auto refresh off.
    /// </summary>
    public class Options : Form
    {
        public NumericUpDown RefreshRate;
        private Label label1;
        private Button okButton;
        private Button cancelButton;

        public Options()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.RefreshRate    = new NumericUpDown();
            this.label1         = new Label();
            this.okButton       = new Button();
            this.cancelButton   = new Button();
            ( (ISupportInitialize)this.RefreshRate ).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize    = true;
            this.label1.Location    = new Point( 12, 18 );
            this.label1.Name        = "label1";
            this.label1.Text        = "Refresh rate (seconds, 0 = off) :";
            // 
            // RefreshRate
            // 
            this.RefreshRate.Location   = new Point( 210, 16 );
            this.RefreshRate.Maximum    = new decimal( 3600 );
            this.RefreshRate.Minimum    = new decimal( 0 );
            this.RefreshRate.Name       = "RefreshRate";
            this.RefreshRate.Size       = new Size( 70, 20 );
            this.RefreshRate.TabIndex   = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 124, 56 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 1;
            this.okButton.Text          = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 205, 56 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 2;
            this.cancelButton.Text          = "Cancel";
            // 
            // Options
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 294, 92 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.RefreshRate );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "Options";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Auto Refresh";
            ( (ISupportInitialize)this.RefreshRate ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
