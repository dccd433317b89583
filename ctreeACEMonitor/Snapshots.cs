/*
 * A fixed-size dialog whose public interval box (1 to 86400 seconds, starting at 60) and timings
 * check box are read by the caller after Start closes it with OK; Escape or Cancel gives Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Asks the interval in seconds between two logged snapshots and whether function timings
    /// are logged with them.
    /// </summary>
    public class Snapshots : Form
    {
        public NumericUpDown snapshotInterval;
        public CheckBox logFuncTimingsCB;
        private Label label1;
        private Button okButton;
        private Button cancelButton;

        public Snapshots()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.snapshotInterval   = new NumericUpDown();
            this.logFuncTimingsCB   = new CheckBox();
            this.label1             = new Label();
            this.okButton           = new Button();
            this.cancelButton       = new Button();
            ( (ISupportInitialize)this.snapshotInterval ).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize    = true;
            this.label1.Location    = new Point( 12, 18 );
            this.label1.Name        = "label1";
            this.label1.Text        = "Snapshot interval (seconds) :";
            // 
            // snapshotInterval
            // 
            this.snapshotInterval.Location  = new Point( 210, 16 );
            this.snapshotInterval.Maximum   = new decimal( 86400 );
            this.snapshotInterval.Minimum   = new decimal( 1 );
            this.snapshotInterval.Name      = "snapshotInterval";
            this.snapshotInterval.Size      = new Size( 70, 20 );
            this.snapshotInterval.TabIndex  = 0;
            this.snapshotInterval.Value     = new decimal( 60 );
            // 
            // logFuncTimingsCB
            // 
            this.logFuncTimingsCB.AutoSize  = true;
            this.logFuncTimingsCB.Location  = new Point( 15, 48 );
            this.logFuncTimingsCB.Name      = "logFuncTimingsCB";
            this.logFuncTimingsCB.TabIndex  = 1;
            this.logFuncTimingsCB.Text      = "Log function timings";
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 124, 82 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 2;
            this.okButton.Text          = "Start";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 205, 82 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 3;
            this.cancelButton.Text          = "Cancel";
            // 
            // Snapshots
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 294, 118 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.snapshotInterval );
            this.Controls.Add( this.logFuncTimingsCB );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "Snapshots";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Collect Snapshots";
            ( (ISupportInitialize)this.snapshotInterval ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
