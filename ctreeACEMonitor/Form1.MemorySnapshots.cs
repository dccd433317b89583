using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

// added for this tutorial's example.
using TorraTra.ServerMonitor;
using TorraTra.Isam;
using TorraTra.CtreeDb;
using TorraTra.Helper;

namespace ctreeACEMonitor
{
    public partial class Form1 : Form, IPlugin
    {
        private void backgroundWorker4_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker thisWorker = sender as BackgroundWorker;
            // Local countdown in whole seconds, reset after each full wait. With 5, the inner loop
            // sleeps five times and leaves interval at -1, so it is reset to 5. A value of 0 or
            // less takes snapshots with no pause.
            int interval = this.memSnapshotInterval;



            ctdb.ThrdAttach();

            int retVal = TorraTra.Isam.mCtree.RegisterCtree(ctreeMonitorId);

            switch (retVal)
            {
                case 0:
                // Besides 0, a return of 518 from RegisterCtree also goes on to log on; any other
                // value is only reported, and the worker ends without logging on.
                case 518:
                    retVal = mCtree.SwitchCtree(ctreeMonitorId);

                    // Establish communication with the server
                    retVal = ctmon.Logon(userName, userPassword.ToString(), dbEngine, sslIsamMode, sslIsamCert);

                    // set the node name (computer name)
                    ctmon.SetNode(Environment.MachineName);


                    // SetNode runs before this check. On a failed logon the instance is
                    // unregistered before the worker returns.
                    if (retVal != 0)
                    {
                        DisplayError(retVal);
                        mCtree.UnRegisterCtree(ctreeMonitorId);
                        return;
                    }


                    do
                    {
                        retVal = ctmon.MemStat(ctmon.MEMSTAT_MODE.SCREEN_TRACKING, memSnapshotFilename, 0, 1);
                        if (retVal != 0)
                        {
                            // API call failed  so report the error.
                            DisplayError(retVal);
                        }
                        //wait one second at a time so CancellationPending is checked often
                        while ((interval-- > 0) && (!thisWorker.CancellationPending))
                        {
                            Thread.Sleep(1000);
                        }

                        //if the interval is through then reset it
                        if (interval <= 0)
                        {
                            interval = this.memSnapshotInterval;
                        }
                    }
                    while (!thisWorker.CancellationPending);


                    // Selects this monitor's instance again so Logof and UnRegisterCtree act on
                    // it.
                    mCtree.SwitchCtree(ctreeMonitorId);

                    // close communication with the server
                    ctmon.Logof();
                    mCtree.UnRegisterCtree(ctreeMonitorId);

                    break;
                default:
                    DisplayError(retVal);
                    break;
            }
        }



        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
