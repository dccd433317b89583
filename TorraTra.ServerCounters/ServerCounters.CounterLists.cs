/*
 * Builds the counter list for one counters type from tables, so adding a counter means adding a
 * row rather than code. The constructor fills the shared category list once, records the type,
 * then either expands a Row table against the fields of a snapshot struct, generates fixed lists
 * for I/O performance and function statistics, or walks the system configuration enum. AddRows
 * reads each field's type by reflection and derives the display format and per-second flag from
 * the row's kind letter; AddConfig derives category and format from the configuration index. The
 * order of Counters follows the table and enum order.
 */
using System;
using System.Reflection;
using TorraTra.ServerMonitor;

namespace TorraTra.ServerCounters
{
    /// <summary>
    /// The counter lists of each counters type, and the categories they are shown under.
    /// </summary>
    public partial class ServerCounters
    {
        /// <summary>
        /// One snapshot counter: the struct field it reads ("name*n" for the n elements of an inline
        /// array), its kind, category and description. Kinds: c count (value per second), g gauge
        /// (may decrease), t elapsed time, m elapsed time high mark, x flags, d date,
        /// sN text of N bytes, i IPv4 address, 6 IPv6 address.
        /// </summary>
        class Row
        {
            /// <summary>
            /// Name may carry a *n suffix; Kind is a letter code, and for s it is followed by a
            /// byte length.
            /// </summary>
            public string Name, Kind, Desc;
            public COUNTER_CATEGORY Cat;
            public Row(string name, string kind, COUNTER_CATEGORY cat, string desc) { Name = name; Kind = kind; Cat = cat; Desc = desc; }
        }

        /// <summary>
        /// Short aliases keep the tables readable; SQLCAT stands for COUNTER_CATEGORY.SQLS and
        /// FILEOPS for FILE_OPERATIONS.
        /// </summary>
        const COUNTER_CATEGORY RW = COUNTER_CATEGORY.RW, LOCKS = COUNTER_CATEGORY.LOCKS, MISC = COUNTER_CATEGORY.MISC,
            LOGS = COUNTER_CATEGORY.LOGS, DATIDX = COUNTER_CATEGORY.DATIDX, TRANS = COUNTER_CATEGORY.TRANS,
            SYNC = COUNTER_CATEGORY.SYNC, ISAM = COUNTER_CATEGORY.ISAM, MEMORY = COUNTER_CATEGORY.MEMORY,
            INTERNAL = COUNTER_CATEGORY.INTERNAL, SQLCAT = COUNTER_CATEGORY.SQLS, FEATURE = COUNTER_CATEGORY.FEATURE,
            STATS = COUNTER_CATEGORY.STATS, VERSION = COUNTER_CATEGORY.VERSION, CACHE = COUNTER_CATEGORY.CACHE,
            CONNECTIONS = COUNTER_CATEGORY.CONNECTIONS, FILEOPS = COUNTER_CATEGORY.FILE_OPERATIONS;

        /// <summary>
        /// Shorthand for new Row so each table entry fits on one line.
        /// </summary>
        static Row R(string name, string kind, COUNTER_CATEGORY cat, string desc) { return new Row(name, kind, cat, desc); }

