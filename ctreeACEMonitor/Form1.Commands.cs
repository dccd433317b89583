using System;
using System.Windows.Forms;
using TorraTra.CtreeDb;
using TorraTra.Helper;
using TorraTra.Isam;
using TorraTra.ServerMonitor;
using System.Drawing;
using ServerCounters = TorraTra.ServerCounters;

namespace ctreeACEMonitor
{
    public partial class Form1 : System.Windows.Forms.Form, IPlugin
    {
        private void removeFromFavoriteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Retrieve the current row
            DataGridViewRow cRow = this.FavSnapGrid.CurrentRow;

            if (cRow != null)
            {
                if (cRow.Cells[3].Value.ToString() == "UDF" ||
                    cRow.Cells[3].Value.ToString() == "RESETTABLE")
                {
                    // Retrieve the function name 
                    string funcName = cRow.Cells[2].Value.ToString();
                    foreach (string func in FavoriteFunctions)
                    {
                        if (func.StartsWith(cRow.Cells[3].Value + "|") && func.Split('|')[2] == funcName)
                        {
                            FavoriteFunctions.Remove(func);
                            break;
                        }
                    }
                }
                else
                {
                    // Retrieve the counter name and type
                    string counterName = cRow.Cells[2].Value.ToString();
                    string counterType = cRow.Cells[1].Value.ToString();

                    // Retrieve the Counter from FavoriteCounters
                    foreach (ServerCounters.Counter c in FavoriteCounters)
                    {
                        if (c.Name == counterName)
                        {
                            if (counterType == "System" && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSystemSnap)
                            {
                                FavoriteCounters.Remove(c);
                                break;
                            }
                            else if (counterType.StartsWith("User") && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InUserSnap)
                            {
                                FavoriteCounters.Remove(c);
                                break;
                            }
                            else if (counterType == "Sql" && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSqlSnap)
                            {
                                FavoriteCounters.Remove(c);
                                break;
                            }
                        }
                    }
                }

                // Re-initialize the FavoriteCounter grid
                this.SetupFavorites();
            }
        }

        private void removeCategoryFromFavoritesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Retrieve the current row
            DataGridViewRow cRow = this.FavSnapGrid.CurrentRow;

