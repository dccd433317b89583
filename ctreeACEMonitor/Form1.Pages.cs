using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using TorraTra.Isam;
using TorraTra.Helper;
using TorraTra.ServerCounters;
using TorraTra.ServerMonitor;

#if (XMLCONFIG)
using System.Configuration;
using System.Xml.XPath;
#if (NET3)
using System.Xml.Linq;
#endif
#endif

namespace ctreeACEMonitor {
    public partial class Form1 : Form, IPlugin {
        #region Function Counters
        private void RefreshFunctions(bool Clear)
        {
            try
            {
                if (myFunctions.IsFunctionTimingActive)
                {
                    int index = 0;
                    Counter Cnt;
                    bool alternate = false;
                    double cumCPU = 0;

                    try
                    {
                        myFunctions.Update();
                    }
                    catch (CtreeException cex)
                    {
                        DoException(cex);
                    }
                    foreach (DataGridViewRow roww in FunctionsGrid.Rows)
                    {
                        try
                        {
                            index = Convert.ToInt32(roww.Cells[0].Value);
                        }
                        catch
                        {
                        }
                        Cnt = myFunctions.Counters[index];
                        if (Cnt.FormattedValue == "0")
                        {
                            roww.Visible = false;
                            index++;
                            continue;
                        }
                        if (index == 0)
                            roww.DefaultCellStyle.BackColor = Color.Khaki;
                        else if (alternate)
                            roww.DefaultCellStyle.BackColor = Color.Azure;
                        else
                            roww.DefaultCellStyle.BackColor = Color.White;
                        alternate = !alternate;
                        roww.Visible = true;
                        roww.Cells[2].Value = Cnt.FormattedValue;
                        // elapsed time during the last interval
                        double newItemValue = (Cnt.FunctionTotalElapsedTime - Double.Parse(roww.Cells[4].Value.ToString())) * 1000;
                        if (index > 0) // counter zero is just a summary
                            cumCPU += newItemValue;
                        roww.Cells[4].Value = Cnt.FunctionTotalElapsedTime.ToString("N6");
                        if (index > 0) // counter zero is just a summary
                        {
                            roww.Cells[3].Value = Cnt.FormattedValuePerSecond;  // Count per second
                            roww.Cells[6].Value = (Cnt.FunctionTotalElapsedTime / Cnt.Value) * 1000;
                            roww.Cells[5].Value = newItemValue.ToString("N3");
                        }
                        index++;
                    }
                    FunctionsGrid.Rows[0].Cells[5].Value = cumCPU.ToString("N3");
                    clearFunctions.Enabled = startCollFunctions.Enabled = false;
                    stopCollFunctions.Enabled = true;
                }
                else
                {
                    if (Clear)
                    {
                        foreach (DataGridViewRow roww in FunctionsGrid.Rows)
                        {
                            roww.Visible = false;
                            roww.Cells[4].Value = "0";
                        }
                    }
                    clearFunctions.Enabled = startCollFunctions.Enabled = true;
                    stopCollFunctions.Enabled = false;
                }
            }
            catch (CtreeException cex)
            {
                if (cex.Error == 129)
                {
                    DisplayError("Error : " + cex.Error);
                    foreach (DataGridViewRow roww in FunctionsGrid.Rows)
                    {
                        roww.Visible = false;
                    }
                    clearFunctions.Enabled = startCollFunctions.Enabled = true;
                    stopCollFunctions.Enabled = false;
                }
                else
                    DisplayError("Error : " + cex.Error);
            }
            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }
        #endregion

        #region System Configuration
        private void SetupSystemConfig()
        {
            SysCfgGrid.Rows.Clear();
            int rowcnt = 1;
            foreach (Counter Cnt in mySysConf.Counters)
            {
                string[] roww = new string[SysCfgGrid.ColumnCount];
                roww[0] = rowcnt.ToString();
                roww[1] = Cnt.Name;
                roww[2] = Categories[Cnt.Category];
                roww[1] = Cnt.Name;
                roww[4] = Cnt.FormattedValue;
                roww[3] = Cnt.LongDesc;
                SysCfgGrid.Rows.Add(roww);
                rowcnt++;
            }

            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }

