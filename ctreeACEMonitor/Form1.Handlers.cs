/*
 * Event handlers for the monitor form, which also serves as a plug-in. They cover the open-file
 * detail views, the file statistics grid and its saved column layouts, favorite counters with
 * user-defined functions, the replication agent connection, server switching and the snapshot and
 * memory-collection workers. Calls that use the c-tree engine register or switch to a named
 * context, such as "repl" or CtIdMon3, and then switch back to CtId. Each background worker
 * registers its own context and logs on separately from the main connection. Many handlers share
 * form fields: the current server fields, logged and loggedToRepl, StatCounters, and the show*
 * flags that record the active detail view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using TorraTra.ServerCounters;
using TorraTra.ServerMonitor;
using TorraTra.XML;
using TorraTra.Isam;
using TorraTra.CtreeDb;
using TorraTra.Helper;
using ctreeACEMonitor.Properties;

namespace ctreeACEMonitor
{
    public partial class Form1 : Form, IPlugin
    {
        /// <summary>
        /// Fills the snapshot grid for one open file. It matches each row's column 1 expression
        /// against the file's counters and writes the formatted value to column 4 and the
        /// per-second value to column 5.
        /// </summary>
        private void RefreshFileSnap(string fileName, string fileNumber)
        {
            usersLocksGridLabel.Text = "Statistics for file : " + fileName;
            // A CtreeException is reported and then the grid is still filled, so rows show
            // whatever the counter set holds after the failed update.
            try
            {
                myFileCounters.Update(fileNumber);
            }
            catch (CtreeException e)
            {
                DoException(e);
            }
            Counter counter;
            string exp;
            foreach (DataGridViewRow row in fileSnapGrid.Rows)
            {
                exp = row.Cells[1].Value.ToString();
                counter = myFileCounters.Counters[exp];
                // Rows whose expression is not in the counter set keep their previous cells.
                if (counter != null)
                {
                    row.Cells[4].Value = counter.FormattedValue;
                    SetTooltip(row.Cells[4], counter);
                    row.Cells[5].Value = counter.FormattedValuePerSecond;
                }
            }
            DateTime now = DateTime.Now;
            timeToolStripStatusLabel.Text = "Last Update Time : " + now.ToString();
        }

        private void usersRB_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the radio button being cleared, so work happens only
            // for the one being checked. Exactly one of the three show flags and grids is turned
            // on.
            if (usersRB.Checked)
            {
                showUsers = true;
                showLocks = false;
                showSnap = false;
                fileUsersGrid.Visible = true;
                fileSnapGrid.Visible = false;
                fileLocksGrid.Visible = false;
                if (openFilesGrid.CurrentCell != null)
                {
                    // Column 1 holds the file name; DecodeFileName yields the name to look up, and an
                    // empty result skips the refresh.
                    string rawfileName = openFilesGrid.Rows[openFilesGrid.CurrentCell.RowIndex].Cells[1].Value.ToString();
                    string fileName = DecodeFileName(rawfileName);
                    if (fileName.Length > 0)
                        RefreshFileUsers(fileName);
                }
            }
        }

        private void locksRB_CheckedChanged(object sender, EventArgs e)
        {
            // Same pattern as the users view: flags and grids switch to locks, and the lock list
            // is refreshed for the selected open file if it has a non-empty decoded name.
            if (locksRB.Checked)
            {
                showUsers = false;
                showLocks = true;
                showSnap = false;
                fileUsersGrid.Visible = false;
                fileSnapGrid.Visible = false;
                fileLocksGrid.Visible = true;
                if (openFilesGrid.CurrentCell != null)
                {
                    string rawfileName = openFilesGrid.Rows[openFilesGrid.CurrentCell.RowIndex].Cells[1].Value.ToString();
                    string fileName = DecodeFileName(rawfileName);
                    if (fileName.Length > 0)
                        RefreshFileLocks(fileName);
                }
            }
        }

        private void snapshotRB_CheckedChanged(object sender, EventArgs e)
        {
            // Switches to the snapshot view and refreshes it at once for the open file under the
            // current cell, if any.
            if (snapshotRB.Checked)
            {
                showUsers = false;
                showLocks = false;
                showSnap = true;
                fileUsersGrid.Visible = false;
                fileLocksGrid.Visible = false;
                fileSnapGrid.Visible = true;
                if (openFilesGrid.CurrentCell != null)
                {
                    string fileName = openFilesGrid.Rows[openFilesGrid.CurrentCell.RowIndex].Cells[1].Value.ToString();
                    // The snapshot view reads the server file number from column 4 instead of
                    // decoding the name.
                    string fileNumber = openFilesGrid.Rows[openFilesGrid.CurrentCell.RowIndex].Cells[4].Value.ToString();
                    RefreshFileSnap(fileName, fileNumber);
                }
            }
        }

        private void selectColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog works on myFileCounters and StatCounters; the grid is rebuilt only when
            // the dialog returns OK.
            SelectColumns columnSel = new SelectColumns(myFileCounters, StatCounters);
            if (columnSel.ShowDialog() == DialogResult.OK)
            {
                SetupFilesStatsGrid();
            }
        }

        private void filesStatsGrid_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Defaults to equal, so a failed numeric conversion below leaves the two rows in place
            // relative to each other.
            e.SortResult = 0;
            // With a totals row shown, rows 0 and 1 sort before every other row in either
            // direction, whichever of the two compared rows they are, since the result is flipped
            // to match the current sort order.
            if (filesStatTotalsRow)
                if (e.RowIndex1 == 0 || e.RowIndex1 == 1 || e.RowIndex2 == 0 || e.RowIndex2 == 1)
                {
                    // Example: rows 0 and 5 compare as -1 in ascending order and +1 in descending
                    // order, so row 0 stays above row 5 either way.
                    e.SortResult = e.RowIndex1 < e.RowIndex2 ? -1 : 1;
                    if (filesStatsGrid.SortOrder != SortOrder.Ascending)
                        e.SortResult = -e.SortResult;
                    e.Handled = true;
                    return;
                }
            // Only Double columns get numeric comparison. All other columns fall back to the
            // grid's default comparison by leaving Handled false.
            if (e.Column.ValueType == typeof(Double))
            {
                try
                {
                    double d1 = Convert.ToDouble(e.CellValue1);
                    double d2 = Convert.ToDouble(e.CellValue2);
                    if (d1 > d2)
                        e.SortResult = 1;
                    else if (d1 < d2)
                        e.SortResult = -1;
                }
                catch (Exception) { }
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Re-sorts on the column and direction already chosen, so new values are reordered without
        /// changing the user's sort. Nothing happens if the grid is unsorted.
        /// </summary>
        private void SortGrid(DataGridView grid)
        {
            DataGridViewColumn column = grid.SortedColumn;
            if (column != null)
            {
                if (grid.SortOrder == SortOrder.Ascending)
                    grid.Sort(column, ListSortDirection.Ascending);
                else
                    grid.Sort(column, ListSortDirection.Descending);
            }
        }

        private void filesStatsGrid_Sorted(object sender, EventArgs e)
        {
            // Mono's grid sorts without raising SortCompare: the totals rows go back to rows 0 and 1.
            string[] totals = { "Totals Row - Function", "Totals Row - Value" };
            // For each totals label in turn, finds the row carrying it in column 0 and moves it to
            // index i. The break is needed because removing and inserting changes the collection
            // being enumerated.
            for (int i = 0; filesStatTotalsRow && i < totals.Length; i++)
                foreach (DataGridViewRow row in filesStatsGrid.Rows)
                    if (totals[i].Equals(row.Cells[0].Value) && row.Index != i)
                    {
                        filesStatsGrid.Rows.Remove(row);
                        filesStatsGrid.Rows.Insert(i, row);
                        break;
                    }
        }

        private void allCB_CheckedChanged(object sender, EventArgs e)
        {
            // With "all" checked, the index, data and member filters are disabled. Unchecking it
            // re-enables index and data and lets SFMembersCBEnable decide whether the member
            // filter is enabled.
            indexCB.Enabled = dataCB.Enabled = SFMembersCB.Enabled = !allCB.Checked;
            if(!allCB.Checked)
                SFMembersCBEnable();
            RefreshFilesStats(currentFilesStatsTaskID);
        }

        private void indexCB_CheckedChanged(object sender, EventArgs e)
        {
            SFMembersCBEnable();
            RefreshFilesStats(currentFilesStatsTaskID);
        }

        private void dataCB_CheckedChanged(object sender, EventArgs e)
        {
            SFMembersCBEnable();
            RefreshFilesStats(currentFilesStatsTaskID);
        }

        /// <summary>
        /// The member filter is usable only while the index or data filter is checked.
        /// </summary>
        private void SFMembersCBEnable()
        {
            if (indexCB.Checked || dataCB.Checked)
                SFMembersCB.Enabled = true;
            else
                SFMembersCB.Enabled = false;
        }

        /// <summary>
        /// Rebuilds StatCounters keyed by each column's display index, so the saved counter order
        /// follows the visible column order. Entry 0 is carried over as is, and columns whose
        /// header matches no counter name are dropped.
        /// </summary>
        private void filesStatsGrid_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            
            SortedList<int, StatCounter> coll = new SortedList<int, StatCounter>();
            coll.Add(0, StatCounters[0]);
            for (int i = 1; i < filesStatsGrid.Columns.Count; i++)
            {
                DataGridViewColumn col = filesStatsGrid.Columns[i];
                string colName = col.HeaderText;
                foreach (KeyValuePair<int, StatCounter> kvp in StatCounters)
                {
                    if (kvp.Value.Name == colName)
                    {
                        coll.Add(col.DisplayIndex, kvp.Value);
                        break;
                    }
                }
            }
            StatCounters = coll;
            // The grid is not rebuilt inside this event; the flag defers SetupFilesStatsGrid to
            // the next mouse move over the grid.
            mustResetFilesStatGrid = true;
        }

        private void filesStatsGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (mustResetFilesStatGrid)
                SetupFilesStatsGrid();
            mustResetFilesStatGrid = false;
        }

        private void saveAsDefaultViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The default view is written to a fixed file name in a subfolder of the user's
            // application-data folder.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string toolsFolder = "\\TorraTra\\Tools\\";
            string fileName = appData+toolsFolder+"c-treeMonitorDefaultView.xml";
            SaveFileStatView(fileName);
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "View files (*.xml)|*.xml";
            saveFileDialog1.FilterIndex = 1;
            // presetFileName is shared by the save and load dialogs, so each one opens at the last
            // file used.
            saveFileDialog1.FileName = presetFileName;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                presetFileName = saveFileDialog1.FileName;
                SaveFileStatView(presetFileName);
            }
        }

        private void loadCustomViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "View files (*.xml)|*.xml";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.FileName = presetFileName;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                presetFileName = openFileDialog1.FileName;
                // Loads the chosen layout into the counter collection, then rebuilds the grid from
                // it.
                LoadFileStatView(presetFileName, true);
                SetupFilesStatsGrid();
            }
        }

        /// <summary>
        /// Serializes StatCounters together with the grid's current layout to XML. The serializer
        /// is closed before its result is checked, and the user sees a message on success or
        /// failure.
        /// </summary>
        private void SaveFileStatView(string Filename)
        {
            FileStatCounters statCounters = new FileStatCounters();
            statCounters.BuildNodes(StatCounters,filesStatsGrid);
            XMLSerializer xmlSer = new XMLSerializer();
            bool res = xmlSer.Save(statCounters, Filename);
            xmlSer.Close();
            if (!res)
                System.Windows.Forms.MessageBox.Show("Unable to save XML file!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                System.Windows.Forms.MessageBox.Show("Counters saved to XML file", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void filesStatsGrid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Columns carry a ColumnTag that links them to their counter. The new width goes to
            // FuncWidth for a function column and to Width otherwise, so it stays with the counter
            // in StatCounters.
            if (e.Column.Tag != null)
            {
                ColumnTag tag = (ColumnTag)e.Column.Tag;
                if (tag.IsFunction)
                    tag.Counter.FuncWidth = e.Column.Width;
                else
                    tag.Counter.Width = e.Column.Width;
            }
        }

        private void RemoveFavContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Every item starts disabled. With exactly two favorite rows selected, only item 4 is
            // enabled; any other selection enables items 0 to 3 instead.
            foreach (object item in RemoveFavContextMenuStrip.Items)
               ((ToolStripMenuItem)item).Enabled = false;
            if (FavSnapGrid.SelectedRows.Count == 2)
            {
                RemoveFavContextMenuStrip.Items[4].Enabled = true;
                return;
            }
            RemoveFavContextMenuStrip.Items[0].Enabled = true;
            RemoveFavContextMenuStrip.Items[1].Enabled = true;
            RemoveFavContextMenuStrip.Items[2].Enabled = true;
            RemoveFavContextMenuStrip.Items[3].Enabled = true;
        }

        private void setResetModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works only on a single selected System or User row. It adds a favorite expression of
            // the form "RESETTABLE|family|counter", with "|description" appended when the
            // description dialog returns OK. Example: family "User ( x )" and counter "Reads" give
            // "RESETTABLE|User|Reads".
            if (FavSnapGrid.SelectedRows.Count == 1)
            {
                string family = FavSnapGrid.SelectedRows[0].Cells[1].Value.ToString();
                if(FavSnapGrid.SelectedRows[0].Cells[3].Value.ToString()=="UDF")
                {
                    MessageBox.Show("The counter must be of type \"System\" or \"User\"\n\nand not already an UDF function", "Error");
                    return;
                }
                // Only the first word of the family cell is kept, so a label such as "User ( name
                // )" becomes "User".
                string[] split = family.Split();
                string exp = "RESETTABLE|" + split[0] + "|";
                exp += FavSnapGrid.SelectedRows[0].Cells[2].Value.ToString();
                UDFDescription UDFDescr = new UDFDescription();
                if (UDFDescr.ShowDialog() == DialogResult.OK)
                {
                    exp += "|";
                    exp += UDFDescr.textBox1.Text;
                }
                FavoriteFunctions.Add(exp);
                SetupFavorites();
            }
        }

        private void setFunctionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            // Needs exactly two selected rows with the same family cell text, neither of them
            // already a UDF.
            if (FavSnapGrid.SelectedRows.Count == 2)
            {
                string family1 = FavSnapGrid.SelectedRows[0].Cells[1].Value.ToString();
                string family2 = FavSnapGrid.SelectedRows[1].Cells[1].Value.ToString();
                string cat1 = FavSnapGrid.SelectedRows[0].Cells[3].Value.ToString();
                string cat2 = FavSnapGrid.SelectedRows[1].Cells[3].Value.ToString();
                if (family1!=family2 || cat1=="UDF" || cat2=="UDF")
                {
                    MessageBox.Show("The two counters must be both of type \"System\" or \"User\"\n\nand not already an UDF function", "Error");
                    return;
                }
                string[] split = family1.Split();
                // The expression puts the second selected row's counter on the left. Example:
                // selected rows A then B with "Divide" give "UDF|System|B / A". Menu text outside
                // the switch adds no operator between the names.
                string exp = "UDF|" + split[0] + "|";
                exp += FavSnapGrid.SelectedRows[1].Cells[2].Value.ToString();
                switch (menuItem.Text)
                {
                    case "Sum": exp += " + "; break;
                    case "Subtract": exp += " - "; break;
                    case "Multiply": exp += " * "; break;
                    case "Divide": exp += " / "; break;
                    case "Modulo": exp += " % "; break;
                    case "Percent": exp += " (%) "; break;
                    case "Subtract + Percent": exp += " (-%) "; break;
                }
                exp += FavSnapGrid.SelectedRows[0].Cells[2].Value.ToString();
                UDFDescription UDFDescr = new UDFDescription();
                if (UDFDescr.ShowDialog() == DialogResult.OK)
                {
                    exp += "|";
                    exp += UDFDescr.textBox1.Text;
                }
                FavoriteFunctions.Add(exp);
                SetupFavorites();
            }
        }

        #region PlugIn methods
        /// <summary>
        /// Members used by the hosting application. ConnectionString exposes the engine string of
        /// the main connection, and IsLogged reports the main logon state.
        /// </summary>
        public event BeforeConnected BeforeConnection;
        public bool IsAdvanced { get { return true; } }
        public bool NeedsServer { get { return true; } }
        public bool IsLogged { get { return logged; } }
        public string PluginName { get { return "Server Monitor"; } }
        public string ConnectionString { get { return dbEngine; } }

        public void SetIsPlugin()
        {
            // Marks the form as hosted by another application rather than running on its own.
            IsPlugin = true;
        }

        public Icon GetImages()
        {
            return Icon;
        }

        // The monitor has a ToolStrip and no ToolBar: it is hidden and nothing is handed over.
        public ToolBar HideToolBar()
        {
            toolStrip1.Visible = false;
            return null;
        }

        /// <summary>
        /// Toggles the replication agent's pause state in the "repl" context. An empty argument is
        /// sent when it is paused and "Y" when it is running, and the flag flips only on SUCCESS.
        /// </summary>
        private void agentPause_Click(object sender, EventArgs e)
        {
            raSTAT retStats = new raSTAT();

            // The agent returns this code when pausing is not supported. Because it is not
            // SUCCESS, the generic error box at the end is also shown.
            const int REPL_AGENT_PAUSE = 454;
            
            mCtree.SwitchCtree("repl");
            int ret = 0;
            if (replAgentPaused)
            {
                ret = ctmon.ReplAgentOp(REPL_AGENT_CODE.REPL_AGENT_OP_PAUSE, "", ref retStats);
                if (ret == REPL_AGENT_PAUSE)
                    MessageBox.Show("Agent pausing not supported.", "Pause Replication Agent");
                if(ret==(int)CtreeReturnValues.SUCCESS)
                    replAgentPaused = false;
            }
            else
            {
                ret = ctmon.ReplAgentOp(REPL_AGENT_CODE.REPL_AGENT_OP_PAUSE, "Y", ref retStats);
                if (ret == REPL_AGENT_PAUSE)
                    MessageBox.Show("Agent pausing not supported.", "Pause Replication Agent");
                if (ret == (int)CtreeReturnValues.SUCCESS)
                    replAgentPaused = true;
            }
            // The button is updated after every attempt, even a failed one, so it reflects
            // replAgentPaused.
            SetPauseButton(true);
            if (ret != (int)CtreeReturnValues.SUCCESS)
                MessageBox.Show("Error # : " + ret, "Pause Replication Agent");
            mCtree.SwitchCtree(CtId);
        }

        private void agentStop_Click(object sender, EventArgs e)
        {
            // After a confirmed shutdown succeeds, the form is repainted and the thread waits five
            // seconds before the connection is dropped.
            if (DialogResult.Yes == MessageBox.Show("If you proceed all repliaction activities will be stopped.\n\n Are you sure ?", "Stop Replication Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                raSTAT retStats = new raSTAT();
                readyToolStripStatusLabel.BackColor = Color.LightSalmon;
                readyToolStripStatusLabel.Text = "Shutting down replication agent...";
                mCtree.SwitchCtree("repl");
                int ret = ctmon.ReplAgentOp(REPL_AGENT_CODE.REPL_AGENT_OP_SHUTDOWN, "", ref retStats);
                if (ret != (int)CtreeReturnValues.SUCCESS)
                    MessageBox.Show("Failed to shut down replication agent\n\n Error : "+ret, "Error");
                else
                {
                    this.Refresh();
                    Thread.Sleep(5000);
                }
                readyToolStripStatusLabel.BackColor = SystemColors.Control;
                readyToolStripStatusLabel.Text = "Ready";
                // Calls the connect button's handler, which while connected stops the timer, logs
                // off and unregisters the "repl" context.
                agentConn_Click(sender, e);
                mCtree.SwitchCtree(CtId);
            }
        }

        private void excepRB_CheckedChanged(object sender, EventArgs e)
        {
            // The exception log grid and the normal replication panel are mutually exclusive. The
            // refresh button works only while the log is shown, and choosing the log loads it
            // immediately.
            if (excepRB.Checked)
            {
                splitContainer3.Visible = false;
                ReplGridLog.Visible = true;
                refreshLogBT.Enabled = true;
                DisplayReplLog();
            }
            else
            {
                splitContainer3.Visible = true;
                ReplGridLog.Visible = false;
                refreshLogBT.Enabled = false;
            }
        }

        private void refreshLogBT_Click(object sender, EventArgs e)
        {
            DisplayReplLog();
        }

        private void agentConn_Click(object sender, EventArgs e)
        {
            // While connected, the button disconnects. It stops polling, disables the agent
            // controls, logs off in the "repl" context, unregisters it and switches back to the
            // main context.
            if (loggedToRepl)
            {
                replTimer.Stop();
                agentConn.Text = "Connect to Agent";
                loggedToRepl = false;
                agentPause.Enabled = false;
                groupBox8.Enabled = agentStop.Enabled = agentPause.Enabled = false;
                mCtree.SwitchCtree("repl");
                ctmon.Logof();
                mCtree.UnRegisterCtree("repl");
                mCtree.SwitchCtree(CtId);
                return;
            }
            #region Determine default server
            // Defaults for the connection dialog, replaced by any values found in the ReplAgent
            // registry key of the current user.
            CtreeReturnValues ret = 0;
            string serverName = "TORRATRAR";
            string machineName = "localhost";
            string isamPort = "";
            bool usePort = false;
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor\ReplAgent");
            object valObj;
            if (regKey != null)
            {
                valObj = regKey.GetValue("ServerName");
                if (valObj != null)
                    serverName = (string)valObj;
                valObj = regKey.GetValue("IsamPort");
                if (valObj != null)
                    isamPort = (string)valObj;
                valObj = regKey.GetValue("UseIsamPort");
                if (valObj != null)
                    usePort = ((int)valObj == 1) ? true : false;
                valObj = regKey.GetValue("MachineName");
                if (valObj != null)
                    machineName = (string)valObj;
                valObj = regKey.GetValue("UserName");
                if (valObj != null)
                    r_userName = (string)valObj;
                valObj = regKey.GetValue("ShowInfoCombo");
                // The stored password is read as a byte array; if the stored value is not binary,
                // the cast fails and it is read as a string instead. Each character is then XORed
                // with the same constant used when saving, which restores the entered text.
                if (rememberPassword)
                {
                    r_userPassword = new StringBuilder();
                    try
                    {
                        byte[] buf = (byte[])regKey.GetValue("UserPassword");
                        if (buf != null)
                            r_userPassword = new StringBuilder(Encoding.ASCII.GetString(buf));
                    }
                    catch
                    {
                        valObj = regKey.GetValue("UserPassword");
                        if (valObj != null)
                            r_userPassword = new StringBuilder((string)valObj);
                    }
                    for (int i = 0; i < r_userPassword.Length;i++)
                        r_userPassword[i] = (char)(r_userPassword[i] ^ 102);
                }
                else
                    r_userPassword = new StringBuilder("ADMIN");
                autoConnectToolStripMenuItem.Checked = true;
                remPwdToolStripMenuItem.Checked = rememberPassword;
                regKey.Close();
            }
            #endregion
            ServerConnect serConnectDialog = new ServerConnect(ServerConnect.MODE.REPLICATION);
            serConnectDialog.ServerName = serverName;
            serConnectDialog.MachineName = machineName;
            if (usePort)
                serConnectDialog.ComboIndex = 1;
            serConnectDialog.IsamPort = isamPort;
            serConnectDialog.UserName = r_userName;
            serConnectDialog.UserPassword = r_userPassword.ToString();
            if (serConnectDialog.ShowDialog() == DialogResult.OK)
            {
                // have to connect here
                if (serConnectDialog.ComboIndex == 0)
                    serverName = r_dbEngine = serConnectDialog.ServerName;
                else
                    r_dbEngine = "#" + serConnectDialog.IsamPort;
                if (serConnectDialog.MachineName.Length > 0)
                    r_dbEngine = r_dbEngine + "@" + serConnectDialog.MachineName;
                usePort = (serConnectDialog.ComboIndex == 1) ? true : false;
                r_userName = serConnectDialog.UserName;
                r_userPassword = new StringBuilder(serConnectDialog.UserPassword);
                //Register ctreeMonitor 
                ret = (CtreeReturnValues)mCtree.RegisterCtree("repl");
                ret = (CtreeReturnValues)mCtree.SwitchCtree("repl");

                ret = (CtreeReturnValues)ctmon.Logon(r_userName, r_userPassword.ToString(), r_dbEngine, sslIsamMode, sslIsamCert);
                mCtree.SwitchCtree(CtId);
                // Connection-level failures get the detailed message box; any other non-success
                // code goes through DisplayError. Both paths unregister the "repl" context.
                if (ret == CtreeReturnValues.CONNECTION || ret == CtreeReturnValues.SESLIMIT || ret == CtreeReturnValues.NOTCONNECTED || ret == CtreeReturnValues.NOCONNECT)
                {
                    new MessageBoxEx((int) ret, "Connection Error").Show();
                    mCtree.UnRegisterCtree("repl");
                }
                else if (ret != CtreeReturnValues.SUCCESS)
                {
                    DisplayError(ret);
                    mCtree.UnRegisterCtree("repl");
                }
                if (ret == CtreeReturnValues.SUCCESS)
                {
                    agentConn.Text = "Disconnect";
                    loggedToRepl = true;
                    groupBox8.Enabled = agentStop.Enabled = agentPause.Enabled = true;
                    // On success, the entered settings are written back to the registry for the
                    // next dialog. The password is stored only when rememberPassword is set, XORed
                    // byte by byte to match the read path above.
                    regKey = Registry.CurrentUser.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor\ReplAgent", true);
                    if (regKey == null)
                        regKey = Registry.CurrentUser.CreateSubKey(@"Software\TorraTra\ctreeACEMonitor\ReplAgent");
                    regKey.SetValue("ServerName", serConnectDialog.ServerName);
                    regKey.SetValue("IsamPort", serConnectDialog.IsamPort);
                    regKey.SetValue("UseIsamPort", usePort ? 1 : 0);
                    regKey.SetValue("MachineName", serConnectDialog.MachineName);
                    regKey.SetValue("UserName", serConnectDialog.UserName);
                    if (rememberPassword)
                    {
                        byte[] buf = new byte[serConnectDialog.UserPassword.Length];
                        regKey.SetValue("RememberPassword", 1);
                        for (int i = 0; i < serConnectDialog.UserPassword.Length; i++)
                            buf[i] = (byte)(serConnectDialog.UserPassword[i] ^ 102);
                        regKey.SetValue("UserPassword", buf);
                    }
                    regKey.Close();
                    // The first display happens at once, and the timer then repeats whichever view
                    // is selected.
                    if (excepRB.Checked)
                        DisplayReplLog();
                    else
                        RefreshReplication();
                    replTimer.Start();
                }
            }
        }

        private void replTimer_Tick(object sender, EventArgs e)
        {
            if (excepRB.Checked)
                DisplayReplLog();
            else
                RefreshReplication();
        }

        private void replRefreshUP_ValueChanged(object sender, EventArgs e)
        {
            // The control holds seconds and the timer needs milliseconds. Example: 5 becomes 5000.
            replTimer.Interval = (int)replRefreshUP.Value * 1000;
        }
        #endregion PlugIn methods

        #region Fav snapshot
        /// <summary>
        /// Resets every favorite marked RESETTABLE in the counter set its family names: User,
        /// System or Sql. Afterwards both favorite views are refreshed.
        /// </summary>
        private void resetFavButton_Click(object sender, EventArgs e)
        {
            string category, family, counterName;
            string currentU="";
            Counter uc = null;
            foreach (DataGridViewRow row in FavSnapGrid.Rows)
            {
                uc = null;
                family = row.Cells[1].Value.ToString();
                counterName = row.Cells[2].Value.ToString();
                category = row.Cells[3].Value.ToString();
                // The family cell may carry a user suffix, so only its first word selects the
                // counter set.
                string[] split = family.Trim().Split();
                if (split.Length > 0)
                    family = split[0];
                // The user counters are updated for the first word of the current snapshot user
                // before each row. The same word is written back into the User row's family label.
                split = currentSnapshotUser.Trim().Split();
                if (split.Length > 0)
                {
                    currentU = split[0];
                    myUserCounters.Update(split[0]);
                }
                else
                    myUserCounters.Update();
                if (category == "RESETTABLE")
                {
                    if (family == "User")
                    {
                        row.Cells[1].Value = "User ( " + currentU + " )";
                        uc = myUserCounters.Counters[counterName];
                    }
                    else if (family == "System")
                        uc = myCounters.Counters[counterName];
                    else if (family == "Sql")
                        uc = mySqlCounters.Counters[counterName];
                    // A counter name not found in its set is skipped.
                    if (uc != null)
                        uc.Reset();
                }
            }
            RefreshFavorites(FAVORITES_UPDATE_MODE.BOTH);
        }
        #endregion Fav snapshot

        #region serverConnect
        /// <summary>
        /// After the server manager returns OK, the server list and combo are rebuilt. The server
        /// that was shown stays selected if it still exists; otherwise the preferred one is chosen.
        /// </summary>
        private void serversTSB_Click(object sender, EventArgs e)
        {
            string shownServer = serversCB.Text;
            ServerManager servDialog = new ServerManager();
            if (servDialog.ShowDialog(xmlFilename) == DialogResult.OK)
            {
                servers = ACEServers.GetServers();
                serversCB.Items.Clear();
                serversCB.Text = "";
                bool first = true;
                if (servers.Items.Count > 0)
                {
                    ACEServer pserver = null;
                    // loadingServers stops serversCB_SelectedIndexChanged from reconnecting while
                    // items are being added.
                    loadingServers = true;
                    foreach (ACEServer server in servers.Items)
                    {
                        serversCB.Items.Add(server.FriendlyName);
                        // The first server is taken by default, and each preferred server after it
                        // replaces the choice, so the last preferred server wins.
                        if (first || server.IsPreferred)
                        {
                            first = false;
                            pserver = server;
                        }
                    }
                    loadingServers = false;
                    ACEServer temp = servers.GetServer(shownServer);
                    if (temp != null)
                    {
                        SetCurrentServer(temp);
                        serversCB.Text = temp.FriendlyName;
                    }
                    else if (pserver != null)
                    {
                        serversCB.Text = pserver.FriendlyName;
                        SetCurrentServer(pserver);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the server's connection settings into the form fields that Login and the
        /// background workers read. It does not connect by itself.
        /// </summary>
        private void SetCurrentServer(ACEServer server)
        {
            currentServer = server;
            serverName = server.ServerName;
            isamPort = server.IsamPortNumber;
            useIsamPort = server.UsePort;
            machineName = server.HostOrIP;
            userName = server.UserName;
            userPassword = new StringBuilder(server.UserPassword);
            sslIsamCert = server.SslIsamCert;
            sslIsamMode = server.SslIsamMode;
        }

        private void serversCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while the list is loading or when the chosen name is already current.
            if(!loadingServers)
            {
                string serverFriendlyName = serversCB.SelectedItem.ToString();
                if(serverFriendlyName!=currentServer.FriendlyName)
                {
                    ACEServer server = servers.GetServer(serverFriendlyName);
                    // If a session was open, it is closed, the new server is applied and a new
                    // logon is attempted. Login gets true when the stored password is empty and
                    // false otherwise, and the views are refreshed only if the logon succeeds.
                    bool logFlag = logged;
                    if(logFlag)
                        Logoff();
                    SetCurrentServer(server);
                    if (logFlag)
                    {
                        if(userPassword.Length>0)
                            Login(false);
                        else
                            Login(true);
                        if (logged)
                        {
                            RefreshUserSnapShot(true);
                            RefreshPage();
                        }
                    }
                }
            }
        }
        #endregion serverConnect

        private void showInternalCB_CheckedChanged(object sender, EventArgs e)
        {
            RefreshConnUsrs(false);
        }

        private void allRB_Click(object sender, EventArgs e)
        {
            RefreshConnUsrs(false);
        }

        private void asNumbersCB_CheckedChanged(object sender, EventArgs e)
        {
            favSaveAsNumber = asNumbersCB.Checked;
        }

        private void KillConnectionMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Only the label of the first menu item changes, based on whether column 1 of the
            // first selected row is empty; the item stays enabled either way.
            ToolStripItem menuItem = (sender as ContextMenuStrip).Items[0];
            if (menuItem != null)
            {
                DataGridViewSelectedRowCollection rowColl = ConnUsrsGrid.SelectedRows;
                if (rowColl.Count > 0)
                {
                    if (rowColl[0].Cells[1].Value.ToString().Length > 0)
                        menuItem.Text = "Terminate this connection";
                    else
                        menuItem.Text = "This connection cannot be terminated";
                }
            }
        }

        private void collectSnapshotsButton_Click(object sender, EventArgs e)
        {
            // The button's checked state means collecting. Cancelling the settings dialog clears
            // the check again.
            if (collectSnapshotsButton.Checked)
            {
                Snapshots snapForm = new Snapshots();
                if (snapForm.ShowDialog() == DialogResult.OK)
                {
                    collectSnapshotsButton.Text = "Stop Snapshots";
                    collectSnapshotsButton.Image = Resources.OnIcon;
                    fileSnapshotInterval = (int)snapForm.snapshotInterval.Value;
                    fileSnapshotFunctions = snapForm.logFuncTimingsCB.Checked;
                    backgroundWorker3.RunWorkerAsync();
                }
                else
                    collectSnapshotsButton.Checked = false;
            }
            else
            {
                collectSnapshotsButton.Text = "Start Snapshots";
                collectSnapshotsButton.Image = Resources.OffIcon;
                // Function timing is stopped only if it was requested when collection started.
                if (fileSnapshotFunctions)
                    myFunctions.StopFunctionTiming();
                backgroundWorker3.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread. It attaches a c-tree thread context, registers CtIdMon3 and
        /// logs on with the main connection's settings. TASKINIT is accepted as well as SUCCESS
        /// when registering.
        /// </summary>
        private void backgroundWorker3_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            int interval = fileSnapshotInterval;
            // Create a new context for this thread
            TorraTra.CtreeDb.ctdb.ThrdAttach();
            // Register and switch to c-tree and c-treeACE
            CtreeReturnValues ret = (CtreeReturnValues)mCtree.RegisterCtree(CtIdMon3);
            if(ret==CtreeReturnValues.SUCCESS ||  ret==CtreeReturnValues.TASKINIT)
            {
                ret = (CtreeReturnValues)mCtree.SwitchCtree(CtIdMon3);
                ret = (CtreeReturnValues)ctmon.Logon(userName, userPassword.ToString(), dbEngine, sslIsamMode, sslIsamCert);
                ctmon.SetNode(Environment.MachineName);
                if (ret != CtreeReturnValues.SUCCESS)
                {
                    DisplayError(ret);
                    mCtree.UnRegisterCtree(CtIdMon3);
                    return;
                }
                // Logs one snapshot per cycle, then sleeps one second at a time so a cancel is
                // noticed within about a second.
                do
                {
                    if (fileSnapshotFunctions)
                        myFunctions.StartFunctionTiming();
                    myFunctions.LogToSnapshot();
                    while (interval-- > 0 && !bw.CancellationPending)
                        Thread.Sleep(1000);
                    // After a full wait the counter ends at -1 and is reset. Example: interval 3
                    // sleeps three times and ends at -1. When the wait ends on cancellation, the
                    // outer loop exits instead.
                    if (interval <= 0)
                        interval = fileSnapshotInterval;
                }
                while (!bw.CancellationPending);
                // The session opened above is closed and the thread's context unregistered before
                // the worker ends.
                mCtree.SwitchCtree(CtIdMon3);
                ctmon.Logof();
                mCtree.UnRegisterCtree(CtIdMon3);
            }
            else
                DisplayError(ret);
        }

    private void memCollectButton_Click(object sender, EventArgs e)
    {
      string memStatNames = "";

      if (memCollectButton.Checked) {
        bool selected = false;
        DataGridViewRow row;

        // The last grid row is excluded from the scan. Each checked row adds "+name," to the
        // request, so checking A and B gives "+A,+B,".
        for (int index = 0; index < MemUseGrid.Rows.Count - 1; index++) {
          row = MemUseGrid.Rows[index];
          if ((bool)row.Cells[0].FormattedValue) {
            memStatNames += "+" + row.Cells[1].Value + ",";
            selected = true;
          }
        }

        // Collection starts only with at least one counter selected. The rate and file name are
        // then locked so the worker uses fixed settings.
        if (selected) {
          memCollectButton.Text = "Stop Collecting";
          memCollectButton.Image = Resources.OnIcon;
          memSnapshotInterval = (int)MemorySamplingRate.Value;
          MemorySamplingRate.Enabled = false;
          memSnapshotFilename = MemorySamplingFileName.Text;
          MemorySamplingFileName.Enabled = false;

          /* turn on computing of memory counters ... */
          ctmon.MemStat(ctmon.MEMSTAT_MODE.MS_COUNTER,
                        memStatNames,
                        0, 0);

          // Counter computation on the server is enabled before the worker starts.
          backgroundWorker4.RunWorkerAsync();
        }
        else {
          memCollectButton.Checked = false;
          MessageBox.Show("Select at least one counter in \"Collect\" column.",
                          "Error");
        }
      }
      else {
        // DoEvents repaints the button so the "Stopping" text shows while counters are turned off
        // with "-ALL" and the worker is cancelled.
        memCollectButton.Text = "Stopping ...   ";
        Application.DoEvents();

        /* turn off computing of memory counters ... */
        ctmon.MemStat(ctmon.MEMSTAT_MODE.MS_COUNTER,
                      "-ALL",
                      0, 0);

        backgroundWorker4.CancelAsync();
        // Waits two seconds after the cancel request before the controls are re-enabled.
        Thread.Sleep(2000);
        memCollectButton.Text = "Start Collecting";
        MemorySamplingRate.Enabled = true;
        MemorySamplingFileName.Enabled = true;
        memCollectButton.Image = Resources.OffIcon;
      }
    }
    }
}