        /// <summary>
        /// Rows for SystemSnapshotInfo. Each name must be an instance field of that struct,
        /// otherwise GetField in AddRows returns null and the FieldType lookup throws. Counters are
        /// added in this order, and starred rows expand in place, so sctchkpnt*8 yields eight
        /// consecutive counters.
        /// </summary>
        static readonly Row[] SystemRows = {
            R("client_ver", "g", VERSION, "Snapshot layout version of the client"),
            R("server_ver", "g", VERSION, "Snapshot layout version of the server"),
            R("sctdnd_red", "c", INTERNAL, "dnd: reads"), R("sctdnd_wrt", "c", INTERNAL, "dnd: writes"),
            R("sctdnd_rwt", "c", INTERNAL, "dnd: rewrites"), R("sctdnd_abn", "c", INTERNAL, "dnd: abandoned"),
            R("sctdnd_rmv", "c", INTERNAL, "dnd: removed"), R("sctdnd_non", "c", INTERNAL, "dnd: none"),
            R("sctloktry", "c", LOCKS, "Lock requests"), R("sctlokhlk", "c", LOCKS, "Locks hlk"),
            R("sctlokdny", "c", LOCKS, "Locks denied"), R("sctlokblk", "c", LOCKS, "Locks blocked"),
            R("sctlokhbk", "c", LOCKS, "Locks hbk"), R("sctlokdlk", "c", LOCKS, "Deadlocks"),
            R("sctlokfre", "c", LOCKS, "Locks on free records"), R("sctlokrel", "c", LOCKS, "Locks released"),
            R("sctlokcur", "g", LOCKS, "Locks held now"), R("sctblkcur", "g", LOCKS, "Lock requests blocked now"),
            R("scttrntim", "t", TRANS, "Transaction time"), R("scttrncnt", "c", TRANS, "Transactions timed"),
            R("scttrnmax", "m", TRANS, "Longest transaction"),
            R("sct_compflg3", "x", FEATURE, "Compatibility flags 3"), R("sctrqtmonint", "g", MISC, "Request time monitor interval"),
            R("scttot_call", "c", STATS, "Total: calls"), R("scttot_recv", "c", STATS, "Total: receive"),
            R("scttot_work", "c", STATS, "Total: work"), R("scttot_send", "c", STATS, "Total: send"),
            R("sctmemhgh", "g", MEMORY, "Memory high mark"), R("sctmemsum", "g", MEMORY, "Memory in use"),
            R("sct_dbrqs", "c", CACHE, "Data buffer requests"), R("sct_dbhit", "c", CACHE, "Data buffer hits"),
            R("sct_ibrqs", "c", CACHE, "Index buffer requests"), R("sct_ibhit", "c", CACHE, "Index buffer hits"),
            R("sct_rdops", "c", RW, "Read operations"), R("sct_rdbyt", "c", RW, "Bytes read"),
            R("sct_wrops", "c", RW, "Write operations"), R("sct_wrbyt", "c", RW, "Bytes written"),
            R("sct_rcops", "c", RW, "rc operations"), R("sct_rcbyt", "c", RW, "rc bytes"),
            R("sct_wcops", "c", RW, "wc operations"), R("sct_wcbyt", "c", RW, "wc bytes"),
            R("sctwlgops", "c", LOGS, "Log write operations"), R("sctwlgbyt", "c", LOGS, "Log bytes written"),
            R("sctrlgops", "c", LOGS, "Log read operations"), R("sctrlgbyt", "c", LOGS, "Log bytes read"),
            R("sctxlgops", "c", LOGS, "xlg log operations"), R("sctxlgbyt", "c", LOGS, "xlg log bytes"),
            R("sct_trbeg", "c", TRANS, "Transactions begun"), R("sct_trend", "c", TRANS, "Transactions ended"),
            R("sct_trabt", "c", TRANS, "Transactions aborted"), R("sct_trsav", "c", TRANS, "Transaction save points"),
            R("sct_trrst", "c", TRANS, "Transaction restores"), R("sct_trfls", "c", TRANS, "Transaction flushes"),
            R("sctsync_dosfls", "c", SYNC, "Sync: dos flushes"), R("sctsync_logfil", "c", SYNC, "Sync: log files"),
            R("sctsync_regfil", "c", SYNC, "Sync: regular files"),
            R("scthrtimbas", "g", MISC, "Time base of the elapsed times (ticks a second)"),
            R("sctchkpnttim", "t", LOGS, "Checkpoint time"), R("sctchkpntsiz", "g", LOGS, "Checkpoint size"),
            R("sctchkpnt*8", "c", LOGS, "Checkpoints"),
            R("sctcmtdlytry", "c", TRANS, "Commit delay: tries"), R("sctcmtdlycnt", "c", TRANS, "Commit delay: count"),
            R("sctcmtdlycoh", "c", TRANS, "Commit delay: coh"), R("sctcmtcohmax", "g", TRANS, "Commit delay: coh high mark"),
            R("sctcmtdlyclr", "c", TRANS, "Commit delay: cleared"), R("sctcmtlopclr", "c", TRANS, "Commit loop: cleared"),
            R("sctcmtdlynot", "c", TRANS, "Commit delay: not delayed"), R("sctcmtlopfls", "c", TRANS, "Commit loop: flushes"),
            R("sctcmtdlydfr", "c", TRANS, "Commit delay: deferred"), R("sctcmtlopmax", "g", TRANS, "Commit loop: high mark"),
            R("sctcmtmaxadp", "g", TRANS, "Commit delay: adp high mark"), R("sctcmtavgadp", "g", TRANS, "Commit delay: adp average"),
            R("sctcmtlopfls2", "c", TRANS, "Commit loop: flushes 2"),
            R("stimchk*8", "c", TRANS, "Time check"),
            R("selapwrktim", "t", STATS, "Elapsed work time"), R("selapsrvtim", "t", STATS, "Elapsed server time"),
            R("sctcmtblktim", "t", TRANS, "Commit block time"), R("sctcmtclrtim", "t", TRANS, "Commit clear time"),
            R("stimchktarget", "g", TRANS, "Time check: target"), R("stimchkconsec", "g", TRANS, "Time check: consecutive"),
            R("stimchkavg", "g", TRANS, "Time check: average"),
            R("sctcmtdlyfls", "c", TRANS, "Commit delay: flushes"), R("sctcmtfls", "c", TRANS, "Commit flushes"),
            R("sctbegfls", "c", TRANS, "Begin flushes"), R("sctidxfls", "c", TRANS, "Index flushes"),
            R("sctupdfls", "c", TRANS, "Update flushes"), R("sctcmtavgdfr", "g", TRANS, "Commit: deferred average"),
            R("sctcmtmaxdfr", "g", TRANS, "Commit: deferred high mark"), R("sctcmtdlyfls2", "c", TRANS, "Commit delay: flushes 2"),
            R("scttrnbox", "g", TRANS, "Transaction time box"),
            R("sctlogfls", "c", LOGS, "Log flushes"), R("sctlogtim", "t", LOGS, "Log flush time"),
            R("sctSQLmemsum", "g", MEMORY, "SQL memory in use"), R("sctDBmemsum", "g", MEMORY, "Database memory in use"),
            R("sctredcmtlpc", "c", TRANS, "Reduced commit: lpc"), R("sctrepfls", "c", TRANS, "Replication flushes"),
            R("sctchkbufwrt", "c", LOGS, "Checkpoint: buffer writes"), R("sctchkchewrt", "c", LOGS, "Checkpoint: cache writes"),
            R("scttrndet*24", "c", TRANS, "Transaction time detail"),
            R("sctactfil", "g", DATIDX, "Active files"), R("scttotfil", "g", DATIDX, "Total files"),
            R("scttotblk", "g", DATIDX, "Total file blocks"), R("sctactfilx", "g", DATIDX, "Active files high mark"),
            R("scttotfilx", "g", DATIDX, "Total files high mark"), R("scttotblkx", "g", DATIDX, "Total file blocks high mark"),
            R("sctnusers", "g", CONNECTIONS, "Users"), R("sctnusersx", "g", CONNECTIONS, "Users high mark"),
            R("sctloknm", "g", LOCKS, "Lock entries"), R("sctloknmx", "g", LOCKS, "Lock entries high mark"),
            R("sct_mxbuf", "g", CACHE, "Index buffers (base of the bufcnt %)"), R("sctbufcnt", "g", CACHE, "Index buffers in use"),
            R("sctbufhgh", "g", CACHE, "Index buffers high mark"), R("sct_dxbuf", "g", CACHE, "Data cache pages (base of the datcnt %)"),
            R("sctdatcnt", "g", CACHE, "Data cache pages in use"), R("sctdathgh", "g", CACHE, "Data cache pages high mark"),
            R("scmtblkseq", "g", TRANS, "Commit block sequence"),
            R("sct_compflg", "x", FEATURE, "Compatibility flags"), R("sct_compflg2", "x", FEATURE, "Compatibility flags 2"),
            R("sct_diagflg", "x", FEATURE, "Diagnostic flags (0x10000000 = function timing active)"),
            R("sct_diagflg2", "x", FEATURE, "Diagnostic flags 2"),
            R("sct_cmtdly", "g", TRANS, "Commit delay"), R("sct_chkdly", "g", LOGS, "Checkpoint delay"),
            R("sct_cmtscl", "g", TRANS, "Commit delay scale"), R("sct_cmtbas", "g", TRANS, "Commit delay base"),
            R("stimchkusec", "g", TRANS, "Time check: microseconds"), R("stimchkiter", "g", TRANS, "Time check: iterations"),
            R("sct_udefer_thld", "g", INTERNAL, "udefer threshold"), R("sct_udefer_64yd", "g", INTERNAL, "udefer 64yd"),
            R("sctITIMretry", "c", INTERNAL, "ITIM retries"), R("sctTPNDretry", "c", INTERNAL, "TPND retries"),
            R("sctITIMlimit", "g", INTERNAL, "ITIM limit"), R("sctITIMfailed", "c", INTERNAL, "ITIM failures"),
            R("sctredcmtdfr", "c", TRANS, "Reduced commit: deferred"), R("sctredcmtlpr", "c", TRANS, "Reduced commit: lpr"),
            R("sctITIMdefer", "c", INTERNAL, "ITIM deferred"),
            R("sctismaddcnt", "c", ISAM, "ISAM adds"), R("sctismdelcnt", "c", ISAM, "ISAM deletes"),
            R("sct_dxspllmt", "g", CACHE, "Data cache spill limit"), R("sct_dxsplcnt", "g", CACHE, "Data cache spill count"),
            R("sct_dxsplhgh", "g", CACHE, "Data cache spill high mark"), R("sctcpcnt", "c", MISC, "cp count"),
            R("sct_numvfil", "g", DATIDX, "Virtual files"), R("sct_avlfil", "g", DATIDX, "Available files"),
            R("sctactusr", "g", CONNECTIONS, "Active users"),
            R("sct_nutcnt", "g", INTERNAL, "nut count"), R("sct_nupcnt", "g", INTERNAL, "nup count"),
            R("sct_dutcnt", "g", INTERNAL, "dut count"), R("sct_dupcnt", "g", INTERNAL, "dup count"),
            R("sctwatshtdwn", "g", MISC, "Waiting for shutdown"),
            R("sct_wrtcmp", "c", LOGS, "Compression: writes"), R("sct_no_cmp", "c", LOGS, "Compression: not compressed"),
            R("sct_tp_cmp", "c", LOGS, "Compression: tp"), R("sct_rj_cmp", "c", LOGS, "Compression: rejected"),
            R("sct_bytcmp", "c", LOGS, "Compression: bytes"), R("sctlogcmpfloor", "g", LOGS, "Log compression floor"),
            R("sctlogcmpfactor", "g", LOGS, "Log compression factor"),
            R("sct_mxfil", "g", DATIDX, "Files limit"), R("sct_ndsec", "g", DATIDX, "Node sectors"),
            R("sctlokkil", "c", LOCKS, "Locks killed"),
            R("sctismupdcnt", "c", ISAM, "ISAM updates"), R("sctismredcnt", "c", ISAM, "ISAM reads"),
            R("sctloktim", "t", LOCKS, "Lock wait time"), R("sctlokcnt", "c", LOCKS, "Lock waits timed"),
            R("sctlokmax", "m", LOCKS, "Longest lock wait"), R("sctlokbox", "g", LOCKS, "Lock wait time box"),
            R("sctlokdet*16", "c", LOCKS, "Lock wait detail"),
            R("sctxlktim", "t", LOCKS, "xlk wait time"), R("sctxlkcnt", "c", LOCKS, "xlk waits timed"),
            R("sctxlkmax", "m", LOCKS, "Longest xlk wait"), R("sctxlkbox", "g", LOCKS, "xlk wait time box"),
            R("sctxlkdet*16", "c", LOCKS, "xlk wait detail"),
            R("description", "s128", MISC, "Description"),
            R("sctcurusr", "g", CONNECTIONS, "Users now"), R("sctmaxusr", "g", CONNECTIONS, "Users limit"),
            R("scti_svvr", "g", VERSION, "svvr"), R("sctioblkretry", "c", RW, "IO block retries"),
            R("sct_compflg4", "x", FEATURE, "Compatibility flags 4"),
            R("sct_dxscan", "g", CACHE, "Data cache scan"), R("sct_dxscancnt", "g", CACHE, "Data cache scan count"),
            R("sct_dxscanhgh", "g", CACHE, "Data cache scan high mark"),
            R("sct_hbTbuf", "g", CACHE, "hb T buffers"), R("sct_hbRbuf", "g", CACHE, "hb R buffers"),
            R("sct_hbTcac", "g", CACHE, "hb T cache"), R("sct_hbRcac", "g", CACHE, "hb R cache"),
            R("sct_diagflg3", "x", FEATURE, "Diagnostic flags 3"), R("sctmldmsec", "g", MISC, "mld milliseconds"),
            R("sarplogint", "g", MISC, "arp log interval"), R("sarptimout", "g", MISC, "arp timeout"),
            R("sctdatflschk", "c", CACHE, "Data flushes at checkpoint"), R("sctdatfls", "c", CACHE, "Data flushes"),
            R("sctmldfls", "c", CACHE, "mld flushes"), R("sarpoptions", "x", MISC, "arp options"),
            R("sarplastlog", "g", MISC, "arp last log"),
            R("sphyopncnt", "c", FILEOPS, "Physical file opens"), R("sphyclscnt", "c", FILEOPS, "Physical file closes"),
            R("sctntdfls0", "c", CACHE, "ntd flushes 0"), R("sctntifls0", "c", CACHE, "nti flushes 0"),
            R("sctntdlmt0", "g", CACHE, "ntd limit 0"), R("sctntilmt0", "g", CACHE, "nti limit 0"),
            R("sctntdage0", "g", CACHE, "ntd age 0"), R("sctntiage0", "g", CACHE, "nti age 0"),
            R("sctntdbkt0", "g", CACHE, "ntd bkt 0"), R("sctntdbkc0", "g", CACHE, "ntd bkc 0"),
            R("sctntibkt0", "g", CACHE, "nti bkt 0"), R("sctntibkc0", "g", CACHE, "nti bkc 0"),
            R("sctntdmax0", "g", CACHE, "ntd high mark 0"), R("sctntimax0", "g", CACHE, "nti high mark 0"),
            R("sctntdMsec0", "g", CACHE, "ntd milliseconds 0"), R("sctntdFlsh0", "g", CACHE, "ntd flush 0"),
            R("sctntiMsec0", "g", CACHE, "nti milliseconds 0"), R("sctntiFlsh0", "g", CACHE, "nti flush 0"),
            R("sctntdfls1", "c", CACHE, "ntd flushes 1"), R("sctntifls1", "c", CACHE, "nti flushes 1"),
            R("sctntdlmt1", "g", CACHE, "ntd limit 1"), R("sctntilmt1", "g", CACHE, "nti limit 1"),
            R("sctntdage1", "g", CACHE, "ntd age 1"), R("sctntiage1", "g", CACHE, "nti age 1"),
            R("sctntdbkt1", "g", CACHE, "ntd bkt 1"), R("sctntdbkc1", "g", CACHE, "ntd bkc 1"),
            R("sctntibkt1", "g", CACHE, "nti bkt 1"), R("sctntibkc1", "g", CACHE, "nti bkc 1"),
            R("sctntdmax1", "g", CACHE, "ntd high mark 1"), R("sctntimax1", "g", CACHE, "nti high mark 1"),
            R("sctntdMsec1", "g", CACHE, "ntd milliseconds 1"), R("sctntdFlsh1", "g", CACHE, "ntd flush 1"),
            R("sctntiMsec1", "g", CACHE, "nti milliseconds 1"), R("sctntiFlsh1", "g", CACHE, "nti flush 1"),
            R("slogopncnt", "c", FILEOPS, "Log file opens"), R("slogclscnt", "c", FILEOPS, "Log file closes"),
            R("sfilcrecnt", "c", FILEOPS, "Files created"), R("sfilrencnt", "c", FILEOPS, "Files renamed"),
            R("sfildelcnt", "c", FILEOPS, "Files deleted"),
        };

