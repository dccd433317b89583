/*
 * A fixed-size dialog whose public Delay box runs from 0 to 600 seconds and starts at 0. The
 * caller reads it after Stop closes the dialog with OK; Escape or Cancel gives Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Asks the delay in seconds before the server stops.
    /// </summary>
    public class StopForm : Form
    {
        public NumericUpDown Delay;
        private Label label1;
        private Button okButton;
        private Button cancelButton;

        public StopForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Delay          = new NumericUpDown();
            this.label1         = new Label();
            this.okButton       = new Button();
            this.cancelButton   = new Button();
            ( (ISupportInitialize)this.Delay ).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize    = true;
            this.label1.Location    = new Point( 12, 18 );
            this.label1.Name        = "label1";
            this.label1.Text        = "Stop the server after (seconds) :";
            // 
            // Delay
            // 
            this.Delay.Location     = new Point( 210, 16 );
            this.Delay.Maximum      = new decimal( 600 );
            this.Delay.Minimum      = new decimal( 0 );
            this.Delay.Name         = "Delay";
            this.Delay.Size         = new Size( 70, 20 );
            this.Delay.TabIndex     = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 124, 56 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 1;
            this.okButton.Text          = "Stop";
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
            // StopForm
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 294, 92 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.Delay );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "StopForm";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Stop Server";
            ( (ISupportInitialize)this.Delay ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
