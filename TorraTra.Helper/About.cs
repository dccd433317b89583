using System.Drawing;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// The About box: the product's image and name, laid out as a MessageBoxEx.
    /// </summary>
    public class About : MessageBoxEx
    {
        public About()
            : base("", "About", MessageBoxButtons.OK, MessageBoxIcon.None)
        {
            messageLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
        }

        public Bitmap Bmp
        {
            get { return (Bitmap)iconBox.Image; }
            set { iconBox.Image = value; iconBox.Visible = value != null; }
        }

        public string Product
        {
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; this.Text = "About " + value; }
        }
    }
}
