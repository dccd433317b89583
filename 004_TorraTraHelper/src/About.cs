using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// The About box: the product's image and name.
    /// </summary>
    public class About : Form
    {
        private PictureBox pictureBox1;
        private Label productLabel;
        private Button okButton;

        public About()
        {
            InitializeComponent();
        }

        public Bitmap Bmp
        {
            get { return (Bitmap)pictureBox1.Image; }
            set { pictureBox1.Image = value; }
        }

        public string Product
        {
            get { return productLabel.Text; }
            set { productLabel.Text = value; this.Text = "About " + value; }
        }

        private void InitializeComponent()
        {
            this.pictureBox1    = new PictureBox();
            this.productLabel   = new Label();
            this.okButton       = new Button();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location   = new Point( 12, 12 );
            this.pictureBox1.Name       = "pictureBox1";
            this.pictureBox1.Size       = new Size( 48, 48 );
            this.pictureBox1.SizeMode   = PictureBoxSizeMode.Zoom;
            // 
            // productLabel
            // 
            this.productLabel.AutoSize  = true;
            this.productLabel.Font      = new Font( "Microsoft Sans Serif", 12F, FontStyle.Bold );
            this.productLabel.Location  = new Point( 72, 14 );
            this.productLabel.Name      = "productLabel";
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 207, 76 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 0;
            this.okButton.Text          = "OK";
            // 
            // About
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.okButton;
            this.ClientSize         = new Size( 294, 111 );
            this.Controls.Add( this.pictureBox1 );
            this.Controls.Add( this.productLabel );
            this.Controls.Add( this.okButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "About";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "About";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
