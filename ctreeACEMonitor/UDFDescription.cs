/*
 * A fixed-size dialog whose public text box holds the description the caller reads after OK; Enter
 * accepts it and Escape cancels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Asks the description of a favourite function.
    /// </summary>
    public class UDFDescription : Form
    {
        public TextBox textBox1;
        private Label label1;
        private Button okButton;
        private Button cancelButton;

        public UDFDescription()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBox1       = new TextBox();
            this.label1         = new Label();
            this.okButton       = new Button();
            this.cancelButton   = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize    = true;
            this.label1.Location    = new Point( 12, 12 );
            this.label1.Name        = "label1";
            this.label1.Text        = "Description :";
            // 
            // textBox1
            // 
            this.textBox1.Location  = new Point( 15, 32 );
            this.textBox1.Name      = "textBox1";
            this.textBox1.Size      = new Size( 300, 20 );
            this.textBox1.TabIndex  = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 159, 66 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 1;
            this.okButton.Text          = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 240, 66 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 2;
            this.cancelButton.Text          = "Cancel";
            // 
            // UDFDescription
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 329, 102 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.textBox1 );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "UDFDescription";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Function Description";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