            if (cRow != null)
            {
                // Retrieve the counter name and type
                string category = cRow.Cells[3].Value.ToString();
                string counterType = cRow.Cells[1].Value.ToString();

                if (category == "UDF" || category == "RESETTABLE")
                {
                    // Scan FavoriteFunctions list backward
                    for (int i = FavoriteFunctions.Count - 1; i >= 0; i--)
                    {
                        string func = FavoriteFunctions[i];
                        string[] buffs = func.Split('|');

                        if (counterType.StartsWith(buffs[1]))
                        {
                            FavoriteFunctions.Remove(func);
                        }
                    }
                }
                else
                {
                    // Scan FavoriteCounters Counter list backward
                    for (int i = FavoriteCounters.Count - 1; i >= 0; i--)
                    {
                        ServerCounters.Counter c = FavoriteCounters[i];
                        // If Category match
                        if (Categories[c.Category] == category)
                        {
                            //  and If it is the same families
                            if (counterType == "System" && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSystemSnap)
                            {
                                FavoriteCounters.Remove(c);
                            }
                            else if (counterType.StartsWith("User") && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InUserSnap)
                            {
                                FavoriteCounters.Remove(c);
                            }
                            else if (counterType == "Sql" && c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSqlSnap)
                            {
                                FavoriteCounters.Remove(c);
                            }
                        }
                    }
                }

                // Re-initialize the FavoriteCounter grid
                this.SetupFavorites();
            }
        }

        private void removeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clear Favorite List
            FavoriteCounters.Clear();
            FavoriteFunctions.Clear();
            // Re-initialize the FavoriteCounter grid
            this.SetupFavorites();
        }

        /////////////////////////////////
        //
        // Mouse Grid Handler
        // 
        // These handlers are needed to assure that under mouse right-click 
        // the row is selected 
        //
        //////////////////////////////////

        private void FavSnapGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // Find the item or row under the current mouse cursor location.
            DataGridView.HitTestInfo hti = FavSnapGrid.HitTest(e.X, e.Y);

            // If Control Key or more than 1 row are not selected
            if (ModifierKeys != Keys.Control && FavSnapGrid.SelectedRows.Count < 2)
            {
                // If the user clicked in the Cell region
                if (hti.Type == DataGridViewHitTestType.Cell)
                {
                    // Set the current cell to the clicked cell.
                    FavSnapGrid.CurrentCell = FavSnapGrid.Rows[hti.RowIndex].Cells[1];
                }
            }
        }

        private void UserSnapGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // If Right-Click
            if (e.Button == MouseButtons.Right)
            {
                // Find the item or row under the current mouse cursor location.
                DataGridView.HitTestInfo hti = UserSnapGrid.HitTest(e.X, e.Y);

                // If the user right clicked in the Cell region
                // and the right clicked row is not selected
                if (hti.Type == DataGridViewHitTestType.Cell && !UserSnapGrid.Rows[hti.RowIndex].Selected)
                {
                    // Set the current cell to the clicked cell.
                    UserSnapGrid.CurrentCell = UserSnapGrid.Rows[hti.RowIndex].Cells[1];
                }
            }
        }

        private void SysSnapGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // If Right-Click
            if (e.Button == MouseButtons.Right)
            {
                // Find the item or row under the current mouse cursor location.
                DataGridView.HitTestInfo hti = SysSnapGrid.HitTest(e.X, e.Y);

                // If the user right clicked in the Cell region
                // and the right clicked row is not selected
                if (hti.Type == DataGridViewHitTestType.Cell && !SysSnapGrid.Rows[hti.RowIndex].Selected)
                {
                    // Set the current cell to the clicked cell.
                    SysSnapGrid.CurrentCell = SysSnapGrid.Rows[hti.RowIndex].Cells[1];
                }
            }
        }

        private void SqlSnapGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // If Right-Click
            if (e.Button == MouseButtons.Right)
            {
                // Find the item or row under the current mouse cursor location.
                DataGridView.HitTestInfo hti = SqlSnapGrid.HitTest(e.X, e.Y);

                // If the user right clicked in the Cell region
                // and the right clicked row is not selected
                if (hti.Type == DataGridViewHitTestType.Cell && !SqlSnapGrid.Rows[hti.RowIndex].Selected)
                {
                    // Set the current cell to the clicked cell.
                    SqlSnapGrid.CurrentCell = SqlSnapGrid.Rows[hti.RowIndex].Cells[1];
                }
            }
        }

        private void ConnUsrsGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // Find the item or row under the current mouse cursor location.
            DataGridView.HitTestInfo hti = ConnUsrsGrid.HitTest(e.X, e.Y);

            // If the user clicked in the Cell region
            if (hti.Type == DataGridViewHitTestType.Cell)
            {
                // Set the current cell to the clicked cell.
                ConnUsrsGrid.CurrentCell = ConnUsrsGrid.Rows[hti.RowIndex].Cells[1];
            }
        }
        /////////////////////////////////
        //
        // Favorite file commands
        // 
        //////////////////////////////////

        private void loadFavButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog LoadFav = new OpenFileDialog();

            LoadFav.InitialDirectory = Environment.CurrentDirectory;
            LoadFav.Filter = "Favorites Files (*.dat)|*.dat|All files (*.*)|*.*";
            LoadFav.FilterIndex = 1;
            LoadFav.RestoreDirectory = true;
            if (LoadFav.ShowDialog() == DialogResult.OK)
            {
                // Empty FavoriteCounters list
                FavoriteCounters.Clear();
                FavoriteFunctions.Clear();

                string buff;

                // Open the Favorites Snap File
                System.IO.StreamReader file = new System.IO.StreamReader(LoadFav.FileName);
                // Read the first line
                while ((buff = file.ReadLine()) != null)
                {
                    // Retrieve Field
                    string[] item = buff.Split('|');
                    if (item.Length > 1)
                    {
                        ServerCounters.Counter c = null;

                        // check if user or system
                        if (item[0] == "System")
                        {
                            //System counter : Lookup for the counter in the masterlist
                            c = myCounters.Counters[item[1]];
                        }
                        else if (item[0] == "User")
                        {
                            //User counter : Lookup for the counter in the masterlist
                            c = myUserCounters.Counters[item[1]];
                        }
                        else if (item[0] == "Sql")
                        {
                            //Sql counter : Lookup for the counter in the masterlist
                            c = mySqlCounters.Counters[item[1]];
                        }
                        else if (item[0] == "UDF")
                        {
                            // Add the function signature to the favorite functions
                            FavoriteFunctions.Add(buff);
                        }
                        else if (item[0] == "RESETTABLE")
                        {
                            // Add the function signature to the favorite functions
                            FavoriteFunctions.Add(buff);
                        }

                        // If a counter has been found and is not already in use
                        if (c != null && !FavoriteCounters.Contains(c))
                        {
                            // Append this Counter to the FavoriteCounters list
                            FavoriteCounters.Add(c);
                        }
                    }
                }
                file.Close();

                // Re-initialize the FavoriteCounter grid
                this.SetupFavorites();

                // Reset the current values and by second values
                resetFavButton_Click(sender, e);
            }
        }

        private void saveFavButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog SaveFav = new SaveFileDialog();

            SaveFav.InitialDirectory = Environment.CurrentDirectory;
            SaveFav.Filter = "Favorites Files (*.dat)|*.dat|All files (*.*)|*.*";
            SaveFav.FilterIndex = 1;
            SaveFav.RestoreDirectory = true;

            if (SaveFav.ShowDialog() == DialogResult.OK)
            {
                System.IO.StreamWriter file = new System.IO.StreamWriter(SaveFav.FileName, false);

                // Loop in the FavoriteCounters list
                foreach (ServerCounters.Counter c in FavoriteCounters)
                {
                    if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSystemSnap)
                    {
                        // If it is a system counter, save it
                        file.Write("System|");
                    }
                    else if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InUserSnap)
                    {
                        // If it is a user counter, save it
                        file.Write("User|");
                    }
                    else if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSqlSnap)
                    {
                        // If it is a sql counter, save it
                        file.Write("Sql|");
                    }

                    file.Write(c.Name);
                    file.WriteLine();

                }

                //Write UDFs
                foreach (string func in FavoriteFunctions)
                {
                    file.WriteLine(func);
                }

                file.Close();
            }
        }
        /////////////////////////////////
        //
        // Favorite record log commands
        // 
        //////////////////////////////////

        private void startRecButton_Click(object sender, EventArgs e)
        {
            // If recording is OFF
            if (!recordFavorites && !pauseFavorites)
            {
                SaveFileDialog SaveFav = new SaveFileDialog();

                SaveFav.InitialDirectory = Environment.CurrentDirectory;
                SaveFav.Filter = "Favorites Record Files (*.csv)|*.csv|All files (*.*)|*.*";
                SaveFav.FilterIndex = 1;
                SaveFav.RestoreDirectory = true;

                // Open Save File Dialog
                if (SaveFav.ShowDialog() == DialogResult.OK)
                {
                    // Open file for writing
                    try
                    {
                        favWriter = new System.IO.StreamWriter(SaveFav.FileName);

                        // Dump Banner information
                        favWriter.WriteLine("TorraTra ctreeACEMonitor Favorites Dump");
                        favWriter.WriteLine("Start Time = " + System.DateTime.Now);

                        // Dump the Counter names of the favorites
                        favWriter.WriteLine("Counters Names");

                        bool first = true;
                        foreach (ServerCounters.Counter c in FavoriteCounters)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                favWriter.Write(";");
                            }

                            if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSystemSnap)
                            {
                                // If it is a system counter, save it
                                favWriter.Write("System|");
                            }
                            else if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InUserSnap)
                            {
                                // If it is a user counter, save it
                                favWriter.Write("User|");
                            }
                            else if (c.Family == ServerCounters.ServerCounters.COUNTERS_TYPE.InSqlSnap)
                            {
                                // If it is a sql counter, save it
                                favWriter.Write("Sql|");
                            }
                            favWriter.Write(c.Name);

                            if (favSavexSec && favSaveCurrent)
                            {
                                favWriter.Write(";");
                            }
                        }
                        favWriter.WriteLine();

                        // Dump the Counter description and type of the favorites
                        // Value or Value/sec
                        favWriter.WriteLine("Counters Descriptions");
                        first = true;
                        string line2 = "";
                        foreach (ServerCounters.Counter c in FavoriteCounters)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                favWriter.Write(";");
                                line2 += ";";
                            }

                            favWriter.Write(c.LongDesc);
                            if (favSavexSec && favSaveCurrent)
                            {
                                favWriter.Write(";");
                            }

                            if (favSaveCurrent)
                            {
                                line2 += "Current Value";
                            }
                            
                            if (favSavexSec && favSaveCurrent)
                            {
                                line2 += ";";
                            }
                            
                            if (favSavexSec)
                            {
                                line2 += "Value / Sec.";
                            }
                        }
                        favWriter.WriteLine();
                        favWriter.WriteLine(line2);
                        favWriter.WriteLine();
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message, "Error");
                        return;
                    }
                }
                else
                    // User Cancelled
                    return;

                // Recording is ON
                // 
                // Disable all related controls
                recordFavorites = true;
                startRecButton.Text = "Sto&p";
                startRecButton.BackColor = Color.Tomato;
                pauseRecButton.Enabled = true;
                valuexSecCB.Enabled = asNumbersCB.Enabled = currentValueCB.Enabled = false;
            }
            else
            {
                // Close file
                favWriter.WriteLine("End Time = " + System.DateTime.Now);
                favWriter.Close();

                // Recording is OFF
                // 
                // Enable all related controls
                recordFavorites = false;
                startRecButton.Text = "S&tart";
                startRecButton.BackColor = SystemColors.Control;
                pauseFavorites = false;
                pauseRecButton.Enabled = false;
                pauseRecButton.Text = "P&ause";
                pauseRecButton.BackColor = SystemColors.Control;
                valuexSecCB.Enabled = asNumbersCB.Enabled = currentValueCB.Enabled = true;
            }
        }

        private void pauseRecButton_Click(object sender, EventArgs e)
        {

            // Pause Off if on
            if (!pauseFavorites)
            {
                pauseFavorites = true;
                recordFavorites = false;
                pauseRecButton.Text = "&Resume";
                pauseRecButton.BackColor = Color.Gold;
            }
            else
            {
                pauseFavorites = false;
                recordFavorites = true;
                pauseRecButton.Text = "P&ause";
                pauseRecButton.BackColor = SystemColors.Control;
            }
        }

        private void currentValueCB_CheckedChanged(object sender, EventArgs e)
        {
            favSaveCurrent = currentValueCB.Checked;

            if (!favSavexSec && !favSaveCurrent)
            {
                startRecButton.Enabled = false;
            }
            else
            {
                startRecButton.Enabled = true;
            }
        }

        private void valuexSecCB_CheckedChanged(object sender, EventArgs e)
        {
            favSavexSec = valuexSecCB.Checked;
            
            if (!favSavexSec && !favSaveCurrent)
            {
                startRecButton.Enabled = false;
            }
            else
            {
                startRecButton.Enabled = true;
            }
        }

        private void stopToolStripButton_Click(object sender, EventArgs e)
        {
            Stop();
        }

        private void stopPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Stop();
        }

        // Shutdown the Database Server
        private void Stop()
        {
            int retValue;

            // Check we are logged in
            if (logged == false)
            {
                LoginMessage();
                return;
            }

            bool timerWasEnabled = timer1.Enabled;
            timer1.Enabled = false;

            // Construct Form to get shutdown time
            StopForm stopForm = new StopForm();
            DialogResult doShutdown = stopForm.ShowDialog();

            // If user clicked shutdown, shutdown the database server
            if (doShutdown == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;
                // Switch to the Control Thread Context
                mCtree.SwitchCtree(CtId);
                // Close the current user
                ctmon.StopUser();
                
                // Shut down the server
                short delay = (short)stopForm.Delay.Value;
                retValue = ctmon.StopServer(userName, userPassword.ToString(), dbEngine, delay);
                this.Cursor = Cursors.Default;

                if (retValue != 0)
                {
                    DisplayError(retValue);
                    // User has been killed
                    mCtree.UnRegisterCtree(CtId);
                    logged = false;
                    Login(false);
                    SetupGrids();
                }
                else
                {
                    mCtree.UnRegisterCtree(CtId);

                    // Clear counters
                    ClearCounters();

                    // Deactivate disconnect button
                    disconnectToolStripButton.Enabled = false;
                    connectToolStripButton.Enabled = true;
                    disconnectToolStripMenuItem.Enabled = false;
                    connectToolStripMenuItem.Enabled = true;

                    timer1.Enabled = false;
                    this.Text = "Server Monitor";
                    connToolStripStatusLabel.Text = connToolStripStatusLabel.ToolTipText = "Disconnected";
                    connToolStripStatusLabel.Image = null;
                    logged = false;
                }
            }
            timer1.Enabled = timerWasEnabled && logged;
        }

        private void autoConnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            autoConnectToolStripMenuItem.Checked = !autoConnectToolStripMenuItem.Checked;

            // Update the parameter
            autoConnect = autoConnectToolStripMenuItem.Checked;
            //Update registry

            Microsoft.Win32.RegistryKey keyBase = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey keyCurr = keyBase.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor", true);

            if (keyCurr == null)
            {
                keyCurr = keyBase.CreateSubKey(@"Software\TorraTra\ctreeACEMonitor");
            }

            // Write registry
            if (autoConnect)
            {
                // Connect only if needed
                if (logged)
                {
                    SaveAutoLogin();
                }
            }
            else
            {
                keyCurr.SetValue("AutoConnect", 0);
                keyCurr.SetValue("RememberPassword", 0);
                keyCurr.SetValue("UserPassword", "");

                keyCurr = keyBase.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor\ReplAgent", true);
                if (keyCurr != null)
                {
                    keyCurr.SetValue("UserPassword", "");
                }
            }
        }

        private void remPwdToolStripMenuItem_Click(object sender, EventArgs e)
        {
            remPwdToolStripMenuItem.Checked = !remPwdToolStripMenuItem.Checked;

            // Update the parameter
            rememberPassword = remPwdToolStripMenuItem.Checked;
            //Update registry
            Microsoft.Win32.RegistryKey keyBase = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey keyCurr = keyBase.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor", true);

            if (keyCurr != null)
            {
                // Write or delete registry

                if (rememberPassword)
                {
                    // Encrypted password
                    byte[] buffer = new byte[userPassword.Length];

                    // Write registry
                    keyCurr.SetValue("RememberPassword", 1);
                    for (int i = 0; i < userPassword.Length; i++)
                    {
                        buffer[i] = (byte)(userPassword[i] ^ 0x66);
                    }
                    keyCurr.SetValue("UserPassword", buffer);
                }
                else
                {
                    // Write registry
                    keyCurr.SetValue("RememberPassword", 0);
                    keyCurr.SetValue("UserPassword", "");
                    keyCurr = keyBase.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor\ReplAgent", true);
                    if (keyCurr != null)
                        keyCurr.SetValue("UserPassword", "");

                }
            }
        }

        private void autoRefreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Construct Form for collecting items
            Options refreshFrm = new Options();

            //Set default value 
            refreshFrm.RefreshRate.Value = RefreshRate;

            DialogResult dr = refreshFrm.ShowDialog();

            // If we clicked OK, update the parameter
            if (dr == DialogResult.OK)
            {

                // Re-initialize the timer with new values
                if (refreshFrm.RefreshRate.Value == 0)
                {
                    // Disable the timer
                    timer1.Enabled = false;
                    autoRefreshToolStripButton.Enabled = false;
                }
                else
                {
                    timer1.Interval = (int)(refreshFrm.RefreshRate.Value) * 1000;
                    if (logged)
                    {
                        // Enabled the timer
                        timer1.Enabled = true;
                        autoRefreshToolStripButton.Enabled = true;
                    }
                }

                RefreshRate = (int)refreshFrm.RefreshRate.Value;

                //Update registry
                Microsoft.Win32.RegistryKey keyBase = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey keyCurr = keyBase.OpenSubKey(@"Software\TorraTra\ctreeACEMonitor", true);

                if (keyCurr == null)
                {
                    keyCurr = keyBase.CreateSubKey(@"Software\TorraTra\ctreeACEMonitor");
                }

                keyCurr.SetValue("AutoRefresh", (int)refreshFrm.RefreshRate.Value);
            }
        }


        /////////////////////////////////
        //
        // About Command
        // 
        //////////////////////////////////

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Created the About form
            About aboutFrm = new About();

            Icon ico = GetImages();
            if (ico != null)
            {
                Bitmap icoAtBitmap = ico.ToBitmap();
                aboutFrm.Bmp = icoAtBitmap;
            }

            aboutFrm.Product = "c-treeACE Monitor";

            // Show it 
            aboutFrm.ShowDialog();
        }

        /////////////////////////////////
        //
        // Keep Alive
        // 
        //////////////////////////////////

        private void KeepAlive_Tick(object sender, EventArgs e)
        {
            if (logged)
            {
                // Send keepAlive
                ctmon.KeepAlive();
            }
        }




        /////////////////////////////////
        //
        // Help Menu Command Handler
        // 
        //////////////////////////////////

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace);
        }

        private void indexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelpIndex(this, helpProvider.HelpNamespace);
        }

        private void searchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.Find, "");
        }

        private void killSelectedConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = ConnUsrsGrid.SelectedRows;

            if (rows.Count > 0)
            {
                // Retrieve the current row
                DataGridViewRow cRow = rows[0];

                if (cRow != null)
                {
                    // Retrieve the connection number : 1st column
                    try
                    {
                        Int16 conId = Convert.ToInt16(cRow.Cells[0].Value);
                        string programName = cRow.Cells[1].Value.ToString();

                        if (programName.Length > 0)
                        {
                            //Don't kill monitor threads
                            ctmon.KillUser(conId, programName);
                        }
                    }
                    catch { }

                    // Re-initialize the main grid
                    RefreshConnUsrs(false);
                }
            }
        }

        /////////////////////////////////
        //
        // System Monitor Commands
        // 
        //////////////////////////////////
        private void startMainMonitorButton_Click(object sender, EventArgs e)
        {
            // Don't start 2 active monitors
            if (!IsMonitorMainActive)
            {
                // Simple 
                ForceMainMonitor = false;

                // Launch Monitor process
                backgroundWorker1.RunWorkerAsync();

                IsMonitorMainActive = true;
                stopMainMonitorButton.Enabled = true;
                startMainMonitorButton.Enabled = false;
                forcedStartMainMonitorButton.Enabled = false;
            }
        }

        private void forcedStartMainMonitorButton_Click(object sender, EventArgs e)
        {
            // Don't start 2 active monitors
            if (!IsMonitorMainActive)
            {
                // Forced 
                ForceMainMonitor = true;

                // Launch Monitor process
                backgroundWorker1.RunWorkerAsync();

                IsMonitorMainActive = true;
                stopMainMonitorButton.Enabled = true;
                startMainMonitorButton.Enabled = false;
                forcedStartMainMonitorButton.Enabled = false;
            }
        }

        private void stopMainMonitorButton_Click(object sender, EventArgs e)
        {
            if (IsMonitorMainActive)
            {			
                ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_OFF, -1 , new System.Text.StringBuilder());

                // Abort monitor process if it's locked
                backgroundWorker1.CancelAsync();
            }
        }

        /////////////////////////////////
        //
        // Performance Monitor Commands
        // 
        //////////////////////////////////
        private void startPerfMonitorButton_Click(object sender, EventArgs e)
        {
            // Don't start 2 active monitors
            if (!IsMonitorPerfActive)
            {
                // Simple 
                ForcePerfMonitor = false;

                // Launch Monitor process
                backgroundWorker2.RunWorkerAsync();

                IsMonitorPerfActive = true;
                stopPerfMonitorButton.Enabled = true;
                startPerfMonitorButton.Enabled = false;
                forcedStartPerfMonitorButton.Enabled = false;
            }
        }

        private void forcedStartPerfMonitorButton_Click(object sender, EventArgs e)
        {
            // Don't start 2 active monitors
            if (!IsMonitorPerfActive)
            {
                // Forced 
                ForcePerfMonitor = true;

                // Launch Monitor process
                backgroundWorker2.RunWorkerAsync();

                IsMonitorPerfActive = true;
                stopPerfMonitorButton.Enabled = true;
                startPerfMonitorButton.Enabled = false;
                forcedStartPerfMonitorButton.Enabled = false;
            }
        }

        private void stopPerfMonitorButton_Click(object sender, EventArgs e)
        {
            if (IsMonitorPerfActive)
            {
                ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_PERF_OFF, -1, new System.Text.StringBuilder());
                // Abort monitoring if locked
                backgroundWorker2.CancelAsync();
            }
        }


        /////////////////////////////////
        //
        // Monitor Background Worker Thread
        // 
        //////////////////////////////////
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This event handler runs the monitoring loop and passes each
            // message to the ProgressChanged event handler.
            // Register ctree thread
            ctdb.ThrdAttach();

            int retValue = mCtree.RegisterCtree(CtIdMon);

            //McTree, c-treeDB register method return the following values
            // 0    = OK and already registered with this current thread
            //518   = Registered (already registered with another thread)

            if ((retValue == 0) || (retValue == 518))
            {
                // Switch to the this thread context
                retValue = mCtree.SwitchCtree(CtIdMon);

                // Login to the server
                retValue = ctmon.Logon(userName, userPassword.ToString(), dbEngine, sslIsamMode, sslIsamCert);

                ctmon.SetNode(System.Environment.MachineName);

                if (retValue != 0)
                {
                    DisplayError(retValue);
                    mCtree.UnRegisterCtree(CtIdMon);
                    return;
                }

                System.Text.StringBuilder buff = new System.Text.StringBuilder(1024);

                ThreadObject item = new ThreadObject(0, "Monitoring Started");
                backgroundWorker1.ReportProgress(0, item);

                try
                {
                    // Loop
                    do
                    {
                        // Switch to the Monitor Thread context
                        mCtree.SwitchCtree(CtIdMon);

                        //Call sysmon
                        retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_ON, -1, buff);

                        // If already started
                        //EBUSY   = 560       /* already active */
                        while (retValue == 560)
                        {
                            item = new ThreadObject(retValue, "Monitor Already Active");
                            backgroundWorker1.ReportProgress(0, item);

                            // Don't close it
                            retValue = 760; // TRUNCATED

                            // If we are commanding to Shutdown current monitor
                            if (ForceMainMonitor)
                            {
                                item = new ThreadObject(retValue, "Stopping Active Monitor");
                                backgroundWorker1.ReportProgress(0, item);

                                // Close it
                                retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_OFF, -1, buff);

                                item = new ThreadObject(0, "Monitoring Started");
                                backgroundWorker1.ReportProgress(0, item);

                                // Re-Open it
                                retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_ON, -1, buff);
                            }
                        }

                        // Report progress
                        //ECONNECT  = 7       /* connection invalid */
                        if (retValue != 0 || buff.Length > 5)
                        {
                            if (retValue != 760 && retValue != 7 && retValue != 560)
                            {
                                item = new ThreadObject(retValue, buff.ToString());
                                backgroundWorker1.ReportProgress(0, item);
                            }
                        }
                    }   // While needed
                    while (retValue != 0
                        && retValue != 760 // TRUNCATED
                        && retValue != 7     //ECONNECT
                        && retValue != 560   //EBUSY 
                        && retValue != 128); //EOF
                }
                catch (Exception excep)
                {
                    item = new ThreadObject(retValue, excep.Message);
                    backgroundWorker1.ReportProgress(0, item);
                }

                // Just report the termination.
                item = new ThreadObject(retValue, "Thread Terminated");
                backgroundWorker1.ReportProgress(0, item);

                // Close it
                mCtree.SwitchCtree(CtIdMon);
                ctmon.Logof();
                mCtree.UnRegisterCtree(CtIdMon);
            }
            else
            {
                DisplayError(retValue);
            }
        }

        private void backgroundWorker2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This event handler runs the monitoring loop and passes each
            // message to the ProgressChanged event handler.
            // Register ctree thread

            ctdb.ThrdAttach();
            int retValue = mCtree.RegisterCtree(CtIdMon2);

            //McTree, c-treeDB register method return the following values
            // 0    = OK and already registered with this current thread
            //518   = Registered (already registered with another thread)

            if ((retValue == 0) || (retValue == 518))
            {
                // Switch to the this thread context
                retValue = mCtree.SwitchCtree(CtIdMon2);

                // Login to the server
                retValue = ctmon.Logon(userName, userPassword.ToString(), dbEngine, sslIsamMode, sslIsamCert);

                ctmon.SetNode(System.Environment.MachineName);

                if (retValue != 0)
                {
                    DisplayError(retValue);
                    mCtree.UnRegisterCtree(CtIdMon2);
                    return;
                }

                System.Text.StringBuilder buff = new System.Text.StringBuilder(1024);

                ThreadObject item = new ThreadObject(0, "Monitoring Started");
                backgroundWorker2.ReportProgress(0, item);

                try
                {
                    // Loop
                    do
                    {
                        // Switch to the Monitor Thread context
                        mCtree.SwitchCtree(CtIdMon2);

                        //Call sysmon
                        retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_PERF_ON, -1, buff);
                        // If already started
                        //EBUSY   = 560       /* already active */
                        while (retValue == 560)
                        {
                            item = new ThreadObject(retValue, "Monitor Already Active");
                            backgroundWorker2.ReportProgress(0, item);

                            // Don't close it
                            retValue = 760; // TRUNCATED

                            // If we are asking to replace current monitor
                            if (ForcePerfMonitor)
                            {
                                item = new ThreadObject(retValue, "Stopping Active Monitor");
                                backgroundWorker2.ReportProgress(0, item);

                                // Close it
                                retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_PERF_OFF, -1, buff);

                                item = new ThreadObject(0, "Monitoring Started");
                                backgroundWorker2.ReportProgress(0, item);

                                // Re-Open it
                                retValue = ctmon.SysMon(ctmon.SYSMON_MODE.SYSMON_PERF_ON, -1, buff);
                            }
                        }

                        // Report progress
                        //ECONNECT  = 7       /* connection invalid */
                        if (retValue != 0 || buff.Length > 5)
                        {
                            if (retValue != 760 && retValue != 7 && retValue != 560)
                            {
                                item = new ThreadObject(retValue, buff.ToString());
                                backgroundWorker2.ReportProgress(0, item);
                            }
                        }
                    }   // While needed
                    while (retValue != 0
                        && retValue != 760 // TRUNCATED
                        && retValue != 7     //ECONNECT
                        && retValue != 560   //EBUSY 
                        && retValue != 128); //EOF
                }
                catch (Exception excep)
                {
                    item = new ThreadObject(retValue, excep.Message);
                    backgroundWorker2.ReportProgress(0, item);
                }

                // Just report the termination.
                item = new ThreadObject(retValue, "Thread Terminated");
                backgroundWorker2.ReportProgress(0, item);

                // Close it
                mCtree.SwitchCtree(CtIdMon2);
                ctmon.Logof();
                mCtree.UnRegisterCtree(CtIdMon2);
            }
            else
            {
                DisplayError(retValue);
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The background process is complete.
            IsMonitorMainActive = false;
            stopMainMonitorButton.Enabled = false;
            startMainMonitorButton.Enabled = true;
            forcedStartMainMonitorButton.Enabled = true;

        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The background process is complete.
            IsMonitorPerfActive = false;
            stopPerfMonitorButton.Enabled = false;
            startPerfMonitorButton.Enabled = true;
            forcedStartPerfMonitorButton.Enabled = true;
        }


        // This event handler demonstrates how to interpret
        // the outcome from the background process.
        private void backgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            int rowIndex = -1;

            // The progress percentage is a property of e
            string[] row = new string[SysMonGrid.ColumnCount];
            row[0] = System.DateTime.Now.ToString();
            row[1] = "MAIN";
            ThreadObject item = (ThreadObject)e.UserState;

            // The state object is the cross thread object specified when calling the worker.
            row[2] = item.retValue.ToString();
            if (item.Text.Length == 0 && ErrorDesc.Count > 0)
            {
                try
                {
                    row[3] = ErrorDesc[item.retValue];
                }
                catch
                {

                }
            }
            else
            {
                row[3] = item.Text.ToString();
            }

            rowIndex = SysMonGrid.Rows.Add(row);

            if (rowIndex != -1)
            {
                // Select the last added 
                SysMonGrid.CurrentCell = SysMonGrid.Rows[rowIndex].Cells[0];

            }
        }

        private void backgroundWorker2_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            int rowIndex = -1;

            // The progress percentage is a property of e
            string[] row = new string[SysMonGrid.ColumnCount];
            row[0] = System.DateTime.Now.ToString();
            row[1] = "PERF";
            ThreadObject item = (ThreadObject)e.UserState;

            // The state object is the cross thread object specified when calling the worker.
            row[2] = item.retValue.ToString();
            if (item.Text.Length == 0 && ErrorDesc.Count > 0)
            {
                try
                {
                    row[3] = ErrorDesc[item.retValue];
                }
                catch
                {

                }
            }
            else
            {
                row[3] = item.Text.ToString();
            }

            rowIndex = SysMonGrid.Rows.Add(row);
            if (rowIndex != -1)
            {
                // Select the last added 
                SysMonGrid.CurrentCell = SysMonGrid.Rows[rowIndex].Cells[0];
            }
        }
        // Sort is applied here


        private void Grids_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            DataGridView Grid = (DataGridView)sender;
            bool applySort = false;

            if (Grid == SysSnapGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == UserSnapGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == ConnUsrsGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == FavSnapGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == SysCfgGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == IoPerfGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == SqlSnapGrid)
            {
                if (e.Column.Index == 0)
                    applySort = true;
            }
            else if (Grid == FunctionsGrid)
            {
                if (e.Column.Index == 0 || e.Column.Index == 2 || e.Column.Index == 3 || e.Column.Index == 4 || e.Column.Index == 6)
                    applySort = true;
            }

            if (applySort)
            {
                //catch in case of only text in the value
                try
                {
                    double cellValueone = Convert.ToDouble(e.CellValue1);
                    double cellValueTwo = Convert.ToDouble(e.CellValue2);
                    if (cellValueone > cellValueTwo)
                    {
                        e.SortResult = 1;
                    }
                    else if (cellValueone < cellValueTwo)
                    {
                        e.SortResult = -1;
                    }
                }
                catch
                { }

                e.Handled = true;
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
