/*
 * Drives the monitor's open-files and file-statistics views, plus the two lower grids that list a
 * selected file's users and locks. Combo and radio handlers choose a task ID or the whole server
 * and call RefreshOpenFiles or RefreshFilesStats. These fetch the open-file list from ctmon and
 * rewrite grid rows in place, reusing existing rows, appending new ones and trimming the rest.
 * Shared flags coordinate them: refreshGrid mutes combo events during reloads, refreshUsersLocks
 * mutes row events during rewrites, and inAdminGroup and updatingUsers gate both refreshes.
 * SetupFilesStatsGrid must build the statistics columns and arrays before RefreshFilesStats fills
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using TorraTra.ServerMonitor;
using TorraTra.ServerCounters;
using TorraTra.Helper;
using TorraTra.Isam;

namespace ctreeACEMonitor
{
	public partial class Form1 : Form, IPlugin
	{
		/// <summary>
		/// 454 keeps the session in DoException, 97 and 589 get their own messages in the
		/// refreshes, and 170 ends a refresh without any update.
		/// </summary>
		private const int ServiceNotSupportedError = 454;
		private const int BadConnectionError = 97;
		private const int IsamInactiveError = 170;
		private const int NotAdminError = 589;

		/// <summary>
		/// Stops the timer while the message is shown and starts it again only if it was running,
		/// so ticks do not pile up behind the modal box. Error 454 (service not supported) keeps the
		/// session.
		/// </summary>
		private void DoException(CtreeException ex)
		{
			bool timerWasEnabled = timer1.Enabled;
			timer1.Stop();

			// Every counter set is emptied before the dialog, whichever button is then pressed.
			ClearCounters();

			DialogResult result = MessageBox.Show(ex.Message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);

			// Retry only closes the box. Cancel logs off unless the error is 454.
			if(result == DialogResult.Cancel  && ex.Error != ServiceNotSupportedError)
			{
				Logoff();
			}

			if(timerWasEnabled)
			{
				timer1.Start();
			}
		}

		/// <summary>
		/// Empties the seven counter sets; DoException calls it before every error dialog.
		/// </summary>
		private void ClearCounters()
		{
			myCounters.Clear();
			myUserCounters.Clear();
			myFunctions.Clear();
			myUsers.Clear();
			mySysConf.Clear();
			myIoPerf.Clear();
			mySqlCounters.Clear();
		}

		private void quiesceServerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The dialog is given timer1 and shown modally, so this handler returns only after the
			// dialog closes.
			Quiesce qDlg = new Quiesce(timer1);
			qDlg.ShowDialog();
		}

        /// <summary>
        /// refreshGrid is cleared while the user list reloads, so changes to the combo's index do
        /// not trigger a snapshot refresh.
        /// </summary>
        private void usersCB_DropDown(object sender, EventArgs e)
        {
            refreshGrid = false;
            RefreshConnUsrs(false);
            refreshGrid = true;
        }

        private void usersCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(refreshGrid)
            {
                // The chosen text is kept in currentSnapshotUser before RefreshUserSnapShot is
                // called.
                currentSnapshotUser = usersCB.Text;
                RefreshUserSnapShot(false);
            }
        }

        private void usersCB2_DropDown(object sender, EventArgs e)
        {
            // The current text is saved before the list reloads and the selection can change.
            currentOpenFilesUser = usersCB2.Text;
            refreshGrid = false;
            RefreshConnUsrs(false);
            refreshGrid = true;
        }

        private void usersCB2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (refreshGrid)
            {
                currentOpenFilesUser = usersCB2.Text;
            	// The task id is the first space-separated token of the combo text. Text that does
            	// not parse is ignored by the empty catch.
            	string[] txt = usersCB2.Text.Trim().Split();
            	if (txt.Length > 0)
            	{
                    try
                    {
                        // For example, the text "12 ADMIN" splits into "12" and "ADMIN", which
                        // selects task 12.
                        currentOpenFileTaskID = Convert.ToInt32(txt[0]);
                        RefreshOpenFiles(currentOpenFileTaskID);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }

        private void usersCB3_DropDown(object sender, EventArgs e)
        {
            currentFilesStatsUser = usersCB3.Text;
            refreshGrid = false;
            RefreshConnUsrs(false);
            refreshGrid = true;
        }

        private void usersCB3_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (refreshGrid)
            {
                currentFilesStatsUser = usersCB3.Text;
                // Uses the same parsing as usersCB2: the first whitespace-separated token is the
                // task ID, and the catch-all ignores text that does not convert.
                string[] txt = usersCB3.Text.Trim().Split();
                if (txt.Length > 0)
                {
                    try
                    {
                        currentFilesStatsTaskID = Convert.ToInt32(txt[0]);
                        // A new task means the old rate baselines do not apply, so the next pass
                        // only records values.
                        filesStatFirstPass = true;
                        RefreshFilesStats(currentFilesStatsTaskID);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void userFORB_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both radio buttons of the pair, so only the one becoming
            // checked acts. The lower grids are cleared because their rows belonged to the
            // previous scope.
            if(userFORB.Checked)
            {
                fileUsersGrid.Rows.Clear();
                fileLocksGrid.Rows.Clear();
                usersCB2.Enabled = true;
                string[] txt = usersCB2.Text.Trim().Split();
                if (txt.Length > 0)
                {
                    try
                    {
                        currentOpenFileTaskID = Convert.ToInt32(txt[0]);
                        RefreshOpenFiles(currentOpenFileTaskID);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }

        private void serverFORB_CheckedChanged(object sender, EventArgs e)
        {
            if(serverFORB.Checked)
            {
                // The task ID -1 is passed, but in server view RefreshOpenFiles calls
                // GetOpenFilesByServer and does not use it.
                usersCB2.Enabled = false;
                fileUsersGrid.Rows.Clear();
                fileLocksGrid.Rows.Clear();
                RefreshOpenFiles(-1);
            }
        }

        private void userFORB1_CheckedChanged(object sender, EventArgs e)
        {
            if (userFORB1.Checked)
            {
                // The rate baselines are reset before the per-user list loads, because the files
                // and their positions change.
                usersCB3.Enabled = true;
                string[] txt = usersCB3.Text.Trim().Split();
                if (txt.Length > 0)
                {
                    try
                    {
                        currentFilesStatsTaskID = Convert.ToInt32(txt[0]);
                        filesStatFirstPass = true;
                        RefreshFilesStats(currentFilesStatsTaskID);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void serverFORB1_CheckedChanged(object sender, EventArgs e)
        {
            if(serverFORB1.Checked)
            {
                // The rate baselines are reset before switching to the whole-server list, for the
                // same reason.
                usersCB3.Enabled = false;
                filesStatFirstPass = true;
                RefreshFilesStats(-1);
            }
        }

        /// <summary>
        /// Fills the open-files grid in place for the server (or for a taskID when per-user). Rows
        /// with an index below the current row count are reused, new rows are appended, and
        /// leftover rows are trimmed. The previously selected file is selected again if it is still
        /// open.
        /// </summary>
        private void RefreshOpenFiles(int taskID)
        {
            // The whole refresh is skipped while the user list is updating, or after a 589 reply
            // has cleared inAdminGroup.
            if(!updatingUsers && inAdminGroup)
            {
                // Stops row events from reloading the users and locks grids while rows are
                // rewritten. It is set back on before RefreshLowerGrids runs.
                refreshUsersLocks = false;
                String perm = "";
                // numOfFiles fixes how many open files one call can list. With GetOpenFilesByUser
                // one slot is always held back as the null-filnam terminator that the loop below
                // stops on.
                ctFileInfo[] files = new ctFileInfo[numOfFiles];
                String selFile = "";
                int selIndex = -1;

                if(openFilesGrid.SelectedRows.Count > 0)
                {
                    // Column 1 holds the file name. It is remembered so the same file can be
                    // selected again after the rows are rewritten.
                    selFile = openFilesGrid.SelectedRows[0].Cells[1].Value.ToString();
                }

                // The row count is taken before any rows are added, so x < numOfRows picks out the
                // rows that existed before this refresh.
                int numOfRows = openFilesGrid.Rows.Count;

                int ret;

                if (serverFORB.Checked)
                {
                    ret = ctmon.GetOpenFilesByServer(files);
                }
                else
                {
                    ret = ctmon.GetOpenFilesByUser(taskID, files);
                }

                int x = 0;
                if (ret == 0)
                {
                    // The file list ends at the first entry whose filnam is null.
                    while (files[x].filnam != null)
                    {
                        bool isMaskFile = false;
                        string[] dataRow = new string[openFilesGrid.ColumnCount];
                        DataGridViewRow row=null;
                        DataGridViewCellCollection columns=null;
                        // Existing rows are overwritten cell by cell. Past them, the values
                        // collect in dataRow and are added as a new row further down.
                        if (numOfRows > 0 && x < numOfRows)
                        {
                            row = openFilesGrid.Rows[x];
                            columns = row.Cells;
                            columns[0].Value = x.ToString();
                            columns[1].Value = files[x].filnam;
                        }
                        else
                        {
                            dataRow[0] = x.ToString();
                            dataRow[1] = files[x].filnam;
                        }
                        perm = "";
                        // The permission code is one letter from suptyp (1 gives H, 2 or 6 gives
                        // M, any other value gives nothing) followed by one from filtyp (0 D, 1 I,
                        // 2 V, any other value U). For example, suptyp 2 with filtyp 0 shows "MD",
                        // and suptyp 0 with filtyp 1 shows "I".
                        switch (files[x].suptyp)
                        {
                            case 1:
                                perm = "H";
                                break;
                            case 2:
                            case 6:
                                perm = "M";
                                break;
                            default:
                                break;
                        }
                        switch (files[x].filtyp)
                        {
                            case 0:
                                perm += "D";
                                break;
                            case 1:
                                perm += "I";
                                // Index files whose name contains "M#" are shaded and tagged. A
                                // tagged row is skipped when loading users or locks.
                                if (files[x].filnam.Contains("M#"))
                                {
                                    isMaskFile = true;
                                }
                                break;
                            case 2:
                                perm += "V";
                                break;
                            default:
                                perm += "U";
                                break;
                        }

                        if (numOfRows > 0 && x < numOfRows)
                        {
                            columns[2].Value = perm;
                        }
                        else
                        {
                            dataRow[2] = perm;
                        }

                        if (numOfRows > 0 && x < numOfRows)
                        {
                            // In server view the status belongs to column 5 and column 3 shows
                            // n.a.; in user view the two are swapped.
                            if (serverFORB.Checked)
                            {
                                columns[3].Value = "n.a.";
                                columns[5].Value = files[x].status.ToString();
                            }
                            else
                            {
                                columns[3].Value = files[x].status.ToString();
                                columns[5].Value = "n.a.";
                            }
                            columns[4].Value = files[x].filno.ToString();
                        }
                        else
                        {
                            if (serverFORB.Checked)
                            {
                                dataRow[3] = "n.a.";
                                dataRow[5] = files[x].status.ToString();
                            }
                            else
                            {
                                dataRow[3] = files[x].status.ToString();
                                dataRow[5] = "n.a.";
                            }
                            dataRow[4] = files[x].filno.ToString();
                        }

                      	DataGridViewRow gridRow = null;
                      	int rowIndex =0;
                        if (numOfRows > 0 && x < numOfRows)
                        {
                            rowIndex = x;
                            gridRow = row;
                        }
                        else
                        {
                            rowIndex = openFilesGrid.Rows.Add(dataRow);
                        	gridRow = openFilesGrid.Rows[rowIndex];
                        }
                        // Tag and colour are set on reused rows too, because a row that showed a
                        // mask file last time may now hold an ordinary file. Ordinary rows
                        // alternate white and azure by x.
                        if (isMaskFile)
                        {
                            gridRow.DefaultCellStyle.BackColor = Color.PeachPuff;
                            gridRow.Tag = isMaskFile;
                        }
                        else
                        {
                            gridRow.Tag = null;
                            if (x % 2 == 0)
                            {
                                gridRow.DefaultCellStyle.BackColor = Color.White;
                            }
                            else
                            {
                                gridRow.DefaultCellStyle.BackColor = Color.Azure;
                            }
                        }

                        // Selecting the row moves CurrentCell, which can raise RowEnter.
                        // refreshUsersLocks is still false at this point, so RefreshLowerGrids
                        // does not query yet.
                        if (selFile!=null && selFile == files[x].filnam)
                        {
                            gridRow.Selected = true;
                            openFilesGrid.CurrentCell = openFilesGrid.Rows[rowIndex].Cells[0];
                            selIndex = rowIndex;
                        }

                        x++;
                    }
                }
                else if (ret == BadConnectionError)
                {
                    // Error 97 is reported but the method carries on. x is still 0, so the
                    // trimming below removes every row.
                    DisplayError("Error : " + ret + "\r\nBad User Identifier - Please reselect the user");
                }
                else if (ret == IsamInactiveError)
                {
                    // Returns before the trimming, time stamp and refreshUsersLocks reset that the
                    // other outcomes run.
                    return;
                }
                else if (ret == NotAdminError)
                {
                    // Clearing inAdminGroup stops all later open-file and statistics refreshes.
                    inAdminGroup = false;
                    DisplayError("Error : " + ret + "\r\nMembership of ADMIN group is required");
                }
                else
                {
                    // Any other code goes to DisplayError(int), and the trimming below empties the
                    // grid here as well.
                    DisplayError(ret);
                }
                // Rows past the last returned file are removed from the end.
                while (x < numOfRows)
                {
                    openFilesGrid.Rows.RemoveAt(numOfRows-1);
                    numOfRows--;
                }
                DateTime dt = DateTime.Now;
                timeToolStripStatusLabel.Text = "Last Update Time : " + dt.ToString();
                refreshUsersLocks = true;
                // The grid is sorted before the lower grids are refreshed. If the remembered file
                // was found, selIndex is the row it was written to; otherwise both lower grids are
                // cleared and the grid's selection is dropped.
                SortGrid(openFilesGrid);
                if (selIndex >= 0)
                    RefreshLowerGrids(selIndex);
                else
                {
                    RefreshLowerGrids(-1);
                    if(openFilesGrid.SelectedRows.Count > 0)
                    {
                        openFilesGrid.SelectedRows[0].Selected = false;
                    }
                }
            }
        }

		/// <summary>
		/// Rebuilds the statistics columns from StatCounters. Each counter gets a value column, and
		/// counters with a function get a second column right after it. Totals codes above 1000 add
		/// a pair of totals rows. The rate, totals and percentage arrays are sized from the column
		/// counts found here.
		/// </summary>
		private void SetupFilesStatsGrid()
		{
			filesStatsGrid.Columns.Clear();
			// roCols counts VALUEXSEC function columns and ptCols counts PERCENT ones. These sizes
			// must match the roIndex and ptIndex walks in RefreshFilesStats.
			int roCols = 0;
			int ptCols = 0;
			int numOfTotals = 0;
			filesStatTotalsRow =false;

			// Columns are added in StatCounters order, with each raw column followed directly by
			// its function column. RefreshFilesStats relies on that pairing to fill the function
			// column from the same counter.
			foreach (KeyValuePair<int, StatCounter> entry in StatCounters)
			{
				StatCounter statCounter = entry.Value;
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.HeaderText = statCounter.Name;
                col.Width = statCounter.Width;
                // Freezing the first column keeps the file name visible while the wide grid
                // scrolls sideways.
                if (entry.Key == 0) col.Frozen = true;
				filesStatsGrid.Columns.Add(col);
				if((int)statCounter.Function > 0)
				{
					 DataGridViewTextBoxColumn fCol = new DataGridViewTextBoxColumn();
					 switch(statCounter.Function)
					 {
					 	case FUNCTION.PERCENT:
                                // The datcnt and bufcnt headers also show the fixed base that
                                // their percentages are measured against.
                                if (statCounter.Name == "datcnt")
                                {
                                    fCol.HeaderText = statCounter.Name + " %\nTotal = " + datcntBase;    	
                                } 
                                else if (statCounter.Name == "bufcnt") {
                                    fCol.HeaderText = statCounter.Name + " %\nTotal = " + bufcntBase;    	
                                }
                                else
                                    fCol.HeaderText = statCounter.Name + " %";
                            	ptCols++;
					 		break;
					 	case FUNCTION.VALUEXSEC:
					 			fCol.HeaderText = statCounter.Name + "\nx Sec.";
					 			roCols++;
					 		break;
					 }
	                    // The function column's tag carries IsFunction true and the same
	                    // StatCounter. That is how RefreshFilesStats tells the two columns of a
	                    // pair apart.
	                    ColumnTag fTag = new ColumnTag();
	                    fTag.IsFunction = true;
	                    fTag.Counter = entry.Value;
	                    fCol.Tag = fTag;
					fCol.Width = statCounter.FuncWidth;
					filesStatsGrid.Columns.Add(fCol);
				}
				// Totals codes above 1000 mark counters that get a totals cell. One such counter
				// is enough to switch on the two totals rows.
				if((int)statCounter.Totals > 1000)
				{
                    filesStatTotalsRow =true;
					numOfTotals++;
				}
                ColumnTag tag = new ColumnTag();
                tag.IsFunction = false;
                tag.Counter = entry.Value;
                col.Tag = tag;
			}
			// One row per possible open file, one column per rate counter. A new array drops all
			// earlier baselines, so filesStatFirstPass is set again.
			prevStatValues = new double[numOfFiles, roCols];
            totalsStatValues = new double[numOfTotals];
			totalsPerCentValues = new double[ptCols];
			filesStatFirstPass = true;
			// mustResetFilesStatGrid is cleared before the refresh, so RefreshFilesStats does not
			// call back into this method.
			mustResetFilesStatGrid = false;
			RefreshFilesStats(currentFilesStatsTaskID);
		}

        /// <summary>
        /// Refreshes per-file statistics for the whole server or for one task. It rebuilds the
        /// columns first if they were marked for reset. Rows are reused in place to avoid flicker,
        /// and rates are computed from the time since the previous call.
        /// </summary>
        private void RefreshFilesStats(int taskID)
        {
            if (!updatingUsers && inAdminGroup)
            {
                // When a reset has been flagged, the columns and arrays are rebuilt first.
                // SetupFilesStatsGrid itself calls this method for currentFilesStatsTaskID, and
                // then this pass continues on the rebuilt grid.
                if (mustResetFilesStatGrid)
                {
                    SetupFilesStatsGrid();
                }

                // Timer ticks are stopped while the warning is up and started again only if they
                // were running before.
                if(showStatDialog && !statDialogShown)
                {
                	// statDialogShown keeps the warning to a single showing. showStatDialog is
                	// cleared when the dialog's ComboStatus comes back true.
                	statDialogShown=true;
		            bool timerWasEnabled = timer1.Enabled;
		            timer1.Stop();
		            MessageBoxEx wDlg = new MessageBoxEx("This view will generate large network traffic\nand server load.\nWe suggest suspending \"Autorefresh\"\nor setting a low refresh rate. ","Warning",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
		            wDlg.ComboText = " Do not show me this message again";
		            wDlg.Show();
		            showStatDialog = !wDlg.ComboStatus;
		            if(timerWasEnabled)
		            {
		                timer1.Start();
		            }
                }

        		// Totals and percentage sums are rebuilt from zero on every refresh.
        		for(int y=0;y<totalsStatValues.Length;y++)
    				totalsStatValues[y] = 0;
        					
				for(int y=0;y<totalsPerCentValues.Length;y++)
					totalsPerCentValues[y] = 0;

                // The refresh button stays disabled until the end of a completed pass.
                refreshToolStripButton.Enabled = false;
                DateTime dt = DateTime.Now;
                // diff is the time since the previous call and drives the per-second rates. prevDT
                // advances here, whatever the call then returns.
                TimeSpan diff = dt - prevDT;
                prevDT = dt;

                ctFileInfo[] files = new ctFileInfo[numOfFiles];
                String selFile = "";
                int selIndex = -1;
                int totalsRows = 0;
                int totalsIndex1 = -1;

                if (filesStatsGrid.SelectedRows.Count > 0)
                {
                	// In this grid column 0 holds the file name, and the totals rows carry label
                	// text in it.
                	if(filesStatsGrid.SelectedRows[0].Cells[0].Value!=null)
	                    selFile = filesStatsGrid.SelectedRows[0].Cells[0].Value.ToString();
                }

                int numOfRows = filesStatsGrid.Rows.Count;

                string[] dataRow = new string[filesStatsGrid.ColumnCount];
				DataGridViewCellCollection columns=null;
                // The two totals rows, for the function name and the value, are created once while
                // the grid is empty. They stay at indexes 0 and 1.
                if (filesStatTotalsRow && numOfRows == 0)
                {
                    dataRow[0] = "Totals Row - Function";
                    int row = filesStatsGrid.Rows.Add(dataRow);
                    filesStatsGrid.Rows[row].DefaultCellStyle.BackColor = Color.PeachPuff;
                    dataRow[0] = "Totals Row - Value";
                    totalsIndex1 = filesStatsGrid.Rows.Add(dataRow);
                    filesStatsGrid.Rows[totalsIndex1].DefaultCellStyle.BackColor = Color.PeachPuff;
                    numOfRows = 2;
                }

                int ret;

                if (serverFORB1.Checked)
                {
                    ret = ctmon.GetOpenFilesByServer(files);
                }
                else
                {
                    ret = ctmon.GetOpenFilesByUser(taskID, files);
                }

                int x = 0;
                if (ret == 0)
                {
                	// gridRow counts grid positions for displayed files, starting after the two
                	// totals rows when they exist. x counts positions in the server's list.
                	int gridRow = 0;
                	if(filesStatTotalsRow)
                	{
                		gridRow = 2;
                	}
                    while (files[x].filnam != null)
                    {
                        // Filtered-out files still advance x, so the rate baselines stay tied to
                        // each file's server position.
                        if (!allCB.Checked)
                        {
                            // With All unchecked, a file is shown only if every filter that
                            // applies to it is on: filtyp 0 or 2 needs dataCB, filtyp 1 needs
                            // indexCB, and suptyp 2 or 6 also needs SFMembersCB. For example, an
                            // index file with suptyp 6 needs both indexCB and SFMembersCB.
                            if (files[x].filtyp == 0 || files[x].filtyp == 2)
                            {
                                if (!dataCB.Checked)
                                {
                                    x++;
                                    continue;
                                }
                            }
                            if (files[x].filtyp == 1)
                            {
                                if (!indexCB.Checked)
                                {
                                    x++;
                                    continue;
                                }
                            }
                            if (files[x].suptyp == 2 || files[x].suptyp == 6)
                            {
                                if (!SFMembersCB.Checked)
                                {
                                    x++;
                                    continue;
                                }
                            }
                        }

                        // totalsRows counts displayed files. It is 1 on the first displayed file,
                        // which resets the totals, and it later divides AVG.
                        totalsRows++;
                        bool isMaskFile = false;
                        if (numOfRows > 0 && gridRow < numOfRows)
                        {
							columns = filesStatsGrid.Rows[gridRow].Cells;	
							columns[0].Value = files[x].filnam;
                        }
                        else
                        {
                            dataRow[0] = files[x].filnam;
                        }

                        try
                        {
                            // Counters are fetched by file number. If that throws, DoException
                            // shows the error and the loop goes on with the counters as they then
                            // stand.
                            myFileCounters.Update(files[x].filno.ToString());
                        }
                        catch (CtreeException ex)
                        {
                            DoException(ex);
                        }

                        // These indexes walk the columns in the order SetupFilesStatsGrid counted
                        // them. That keeps roIndex, ptIndex and totIndex in line with
                        // prevStatValues, totalsPerCentValues and totalsStatValues for every file.
                        int roIndex = 0;
                        int ptIndex = 0;
                        int totIndex = 0;
	                    for (int y = 1; y < filesStatsGrid.Columns.Count; y++)
	                    {
	                        DataGridViewColumn col = filesStatsGrid.Columns[y];
	                        // Counters are looked up by column header text, and a null result
	                        // leaves the column untouched for this file.
	                        Counter counter = myFileCounters.Counters[col.HeaderText];
	                        if (counter != null)
	                        {
	                            if (numOfRows > 0 && gridRow < numOfRows)
	                            {
	                                columns[col.Index].Value = counter.FormattedValue;
	                            }
	                            else
	                            {
	                                dataRow[col.Index] = counter.FormattedValue;
	                            }
	
	                            // The tooltip and the double value type for real and time counters
	                            // are column properties, so they are set only on the first pass
	                            // after setup.
	                            if (filesStatFirstPass)
	                            {
	                                col.ToolTipText = counter.LongDesc;
	                                if (counter.DisplayFormat == ServerCounters.FORMAT.Real ||
	                                    counter.DisplayFormat == ServerCounters.FORMAT.Time)
	                                {
	                                    col.ValueType = typeof(double);
	                                }
	                            }
	
	                            if (col.Tag != null)
	                            {
	                                ColumnTag tag = (ColumnTag)col.Tag;
	                                StatCounter sCounter = tag.Counter;
	                                if (!tag.IsFunction)
	                                {
	                                    // Only raw columns whose counter has a totals code above
	                                    // 1000 feed totalsStatValues, and totIndex moves once per
	                                    // such column.
	                                    if((int)sCounter.Totals > 1000)
	                                    {
		                                    switch (sCounter.Totals)
		                                    {
		                                        // On the first displayed file the accumulator is
		                                        // overwritten rather than added to, so values from
		                                        // earlier refreshes are discarded.
		                                        case TOTALS.SUM:
		                                        case TOTALS.AVG:
		                                            if(totalsRows==1)
		                                                totalsStatValues[totIndex] = counter.Value;
		                                            else
		                                                totalsStatValues[totIndex] += counter.Value;
		                                            break;
		                                        case TOTALS.MAX:
		                                            if(totalsRows==1)
		                                                totalsStatValues[totIndex] = counter.Value;
		                                            else if (totalsStatValues[totIndex] < counter.Value)
		                                                totalsStatValues[totIndex] = counter.Value;
		                                            break;
		                                        case TOTALS.MIN:
		                                            if(totalsRows==1)
		                                                totalsStatValues[totIndex] = counter.Value;
		                                            else if (totalsStatValues[totIndex] > counter.Value)
		                                                totalsStatValues[totIndex] = counter.Value;
		                                            break;
		                                    }
		                                    totIndex++;
	                                	}
	                                }
	                            }
	                        }
	
	                        // Each counter column that has a function is followed by its function
	                        // column, as built in SetupFilesStatsGrid. This step fills that
	                        // following column from the same counter.
	                        if (y < filesStatsGrid.Columns.Count - 1)
	                        {
	                            col = filesStatsGrid.Columns[y + 1];
	                            col.ValueType = typeof(double);
	                            if (counter != null)
	                            {
	                                if (col.Tag != null)
	                                {
	                                    ColumnTag tag = (ColumnTag)col.Tag;
	                                    StatCounter sCounter = tag.Counter;
	                                    if (tag.IsFunction)
	                                    {
	                                        if ((int)sCounter.Function > 0)
	                                        {
	                                            if (sCounter.Function == FUNCTION.VALUEXSEC)
	                                            {
	                                                // Rates are written only after the first pass, once
	                                                // prevStatValues holds a baseline for this file
	                                                // position.
	                                                if (!filesStatFirstPass)
	                                                {
	                                                    if (numOfRows > 0 && gridRow < numOfRows)
	                                                    {
	                                                        // The rate is the change since the previous refresh
	                                                        // divided by the seconds between them. For example, a
	                                                        // counter that rose from 1000 to 4000 over 3 seconds
	                                                        // shows 1,000. Under one second the cell shows 0
	                                                        // instead of dividing by zero.
	                                                        if (diff.TotalSeconds < 1)
	                                                        {
	                                                            columns[col.Index].Value = 0;
	                                                        }
	                                                        else
	                                                        {
	                                                            columns[col.Index].Value = ((counter.Value - prevStatValues[x, roIndex]) / diff.TotalSeconds).ToString("N0");
	                                                        }
	                                                    }
	                                                    else
	                                                    {
	                                                        if (diff.TotalSeconds < 1)
	                                                            dataRow[col.Index] = "0.00";
	                                                        else
	                                                            dataRow[col.Index] = ((counter.Value - prevStatValues[x, roIndex]) / diff.TotalSeconds).ToString("N0");
	                                                    }
	                                                }
	                                                // The current value is stored even on the first
	                                                // pass, so the next refresh has a baseline. Rows are
	                                                // indexed by the file's position x in the server
	                                                // list, not by grid row, and roIndex counts only
	                                                // VALUEXSEC columns, in column order.
	                                                prevStatValues[x, roIndex] = counter.Value;
	                                                roIndex++;
	                                            }
	                                            else if (sCounter.Function == FUNCTION.PERCENT)
	                                            {
	                                                // Percent columns first hold the raw formatted
	                                                // value, and the raw value is added to
	                                                // totalsPerCentValues. The pass after the file loop
	                                                // turns the raw value into a share of that sum.
	                                                if (numOfRows > 0 && gridRow < numOfRows)
	                                                {
	                                                    columns[col.Index].Value = counter.FormattedValue;
	                                                }
	                                                else
	                                                {
	                                                    dataRow[col.Index] = counter.FormattedValue;
	                                                }
	                                                totalsPerCentValues[ptIndex] += counter.Value;
	                                                ptIndex++;
	                                            }
	                                            // Skips the function column that was just filled, so
	                                            // the outer loop resumes at the next raw counter
	                                            // column.
	                                            y++;
	                                        }
	                                    }
	                                }
	                            }
	                        }
	                    }

                        for (int y = 1; y < filesStatsGrid.Columns.Count; y++)
                        {
                            filesStatsGrid.Columns[y].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                        
                        DataGridViewRow nRow=null;
                        int nRowIndex = 0;
                        // The row just filled: an existing one while gridRow is below the row
                        // count (gridRow counts only the displayed rows, after the totals rows).
                        if (numOfRows >0 && gridRow < numOfRows)
                        {
                            nRowIndex = gridRow;
                            nRow = filesStatsGrid.Rows[nRowIndex];
                        }
                        else
                        {
                            nRowIndex = filesStatsGrid.Rows.Add(dataRow);
                            nRow =  filesStatsGrid.Rows[nRowIndex];
                        }
                        if (isMaskFile)
                        {
                            nRow.DefaultCellStyle.BackColor = Color.PeachPuff;
                            nRow.Tag = isMaskFile;
						}

                        // The previously selected file is selected again wherever it landed, and
                        // selIndex records that grid row.
                        if (selFile != null && selFile == files[x].filnam)
                        {
                            nRow.Selected = true;
                            filesStatsGrid.CurrentCell = filesStatsGrid.Rows[nRowIndex].Cells[0];
                            selIndex = nRowIndex;
                        }

                        x++;
                        gridRow++;
                    }
                    numOfRows = filesStatsGrid.Rows.Count;
                    // After the loop, the grid should hold one row per displayed file plus the two
                    // totals rows when they exist. Extra rows are removed from the end.
                    int keptRows = totalsRows;
                    if(filesStatTotalsRow)
                    {
                        keptRows += 2;
                    }
                    // For example, 5 displayed files plus the totals rows keep 7 rows, so a grid
                    // of 10 rows loses its last 3.
                    while (keptRows <numOfRows)
                    {
                        filesStatsGrid.Rows.RemoveAt(numOfRows-1);
                        numOfRows--;
                    }
                }
                else if (ret == BadConnectionError)
                {
                    // Errors 97 and 589, and any other code, are reported as in RefreshOpenFiles.
                    // On those paths the rows are not trimmed, and the totals pass below runs over
                    // the rows already present.
                    DisplayError("Error : " + ret + "\r\nBad User Identifier - Please reselect the user");
                }
                else if (ret == IsamInactiveError)
                {
                    return;
                }
                else if (ret == NotAdminError)
                {
                    inAdminGroup = false;
                    DisplayError("Error : " + ret + "\r\nMembership of ADMIN group is required");
                }
                else
                {
                    DisplayError(ret);
                }
                // The grid is sorted before the totals pass, which writes totals into rows 0 and 1
                // by index.
                SortGrid(filesStatsGrid);
                int statVals = 0;
                int percVals = 0;
                if(totalsRows==0)
                {
                	// Sets a divisor of 1 so AVG does not divide by zero when no file was shown.
                	// The sums are all zero in that case.
                	totalsRows =1;
				}
				// statVals and percVals walk the columns in the same order that totIndex and
				// ptIndex did, so each column picks up its own accumulated total or percent sum.
				// Row 0 shows the totals code name and row 1 its value.
				for(int colIndex=1;colIndex<filesStatsGrid.Columns.Count;colIndex++)
				{
					DataGridViewColumn col = filesStatsGrid.Columns[colIndex];
					if(col.Tag!=null)
					{
	                    ColumnTag ctag = (ColumnTag)col.Tag;
	                    StatCounter sCounter = ctag.Counter;
	                    if(!ctag.IsFunction)
	                    {
	                        if((int)sCounter.Totals>1000)
	                        {
	                            filesStatsGrid.Rows[0].Cells[colIndex].Value = sCounter.Totals.ToString();
	                            switch(sCounter.Totals)
	                            {
	                            	case TOTALS.AVG:
	                            		// AVG stores a running sum and divides by the number of
	                            		// displayed files only here. For example, values 10, 20
	                            		// and 30 give 60 / 3, shown as 20.
	                            		filesStatsGrid.Rows[1].Cells[colIndex].Value = (totalsStatValues[statVals]/totalsRows).ToString("N0");
	                            	break;
	                            	case TOTALS.SUM:
	                            	case TOTALS.MIN:
	                            	case TOTALS.MAX:
	                            		// SUM, MIN and MAX already hold their final values, so
	                            		// they are only formatted, with group separators and no
	                            		// decimals.
	                            		filesStatsGrid.Rows[1].Cells[colIndex].Value = totalsStatValues[statVals].ToString("N0");
	                            	break;
	                            }
	                            statVals++;
	                        }
	                    }else
	                    {
							// Each PERCENT column is converted row by row, and the totals rows are
							// included in the walk.
							if(sCounter.Function == FUNCTION.PERCENT)
							{
								foreach(DataGridViewRow row in filesStatsGrid.Rows)
								{
									double valu =0;
									try
									{
										// Cells that hold text or nothing convert to 0 and are
										// then blanked, so the totals-label cells and empty cells
										// never get a percentage.
										valu = Convert.ToDouble(row.Cells[colIndex].Value);
									}catch (Exception) {}
									// Only positive values become percentages; zero or unreadable
									// cells are blanked. Counters other than datcnt and bufcnt
									// show each file's share of the sum over displayed files; for
									// example, 30 and 70 give 30.00 and 70.00.
									if(valu > 0)
									{
                                        if (sCounter.Name == "datcnt")
                                        {
                                            // datcnt and bufcnt are measured against their fixed
                                            // bases (datcntBase, bufcntBase), not against the sum
                                            // over files. For example, 250 against a base of 1000
                                            // shows 25.00.
                                            row.Cells[colIndex].Value = ((valu / datcntBase) * 100).ToString("N2");
                                            DataGridViewColumn prevcol = filesStatsGrid.Columns[colIndex - 1];
                                            if (prevcol.Tag != null)
                                            {
                                                ctag = (ColumnTag)prevcol.Tag;
                                                if (!ctag.IsFunction && sCounter.Totals == TOTALS.SUM)
                                                {
                                                    // statVals has already moved past this counter's own
                                                    // total, so statVals - 1 reads the SUM for the
                                                    // column just before.
                                                    filesStatsGrid.Rows[1].Cells[colIndex].Value = ((totalsStatValues[statVals - 1] / datcntBase) * 100).ToString("N2");
                                                }
                                            }
                                        }
                                        else if (sCounter.Name == "bufcnt")
                                        {
                                            // bufcnt follows the same steps as datcnt, measured
                                            // against bufcntBase.
                                            row.Cells[colIndex].Value = ((valu/bufcntBase) * 100).ToString("N2");
                                            DataGridViewColumn prevcol = filesStatsGrid.Columns[colIndex - 1];
                                            if (prevcol.Tag != null)
                                            {
                                                ctag = (ColumnTag)prevcol.Tag;
                                                if (!ctag.IsFunction && sCounter.Totals == TOTALS.SUM)
                                                {
                                                    filesStatsGrid.Rows[1].Cells[colIndex].Value = ((totalsStatValues[statVals - 1] / bufcntBase) * 100).ToString("N2");
                                                }
                                            }
                                        }
                                        else
                                            row.Cells[colIndex].Value = ((valu / totalsPerCentValues[percVals])*100).ToString("N2");
                                    }
					                else
					                {
					                	row.Cells[colIndex].Value = "";
					                }
								}
								// percVals advances once per percent column, in step with ptIndex
								// during the file loop.
								percVals ++;
							}
					    }
					}
				}

				// filesStatFirstPass is cleared only at the end of a full pass, so the next call
				// computes rates against the values just stored.
				filesStatFirstPass = false;

                timeToolStripStatusLabel.Text = "Last Update Time : " + dt.ToString();
                // When the remembered file was not found, the grid's own selection is removed.
                if (selIndex < 0 && filesStatsGrid.SelectedRows.Count > 0)
                {
                    filesStatsGrid.SelectedRows[0].Selected = false;
                }
                refreshToolStripButton.Enabled = true;
            }
        }

        private void openFilesGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
			// Header clicks report row -1 and are ignored here. RowEnter passes any index through,
			// and RefreshLowerGrids clears both lower grids for a negative one.
			if(e.RowIndex>=0)
			{
	            RefreshLowerGrids(e.RowIndex);
			}
        }

        private void openFilesGrid_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            RefreshLowerGrids(e.RowIndex);
        }

        private void RefreshLowerGrids(int rowIndex)
        {
            if (rowIndex < 0)
            {
                fileUsersGrid.Rows.Clear();
                fileLocksGrid.Rows.Clear();
                return;
            }
            // Row tags mark mask-index files, which have no users or locks to query.
            if (refreshUsersLocks && openFilesGrid.Rows.Count >= rowIndex)
            {
                DataGridViewRow row = openFilesGrid.Rows[rowIndex];
                if (row.Tag == null)
                {
                    // Column 4 holds the file number and column 1 the name, as RefreshOpenFiles
                    // writes them.
                    string fileno = row.Cells[4].Value.ToString();
                    string rawfileName = row.Cells[1].Value.ToString();
                    string fileName = DecodeFileName(rawfileName);
                    if (fileName.Length > 0)
                    {
                        // Only one lower view is filled, chosen in the order users, locks,
                        // snapshot.
                        if (showUsers)
                        {
                            RefreshFileUsers(fileName);
                        }
                        else if (showLocks)
                        {
                            RefreshFileLocks(fileName);
                        }
                        else if (showSnap)
                        {
                            RefreshFileSnap(fileName, fileno);
                        }
                    }
                }
                else
                {
                    // A mask row clears whichever of the users or locks grids is in view; the
                    // snapshot view is left as it is.
                    if (showUsers)
                    {
                        fileUsersGrid.Rows.Clear();
                    }
                    else if (showLocks)
                    {
                        fileLocksGrid.Rows.Clear();
                    }
                }
            }
        }

        private string DecodeFileName(string fileName)
        {
            // Removes the last three characters when the name ends in "DI".
            if (fileName.EndsWith("DI"))
            {
                // For example, "name DI" becomes "name".
                fileName = fileName.Substring(0, fileName.Length - 3);
            }
            return fileName;
        }

        private void RefreshFileUsers(string fileName)
        {
            // The array is sized to numOfConnections. GetFileUsers fills the whole array with no
            // terminator slot, so the loop below also stops at that length.
            ctUserInfo[] fUsers = new ctUserInfo[numOfConnections];

            usersLocksGridLabel.Text = "Users for file : " + fileName;

            int ret;
            int numOfRows = fileUsersGrid.Rows.Count;
            ret = ctmon.GetFileUsers(fileName, fUsers);
            int x = 0;
            if (ret == 0)
            {
                while (x < numOfConnections && fUsers[x].usrnam != null)
                {
                    string[] dataRow = new string[fileUsersGrid.ColumnCount];
                    if (numOfRows > 0 && x < numOfRows)
                    {
                        DataGridViewCellCollection columns = fileUsersGrid.Rows[x].Cells;
                        columns[0].Value = x.ToString();
                        columns[1].Value = fUsers[x].taskid.ToString();
                        // Each user's task ID is loaded into myUserCounters to read its node name
                        // and address for columns 3 and 5.
                        myUserCounters.Update(fUsers[x].taskid.ToString());
                     	columns[3].Value = myUserCounters.Counters["snodname"].FormattedValue;
                      	// The IPv6 address is shown when the IPv4 counter is zero.
                      	columns[5].Value = ((myUserCounters.Counters["sipaddr"].Value == 0) ? myUserCounters.Counters["sip6addr"].FormattedValue : myUserCounters.Counters["sipaddr"].FormattedValue);
                        columns[2].Value = fUsers[x].usrnam;
                        columns[4].Value = fUsers[x].ufilno.ToString();
                    }
                    else
                    {
                        dataRow[0] = x.ToString();
                        dataRow[1] = fUsers[x].taskid.ToString();
                        myUserCounters.Update(fUsers[x].taskid.ToString());
                     	dataRow[3] = myUserCounters.Counters["snodname"].FormattedValue;
                       	dataRow[5] = ((myUserCounters.Counters["sipaddr"].Value == 0) ? myUserCounters.Counters["sip6addr"].FormattedValue : myUserCounters.Counters["sipaddr"].FormattedValue);
                        dataRow[2] = fUsers[x].usrnam;
                        dataRow[4] = fUsers[x].ufilno.ToString();
                        fileUsersGrid.Rows.Add(dataRow);
                    }
                    x++;
                }
                // Rows past the last user are removed from the end. On an error the old rows stay,
                // and the code goes to DisplayError.
                while (x < numOfRows)
                {
                    fileUsersGrid.Rows.RemoveAt(numOfRows-1);
                    numOfRows--;
                }
            }
            else
            {
                DisplayError(ret);
            }
            // The first row is deselected so that no row shows as selected after a refresh.
            if (fileUsersGrid.Rows.Count > 0)
            {
                fileUsersGrid.Rows[0].Selected = false;
            }

            DateTime dt = DateTime.Now;
            timeToolStripStatusLabel.Text = "Last Update Time : " + dt.ToString();
        }

        private void RefreshFileLocks(string fileName)
        {
            // Starts at 1024 entries, so GetFileLocks asks for 1023 and the last slot stays as the
            // null-usrnam terminator.
            ctLockInfo[] fLocks = new ctLockInfo[1024];
            // ret starts negative so the loop below makes at least one call.
            long ret = -1;

            usersLocksGridLabel.Text = "Locks for file : " + fileName;
            int numOfRows = fileLocksGrid.Rows.Count;

            while (ret < 0)
            {
                ret = ctmon.GetFileLocks(fileName, fLocks);
                if (ret < 0)
                {
                    // A negative return asks for a larger buffer: its magnitude is the number of
                    // locks, and one extra slot is left so the list still ends with an entry whose
                    // usrnam is null. For example, -40 makes a 41-entry array, and the call
                    // repeats until the result is zero or positive.
                    fLocks = new ctLockInfo[(-ret) + 1];
                }
            }
            int x = 0;
            if (ret == 0)
            {
                // The lock list ends at the first entry whose usrnam is null.
                while (fLocks[x].usrnam != null)
                {
                    string[] dataRow = new string[fileLocksGrid.ColumnCount];
                    if (numOfRows > 0 && x < numOfRows)
                    {
                        DataGridViewCellCollection columns = fileLocksGrid.Rows[x].Cells;
                        columns[0].Value = x.ToString();
                        columns[3].Value = fLocks[x].taskid.ToString();
                        // Each lock owner's task ID is loaded into myUserCounters to read its node
                        // name and address for columns 5 and 6.
                        myUserCounters.Update(fLocks[x].taskid.ToString());
                        columns[5].Value = myUserCounters.Counters["snodname"].FormattedValue;
                        columns[6].Value = ((myUserCounters.Counters["sipaddr"].Value == 0) ? myUserCounters.Counters["sip6addr"].FormattedValue : myUserCounters.Counters["sipaddr"].FormattedValue);
                        columns[4].Value = fLocks[x].usrnam;
                        // loktyp indexes LockTypes directly for its label; for example, type 3
                        // shows "3 - " followed by LockTypes[3].
                        columns[2].Value = fLocks[x].loktyp.ToString() + " - " + LockTypes[fLocks[x].loktyp];
                        columns[1].Value = fLocks[x].recbyt.ToString();
                        columns[7].Value = fLocks[x].waitcnt.ToString();
                    }
                    else
                    {
                        dataRow[0] = x.ToString();
                        dataRow[3] = fLocks[x].taskid.ToString();
                        myUserCounters.Update(fLocks[x].taskid.ToString());
                        dataRow[5] = myUserCounters.Counters["snodname"].FormattedValue;
                        dataRow[6] = ((myUserCounters.Counters["sipaddr"].Value == 0) ? myUserCounters.Counters["sip6addr"].FormattedValue : myUserCounters.Counters["sipaddr"].FormattedValue);
                        dataRow[4] = fLocks[x].usrnam;
                        dataRow[2] = fLocks[x].loktyp.ToString() + " - " + LockTypes[fLocks[x].loktyp];
                        dataRow[1] = fLocks[x].recbyt.ToString();
                        dataRow[7] = fLocks[x].waitcnt.ToString();
                        fileLocksGrid.Rows.Add(dataRow);
                    }
                    x++;
                }
                // Rows past the last lock are removed from the end, so a file with no locks leaves
                // the grid empty.
                while (x < numOfRows)
                {
                    fileLocksGrid.Rows.RemoveAt(numOfRows-1);
                    numOfRows--;
                }
            }
            else
            {
                // Any positive status reaches DisplayError here, cast back to int.
                DisplayError((int)ret);
            }
            if (fileLocksGrid.Rows.Count > 0)
            {
                fileLocksGrid.Rows[0].Selected = false;
            }

            DateTime dt = DateTime.Now;
            timeToolStripStatusLabel.Text = "Last Update Time : " + dt.ToString();
        }

	}
}
