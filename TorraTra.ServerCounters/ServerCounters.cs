/*
 * Keeps a set of server counters with a shared autoscale mode and reports whether function timing
 * is on. The mode is copied to each counter when it is set, and counter types are set up on first
 * construction.
 */
using System;


using TorraTra.ServerMonitor;

namespace TorraTra.ServerCounters {
    public partial class ServerCounters {
        internal int refreshInterval = 0;

        public IndexedList Counters;
        AUTOSCALE_MODE m_AutoScaleMode = AUTOSCALE_MODE.MULTIPLY;
        internal System.DateTime previousUpdateTime = System.DateTime.Now;
        /// <summary>
        /// Counters must be assigned before this setter runs.
        /// </summary>
        public AUTOSCALE_MODE AutoScaleMode { get { return (m_AutoScaleMode); } set { m_AutoScaleMode = value; foreach( Counter counter in Counters ) counter.AutoScaleMode = value; } }

        COUNTERS_TYPE cType;
        bool	highLow;

        public ServerCounters() {
            // Runs InitializeCountersTypes only while CountersTypes is empty.
            if( CountersTypes.Count == 0 ) InitializeCountersTypes();
        }

        public bool IsFunctionTimingActive {
            get {
                SystemSnapshotInfo snapshot = ctmon.SystemSnapShot();
                uint flags = 0;
                if( snapshot.sflvr == 1 ) { // Intel system
                    // Flags go through RevInt32 before the bit test only when sflvr is 1.
                    flags = (uint)ctmon.RevInt32( (int)snapshot.sct_diagflg );
                } else {
                    flags = snapshot.sct_diagflg;
                }
                if( ( flags & 0x10000000u ) != 0 )
                    return( true );
                return( false );
            }
        }



    }
}