        /// <summary>
        /// Rows for GUMS, read by the same rules as SystemRows; the s32 rows become 32-byte text
        /// counters, and the i and 6 rows become address counters.
        /// </summary>
        static readonly Row[] UserRows = {
            R("strntsum", "t", TRANS, "Transaction time"), R("strntmax", "m", TRANS, "Longest transaction"),
            R("scthrtimbas", "g", MISC, "Time base of the elapsed times (ticks a second)"),
            R("strntbox", "g", TRANS, "Transaction time box"),
            R("smarktim*8", "t", STATS, "Mark time"), R("smarkcnt*8", "c", STATS, "Mark count"),
            R("strntdet*24", "c", TRANS, "Transaction time detail"),
            R("slOWNR", "g", CONNECTIONS, "Task id of the connection"), R("sisolev", "g", TRANS, "Isolation level"),
            R("sctops", "x", MISC, "Operation flags"), R("sctstate", "x", MISC, "State"),
            R("sabnlog", "g", TRANS, "Abandoned log"), R("strntcnt", "c", TRANS, "Transactions timed"),
            R("sctutrbeg", "c", TRANS, "Transactions begun"), R("sctutrend", "c", TRANS, "Transactions ended"),
            R("sctutrabt", "c", TRANS, "Transactions aborted"), R("snbrfile", "g", DATIDX, "Files open"),
            R("slogtime", "d", CONNECTIONS, "Logon time"), R("srqstime", "d", CONNECTIONS, "Time of the last request"),
            R("srqsfunc", "g", CONNECTIONS, "Function of the last request"), R("srqssubf", "g", CONNECTIONS, "Sub-function of the last request"),
            R("sactflag", "g", CONNECTIONS, "Active request"), R("sct_trdflg", "x", MISC, "Thread flags"),
            R("sabnflg", "x", TRANS, "Abandon flags"), R("sctusrprf", "x", MISC, "User profile"),
            R("sctumxfil", "g", DATIDX, "Files limit"), R("scthghfil", "g", DATIDX, "Files high mark"),
            R("sloktry", "c", LOCKS, "Lock requests"), R("slokhlk", "c", LOCKS, "Locks hlk"),
            R("slokblk", "c", LOCKS, "Locks blocked"), R("slokhbk", "c", LOCKS, "Locks hbk"),
            R("slokdlk", "c", LOCKS, "Deadlocks"), R("slokdny", "c", LOCKS, "Locks denied"),
            R("slokfre", "c", LOCKS, "Locks on free records"), R("slokrel", "c", LOCKS, "Locks released"),
            R("slokcur", "g", LOCKS, "Locks held now"), R("sblkcur", "g", LOCKS, "Lock requests blocked now"),
            R("sctstat2", "x", MISC, "State 2"), R("slokkil", "c", LOCKS, "Locks killed"),
            R("sipaddr", "i", CONNECTIONS, "IPv4 address"), R("sip6addr", "6", CONNECTIONS, "IPv6 address"),
            R("snodname", "s32", CONNECTIONS, "Node name"), R("sct_userid", "s32", CONNECTIONS, "User id"),
        };