        private void SetupIOPerf()
        {
            IoPerfGrid.Rows.Clear();
            int rowcnt = 0;
            foreach (Counter Cnt in myIoPerf.Counters)
            {
                string[] roww = new string[IoPerfGrid.ColumnCount];
                roww[0] = rowcnt.ToString();
                roww[1] = Cnt.Name;
                roww[2] = Cnt.FormattedValue;
                roww[3] = Cnt.FormattedValuePerSecond;
                IoPerfGrid.Rows.Add(roww);
                rowcnt++;
            }

            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }

        private void RefreshSystemConfig()
        {
            int index;
            Counter Cnt;
            try
            {
				mySysConf.Update();
            }
            catch (CtreeException cex)
            {
                DoException(cex);
            }
            foreach (DataGridViewRow roww in SysCfgGrid.Rows)
            {
                try
                {
                    index = Convert.ToInt32(roww.Cells[0].Value);
                    Cnt = mySysConf.Counters[index - 1];
                    if (Cnt != null)
                        roww.Cells[4].Value = Cnt.FormattedValue;
                }
                catch
                {
                }
            }
            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }

        private void RefreshIOPerformances()
        {
            try
            {
                myIoPerf.Update();
                if (serverIsSql)
                    mySqlCounters.Update();
            }
            catch (CtreeException cex)
            {
                DoException(cex);
            }

            int index = 0;
            foreach (DataGridViewRow roww in IoPerfGrid.Rows)
            {
                try
                {
                    index = Convert.ToInt32(roww.Cells[0].Value);
                    if (myIoPerf.Counters[index] != null)
                    {
                        roww.Cells[2].Value = myIoPerf.Counters[index].FormattedValue;
                        roww.Cells[3].Value = myIoPerf.Counters[index].FormattedValuePerSecond;
                    }
                }
                catch
                {
                }
            }
            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }

        private void RefreshSystemMonitor()
        {
            DateTime tme = DateTime.Now;
            readyToolStripStatusLabel.Text = "Ready";
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
        }
        #endregion

		#region Replication
        private void RefreshReplication(){
            if (loggedToRepl) {
                raSTAT replAgentStat = new raSTAT();

                mCtree.SwitchCtree("repl");
                int rc = ctmon.ReplAgentOp(TorraTra.ServerMonitor.REPL_AGENT_CODE.RA_OP_GET_STATUS, "", ref replAgentStat);

                if (rc != 0)
                {
                    readyToolStripStatusLabel.BackColor = Color.LightSalmon;
                    if (rc == ServiceNotSupportedError)
                        readyToolStripStatusLabel.Text = "Error 454 - Service not supported";
                    else
                        readyToolStripStatusLabel.Text = "Error :" + rc;
                }
                else
                {
                    readyToolStripStatusLabel.BackColor = SystemColors.Control;
                    readyToolStripStatusLabel.Text = "Ready";

                    //Build grid
                    string[] row = new string[ReplGridState.ColumnCount];

                    row[0] = DateTime.Now.ToString();
                    row[1] = ((replAgentStat.constate & 2) == 2) ? "Connected" : "Disconnected";
                    row[2] = ((replAgentStat.constate & 1) == 1) ? "Connected" : "Disconnected";
                    row[3] = replAgentStat.lognum.ToString();
                    row[4] = replAgentStat.logpos.ToString();
                    string stateMsg = "Self";
                    if (replAgentStat.curstate == 2)
                    {
                        stateMsg = "Local";
                        if (!replAgentPaused)
                            SetPauseButton(false);
                        else
                            SetPauseButton(true);
                    }
                    else if (replAgentStat.curstate == 1)
                    {
                        stateMsg = "Master";
                        if (!replAgentPaused)
                            SetPauseButton(false);
                        else
                            SetPauseButton(true);

                    }
                    else if (replAgentStat.curstate == 3)
                    {
                        if (replAgentFirstPass)
                        {
                            replAgentFirstPass = false;
                            replAgentPaused = true;
                            SetPauseButton(false);
                        }
                        stateMsg = "Paused";
                        if (replAgentPaused)
                            SetPauseButton(false);
                        else
                            SetPauseButton(true);

                    }
                    row[5] = stateMsg;
                    row[6] = replAgentStat.fnseqno.ToString();
                    int fcn;
                    if (replAgentStat.curctfunc == 0) {
                        fcn = 0;
                    } else if (replAgentStat.curctfunc > 0) {
                        fcn = replAgentStat.curctfunc & 0xff;
                    } else {
                        fcn = -replAgentStat.curctfunc + 0x100;
                    }
                    string fctName = "None";
                    if (fcn > 0)
                    {
                        try
                        {
                            fctName = myFunctions.Counters[fcn].Name;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            fctName = "Unknown";
                        }
                    }
                    row[7] = fctName;
                    int index = ReplGridState.Rows.Add(row);
                    ReplGridState.FirstDisplayedScrollingRowIndex = index;

                    row = new string[ReplGridStatistics.ColumnCount];
                    row[0] = replAgentStat.ntend.ToString();
                    row[1] = replAgentStat.nradd.ToString();
                    row[2] = replAgentStat.nrdel.ToString();
                    row[3] = replAgentStat.nrupd.ToString();
                    row[4] = replAgentStat.etend.ToString();
                    row[5] = replAgentStat.eradd.ToString();
                    row[6] = replAgentStat.erdel.ToString();
                    row[7] = replAgentStat.erupd.ToString();
                    index = ReplGridStatistics.Rows.Add(row);
                    ReplGridStatistics.FirstDisplayedScrollingRowIndex = index;

                }

                DateTime tme = DateTime.Now;
                timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();
                mCtree.SwitchCtree(CtId);
            } else {
                if (tabControl1.SelectedTab.Name == "tabRepl") {
                    readyToolStripStatusLabel.BackColor = Color.LightSalmon;
                    readyToolStripStatusLabel.Text = "Not connected";
                }
            }
        }

