/*
 * Builds the monitor window, connects it to a c-treeACE server and closes that connection again on
 * exit. Form1_Load runs first: it restores window bounds, reads saved connection settings from the
 * current user's registry and fills the server combo from ACEServers.xml, then sets loaded. The
 * first Activated event after that does the one-time work: it picks how to log on (host-supplied
 * values, auto-connect or the dialog), calls Login, and then builds the lookup tables and grids.
 * Login registers the CtId connection, logs on and reads the server configuration array that
 * decides which tabs and controls are offered. Form1_FormClosing and Logoff undo that registration
 * in reverse order.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using TorraTra.CtreeDb;
using TorraTra.Helper;

namespace ctreeACEMonitor 
{
	/// <summary>
	/// Monitors the c-treeACE server and its clients
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form, TorraTra.Helper.IPlugin
	{
        /// <summary>
        /// When true, Login shows a "connected" info box after each successful logon; ticking its
        /// "do not show" box clears this and stores ShowInfoCombo=0 in the registry.
        /// </summary>
        private bool showInfoCombo = true;
        private bool favSaveCurrent = true;
        private bool favSavexSec = true;
        private bool showUsers = true;
        private bool refreshGrid = true;
        private bool showStatDialog = true;
        private bool replAgentFirstPass = true;
        /// <summary>
        /// Index of the pane shown first; it starts on the CONUSRS pane.
        /// </summary>
        private int activePane = CONUSRS;
        private int currentOpenFileTaskID = -1;
        private int currentFilesStatsTaskID = -1;
        private bool updateSqlCounters = true;
        /// <summary>
        /// Defaults for the connection target and user; registry values read in Form1_Load, the
        /// connect dialog or host-supplied values replace them.
        /// </summary>
        private string serverName = "TORRATRAS";
        private string userName = "ADMIN";
        private string isamPort = "5597";
        private string machineName = "localhost";
        private string dbEngine = "";
        /// <summary>
        /// Name under which the main logon is registered with mCtree; every call that uses that
        /// logon first switches to this name.
        /// </summary>
        private const string CtId = "CtId";
        /// <summary>
        /// Separate registered names for extra monitor logons; FormClosing ends the CtIdMon and
        /// CtIdMon2 logons when their monitors are active.
        /// </summary>
        private string CtIdMon = CtId + "SM";
        private string CtIdMon2 = CtId + "SM2";
        private string CtIdMon3 = CtId + "SM3";
        private string CtIdMon4 = CtId + "SM4";
        /// <summary>
        /// Returns the CtIdMon4 name, not CtIdMon.
        /// </summary>
        private string ctreeMonitorId { get { return CtIdMon4; } }
        private string presetFileName = "";
        private string xmlFilename = "";
        private string sslIsamCert = "";
        private string r_dbEngine = "";
        private string r_userName = "";
        /// <summary>
        /// Held in a StringBuilder so characters can be changed in place; userPassword below starts
        /// as "ADMIN", matching the default user name.
        /// </summary>
        private StringBuilder r_userPassword = new StringBuilder();
        private List<TorraTra.ServerCounters.Counter> FavoriteCounters = new List<TorraTra.ServerCounters.Counter>();
        private List<string> FavoriteFunctions = new List<string>();
        private StringBuilder userPassword = new StringBuilder("ADMIN");
        /// <summary>
        /// Error number to text, filled from fh.txt by LoadErrorDescriptions; it stays empty when
        /// that file is absent.
        /// </summary>
        private Dictionary<int, string> ErrorDesc = new Dictionary<int, string>();
        /// <summary>
        /// Lock code to short name, filled by InitLockTypes; the names match the lock type column
        /// tooltip.
        /// </summary>
        private Dictionary<int, string> LockTypes = new Dictionary<int, string>();
        private Dictionary<TorraTra.ServerCounters.ServerCounters.COUNTER_CATEGORY, string> Categories = new Dictionary<TorraTra.ServerCounters.ServerCounters.COUNTER_CATEGORY, string>();
        /// <summary>
        /// Columns of the file statistics grid, keyed by column position from 0.
        /// </summary>
        private SortedList<int, StatCounter> StatCounters = new SortedList<int, StatCounter>();
        private TorraTra.ServerMonitor.GMMS oldSt = new TorraTra.ServerMonitor.GMMS(1);
        private string usrName = "";
        private string nodeName = "";
        private bool allFiles = true;
        /// <summary>
        /// History query flags, combining the node, data, info and net modes.
        /// </summary>
        private TorraTra.ServerMonitor.ctmon.HISTORY_MODE mode = TorraTra.ServerMonitor.ctmon.HISTORY_MODE.ctHISTnode | TorraTra.ServerMonitor.ctmon.HISTORY_MODE.ctHISTdata | TorraTra.ServerMonitor.ctmon.HISTORY_MODE.ctHISTinfo | TorraTra.ServerMonitor.ctmon.HISTORY_MODE.ctHISTnet;
        private Dictionary<int, string> Errors = new Dictionary<int, string>();

        /// <summary>
        /// Creates the form, sets column tooltips and grid layout, and builds one ServerCounters
        /// object per counter type.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            fileTypeColumn.ToolTipText = "D = Data File\nI = Index File\nV = Variable Length\nH = Superfile Host\nM = Superfile Member";
            UFNColumn.ToolTipText = UFN2Column.ToolTipText = "User File Number :\n-1 = File is blocked by c-tree file close\n-3 = File is blocked by a ctFBsysclose file block\n-4 = File is blocked by a ctFBsysclose file block established by this connection\n-5 = File is suspended by a ctFBsysclose file block";
            lockTypeColumn.ToolTipText = " SSO = SS (strict serializer) logical open lock\n SSCI = SS commit intent lock\n SSC = SS commit lock\n NSCI = NS (nonstrict serializer) commit intent lock\n NSC = NS commit lock\n RDL = read lock\n WXL = exclusive write lock\n WXH = exclusive write lock (no aggregate check)\n CMT = commit read lock\n RIL = read intent lock\n WIL = write intent lock\n TRL = table read lock\n TWL = table write lock";

            // The lock and snapshot grids start hidden and the users grid visible; all three fill
            // the same area, so only one is seen at a time.
            fileLocksGrid.Visible = false;
            fileLocksGrid.Dock = DockStyle.Fill;
            fileSnapGrid.Visible = false;
            fileSnapGrid.Dock = DockStyle.Fill;
            fileUsersGrid.Dock = DockStyle.Fill;
            filesHistTreeView.Nodes.Clear();

            // Every later refresh relies on these counter objects, so if any of them cannot be
            // created the process shows the error and exits with code 1 instead of running half
            // built.
            try
            {
                myCounters = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.SYSTEM);
                myUserCounters = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.USER);
                myFunctions = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.FUNCTIONS);
                myUsers = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.USERS);
                mySysConf = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.SYSTEM_CONFIG);
                myIoPerf = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.IO_PERF);
                myFileCounters = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.FILE);
                mySqlCounters = new TorraTra.ServerCounters.ServerCounters(TorraTra.ServerCounters.ServerCounters.COUNTERS_TYPE.SQL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                Environment.Exit(1);
            }

            // Auto refresh starts off; Form1_Load turns it on only if the registry holds a
            // positive AutoRefresh value.
            RefreshRate = 0;
        }

        /// <summary>
        /// Stops refreshing, then ends every server logon this form opened, and saves the window
        /// bounds when running on its own.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer goes off first so no tick can use a logon while it is being closed.
            timer1.Enabled = false;

            if (favWriter != null)
            {
                favWriter.Close();
            }

            // Turns off the main and performance system monitors on the main logon before logging
            // it off and unregistering CtId; switching to CtId again before Logof makes sure that
            // call goes to the main logon.
            if (logged)
            {
                TorraTra.Isam.mCtree.SwitchCtree(CtId);
                TorraTra.ServerMonitor.ctmon.SysMon(TorraTra.ServerMonitor.ctmon.SYSMON_MODE.MAIN_OFF, 1, new StringBuilder());
                TorraTra.ServerMonitor.ctmon.SysMon(TorraTra.ServerMonitor.ctmon.SYSMON_MODE.PERF_OFF, 1, new StringBuilder());
                TorraTra.Isam.mCtree.SwitchCtree(CtId);
                TorraTra.ServerMonitor.ctmon.Logof();
                TorraTra.Isam.mCtree.UnRegisterCtree(CtId);
            }

            // the monitors' own connections end too, logged on or not: a waiting SYSMON would keep the process alive
            if (IsMonitorMainActive)
            {
                TorraTra.Isam.mCtree.SwitchCtree(CtIdMon);
                TorraTra.ServerMonitor.ctmon.Logof();
                TorraTra.Isam.mCtree.UnRegisterCtree(CtIdMon);
            }

            if (IsMonitorPerfActive)
            {
                TorraTra.Isam.mCtree.SwitchCtree(CtIdMon2);
                TorraTra.ServerMonitor.ctmon.Logof();
                TorraTra.Isam.mCtree.UnRegisterCtree(CtIdMon2);
            }

            // Bounds are saved only for a window that is not minimized, so a minimized window's
            // bounds are never written; in plug-in mode the host owns the window and nothing is
            // saved. A failed save is ignored so closing never stops.
            if (WindowState != FormWindowState.Minimized)
            {
                try
                {
                    if (!IsPlugin)
                    {
                        ctreeACEMonitor.Properties.Settings.Default.form_Location = Location;
                        ctreeACEMonitor.Properties.Settings.Default.form_Size = Size;
                        ctreeACEMonitor.Properties.Settings.Default.Save();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Lets ExternalTools fill the Tools menu, then wires every entry to newTool_Click; it runs
        /// only once, from the guarded part of Form1_Activated, so each item gets one handler.
        /// </summary>
        private void SetToolsMenu()
        {
            new TorraTra.Helper.ExternalTools().SetMenu(toolsToolStripMenuItem);
            foreach (ToolStripMenuItem item in toolsToolStripMenuItem.DropDownItems)
            {
                item.Click += new EventHandler(newTool_Click);
            }
        }

        /// <summary>
        /// Starts the executable whose name is the clicked menu text plus ".exe", taken from the
        /// application's startup folder; for an entry "Backup" it runs &lt;startup
        /// folder&gt;\Backup.exe. Any failure is shown along with the file name.
        /// </summary>
        private void newTool_Click(object sender, EventArgs e)
        {
            string toolName = "unknown";
            try
            {
                toolName = ((ToolStripMenuItem)sender).Text + ".exe";
                Process.Start(Path.Combine(Application.StartupPath, toolName));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot Start " + toolName + "\n\n" + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Activated fires every time the window gets focus, so the activated flag limits this body
        /// to one run, and the loaded flag delays it until Form1_Load has read the settings and
        /// chosen the server.
        /// </summary>
        private void Form1_Activated(object sender, EventArgs e)
        {
            if (!activated && loaded)
            {
                activated = true;
                // Lets the window finish painting before Login may open a modal dialog or block on
                // the network.
                Application.DoEvents();
                SetToolsMenu();

                // As a plug-in, the host supplies the connection values, so the auto-connect and
                // remember-password menu items are disabled here.
                if (IsPlugin && BeforeConnection != null)
                {
                    autoConnectToolStripMenuItem.Enabled = remPwdToolStripMenuItem.Enabled = false;
                    connectValues = BeforeConnection();
                }

                // With CommonConnect the host fixes the server, so the connect and disconnect
                // controls are hidden and the logon runs with no dialog; if the host set Abort, no
                // logon is tried at all.
                if (connectValues != null && connectValues.CommonConnect)
                {
                    showInfoCombo = false;
                    connectToolStripButton.Visible = false;
                    connectToolStripMenuItem.Visible = false;
                    disconnectToolStripButton.Visible = false;
                    disconnectToolStripMenuItem.Visible = false;
                    serverName = connectValues.ServerName;
                    userName = connectValues.UserName;
                    machineName = connectValues.MachineName;
                    isamPort = connectValues.IsamPort;
                    userPassword = new StringBuilder(connectValues.UserPassword);
                    if (!connectValues.Abort)
                    {
                        Login(false);
                    }
                }
                else if (autoConnect)
                {
                    if (userPassword.Length > 0)
                    {
                        Login(false);
                    }
                    else
                    {
                        Login(true);
                    }
                }
                else
                {
                    Login(true);
                }

                // This runs whether or not Login succeeded; SetupGrids checks logged itself, while
                // the lookup tables are filled in any case. Each of these fills a dictionary with
                // Add, which throws on a second run, so they must stay inside this one-time block.
                SetupCategories();
                SetupFilesStatsCounters();
                SetupGrids();
                LoadErrorDescriptions();
                InitLockTypes();

                // Snapshot refreshes need the multithreaded library that Login checked, and a
                // running server.
                if (multithreadLib && myCounters.IsServerActive())
                {
                    RefreshUserSnapShot(true);
                    RefreshOpenFiles(-1);
                    RefreshSystemConfig();
                }

                splitContainer3.Dock = DockStyle.Fill;
                ReplGridLog.Visible = false;
                ReplGridLog.Dock = DockStyle.Fill;
                replRefreshUP.Value = 5;
            }
        }

        /// <summary>
        /// Copies the library's category IDs and descriptions into Categories; Add throws if two
        /// categories share an ID.
        /// </summary>
        private void SetupCategories()
        {
            foreach (TorraTra.ServerCounters.ServerCounters.Category category in TorraTra.ServerCounters.ServerCounters.Categories)
            {
                Categories.Add(category.ID, category.Description);
            }
        }

        /// <summary>
        /// Builds all data grids, but only once a logon exists.
        /// </summary>
        private void SetupGrids()
        {
            if (logged)
            {
                // Update reads fresh counter values; sct_dxbuf and sct_mxbuf are saved as
                // datcntBase and bufcntBase before any grid is built.
                myCounters.Update();
                TorraTra.ServerCounters.Counter counter = myCounters.Counters["sct_dxbuf"];
                datcntBase = counter.Value;
                counter = myCounters.Counters["sct_mxbuf"];
                bufcntBase = counter.Value;

                SetupSystemSnapShot();
                SetupUserSnapShot();
                SetupSqlSnapShot();
                SetupFileSnapShot();
                SetupFunctions();
                SetupSystemConfig();
                SetupIOPerf();
                RefreshUserSnapShot(true);
                RefreshConnUsrs(true);

                // updatingUsers stays true while the files statistics grid is built, as in Login
                // before its own call to SetupFilesStatsGrid.
                updatingUsers = true;
                SetupFilesStatsGrid();
                updatingUsers = false;

                tabControl1.SelectedTab = tabConnUser;
            }
        }

        /// <summary>
        /// Loads the file statistics columns from the user's default view file, quietly; if that
        /// file is missing or unreadable, seven built-in columns are used instead, led by the file
        /// name column at key 0.
        /// </summary>
        private void SetupFilesStatsCounters()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string toolsFolder = "\\TorraTra\\Tools\\";
            string viewFile = appData + toolsFolder + "c-treeMonitorDefaultView.xml";

            if (!LoadFileStatView(viewFile, false))
            {
                StatCounters.Add(0, new StatCounter("File name", FUNCTION.NONE, TOTALS.NONE, 150, 0));
                StatCounters.Add(1, new StatCounter("bufcnt", FUNCTION.PERCENT, TOTALS.SUM, 70, 70));
                StatCounters.Add(2, new StatCounter("datcnt", FUNCTION.PERCENT, TOTALS.SUM, 70, 75));
                StatCounters.Add(3, new StatCounter("fredops", FUNCTION.VALUEXSEC, TOTALS.NONE, 70, 80));
                StatCounters.Add(4, new StatCounter("fredbyt", FUNCTION.NONE, TOTALS.SUM, 70, 70));
                StatCounters.Add(5, new StatCounter("fwrtops", FUNCTION.VALUEXSEC, TOTALS.MAX, 70, 70));
                StatCounters.Add(6, new StatCounter("fwrtbyt", FUNCTION.VALUEXSEC, TOTALS.MIN, 70, 70));
            }
        }

        /// <summary>
        /// Numbers 7 and 8 have no entry, so a lookup of those codes in LockTypes finds nothing.
        /// </summary>
        private void InitLockTypes()
        {
            LockTypes.Add(1, "SSO");
            LockTypes.Add(2, "SSCI");
            LockTypes.Add(3, "SSC");
            LockTypes.Add(4, "NSCI");
            LockTypes.Add(5, "NSC");
            LockTypes.Add(6, "RDL");
            LockTypes.Add(9, "WXL");
            LockTypes.Add(10, "WXH");
            LockTypes.Add(11, "CMT");
            LockTypes.Add(12, "RIL");
            LockTypes.Add(13, "WIL");
            LockTypes.Add(14, "TRL");
            LockTypes.Add(15, "TWL");
        }

        /// <summary>
        /// Replaces StatCounters with the columns held in an XML view file, keyed again from 0 in
        /// file order. When showDialog is true, every outcome is reported in a message box and a
        /// file with no columns is rejected.
        /// </summary>
        private bool LoadFileStatView(string fileName, bool showDialog)
        {
            TorraTra.XML.XMLSerializer serializer = new TorraTra.XML.XMLSerializer();
            FileStatCounters fileCounters = null;

            // A file that is missing or fails to deserialize returns false before StatCounters is
            // touched, so the current columns stay in place.
            try
            {
                fileCounters = (FileStatCounters)serializer.Load(typeof(FileStatCounters), fileName);
                serializer.Close();
            }
            catch
            {
                if (showDialog)
                {
                    MessageBox.Show("Invalid file format", "Error");
                }
                return false;
            }

            // The empty-column check is made only in dialog mode; a quiet load of an empty view
            // clears StatCounters and still returns true.
            if (showDialog && fileCounters.Columns.Count == 0)
            {
                MessageBox.Show("Unable to load counters", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            StatCounters.Clear();
            int index = 0;
            foreach (StatCounter counter in fileCounters.Columns)
            {
                StatCounters.Add(index++, counter);
            }

            if (showDialog)
            {
                MessageBox.Show("Counters loaded from file !", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return true;
        }

        /// <summary>
        /// Reads error texts from fh.txt in the current working directory. Lines starting with "/"
        /// and empty lines are skipped. Any other line is a header whose first whitespace-separated
        /// word is the error number; the lines after it, up to the next empty line, form the text.
        /// A header "101 x" followed by "Key not" and "found" gives ErrorDesc[101] = "Key not found
        /// ".
        /// </summary>
        private void LoadErrorDescriptions()
        {
            if (File.Exists("fh.txt"))
            {
                StreamReader reader = File.OpenText("fh.txt");
                int errorNumber = 0;
                string description;
                string line;
                string[] parts = new string[4];

                while ((line = reader.ReadLine()) != null)
                {
                    description = "";
                    if (!line.StartsWith("/") && line.Length != 0)
                    {
                        // An empty separator array makes Split break on whitespace, so parts[0] is
                        // the leading number and the rest of the header line is not used.
                        parts = line.Split(new char[0]);
                        try
                        {
                            if (parts.Length != 0)
                            {
                                errorNumber = Convert.ToInt32(parts[0]);
                            }

                            // Description lines follow until an empty line
                            while ((line = reader.ReadLine()) != null && line.Length > 0)
                            {
                                description = description + line + " ";
                            }

                            // A duplicate error number makes Add throw; the catch drops that entry
                            // and reading goes on with the next line.
                            ErrorDesc.Add(errorNumber, description);
                        }
                        catch
                        {
                        }
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Runs before the first activation: restores the saved window bounds, starts the library's
        /// thread support, loads registry settings, picks the current server, and finally sets
        /// loaded so Form1_Activated can go ahead.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (!IsPlugin)
            {
                // The window is centered first, so if the saved settings cannot be read it stays
                // centered.
                CenterToScreen();
                try
                {
                    ctreeACEMonitor.Properties.Settings.Default.Reload();
                    Location = ctreeACEMonitor.Properties.Settings.Default.form_Location;
                    Size = ctreeACEMonitor.Properties.Settings.Default.form_Size;
                }
                catch
                {
                }
            }

            timer1.Enabled = false;
            // Thread support is started here, before any logon, because Login calls ThrdAttach on
            // it.
            ctdb.ThrdInit(5, 0);

            // Each registry value replaces its default only when present; the (int) casts expect
            // DWORD values.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\TorraTra\\ctreeACEMonitor");
            object value;
            if (key != null)
            {
                value = key.GetValue("AutoConnect");
                if (value != null)
                {
                    autoConnect = (int)value == 1;
                }
                value = key.GetValue("ServerName");
                if (value != null)
                {
                    serverName = (string)value;
                }
                value = key.GetValue("IsamPort");
                if (value != null)
                {
                    isamPort = (string)value;
                }
                value = key.GetValue("UseIsamPort");
                if (value != null)
                {
                    useIsamPort = (int)value == 1;
                }
                value = key.GetValue("MachineName");
                if (value != null)
                {
                    machineName = (string)value;
                }
                value = key.GetValue("UserName");
                if (value != null)
                {
                    userName = (string)value;
                }
                value = key.GetValue("ShowInfoCombo");
                if (value != null)
                {
                    showInfoCombo = (int)value == 1;
                }
                value = key.GetValue("SslIsamCert");
                if (value != null)
                {
                    sslIsamCert = (string)value;
                }
                value = key.GetValue("SslIsamMode");
                if (value != null)
                {
                    sslIsamMode = (int)value;
                }
                value = key.GetValue("RememberPassword");
                if (value != null)
                {
                    rememberPassword = (int)value == 1;
                }

                // The saved password is read only when auto-connect is on; with auto-connect off
                // the password keeps its default.
                if (autoConnect)
                {
                    if (rememberPassword)
                    {
                        // The value is normally stored as bytes; if it is a string instead, the
                        // cast throws and the string form is read in the catch.
                        try
                        {
                            byte[] stored = (byte[])key.GetValue("UserPassword");
                            if (stored != null)
                            {
                                userPassword = new StringBuilder(Encoding.ASCII.GetString(stored));
                            }
                        }
                        catch
                        {
                            value = key.GetValue("UserPassword");
                            if (value != null)
                            {
                                userPassword = new StringBuilder((string)value);
                            }
                        }
                        // Each character is XORed with 102, the same step SaveAutoLogin applies on
                        // writing, so a second XOR gives back the original characters.
                        for (int i = 0; i < userPassword.Length; i++)
                        {
                            userPassword[i] = (char)(userPassword[i] ^ 102);
                        }
                    }
                    else
                    {
                        userPassword = new StringBuilder("");
                    }
                    autoConnectToolStripMenuItem.Checked = true;
                    remPwdToolStripMenuItem.Checked = rememberPassword;
                }

                // AutoRefresh is in seconds and the timer uses milliseconds: a value of 10 gives
                // an Interval of 10000. A value that does not convert leaves RefreshRate at 0 and
                // auto refresh off.
                value = key.GetValue("AutoRefresh");
                if (value != null)
                {
                    try
                    {
                        RefreshRate = Convert.ToInt32(value);
                        if (RefreshRate > 0)
                        {
                            timer1.Interval = RefreshRate * 1000;
                            timer1.Enabled = true;
                            autoRefreshToolStripButton.Enabled = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string toolsFolder = "\\TorraTra\\Tools\\";
            xmlFilename = appData + toolsFolder + "ACEServers.xml";
            // The folder is created first so the later Save of a new server list has somewhere to
            // write.
            if (!Directory.Exists(appData + toolsFolder))
            {
                Directory.CreateDirectory(appData + toolsFolder);
            }

            servers = TorraTra.Helper.ACEServers.Load(xmlFilename);
            bool firstServer = true;
            // loadingServers stays true while the combo box is filled and the current server set.
            loadingServers = true;
            if (servers.Items.Count > 0)
            {
                foreach (ACEServer server in servers.Items)
                {
                    serversCB.Items.Add(server.FriendlyName);
                    // The first server is always taken, and each later preferred server takes over
                    // from it, so the last preferred server wins and the first one is used when
                    // none is preferred.
                    if (firstServer || server.IsPreferred)
                    {
                        SetCurrentServer(server);
                        firstServer = false;
                        serversCB.Text = server.FriendlyName;
                    }
                }
            }
            else
            {
                ACEServer server = new ACEServer();
                server.FriendlyName = "Default Server";
                server.HostOrIP = machineName;
                server.ServerName = serverName;
                server.IsamPortNumber = isamPort;
                server.UserName = userName;
                server.UserPassword = userPassword.ToString();
                servers.Items.Add(server);
                serversCB.Items.Add(server.FriendlyName);
                serversCB.Text = server.FriendlyName;
                TorraTra.Helper.ACEServers.Save(servers, xmlFilename);
                currentServer = server;
            }

            // The replication tab is taken off at startup.
            tabControl1.Controls.Remove(tabRepl);
            loadingServers = false;
            loaded = true;
        }

        /// <summary>
        /// Connects the main CtId logon and sets up the window for the server it reaches; returns
        /// true at once if already connected. dbEngine is "#port@host" when the ISAM port is used,
        /// otherwise "server@host": defaults give "TORRATRAS@localhost", or "#5597@localhost" with
        /// the port. On any failure the CtId registration is removed again and false is returned.
        /// </summary>
        private bool Login(bool showDialog)
        {
            if (!logged)
            {
                if (useIsamPort)
                {
                    dbEngine = "#" + isamPort;
                }
                else
                {
                    dbEngine = serverName;
                }
                if (machineName.Length > 0)
                {
                    dbEngine = dbEngine + "@" + machineName;
                }

                int result;
                int[] config;
                int connInfo;

                // Cancelling the dialog returns false before anything is registered. ComboIndex 0
                // means a server name was entered and 1 means a port; only the name choice updates
                // serverName.
                if (showDialog)
                {
                    TorraTra.Helper.ServerConnect connectDialog = new TorraTra.Helper.ServerConnect(TorraTra.Helper.ServerConnect.MODE.ISAM);
                    connectDialog.ServerName = serverName;
                    connectDialog.MachineName = machineName;
                    if (useIsamPort)
                    {
                        connectDialog.ComboIndex = 1;
                    }
                    connectDialog.IsamPort = isamPort;
                    connectDialog.UserName = userName;
                    connectDialog.UserPassword = userPassword.ToString();
                    connectDialog.SslIsamCert = sslIsamCert;
                    connectDialog.SslIsamMode = sslIsamMode;

                    if (connectDialog.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }

                    if (connectDialog.ComboIndex == 0)
                    {
                        serverName = dbEngine = connectDialog.ServerName;
                    }
                    else
                    {
                        dbEngine = "#" + connectDialog.IsamPort;
                    }
                    if (connectDialog.MachineName.Length > 0)
                    {
                        dbEngine = dbEngine + "@" + connectDialog.MachineName;
                    }
                    isamPort = connectDialog.IsamPort;
                    useIsamPort = connectDialog.ComboIndex == 1;
                    machineName = connectDialog.MachineName;
                    userName = connectDialog.UserName;
                    userPassword = new StringBuilder(connectDialog.UserPassword);
                    sslIsamCert = connectDialog.SslIsamCert;
                    sslIsamMode = connectDialog.SslIsamMode;
                }

                // CtId must be registered before Logon, because later calls pick the logon by that
                // name through SwitchCtree.
                result = TorraTra.Isam.mCtree.RegisterCtree(CtId);
                if (result != 0)
                {
                    DisplayError(result);
                    return false;
                }

                ctdb.ThrdAttach();
                connToolStripStatusLabel.Text = "Disconnected";
                result = TorraTra.ServerMonitor.ctmon.Logon(userName, userPassword.ToString(), dbEngine, sslIsamMode, sslIsamCert);

                switch (result)
                {
                    // sslIsamMode 0 is a plain logon, 1 basic SSL and 2 peer authentication; each
                    // gets its own status icon and tooltip.
                    case 0:
                        connToolStripStatusLabel.Text = "Connected as : " + userName;
                        if (sslIsamMode == 0)
                        {
                            connToolStripStatusLabel.Image = null;
                            connToolStripStatusLabel.ToolTipText = "Connected";
                        }
                        else if (sslIsamMode == 1)
                        {
                            connToolStripStatusLabel.Image = loginImageList.Images[0];
                            connToolStripStatusLabel.ToolTipText = "Connected with \"Basic\" SSL protocol";
                        }
                        else if (sslIsamMode == 2)
                        {
                            connToolStripStatusLabel.Image = loginImageList.Images[1];
                            connToolStripStatusLabel.ToolTipText = "Connected with \"Peer Authentication\" SSL protocol";
                        }

                        if (showInfoCombo)
                        {
                            TorraTra.Helper.MessageBoxEx infoBox = new TorraTra.Helper.MessageBoxEx("You are connected to server : " + dbEngine, "Connection Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            infoBox.ComboText = " Do not show me this message again";
                            infoBox.Show();
                            showInfoCombo = !infoBox.ComboStatus;
                            if (!showInfoCombo)
                            {
                                RegistryKey root = Registry.CurrentUser;
                                RegistryKey key = root.OpenSubKey("Software\\TorraTra\\ctreeACEMonitor", true);
                                if (key == null)
                                {
                                    key = root.CreateSubKey("Software\\TorraTra\\ctreeACEMonitor");
                                }
                                key.SetValue("ShowInfoCombo", 0);
                            }
                        }

                        TorraTra.ServerMonitor.ctmon.SetNode(Environment.MachineName);
                        serverIsSql = false;
                        // The call is made with an option name that is not valid; a result above
                        // zero is taken to mean the server is SQL-enabled, which adds the SQL
                        // snapshot tab below.
                        if (TorraTra.ServerMonitor.ctmon.SQLCTL(null, "wrongoptioname", null) > 0)
                        {
                            serverIsSql = true;
                        }

                        if (autoConnect)
                        {
                            SaveAutoLogin();
                        }

                        // SysCfg fills a 256-entry configuration array, and the settings below are
                        // read by the library's index constants.
                        config = new int[256];
                        TorraTra.Isam.mCtree.SwitchCtree(CtId);
                        TorraTra.ServerMonitor.ctmon.SysCfg(config);
                        connInfo = config[TorraTra.ServerMonitor.ctmon.FEACHK2] & TorraTra.ServerMonitor.ctmon.GETCONNINFO;
                        hasctGetConnectionInfo = connInfo != 0;
                        // A DEADCLNT of 0 means 900000 ms; any other value is seconds times 1000,
                        // so 300 gives 300000 ms for the keep-alive timer.
                        deadClientInterval = config[TorraTra.ServerMonitor.ctmon.DEADCLNT] == 0 ? 900000 : config[TorraTra.ServerMonitor.ctmon.DEADCLNT] * 1000;
                        numOfFiles = config[TorraTra.ServerMonitor.ctmon.NUMFILES];
                        numOfConnections = config[TorraTra.ServerMonitor.ctmon.NUMCONNECTIONS];
                        KeepAlive.Interval = deadClientInterval;

                        // The top byte of the version ID less 160 must be at least 9: a top byte
                        // of 169 gives 9 and counts as V9 or higher, while 168 gives 8 and does
                        // not.
                        if (((uint)config[TorraTra.ServerMonitor.ctmon.VERSIONID] >> 24) - 160u >= 9u)
                        {
                            V9orHigher = true;
                        }
                        else
                        {
                            V9orHigher = false;
                        }

                        // File locks, file statistics, the user filter, host IP and quiesce exist
                        // only on V9 or higher; for older servers the tabs are removed and the
                        // controls turned off.
                        if (V9orHigher)
                        {
                            if (!tabControl1.TabPages.Contains(tabFileLocks))
                            {
                                tabControl1.TabPages.Add(tabFileLocks);
                            }
                            if (!tabControl1.TabPages.Contains(tabFilesStats))
                            {
                                tabControl1.TabPages.Add(tabFilesStats);
                            }
                            usersCB.Enabled = true;
                            hostIp.Visible = true;
                            quiesceServerToolStripMenuItem.Enabled = quiesceToolStripButton.Enabled = true;
                        }
                        else
                        {
                            tabControl1.TabPages.Remove(tabFileLocks);
                            tabControl1.TabPages.Remove(tabFilesStats);
                            usersCB.Enabled = false;
                            hostIp.Visible = false;
                            quiesceServerToolStripMenuItem.Enabled = quiesceToolStripButton.Enabled = false;
                        }

                        if (serverIsSql)
                        {
                            if (!tabControl1.TabPages.Contains(tabSqlSnp))
                            {
                                tabControl1.TabPages.Add(tabSqlSnp);
                            }
                        }
                        else
                        {
                            tabControl1.TabPages.Remove(tabSqlSnp);
                        }

                        inAdminGroup = true;
                        // Without the multithreaded library, the monitor functions stay off;
                        // Form1_Activated checks this flag before its refreshes.
                        multithreadLib = config[TorraTra.ServerMonitor.ctmon.MULTI] != 0;
                        if (!multithreadLib)
                        {
                            MessageBox.Show("The loaded Torratra.CtreeDb.dll does not have multithreading support.\n\nSystem Monitor functionalities will be disabled", "Warning");
                        }

                        disconnectToolStripMenuItem.Enabled = true;
                        disconnectToolStripButton.Enabled = true;
                        connectToolStripMenuItem.Enabled = false;
                        connectToolStripButton.Enabled = false;
                        logged = true;
                        this.Text = "c-treeACE Monitor ( " + dbEngine + " )";

                        // A successful logon restarts the timer only when a refresh rate is set
                        // and auto refresh is still checked.
                        if (RefreshRate > 0 && autoRefreshToolStripButton.Checked)
                        {
                            timer1.Enabled = true;
                            autoRefreshToolStripButton.Enabled = true;
                        }

                        updatingUsers = true;
                        updateSqlCounters = true;
                        SetupFilesStatsGrid();
                        return true;

                    // These three codes get the library's error message box; 1104 is reported as a
                    // failed SSL attempt, and every other code goes to DisplayError.
                    case 133:
                    case 450:
                    case 451:
                        new TorraTra.Helper.MessageBoxEx(result, "Connection Error").Show();
                        break;

                    case 1104:
                        new TorraTra.Helper.MessageBoxEx("SSL connection attempt failed - Error: " + result, "Connection Error").Show();
                        break;

                    default:
                        DisplayError(result);
                        break;
                }

                TorraTra.Isam.mCtree.UnRegisterCtree(CtId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the main logon in the reverse order of Login (switch, log off, unregister) after
        /// stopping the timer, then resets the controls and status bar to the disconnected state.
        /// </summary>
        private void Logoff()
        {
            if (logged)
            {
                timer1.Enabled = false;
                TorraTra.Isam.mCtree.SwitchCtree(CtId);
                TorraTra.ServerMonitor.ctmon.Logof();
                TorraTra.Isam.mCtree.UnRegisterCtree(CtId);

                disconnectToolStripButton.Enabled = false;
                disconnectToolStripMenuItem.Enabled = false;
                connectToolStripButton.Enabled = true;
                connectToolStripMenuItem.Enabled = true;
                logged = false;
                this.Text = "c-treeACE Monitor";
                connToolStripStatusLabel.Text = "Disconnected";
                connToolStripStatusLabel.ToolTipText = "Disconnected";
                connToolStripStatusLabel.Image = null;
            }
        }

        /// <summary>
        /// Writes the current connection settings to the user's registry key so the next start can
        /// connect on its own. If the key does not exist, OpenSubKey returns null and the exception
        /// from the first SetValue is caught, so nothing is saved.
        /// </summary>
        private void SaveAutoLogin()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\TorraTra\\ctreeACEMonitor", true);
                key.SetValue("AutoConnect", 1);
                key.SetValue("ServerName", serverName);
                key.SetValue("IsamPort", isamPort);
                key.SetValue("UseIsamPort", useIsamPort ? 1 : 0);
                key.SetValue("MachineName", machineName);
                key.SetValue("UserName", userName);
                key.SetValue("SslIsamCert", sslIsamCert);
                key.SetValue("SslIsamMode", sslIsamMode);

                // The password is stored as one byte per character, XORed with 102 to match the
                // read in Form1_Load; when rememberPassword is off, any RememberPassword and
                // UserPassword values already saved are left unchanged.
                if (rememberPassword)
                {
                    byte[] stored = new byte[userPassword.Length];
                    key.SetValue("RememberPassword", 1);
                    for (int i = 0; i < userPassword.Length; i++)
                    {
                        stored[i] = (byte)(userPassword[i] ^ 102);
                    }
                    key.SetValue("UserPassword", stored);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows an error in a MessageBoxSuspend dialog with the main timer stopped. If the dialog
        /// returns false, both timers go back to their earlier states; if it returns true, both
        /// stay off and auto refresh is unchecked.
        /// </summary>
        private void DisplayError(string error)
        {
            bool timerWasEnabled = timer1.Enabled;
            // The replication timer's state is saved but it keeps running while the dialog is
            // open; only timer1 is stopped here.
            bool replTimerWasEnabled = replTimer.Enabled;
            timer1.Enabled = false;

            MessageBoxSuspend suspendBox = new MessageBoxSuspend();
            if (!suspendBox.ShowDialog(error, timerWasEnabled))
            {
                replTimer.Enabled = replTimerWasEnabled;
                timer1.Enabled = timerWasEnabled;
                return;
            }

            replTimer.Enabled = false;
            timer1.Enabled = false;
            autoRefreshToolStripButton.Checked = false;
        }

        /// <summary>
        /// Code 1001 gets a plain "Connect Error" box; every other number goes to the suspend
        /// dialog as "Error :&lt;number&gt;".
        /// </summary>
        private void DisplayError(int err)
        {
            if (err == 1001)
            {
                MessageBox.Show("Connect Error", "Error");
                return;
            }
            DisplayError("Error :" + err.ToString());
        }

        private void DisplayError(TorraTra.Isam.CtreeReturnValues err)
        {
            DisplayError((int)err);
        }

        /// <summary>
        /// Shows the library's error message and code in a plain box; unlike the other overloads it
        /// does not touch the timers.
        /// </summary>
        private void DisplayError(CTException ex)
        {
            int errorCode = ex.GetErrorCode();
            MessageBox.Show("Error : " + ex.GetErrorMsg() + "\nError Number : " + errorCode.ToString(), "Ctree Error");
        }

        private void LoginMessage()
        {
            MessageBox.Show("You must connect first", "Error");
        }

		/// <summary>
		/// Resets the connected users grid to one row of blank cells; the row array is sized by
		/// ColumnCount, so the grid needs at least 12 columns, and cell 2 stays null.
		/// </summary>
		private void SetupConnUsrs()
        {
            // Reset contents
            ConnUsrsGrid.Rows.Clear();

            // Create empty row to feed grid
            string[] newLine = new string[ConnUsrsGrid.ColumnCount];
            newLine[0] = "";       // Connection Id
            newLine[1] = "";       // User Name
            newLine[4] = "";       // User Id
            newLine[8] = "";       // Client Name
            newLine[6] = "";       // Port Number
            newLine[7] = "";       // Login Time
            newLine[9] = "";       // Last Activity
            newLine[10] = "";      // State
            newLine[5] = "";       // Task Id
            newLine[11] = "";       // Total Files
            newLine[3] = "";       // Host Name

            // Add row
            ConnUsrsGrid.Rows.Add(newLine);
        }
    }
}