        /// <summary>
        /// Rows for GFMS; this is the only table passed to AddRows with inPerfMon false, so every
        /// file counter is created with that flag off.
        /// </summary>
        static readonly Row[] FileRows = {
            R("phyrec", "g", DATIDX, "Physical size"), R("numrec", "g", DATIDX, "Records"),
            R("sernum", "g", DATIDX, "Serial number"), R("nument", "g", DATIDX, "Entries"),
            R("hghtrn", "g", TRANS, "Highest transaction"), R("tstamp", "g", DATIDX, "Time stamp"),
            R("mxfilz", "g", DATIDX, "Maximum file size"),
            R("fredops", "c", RW, "Read operations"), R("fredbyt", "c", RW, "Bytes read"),
            R("fwrtops", "c", RW, "Write operations"), R("fwrtbyt", "c", RW, "Bytes written"),
            R("scthrtimbas", "g", MISC, "Time base of the elapsed times (ticks a second)"),
            R("mhghbyt", "g", DATIDX, "High byte"), R("fredtim", "t", RW, "Read time"), R("fwrttim", "t", RW, "Write time"),
            R("idxhgt", "g", DATIDX, "Index height"), R("fileid", "g", DATIDX, "File id"),
            R("servid", "g", DATIDX, "Server id"), R("timeid", "g", DATIDX, "Time id"),
            R("nodsiz", "g", DATIDX, "Node size"), R("reclen", "g", DATIDX, "Record length"),
            R("logtyp", "g", DATIDX, "Log type"), R("maxkbl", "g", DATIDX, "maxkbl"), R("maxkbn", "g", DATIDX, "maxkbn"),
            R("filtyp", "g", DATIDX, "File type"), R("keylen", "g", DATIDX, "Key length"),
            R("kmem", "g", DATIDX, "Key member"), R("nmem", "g", DATIDX, "Members"), R("suptyp", "g", DATIDX, "Superfile type"),
            R("maxmrk", "g", DATIDX, "maxmrk"), R("hdrseq", "g", DATIDX, "Header sequence"),
            R("floktry", "c", LOCKS, "Lock requests"), R("flokhlk", "c", LOCKS, "Locks hlk"),
            R("flokblk", "c", LOCKS, "Locks blocked"), R("flokhbk", "c", LOCKS, "Locks hbk"),
            R("flokdlk", "c", LOCKS, "Deadlocks"), R("flokdny", "c", LOCKS, "Locks denied"),
            R("flokfre", "c", LOCKS, "Locks on free records"), R("flokrel", "c", LOCKS, "Locks released"),
            R("flokcur", "g", LOCKS, "Locks held now"), R("fblkcur", "g", LOCKS, "Lock requests blocked now"),
            R("datlmt", "g", CACHE, "Data cache limit"), R("datspl", "g", CACHE, "Data cache spill"),
            R("bufcnt", "g", CACHE, "Index buffers in use"), R("datcnt", "g", CACHE, "Data cache pages in use"),
            R("numchn", "g", DATIDX, "Channels"), R("fusrcnt", "g", CONNECTIONS, "Users of the file"),
            R("memcnt", "g", DATIDX, "Member count"), R("hghcnt", "g", DATIDX, "High count"),
            R("flokkil", "c", LOCKS, "Locks killed"), R("contents", "x", MISC, "Contents"),
            R("segmax", "g", DATIDX, "Segments limit"), R("seglst", "g", DATIDX, "Last segment"),
            R("updflg", "g", DATIDX, "Update flag"), R("ktype", "g", DATIDX, "Key type"),
            R("autodup", "g", DATIDX, "Automatic duplicates"), R("deltyp", "g", DATIDX, "Delete type"),
            R("keypad", "g", DATIDX, "Key padding"), R("flflvr", "g", DATIDX, "File byte order"),
            R("flalgn", "g", DATIDX, "File alignment"), R("flpntr", "g", DATIDX, "File pointer size"),
            R("filename", "s256", DATIDX, "File name"),
        };