        private void SetPauseButton(bool wait)
        {
            if (wait) {
                agentPause.Text = "Waiting...";
                agentPause.Enabled = false;
            } else {
                if (replAgentPaused)
                    agentPause.Text = "Resume Agent";
                else
                    agentPause.Text = "Pause Agent";
                agentPause.Enabled = true;
            }
        }

        private void DisplayReplLog()
        {
            ReplGridLog.Rows.Clear();

            CtreeSession log_session = null;
            try {
                log_session = new CtreeSession("ReplLog", 100, 100, 64, 100, 0, r_userName, r_userPassword.ToString(), r_dbEngine, sslIsamMode, sslIsamCert);
                CtreeFile tmpFile = log_session.AllocateCtreeFile("REPLOGDT.FCS");
                int rc = tmpFile.OpenFileWithResource(FILE_MODE.SHARED);

                readyToolStripStatusLabel.BackColor = SystemColors.Control;

                if (rc != 0)
                {
                    readyToolStripStatusLabel.BackColor = Color.LightSalmon;
                    readyToolStripStatusLabel.Text = "Error :" + rc;
                }

                byte[] rPtr = new byte[8192];
                int rLen = 8192;
                int totalLen = rLen;
                rc = tmpFile.FirstVRecord(rPtr, ref rLen);
                if (rLen > totalLen)
                {
                    rPtr = new byte[rLen];
                    rc = tmpFile.ReReadVRecord(rPtr, rLen);
                }
                if (rc != 0 && tabControl1.SelectedTab == tabRepl)
                {
                    readyToolStripStatusLabel.BackColor = Color.LightSalmon;
                    readyToolStripStatusLabel.Text = "Error :" + rc;
                }
                else if (rc == 0)
                {
                    DisplayLogRecord(tmpFile, rPtr);
                }
                while (rc == 0)
                {
                    totalLen = rLen;
                    rc = tmpFile.NextVRecord(rPtr, ref rLen);
                    if (rLen > totalLen)
                    {
                        rPtr = new byte[rLen];
                        rc = tmpFile.ReReadVRecord(rPtr, rLen);
                    }
                    if (rc == 0)
                        DisplayLogRecord(tmpFile, rPtr);
                }
                tmpFile.CloseFileWithResource();
                log_session.Close();
            }
            catch (CtreeException ce)
            {
                if (log_session != null)
                    log_session.Close();
                DisplayError("Connection Failed\n\nError : " + ce.Error);
            }
            if (tabControl1.SelectedTab == tabRepl)
            {
                DateTime tme = DateTime.Now;
                timeToolStripStatusLabel.Text = $"Last Update Time : {tme}";
            }
        }

