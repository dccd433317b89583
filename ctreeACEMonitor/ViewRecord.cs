/*
 * A read-only, resizable grid with three columns: index, field name, and a value column that fills
 * the remaining width. The caller fills it through the public grid; Close, Enter and Escape all
 * close it with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Shows the fields of a record: index, field name and value.
    /// </summary>
    public class ViewRecord : Form
    {
        public DataGridView dataGridView1;
        private DataGridViewTextBoxColumn indexColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn valueColumn;
        private Button closeButton;

        public ViewRecord()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.dataGridView1  = new DataGridView();
            this.indexColumn    = new DataGridViewTextBoxColumn();
            this.nameColumn     = new DataGridViewTextBoxColumn();
            this.valueColumn    = new DataGridViewTextBoxColumn();
            this.closeButton    = new Button();
            ( (ISupportInitialize)this.dataGridView1 ).BeginInit();
            this.SuspendLayout();
            // 
            // indexColumn
            // 
            this.indexColumn.HeaderText = "#";
            this.indexColumn.Name       = "indexColumn";
            this.indexColumn.Width      = 40;
            // 
            // nameColumn
            // 
            this.nameColumn.HeaderText  = "Field Name";
            this.nameColumn.Name        = "nameColumn";
            this.nameColumn.Width       = 150;
            // 
            // valueColumn
            // 
            this.valueColumn.AutoSizeMode   = DataGridViewAutoSizeColumnMode.Fill;
            this.valueColumn.HeaderText     = "Value";
            this.valueColumn.Name           = "valueColumn";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows       = false;
            this.dataGridView1.AllowUserToDeleteRows    = false;
            this.dataGridView1.Anchor                   = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView1.Columns.AddRange( new DataGridViewColumn[] { this.indexColumn, this.nameColumn, this.valueColumn } );
            this.dataGridView1.Location                 = new Point( 12, 12 );
            this.dataGridView1.Name                     = "dataGridView1";
            this.dataGridView1.ReadOnly                 = true;
            this.dataGridView1.RowHeadersVisible        = false;
            this.dataGridView1.Size                     = new Size( 460, 300 );
            this.dataGridView1.TabIndex                 = 0;
            // 
            // closeButton
            // 
            this.closeButton.Anchor         = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.DialogResult   = DialogResult.OK;
            this.closeButton.Location       = new Point( 397, 322 );
            this.closeButton.Name           = "closeButton";
            this.closeButton.Size           = new Size( 75, 23 );
            this.closeButton.TabIndex       = 1;
            this.closeButton.Text           = "Close";
            // 
            // ViewRecord
            // 
            this.AcceptButton   = this.closeButton;
            this.CancelButton   = this.closeButton;
            this.ClientSize     = new Size( 484, 357 );
            this.Controls.Add( this.dataGridView1 );
            this.Controls.Add( this.closeButton );
            this.MinimizeBox    = false;
            this.Name           = "ViewRecord";
            this.ShowInTaskbar  = false;
            this.StartPosition  = FormStartPosition.CenterParent;
            this.Text           = "View Record";
            ( (ISupportInitialize)this.dataGridView1 ).EndInit();
            this.ResumeLayout( false );
        }
    }
}