        /// <summary>
        /// Rows for SQLS; sctmemhgh and sctmemsum share names with system rows but are read from
        /// the SQLS struct and carry their own descriptions.
        /// </summary>
        static readonly Row[] SqlRows = {
            R("sctmemhgh", "g", MEMORY, "SQL memory high mark"), R("sctmemsum", "g", MEMORY, "SQL memory in use"),
            R("sctdscrqs", "c", SQLCAT, "dsc cache requests"), R("sctdschit", "c", SQLCAT, "dsc cache hits"),
            R("sctsscrqs", "c", SQLCAT, "ssc cache requests"), R("sctsschit", "c", SQLCAT, "ssc cache hits"),
            R("sctmemcnt", "g", MEMORY, "SQL memory count"),
            R("sctdsctot", "g", SQLCAT, "dsc cache entries"), R("sctdschgh", "g", SQLCAT, "dsc cache high mark"),
            R("sctdscmax", "g", SQLCAT, "dsc cache limit"),
            R("sctssctot", "g", SQLCAT, "ssc cache entries"), R("sctsschgh", "g", SQLCAT, "ssc cache high mark"),
            R("sctsscmax", "g", SQLCAT, "ssc cache limit"),
            R("sctdyn", "g", SQLCAT, "dyn"), R("sctsta", "g", SQLCAT, "sta"), R("sctloc", "g", SQLCAT, "loc"),
            R("sctlsctot", "g", SQLCAT, "lsc cache entries"), R("sctlschgh", "g", SQLCAT, "lsc cache high mark"),
            R("sctlscmax", "g", SQLCAT, "lsc cache limit"),
            R("sctlscrqs", "c", SQLCAT, "lsc cache requests"), R("sctlschit", "c", SQLCAT, "lsc cache hits"),
            R("sctidxonly", "c", SQLCAT, "Index only reads"), R("sctidxrec", "c", SQLCAT, "Index and record reads"),
        };