        private void DisplayLogRecord(CtreeFile log, byte[] buffer)
        {
            string[] row = new string[ReplGridLog.ColumnCount];
            List<DATOBJ_STRUCT> doda = log.GetDodaArray();
            log.FillDodaFormatted(doda, buffer);
            DATOBJ_STRUCT tmp = log.GetDoda(doda, "seqnum");
            row[0] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "exctim");
            row[1] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "tranno");
            row[2] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "tstamp");
            row[3] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "logser");
            row[4] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "logpos");
            row[5] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "fileid");
            row[6] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "opcode");
            row[7] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "errcod");
            row[8] = tmp.formattedValue;
            tmp = log.GetDoda(doda, "filnam");
            row[9] = tmp.formattedValue;

            ReplGridLog.Rows.Add(row);
        }
        #endregion

        #region Server Meters
        private void DisplayMeters()
        {
            try
            {
                myCounters.Update();
            }
            catch (CtreeException cex)
            {
                DoException(cex);
            }
            activePane = METERS;
        }
        #endregion

        #region Memory Usage
        private void DisplayMemoryUsage()
        {
            long totalAlloc = 0;
            long totalUse = 0;
            Color alloccolor = Color.White;
            Color usecolor = Color.White;

            try
            {
                MemUseGrid.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                MemUseGrid.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                GMMS gmms = new GMMS(1);
                ctmon.GetMemoryUsage(gmms);
                int numrows = gmms.memalc.Length;
                if (MemUseGrid.Rows.Count == 0)
                {
                    oldSt = gmms;
                    for (int i = 0; i < numrows; i++)
                    {
                        string[] row;
                        row = new string[MemUseGrid.ColumnCount];
                        row[1] = gmms.memdsc[i];
                        MemUseGrid.Rows.Add(row);
                    }
                    string[] row2 = new string[MemUseGrid.ColumnCount];
                    row2[1] = "TOTAL";
                    MemUseGrid.Rows.Add(row2);
                }
                for (int i = 0; i < numrows; i++)
                {
                    totalAlloc += gmms.memalc[i];
                    totalUse += gmms.memuse[i];
                }
                for (int i = 0; i < numrows; i++)
                {
                    if (gmms.memalc[i] > oldSt.memalc[i])
                        alloccolor = Color.Coral;
                    else if (gmms.memalc[i] < oldSt.memalc[i])
                        alloccolor = Color.LightGreen;
                    else
                        alloccolor = Color.White;

                    if (gmms.memuse[i] > oldSt.memuse[i])
                        usecolor = Color.Coral;
                    else if (gmms.memuse[i] < oldSt.memuse[i])
                        usecolor = Color.LightGreen;
                    else
                        usecolor = Color.White;

                    double percent;
                    if (totalAlloc > 0.0)
                    {
                        long t1 = gmms.memalc[i] / totalAlloc;
                        long t2 = gmms.memalc[i] % totalAlloc;
                        percent = t1 * 100 + (t2 * 100.00 / totalAlloc);
                    }
                    else
                    {
                        percent = 0.00;
                    }

                    DataGridViewRow roww = MemUseGrid.Rows[i];
                    roww.Cells[0].ToolTipText = "Select to add to the Collection";
                    roww.Cells[1].Value = gmms.memdsc[i];
                    roww.Cells[2].Value = gmms.memalc[i].ToString("N0");
                    roww.Cells[2].ToolTipText = "Red background = Memory Increasing\nGreen background = Memory Decreasing";
                    roww.Cells[2].Style.BackColor = alloccolor;
                    roww.Cells[3].Value = gmms.memuse[i].ToString("N0");
                    roww.Cells[3].ToolTipText = "Red background = Memory Increasing\nGreen background = Memory Decreasing";
                    roww.Cells[3].Style.BackColor = usecolor;
                    roww.Cells[4].Value = String.Format("{0:####0.00}%", percent);

                }
                DataGridViewRow rowf = MemUseGrid.Rows[numrows];
                rowf.Cells[0].ReadOnly = true;
                rowf.Cells[2].Value = totalAlloc.ToString("N0");
                rowf.Cells[3].Value = totalUse.ToString("N0");
                oldSt = gmms;
            }
            catch (CtreeException cex)
            {
                DoException(cex);
            }
            DateTime tme = DateTime.Now;
            timeToolStripStatusLabel.Text = "Last Update Time : " + tme.ToString();

            activePane = MEMUSAGE;
        }
        #endregion

        private void tabControl1_SelectedIndexChanged(Object sender, EventArgs e)
        {
            miscToolStripStatusLabel.Text = "";
            readyToolStripStatusLabel.Text = "Ready  ";
            readyToolStripStatusLabel.BackColor = SystemColors.Control;
            helpProvider.SetHelpNavigator(tabControl1, HelpNavigator.KeywordIndex);
            helpProvider.SetHelpKeyword(tabControl1, helpProvider.GetHelpKeyword(tabControl1.TabPages[tabControl1.SelectedIndex]));
            if (!logged)
            {
                LoginMessage();
            }
            else
            {
                switch (((TabControl)sender).SelectedTab.Name)
                {
                    case "tabSysCfg":
                        RefreshSystemConfig();
                        activePane = SYSCFG;
                        break;
                    case "tabSysMon":
                        if (multithreadLib) {
                            RefreshSystemMonitor();
                            activePane = SYSMON;
                        } else { 
                            stopMainMonitorButton.Enabled = false;
                            startMainMonitorButton.Enabled = false;
                            forcedStartMainMonitorButton.Enabled = false;
                            stopPerfMonitorButton.Enabled = false;
                            startPerfMonitorButton.Enabled = false;
                            forcedStartPerfMonitorButton.Enabled = false;
                            MessageBox.Show("Disabled Functionality","Warning");
                        }
                        break;
                    case "tabSysSnp":
                        readyToolStripStatusLabel.Text = "Right click to Add to Favorites  ";
                        RefreshSystemSnapShot();
                        activePane = SYSSNAP;
                        break;
                    case "tabUsrSnp":
                        readyToolStripStatusLabel.Text = "Right click to Add to Favorites  ";
                        RefreshUserSnapShot(false);
						activePane = USRSNAP;
                        break;
                    case "tabFavSnp":
                        readyToolStripStatusLabel.Text = "Right click for Options  ";
                        RefreshFavorites(FAVORITES_UPDATE_MODE.BOTH);
                        activePane = FAVSNAP;
                        break;		
                    case "tabSqlSnp":
                        activePane = SQLSNAP;
                        RefreshSqlSnapShot();
                        break;
                    case "tabFunctions":
                        RefreshFunctions(false);
                        activePane = FUNCTIM;
                        break;
                    case "tabConnUser":
                        RefreshConnUsrs(false);
                        activePane = CONUSRS;
                        break;
                    case "tabIOPerf":
                        RefreshIOPerformances();
                        activePane = IOPERF;
                        break;
                    case "tabFileLocks":
                        RefreshOpenFiles(currentOpenFileTaskID);
                        activePane = OPENFILES;
                        break;
                    case "tabFilesStats":
                        readyToolStripStatusLabel.Text = "Right click for Options  ";
                        statDialogShown = false;
                        RefreshFilesStats(currentFilesStatsTaskID);
                        activePane = FILESTATS;
                        break;
                    case "Meters":
                        timer1.Enabled = true;
                        myCounters.Clear();
                        DisplayMeters();
                        activePane = METERS;
                        break;
                    case "tabFilesHist":
                        SetupHistoryGrid();
                        activePane = FILESHIST;
                        break;
					case "tabRepl":
						activePane = REPLICATION;
                        break;
                    case "tabMemUsage":
                        DisplayMemoryUsage();
                        activePane = MEMUSAGE;
						break;
                    default:
                        MessageBox.Show("Invalid TabPage", "Error");
                        break;
                }
            }
        }

        private void connectToolStripButton_Click(object sender, EventArgs e)
        {
            Login(true);
            SetupGrids();
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Login(true);
            SetupGrids();
        }

        private void disconnectToolStripButton_Click(object sender, EventArgs e)
        {
            Logoff();
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Logoff();
        }

        private void refreshToolStripButton_Click(object sender, EventArgs e)
        {
            if (!logged)
            {
                LoginMessage();
            }
            else
            {
                RefreshPage();
            }
        }

        private void autoRefreshToolStripButton_Click(object sender, EventArgs e)
        {
            if (autoRefreshToolStripButton.Checked)
            {
                if (RefreshRate > 0)
                {
                    timer1.Enabled = true;
                    if (logged)
                        RefreshPage();
                }
            }
            else
            {
                timer1.Enabled = false;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (logged)
            {
                RefreshPage();
            }
        }
        
        private void RefreshPage()
        {
            try
            {
                FAVORITES_UPDATE_MODE favoriteUpdMode = FAVORITES_UPDATE_MODE.BOTH;
                if (activePane == SYSCFG)
                {
                    RefreshSystemConfig();
                }
                else if (activePane == OPENFILES)
                {
                    RefreshOpenFiles(currentOpenFileTaskID);
                }
                else if (activePane == SYSMON)
                {
                    RefreshSystemMonitor();
                }
                else if (activePane == SYSSNAP)
                {
                    RefreshSystemSnapShot();
                    favoriteUpdMode = FAVORITES_UPDATE_MODE.USER;
                }
                else if (activePane == USRSNAP)
                {
                    RefreshUserSnapShot(false);
                    favoriteUpdMode = FAVORITES_UPDATE_MODE.SYSTEM;
                }
                else if (activePane == FAVSNAP && !recordFavorites)
                {
                    RefreshFavorites(FAVORITES_UPDATE_MODE.BOTH);
                }
                else if (activePane == SQLSNAP)
                {
                    RefreshSqlSnapShot();
                }
                else if (activePane == FUNCTIM)
                {
                    RefreshFunctions(false);
                }
                else if (activePane == CONUSRS)
                {
                    RefreshConnUsrs(false);
                }
                else if (activePane == IOPERF)
                {
                    RefreshIOPerformances();
                }
                else if (activePane == FILESTATS)
                {
                    RefreshFilesStats(currentFilesStatsTaskID);
                }
                else if (activePane == METERS)
                {
                    DisplayMeters();
                }
                else if (activePane == MEMUSAGE)
                {
                    DisplayMemoryUsage();
                }
                if (recordFavorites)
                {
                    RefreshFavorites(favoriteUpdMode);
                }
            }
            catch (CtreeException ce)
            {
                DisplayError("Connection Failed\n\nError : " + ce.Error);
            }
        }

        #region Functions grid
        private void startCollFunctions_Click(object sender, EventArgs e)
        {
            if (!myFunctions.IsFunctionTimingActive)
            {
                myFunctions.StartFunctionTiming();
            }
            RefreshFunctions(false);
        }

        private void stopCollFunctions_Click(object sender, EventArgs e)
        {
            if (myFunctions.IsFunctionTimingActive)
            {
                myFunctions.StopFunctionTiming();
            }
            RefreshFunctions(false);
        }

        private void clearFunctions_Click(object sender, EventArgs e)
        {
            myFunctions.ClearFunctionTiming();
            myFunctions.Clear();
            RefreshFunctions(true);
        }
        #endregion

        #region System Configuration
        private void SysCfgGrid_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo hit = SysCfgGrid.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.Cell && hit.RowIndex >= 0 && (string)SysCfgGrid.Rows[hit.RowIndex].Cells[1].Value == "FEACHK")
            {
                string hexValue = SysCfgGrid.Rows[hit.RowIndex].Cells[4].Value.ToString();
                try
                {
                    int val = Convert.ToInt32(hexValue, 16);
                    string tt = DecodeFeaChk(val);
                    SysCfgGrid.Rows[hit.RowIndex].Cells[4].ToolTipText = tt;
                }
                catch
                {
                }
            }
        }

        private string DecodeFeaChk(int val)
        {
            string tt = "Active Flags : \n\n";
            if ((val & 0x00000001) != 0)
                tt += "plusName ( +name in PRM/TMPIIDXX )\n";
            if ((val & 0x00000002) != 0)
                tt += "hugeFile ( huge file support )\n";
            if ((val & 0x00000004) != 0)
                tt += "closeInTran ( close file in tran support )\n";
            if ((val & 0x00000008) != 0)
                tt += "encryption ( encryption support )\n";
            if ((val & 0x00000010) != 0)
                tt += "flexFile ( flex file limit support )\n";
            if ((val & 0x00000020) != 0)
                tt += "uniqFile ( unique file system support )\n";
            if ((val & 0x00000040) != 0)
                tt += "diskFull ( disk full system support )\n";
            if ((val & 0x00000080) != 0)
                tt += "xtdCmp ( extended key compression )\n";
            if ((val & 0x00000100) != 0)
                tt += "6BT ( extended 6-byte tran# )\n";
            if ((val & 0x00000200) != 0)
                tt += "oldBCD ( old BCD compatibility )\n";
            if ((val & 0x00000400) != 0)
                tt += "eventLogVer2 ( adv event log )\n";
            if ((val & 0x00000800) != 0)
                tt += "chkPntLst ( adj chkpnt list counters )\n";
            if ((val & 0x00001000) != 0)
                tt += "noFlushDel ( suppress flush on delete )\n";
            if ((val & 0x00002000) != 0)
                tt += "zeroRecbyt ( zero RECBYT support )\n";
            if ((val & 0x00004000) != 0)
                tt += "sysView ( system view log )\n";
            if ((val & 0x00008000) != 0)
                tt += "encrypTCPIP ( encrypt TCPIP )\n";
            if ((val & 0x00010000) != 0)
                tt += "lowlCRC ( comm low level CRC )\n";
            if ((val & 0x00020000) != 0)
                tt += "commSUMCHK ( comm sum check )\n";
            if ((val & 0x00040000) != 0)
                tt += "pag64K ( 64K page size supported )\n";
            if ((val & 0x00080000) != 0)
                tt += "readShare ( read-only for shared file )\n";
            if ((val & 0x00100000) != 0)
                tt += "splCache ( dedicated cache support )\n";
            if ((val & 0x00200000) != 0)
                tt += "priCache ( cache priming support )\n";
            if ((val & 0x00400000) != 0)
                tt += "noCache ( no cache data file list )\n";
            if ((val & 0x00800000) != 0)
                tt += "noFlush ( skip flush on close )\n";
            if ((val & 0x01000000) != 0)
                tt += "fpgCache ( data cache FPUTFGET )\n";
            if ((val & 0x02000000) != 0)
                tt += "dataFilter ( data filters )\n";
            if ((val & 0x04000000) != 0)
                tt += "depRename ( TRANDEP rename support )\n";
            if ((val & 0x08000000) != 0)
                tt += "channels ( flexible I/O channels )\n";
            if ((val & 0x10000000) != 0)
                tt += "algnchnl ( aligned IO channels )\n";
            return tt;
        }
        #endregion

        #region Add to favorites
        private void addToFavoritesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabSysSnp)
            {
                foreach (DataGridViewRow roww in SysSnapGrid.SelectedRows)
                {
                    string cntname = roww.Cells[1].Value.ToString();
                    Counter Cnt = myCounters.Counters[cntname];
                    if (!FavoriteCounters.Contains(Cnt))
                        FavoriteCounters.Add(Cnt);
                }
            }
            else if (tabControl1.SelectedTab == tabUsrSnp)
            {
                foreach (DataGridViewRow roww in UserSnapGrid.SelectedRows)
                {
                    string cntname = roww.Cells[1].Value.ToString();
                    Counter Cnt = myUserCounters.Counters[cntname];
                    if (!FavoriteCounters.Contains(Cnt))
                        FavoriteCounters.Add(Cnt);
                }
            }
            else if (tabControl1.SelectedTab == tabSqlSnp)
            {
                foreach (DataGridViewRow roww in SqlSnapGrid.SelectedRows)
                {
                    string cntname = roww.Cells[1].Value.ToString();
                    Counter Cnt = mySqlCounters.Counters[cntname];
                    if (!FavoriteCounters.Contains(Cnt))
                        FavoriteCounters.Add(Cnt);
                }
            }
            SetupFavorites();
       }

        private void addSelectedCategoriesToFavoritesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabSysSnp)
            {
                foreach (DataGridViewRow roww in SysSnapGrid.SelectedRows)
                {
                    string cntCat = roww.Cells[2].Value.ToString();
                    foreach (Counter Cnt in myCounters.Counters)
                    {
                        if (Categories[Cnt.Category] == cntCat)
                        {
                            if (!FavoriteCounters.Contains(Cnt))
                                FavoriteCounters.Add(Cnt);
                        }
                    }
                }
            }
            else if (tabControl1.SelectedTab == tabUsrSnp)
            {
                foreach (DataGridViewRow roww in UserSnapGrid.SelectedRows)
                {
                    string cntCat = roww.Cells[2].Value.ToString();
                    foreach (Counter Cnt in myUserCounters.Counters)
                    {
                        if (Categories[Cnt.Category] == cntCat)
                        {
                            if (!FavoriteCounters.Contains(Cnt))
                                FavoriteCounters.Add(Cnt);
                        }
                    }
                }
            }
            else if (tabControl1.SelectedTab == tabSqlSnp)
            {
                foreach (DataGridViewRow roww in SqlSnapGrid.SelectedRows)
                {
                    string cntCat = roww.Cells[2].Value.ToString();
                    foreach (Counter Cnt in mySqlCounters.Counters)
                    {
                        if (Categories[Cnt.Category] == cntCat)
                        {
                            if (!FavoriteCounters.Contains(Cnt))
                                FavoriteCounters.Add(Cnt);
                        }
                    }
                }
            }
            SetupFavorites();
        }
        #endregion
    }
}
