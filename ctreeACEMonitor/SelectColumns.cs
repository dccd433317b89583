/*
 * Shows every file counter in a grid. A counter is ticked when it already appears in the caller's
 * column list, and its function and totals appear as combo choices. The list is keyed by display
 * position, and key 0 is never offered. Nothing changes until OK: ticked rows update existing
 * counters, unticked ones are dropped, and new ones are appended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TorraTra.ServerCounters;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Chooses the file counters shown as columns of the files statistics grid, with their
    /// function and totals. On OK the list is rebuilt in place: slot 0 (the file name) stays,
    /// the columns still chosen keep their order and widths, newly chosen ones follow.
    /// </summary>
    public class SelectColumns : Form
    {
        /// <summary>
        /// Keyed by column position and shared with the caller, so the changes made on OK are seen
        /// there.
        /// </summary>
        private SortedList<int, StatCounter> statCounters;

        private DataGridView countersGrid;
        private DataGridViewCheckBoxColumn showColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn descColumn;
        private DataGridViewComboBoxColumn functionColumn;
        private DataGridViewComboBoxColumn totalsColumn;
        private Button okButton;
        private Button cancelButton;

        public SelectColumns(ServerCounters fileCounters, SortedList<int, StatCounter> statCounters)
        {
            InitializeComponent();
            // set here: Mono makes it on a combo cell's first edit, which rebinds the grid and blanks that cell
            BindingContext = new BindingContext();
            this.statCounters = statCounters;
            // The combo items are enum names, so the cell text parses back with Enum.Parse on OK.
            functionColumn.Items.AddRange(Enum.GetNames(typeof(FUNCTION)));
            totalsColumn.Items.AddRange(Enum.GetNames(typeof(TOTALS)));

            // Rows follow the counters' own order, not the column order. A counter that is not
            // shown starts unticked with NONE and NONE.
            foreach (Counter counter in fileCounters.Counters)
            {
                StatCounter statCounter = FindCounter(counter.Name);
                if (statCounter != null)
                    countersGrid.Rows.Add(true, counter.Name, counter.LongDesc, statCounter.Function.ToString(), statCounter.Totals.ToString());
                else
                    countersGrid.Rows.Add(false, counter.Name, counter.LongDesc, FUNCTION.NONE.ToString(), TOTALS.NONE.ToString());
            }
        }

        /// <summary>
        /// Searches by name in a linear pass and skips key 0. It returns the first match, or null
        /// if there is none.
        /// </summary>
        private StatCounter FindCounter(string name)
        {
            foreach (KeyValuePair<int, StatCounter> entry in statCounters)
            {
                if (entry.Key != 0 && entry.Value.Name == name)
                    return entry.Value;
            }
            return null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited. Otherwise a checkbox or combo changed just before OK
            // would keep its old value.
            countersGrid.EndEdit();
            // Copies the old order before the list is cleared below.
            List<StatCounter> columns = new List<StatCounter>();
            foreach (KeyValuePair<int, StatCounter> entry in statCounters)
            {
                if (entry.Key != 0)
                    columns.Add(entry.Value);
            }

            List<StatCounter> chosen = new List<StatCounter>();
            List<StatCounter> added = new List<StatCounter>();
            foreach (DataGridViewRow row in countersGrid.Rows)
            {
                // A null cell converts to false, so it counts as unticked.
                if (!Convert.ToBoolean(row.Cells[0].Value))
                    continue;
                string name = row.Cells[1].Value.ToString();
                FUNCTION function = (FUNCTION)Enum.Parse(typeof(FUNCTION), row.Cells[3].Value.ToString());
                TOTALS totals = (TOTALS)Enum.Parse(typeof(TOTALS), row.Cells[4].Value.ToString());
                StatCounter statCounter = FindCounter(name);
                if (statCounter != null)
                {
                    statCounter.Function = function;
                    statCounter.Totals = totals;
                    chosen.Add(statCounter);
                }
                else
                    added.Add(new StatCounter(name, function, totals, 70, 70));
            }

            // The list must have an entry at key 0, otherwise the indexer throws.
            StatCounter first = statCounters[0];
            statCounters.Clear();
            statCounters.Add(0, first);
            int index = 1;
            foreach (StatCounter statCounter in columns)
            {
                // For example, old entries 1:A, 2:B, 3:C, with B unticked and D newly ticked,
                // become 1:A, 2:C, 3:D.
                if (chosen.Contains(statCounter))
                    statCounters.Add(index++, statCounter);
            }
            foreach (StatCounter statCounter in added)
            {
                statCounters.Add(index++, statCounter);
            }
        }

        private void InitializeComponent()
        {
            this.countersGrid   = new DataGridView();
            this.showColumn     = new DataGridViewCheckBoxColumn();
            this.nameColumn     = new DataGridViewTextBoxColumn();
            this.descColumn     = new DataGridViewTextBoxColumn();
            this.functionColumn = new DataGridViewComboBoxColumn();
            this.totalsColumn   = new DataGridViewComboBoxColumn();
            this.okButton       = new Button();
            this.cancelButton   = new Button();
            ( (ISupportInitialize)this.countersGrid ).BeginInit();
            this.SuspendLayout();
            // 
            // showColumn
            // 
            this.showColumn.HeaderText  = "Show";
            this.showColumn.Name        = "showColumn";
            this.showColumn.Width       = 45;
            // 
            // nameColumn
            // 
            this.nameColumn.HeaderText  = "Counter";
            this.nameColumn.Name        = "nameColumn";
            this.nameColumn.ReadOnly    = true;
            this.nameColumn.Width       = 100;
            // 
            // descColumn
            // 
            this.descColumn.AutoSizeMode    = DataGridViewAutoSizeColumnMode.Fill;
            this.descColumn.HeaderText      = "Description";
            this.descColumn.Name            = "descColumn";
            this.descColumn.ReadOnly        = true;
            // 
            // functionColumn
            // 
            this.functionColumn.HeaderText  = "Function";
            this.functionColumn.Name        = "functionColumn";
            this.functionColumn.Width       = 90;
            // 
            // totalsColumn
            // 
            this.totalsColumn.HeaderText    = "Totals";
            this.totalsColumn.Name          = "totalsColumn";
            this.totalsColumn.Width         = 70;
            // 
            // countersGrid
            // 
            this.countersGrid.AllowUserToAddRows    = false;
            this.countersGrid.AllowUserToDeleteRows = false;
            this.countersGrid.Anchor                = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.countersGrid.Columns.AddRange( new DataGridViewColumn[] { this.showColumn, this.nameColumn, this.descColumn, this.functionColumn, this.totalsColumn } );
            this.countersGrid.EditMode              = DataGridViewEditMode.EditOnEnter;
            this.countersGrid.Location              = new Point( 12, 12 );
            this.countersGrid.Name                  = "countersGrid";
            this.countersGrid.RowHeadersVisible     = false;
            this.countersGrid.Size                  = new Size( 560, 340 );
            this.countersGrid.TabIndex              = 0;
            // 
            // okButton
            // 
            this.okButton.Anchor        = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 416, 362 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 1;
            this.okButton.Text          = "OK";
            this.okButton.Click        += new EventHandler( this.okButton_Click );
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor        = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 497, 362 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 2;
            this.cancelButton.Text          = "Cancel";
            // 
            // SelectColumns
            // 
            this.AcceptButton   = this.okButton;
            this.CancelButton   = this.cancelButton;
            this.ClientSize     = new Size( 584, 397 );
            this.Controls.Add( this.countersGrid );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.MinimizeBox    = false;
            this.Name           = "SelectColumns";
            this.ShowInTaskbar  = false;
            this.StartPosition  = FormStartPosition.CenterParent;
            this.Text           = "Select Columns";
            ( (ISupportInitialize)this.countersGrid ).EndInit();
            this.ResumeLayout( false );
        }
    }
}