        /// <summary>
        /// The entries of the IOPERFORMANCEX array, by position.
        /// </summary>
        static readonly string[] IoPerfNames = { "Read operations", "Bytes read", "Write operations", "Bytes written" };

        /// <summary>
        /// Function names by the number the function snapshot reports (0 is the summary entry).
        /// </summary>
        static readonly string[] FunctionNames = { "Summary", "InitISAMXtd", "CLISAM", "cttestfunc", "ctklusr", "STPUSR",
            "SYSCFG", "USERLIST", "USERINFO", "ctGetConnectionInfo", "SETNODE", "ctSNAPSHOT", "IOPERFORMANCEX", "CTSQLCTL",
            "OPNFIL", "CLSFIL", "OPNRFIL", "CLRFIL", "GETFIL", "GETIFIL", "GETDODA", "FRSVREC", "NXTVREC", "REDVREC", "REDRECPOS",
            "ctFILWCD", "CTHIST", "ctGetOpenFiles", "ctGetFileUsers", "ctGetFileLocks",
            "SYSMON", "ctMEMSTAT", "ctQUIET", "STPSRVX", "ctReplAgentOp", "SA_LOGON", "SA_LOGOF", "SA_USERS", "SA_GROUP" };

        /// <summary>
        /// Chains to the parameterless constructor first, then builds Counters for the given type;
        /// a type not listed in the switch leaves Counters empty.
        /// </summary>
        public ServerCounters(COUNTERS_TYPE type) : this()
        {
            // Categories is shared by all instances; the count check fills it on the first
            // construction only, so later instances add no duplicates.
            if (Categories.Count == 0) InitializeCategories();
            // Set before the switch because AddRows stamps every counter with cType.
            cType = type;
            Counters = new IndexedList();
            switch (type)
            {
                // Each snapshot type pairs a struct with its row table; a row naming a field the
                // struct lacks fails in GetField.
                case COUNTERS_TYPE.SYSTEM_SNAPSHOT: AddRows(typeof(SystemSnapshotInfo), SystemRows, true); break;
                case COUNTERS_TYPE.USER_SNAPSHOT: AddRows(typeof(GUMS), UserRows, true); break;
                case COUNTERS_TYPE.FILE_SNAPSHOT: AddRows(typeof(GFMS), FileRows, false); break;
                case COUNTERS_TYPE.SQLS_SNAPSHOT: AddRows(typeof(SQLS), SqlRows, true); break;
                case COUNTERS_TYPE.IO_PERF:
                    foreach (string name in IoPerfNames)
                        Counters.Add(new Counter(type, RW, name, typeof(uint), 0, FORMAT.INTDEC, true, false, false));
                    break;
                case COUNTERS_TYPE.FUNCTIONS:
                    // Counters[n] is function number n; 256 and up are the negative numbers (-n + 0x100).
                    for (int n = 0; n < 512; n++)
                    {
                        // Names come from FunctionNames while n is below its 39 entries, so n 11
                        // is ctSNAPSHOT; n 39 to 255 get "Function n"; from 256 on the name shows
                        // the negative number, so n 300 reads "Function -44".
                        string name = n < FunctionNames.Length ? FunctionNames[n] : n < 256 ? "Function " + n : "Function -" + (n - 256);
                        // Every slot gets a counter even without a name, so Counters index n
                        // always stays function slot n.
                        Counters.Add(new Counter(type, STATS, name, typeof(int), 0, FORMAT.INTDEC, true, false, false));
                    }
                    break;
                case COUNTERS_TYPE.SYSTEM_CONFIG:
                    // Enum.GetValues returns the values sorted, so the counters follow the numeric
                    // order of SYSCFG_IDX; cfgLAST is skipped.
                    foreach (SYSCFG_IDX idx in Enum.GetValues(typeof(SYSCFG_IDX)))
                        if (idx != SYSCFG_IDX.cfgLAST) AddConfig(idx, 0);
                    // Adds a second counter on cfgFEACHK2, this time with a bit mask; AddConfig
                    // turns it into the yes/no GETCONNINFO row, while the loop has already added
                    // the plain hex row for the same index.
                    AddConfig(SYSCFG_IDX.cfgFEACHK2, ctmon.GETCONNINFO);
                    break;
            }
        }

        void AddRows(Type snap, Row[] rows, bool inPerfMon)
        {
            foreach (Row row in rows)
            {
                // sctlokdet*16 splits into the field name sctlokdet and a count of 16; a name
                // without a star gives a count of 1.
                string[] parts = row.Name.Split('*');
                int count = parts.Length > 1 ? int.Parse(parts[1]) : 1;
                // NonPublic is included so private struct fields are found too; the field's
                // declared type becomes the counter type unless the kind overrides it below.
                Type type = snap.GetField(parts[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FieldType;
                int length = 0;
                FORMAT format = FORMAT.INTDEC;
                // Only the first letter selects the format; c and g keep INTDEC.
                switch (row.Kind[0])
                {
                    // Elapsed times and their high marks share the ELAP_TIME_SEC format.
                    case 't': case 'm': format = FORMAT.ELAP_TIME_SEC; break;
                    case 'x': format = FORMAT.INTHEX; break;
                    case 'd': format = FORMAT.DATE; break;
                    case 'i': format = FORMAT.IP_ADDRESS; break;
                    // Address and text rows are read as bytes; for s128 the length becomes 128,
                    // while 6 keeps length 0.
                    case '6': format = FORMAT.IP6_ADDRESS; type = typeof(byte); break;
                    case 's': format = FORMAT.CHAR; type = typeof(byte); length = int.Parse(row.Kind.Substring(1)); break;
                }
                // Only counts and elapsed times are shown per second; m is a time high mark and
                // stays absolute, and the last Counter argument gets the opposite flag.
                bool perSecond = row.Kind == "c" || row.Kind == "t";
                for (int i = 0; i < count; i++)
                {
                    // A starred row yields indexed names and descriptions, from sctchkpnt[0] with
                    // "Checkpoints [0]" through sctchkpnt[7] with "Checkpoints [7]".
                    string name = count > 1 ? parts[0] + "[" + i + "]" : parts[0];
                    Counter counter = new Counter(cType, row.Cat, name, type, length, format, perSecond, inPerfMon, !perSecond);
                    counter.ShortDesc = counter.LongDesc = count > 1 ? row.Desc + " [" + i + "]" : row.Desc;
                    Counters.Add(counter);
                }
            }
        }

        void AddConfig(SYSCFG_IDX idx, long bitMask)
        {
            int i = (int)idx;
            // Drops the first three characters, the cfg prefix, so cfgSRV_MODEL becomes SRV_MODEL
            // with the description "srv model".
            string name = idx.ToString().Substring(3);
            // Category by index range: below 128 CONFIG, 128 to 160 COMP_TIME, 161 to 182 APP, 183
            // to 191 VERSION, 192 and up DYN_SYS_RES; for example, index 170 is APP and is shown
            // as yes or no.
            COUNTER_CATEGORY cat = i < 128 ? COUNTER_CATEGORY.CONFIG : i < 161 ? COUNTER_CATEGORY.COMP_TIME : i < 183 ? COUNTER_CATEGORY.APP
                : i < 192 ? VERSION : COUNTER_CATEGORY.DYN_SYS_RES;
            // Only indexes 128 to 182, the compile time and application ranges, default to yes/no.
            FORMAT format = i >= 128 && i < 183 ? FORMAT.YES_NO : FORMAT.INTDEC;
            string desc = name.Replace('_', ' ').ToLower();
            // The overrides run in order, and later ones win over the range defaults and over
            // earlier overrides.
            if (idx == SYSCFG_IDX.cfgDISKIO_MODEL || idx == SYSCFG_IDX.cfgSRV_MODEL) { cat = COUNTER_CATEGORY.SRV_IMPL; format = FORMAT.INTDEC; }
            if (idx == SYSCFG_IDX.cfgBROADCAST_PORT || idx == SYSCFG_IDX.cfgBROADCAST_DATA || idx == SYSCFG_IDX.cfgBROADCAST_INTERVAL) cat = COUNTER_CATEGORY.BROADCAST;
            // Version and port rows keep their range category and change only their format.
            if (idx == SYSCFG_IDX.cfgVERSIONID || idx == SYSCFG_IDX.cfgVERSIONID_BASE) format = FORMAT.VERSION_ID;
            if (idx == SYSCFG_IDX.cfgVERSIONID2) format = FORMAT.VERSION_ID2;
            if (idx == SYSCFG_IDX.cfgPORTID) format = FORMAT.PORT_ID;
            // The feature flags rows: the one the configuration tab decodes in a tooltip is read as hex.
            if (idx == SYSCFG_IDX.cfgFEACHK) { cat = FEATURE; format = FORMAT.INTHEX_NO_PREFIX; desc = "feature flags"; }
            // cfgFEACHK2 lands here with either mask; with the GETCONNINFO mask, the next line
            // then replaces name, format and description but keeps the FEATURE category.
            if (idx == SYSCFG_IDX.cfgFEACHK2 || idx == SYSCFG_IDX.cfgCFGCHK) { cat = FEATURE; format = FORMAT.INTHEX; }
            // Compares the mask, not the index, so only the extra counter added by the constructor
            // is renamed; the loop's cfgFEACHK2 passes 0 and keeps the name FEACHK2.
            if (bitMask == ctmon.GETCONNINFO) { name = "GETCONNINFO"; format = FORMAT.YES_NO; desc = "connection info call supported"; }
            // Every configuration counter is an int that is not per second and not in the
            // performance monitor; idx and bitMask are passed through, so the two cfgFEACHK2
            // counters stay distinct.
            Counter counter = new Counter(COUNTERS_TYPE.SYSTEM_CONFIG, cat, name, typeof(int), 0, format, false, false, true, idx, bitMask);
            counter.ShortDesc = counter.LongDesc = desc;
            // Appended, so configuration counters keep the order in which AddConfig was called.
            Counters.Add(counter);
        }

        static void InitializeCategories()
        {
            // Matched to COUNTER_CATEGORY by position, so the array needs one entry per value
            // below SIZE_OF_CATEGORIES_ENUM, in enum order; a shorter array throws, and a
            // reordered enum would mislabel categories.
            string[] descriptions = { "None", "Reads / writes", "Locks", "Miscellaneous", "Logs", "Data / index files",
                "Transactions", "Non-transaction", "Synchronization", "ISAM", "Memory", "Internal", "SQL",
                "Dynamic system resources", "Server implementation", "Compile time", "Application", "Configuration",
                "Features", "Statistics", "Version", "Broadcast", "Cache", "Connections", "File operations" };
            // Category 0, None, is the only one created with false as its third argument.
            for (int i = 0; i < (int)COUNTER_CATEGORY.SIZE_OF_CATEGORIES_ENUM; i++)
                Categories.Add(new Category((COUNTER_CATEGORY)i, descriptions[i], i != 0));
        }
    }
}
