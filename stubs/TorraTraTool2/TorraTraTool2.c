/*
 * TorraTraTool2.c - a stand-in for the maker's native client library (TorraTraTool2.dll) and
 * for the database server it talks to. It is not the real library: the "server" lives in the
 * calling program's own process (no network, no second process). Its state is read from the
 * folder named by the environment variable TORRATRA_SERVER_DIR and changed by the calls the
 * program makes. Built by TorraTra/TorraTra.csproj into libTorraTraTool2.so; Mono loads it
 * for DllImport("TorraTraTool2.dll"). Only functions the C# code calls are written here.
 *
 * The server folder (plain text, one item a line; '#' starts a comment line; a file is read
 * again when it changes):
 *
 *   server.txt   the server settings, "key value" a line:
 *     name NAME            server name matched by InitISAMXtd (case-insensitive)
 *     port N               ISAM port, matched by "#N"; "NAME@host" / "#N@host": any host is
 *                          taken as this machine
 *     version A.B.C        server version (SYSCFG version id, see below)
 *     ssl off|on|required  SSL logons refused / allowed / the only ones allowed (default off)
 *     sslcert FILE         when set, an SSL logon's certificate (its file name part), if it gives one
 *                          (Peer Authentication; Basic gives none), must be FILE
 *                          (an SSL logon: server name + "^fssltcp", the certificate given before
 *                          by ctSetCommProtocolOption option 1; the connection's comm is SSLTCP)
 *     files N              configured file limit (SYSCFG cfgFILES)
 *     connections N        configured connection limit (cfgUSERS, cfgCONNECTIONS, cfgMAX_CONNECT);
 *                          a logon beyond it is refused with 11
 *     deadclient N         dead client interval in seconds (cfgDEAD_CLIENT_INTERVAL)
 *     sql on|off           the server runs SQL (CTSQLCTL answers; default off)
 *     sqlcache D S L       SQL cache limits shown by the SQL snapshot (sctdscmax, sctsscmax, sctlscmax)
 *     user NAME PASSWORD   a user allowed to log on (names case-insensitive, passwords exact)
 *     group NAME DESCRIPTION   a group of users (SA_GROUP)
 *     member USER GROUP    USER (a user line before) belongs to GROUP; the members of group ADMIN are
 *                          the administrators (SA_LOGON, SA_USERS, SA_GROUP, STPSRVX)
 *     cfg INDEX VALUE      any other configuration value, at its SYSCFG array index (cfg 239, the
 *                          feature flags: given without 4 (GETCONNINFO), the server does not say it
 *                          has ctGetConnectionInfo)
 *
 *   clients.txt  connections of other clients, one connection a line of key=value words:
 *     user=NAME node=NODE addr=IPv4-or-IPv6 comm=PROTOCOL logon=YYYY-MM-DDTHH:MM:SS
 *     last=FUNCTION mem=BYTES files=a.dat,b.dat locks=a.dat:OFFSET[:TYPE],...
 *     (all optional; without user, a connection with no user name, as the server's own are;
 *     files and locks are the files they hold open (their file numbers
 *     0, 1, ... in that order) and their record locks, TYPE the lock type number, default 9 (write).
 *     They get task ids when the file is read; a killed one stays gone until the file changes.
 *
 *   data files   any file NAME.EXT beside a definition NAME.def (no subfolders; names are relative
 *     to the folder). A record a line, its field values in definition order separated by '|' (blank
 *     and '#' lines hold no record); a record's position (recbyt) is the byte offset of its line.
 *     Its indexes are the members 0, 1, ... of NAME.idx, which is no file: keys come from the records.
 *
 *   NAME.def     the definition of NAME.EXT, a line each:
 *     record fixed|variable      fixed (default) or variable-length records
 *     flags N                    header flags (GETFIL ctHFILEFLAGS; the monitor hides files with 1)
 *     super N                    superfile type of the file and its indexes (ctGetOpenFiles suptyp,
 *                                GFMS suptyp): 1 host, 2 member (default 0: none)
 *     field NAME TYPE [LENGTH]   TYPE one of INT1 UINT1 INT2 UINT2 INT4 UINT4 INT8 FLOAT DOUBLE FSTRING
 *                                STRING VSTRING BINARY TIME4 (type codes 1..14); LENGTH (at most 256) for
 *                                FSTRING and BINARY, the maximum for STRING and VSTRING; fixed fields first
 *     index NAME dup|nodup F1[+F2...]   an index over fixed-length fields, a segment a field
 *     A record image (record reads, CTHIST) is the fields one after another: integers, FLOAT, DOUBLE
 *     little-endian; TIME4 written YYYY-MM-DDTHH:MM:SS (UTC) or as seconds; FSTRING zero-padded to
 *     LENGTH; STRING zero-terminated; VSTRING a 2-byte length and the bytes; BINARY written as hex.
 *     A key is its fields' bytes one after another; as a CTHIST target its text is the field values
 *     joined by '|'. GETDODA's fadr: the field's offset with variable fields at their maximum length.
 *
 *   history.txt  the transaction log of the folder's files, oldest first, a change a line (the
 *     lines of one transaction share TRANNO):
 *     TIME TRANNO TYPE FILE POS USER NODE TASK | RECORD
 *     TIME YYYY-MM-DDTHH:MM:SS (UTC); TYPE add, update or delete; FILE the data file; POS the record's
 *     position; TASK the user number; RECORD as in the data file (add, update: the new record; delete:
 *     the deleted one). Its log entries: add -> new image (type 12); update -> old image (14: the
 *     record of the latest earlier line of that file and position, if any) and new image (12);
 *     delete -> old image (13). Index entries, for each index whose key changed: delete key (4) of the
 *     old record, add key (2) of the new one.
 *
 *   snapshot.txt written, not read: ctSNAPSHOT opcode 23 appends a block of plain text lines:
 *     snapshot YYYY-MM-DDTHH:MM:SS task N user NAME          (UTC; the caller's connection)
 *     connections N peak N calls N memory BYTES high BYTES
 *     io reads N bytes N writes N bytes N opens N closes N
 *     function NUMBER NAME calls N time MICROSECONDS         (a line for each timed function with calls)
 *   memory file  written, not read: the file ctMEMSTAT SCREEN_TRACKING names (relative: in the folder)
 *     gets a line each call: YYYY-MM-DDTHH:MM:SS KIND ALLOCATED INUSE ... (the counters chosen, UTC)
 *
 * Counters (counted by the stand-in from its own work, since the library was loaded):
 *   calls: every call of a server function (scttot_call); elapsed times from a monotonic clock in
 *   microseconds (scthrtimbas = 1000000): selapwrktim = time inside calls, selapsrvtim = since the
 *   first call; memory = what it holds for instances and its own connections (high mark kept);
 *   io: each line read from a folder file is one read (its bytes), each snapshot.txt append one
 *   write; opens / closes of folder files (sphyopncnt, sphyclscnt); files and locks of the
 *   connections as listed; sctdatfls: the files ctQUIET flushed. Fields it has no value for are 0.
 *
 * ctSNAPSHOT(opcode, rqstdesc, buffer, buflen): 1 system snapshot (SystemSnapshotInfo, 1928
 * bytes), 2 user snapshot of the caller's connection (GUMS, 576), 3 of the task id in rqstdesc as
 * decimal text, 4 file snapshot of the server file number in rqstdesc (GFMS, 640), 5 function
 * times (WRKSTT entries of 16 bytes: entry 0 cnt = n, entries 1..n = function number, calls, time), 7 start
 * function timing (nests), 8 stop, 9 clear, 23 log to snapshot.txt. A call is timed when timing
 * is on all through it (the start, stop and clear calls themselves are not); the starts a connection
 * has not stopped end with it (logoff, kill, stop); sct_diagflg has
 * 0x10000000 while timing is on. Snapshots: client_ver = server_ver = 21, fixlen = the size,
 * sflvr = 2 (not 1: no reversing), salgn 8, spntr 8.
 * IOPERFORMANCEX: unsigned int[32] = read operations, bytes read, write operations, bytes written.
 *
 * Files: file numbers belong to the connection (0..63). OPNFIL opens one file, OPNRFIL a data file
 * and its indexes at the numbers after it (number < 0: the lowest free ones; returns the number or
 * -1); CLSFIL closes one number, CLRFIL the data file and its indexes. The server keeps an entry for
 * each file a connection holds open (the program's own and those clients.txt lists); its number, the
 * server file number, is ctGetOpenFiles's filno and what ctSNAPSHOT 4 takes. ctGetOpenFiles status:
 * for one connection its own file number, for all (-1) the open modes (filmod bits) together.
 * ctGetFileUsers: the connections holding the file (ufilno: their number); ctGetFileLocks: the locks
 * clients.txt lists on it (waitcnt 0). GFMS: size and time of the data file, records (data file) or
 * entries (index: records times indexes), count, bytes and time of the record reads, record and key
 * length, file type, members (indexes - 1), locks and users now.
 * Record reads: FRSVREC first, NXTVREC next (first without a current record), REDVREC the current,
 * REDRECPOS the record whose line starts at recbyt (it becomes the current one). Each line read from a
 * folder file counts as a read of the server (and of the file for record reads).
 * ctFILWCD(mask, 1 first | 2 next): the data files matching the mask, in name order,
 * each with the folder's path before it (TORRATRA_SERVER_DIR/NAME); a file name given with that
 * path (to ctFILWCD and the other functions) is the name without it.
 * CTHIST(filno, target, buf, recbyt, bufsiz, mode): 0x0002 first chooses the entries and gives the
 * first, 0x0004 next gives the next, 0x0200 ends. Mode: 0x2000 index entries, else data entries (0x1000;
 * both: 613); exactly one criterion (625): 0x0040 position = recbyt, 0x0080 key = target, 0x0010
 * user and/or 0x0020 node = target (both: "USER|NODE"), an empty or NULL target matches all; 0x0100 net
 * change only (key or position only, else 624): the newest matching entry alone; 0x0008 forward:
 * oldest first, else newest first; 0x0001, 0x4000, 0x8000 change nothing. filno -1: all files; a data
 * file's number: its entries; an index's number: that index's (index entries only, else 615).
 * An entry in buf: the 44-byte HistoryHeader (tranno2/tranno and rechgh/recbyt: high/low halves of
 * TRANNO and POS; lognum 1; logpos the line's offset in history.txt; imglen; trntim; trnfil the file's
 * number in the log by first appearance; membno the index number, 0 when one index was asked for;
 * imgmap: high byte the file type 0x0200 fixed / 0x0800 variable data, 0x0400 index, 0x0100 key delete,
 * low byte the record header length: 10 for variable-length records (mark 0xFAFA, 0xFDFD for a
 * delete; total and used length, 4 bytes each); trntyp; trnusr = TASK), the image (record or key),
 * "USER|NODE\0", the file name (NAME.idx for keys) and "\0".
 * CTSQLCTL: see the function.
 *
 * Events: a logon (InitISAMXtd, SA_LOGON), a logoff (CLISAM, SA_LOGOF, STPUSR, UNRCTREE of a logged on
 * instance), a killed connection (ctklusr), a ctQUIET and a STPSRVX each put a text message with its
 * code (1 logon, 2 logoff, 3 killed, 4 quiesce, 5 stop) in the queue (MAXMSG, the oldest goes) of each
 * active monitor. SYSMON(0 main | 1 performance, timeout, buffer, buflen): the first call of a
 * connection makes it that monitor's reader (another connection's call then gets 560); a call returns
 * the next message with its code, waiting up to timeout seconds (-1: no limit; 156 when none came);
 * SYSMON 100 / 101 cancels that monitor: its reader's waiting call (or else its next call) returns 128
 * with "... monitor cancelled", its queue empties, the next caller becomes its reader. It ends too with its reader's
 * connection (the waiting call returns 7). 760: the message is longer than buflen (it stays queued).
 * ctQUIET(filespec, timeout, action): see the function. While a block is in force, the calls it holds
 * up, of connections other than the one that set it, are refused at once with 827: logons
 * (InitISAMXtd, SA_LOGON) by QT logons or API, file opens
 * (OPNFIL, OPNRFIL) by QT files, log files or API, every other call by API except CLISAM, STPUSR,
 * cttestfunc, SYSMON, ctQUIET, STPSRVX and SA_LOGOF. Transactions: none are made here.
 * STPSRVX(user, password, server, delay): an administrator's; after delay seconds the server stops:
 * every connection ends (listed clients too), blocks and monitors with them; logons get 133 and calls
 * 7 until server.txt changes, which starts it again.
 * ctMEMSTAT: 1 memory by kind (instances, connections, files, buffers (CTHIST scans), messages (SYSMON
 * queues)); 4 "+KIND,-KIND,+ALL,-ALL" chooses counters; 3 appends them to the memory file.
 * SA_LOGON (an administrator's InitISAMXtd), SA_LOGOF, SA_ERROR (the error of the instance's last
 * call), SA_USERS / SA_GROUP action 1 (list): the settings' users / groups as a linked list
 * (_saUSRI 512 bytes, _saGRPI 176) at info->usr_next / grp_next, kept until the next list call.
 * ctReplAgentOp: no replication agent runs here: 454.
 *
 * Numbers and encodings:
 *   - times in connection info are seconds since 1970-01-01 00:00 UTC; 0 = never (no
 *     transactions yet). Current time = time of the query; request time = the connection's last
 *     call; the flag is 1 while a call of that connection runs.
 *   - SYSCFG version id: major >= 10: 0xC0000000 | (major - 10) << 25 | minor << 20 | build;
 *     major 9: (160 + 9) << 24 | minor << 20 | build; lower: (160 + major) << 24 | minor << 12 | build.
 *     cfgPORTID is the platform code 0x22DDDD22 (Linux), not the port number.
 *   - addresses are stored in network byte order; the program's own connections are 127.0.0.1.
 *   - the "last function" number is the position (from 1) of the function name in fn_names[].
 *   - byte order: this stand-in writes native (little-endian) values; revobj reverses the len
 *     bytes at tp as one object (ctmon.RevInt16/32/64 use it for 2-, 4- and 8-byte integers).
 *
 * Error codes:
 *   0 success; 7 connection invalid (never logged on, logged off, killed or stopped);
 *   1 ctThrdAttach before ctThrdInit;
 *   11 connection, instance or open files limit reached; 101 no connection with that task id (ctklusr,
 *   USERINFO, ctSNAPSHOT 3; ctGetOpenFiles: 97) or, for record reads, end of file; 12 no such file;
 *   22 file number not open or out of range (ctSNAPSHOT 4: server file number); 46 file number in use;
 *   128 no more names (ctFILWCD); 153 record longer than the buffer; 160 no record at that position
 *   or no current record; 408 no definition (NAME.def) for the file; CTHIST: 611 no history.txt,
 *   612 next before first, 613 / 615 / 624 / 625 see CTHIST, 618 no more entries, 620 buffer too small,
 *   627 neither first, next nor terminate; 37 snapshot.txt cannot be written;
 *   749 unknown SQL control option (CTSQLCTL of an SQL server);
 *   133 no such server (name / #port not the folder's, or no folder); 450 unknown user;
 *   451 wrong password; 454 service not supported; 518 instance registered already;
 *   519 no such instance; 166 instance already logged on; 760 truncated (buffer too small);
 *   1104 SSL logon refused (SSL off, wrong certificate, or SSL required but not asked);
 *   1..5 SYSMON message codes, 156 SYSMON timeout, 128 SYSMON cancelled, 560 monitor active on
 *   another connection; 826 ctQUIET improper action (block and unblock together; 1 at byte 46),
 *   101 ctQUIET unblock with none of those blocks in force, 827 refused by a ctQUIET block;
 *   589 not an administrator; 133 also while the server is stopped.
 *
 * Instances: REGCTREE registers an instance (process wide) and makes it the calling thread's
 * current one; SWTCTREE switches; the current instance is per thread. A thread without one gets
 * its own "#n" instance. Each instance holds at most one connection; the error of its last call
 * sits at byte 46 of the block GETCTREE returns.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <dirent.h>
#include <fnmatch.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define MAXINST 64
#define MAXCONN 512
#define MAXUSERS 64
#define CFGLMT 256
#define NAMELEN 32
#define MAXFH 64                /* file numbers of a connection */
#define MAXSF 128               /* files the server holds open */
#define MAXFLD 32               /* fields of a definition */
#define MAXIDX 8                /* indexes of a definition */
#define MAXSEG 12
#define IMGMAX 12288            /* longest record image */

enum { ERR_NOINIT = 1, ERR_CONN = 7, ERR_LIMIT = 11, ERR_FILNO = 22, ERR_WRITE = 37, ERR_NOTASK = 101,
    ERR_ACTIVE = 166, ERR_SERVER = 133, ERR_USER = 450, ERR_PASS = 451, ERR_NOSVC = 454, ERR_REGISTERED = 518,
    ERR_NOINST = 519, ERR_SQLOPT = 749, ERR_TRUNC = 760, ERR_SSL = 1104, ERR_NOFILE = 12, ERR_INUSE = 46,
    ERR_EOF = 101, ERR_END = 128, ERR_LONG = 153, ERR_POS = 160, ERR_NODEF = 408, ERR_NOLOG = 611,
    ERR_NOFIRST = 612, ERR_DATIDX = 613, ERR_NOIDX = 615, ERR_NOMORE = 618, ERR_HBUF = 620, ERR_NET = 624,
    ERR_CRIT = 625, ERR_HREQ = 627, ERR_TIMEOUT = 156, ERR_BUSY = 560, ERR_ADMIN = 589, ERR_IMPROPER = 826,
    ERR_BLOCKED = 827, ERR_BADCONN = 97 };

/* SYSCFG array indexes (SYSCFG_IDX in ServerCounters.TypesAndUpdate.cs) */
enum { cfgFILES = 0, cfgUSERS = 1, cfgCONNECTIONS = 100, cfgDEAD_CLIENT_INTERVAL = 121,
    cfgTHREADapp = 171, cfgVERSIONID = 184, cfgPORTID = 185, cfgMAX_CONNECT = 186,
    cfgMEMORY_USAGE = 192, cfgMEMORY_HIGH = 193, cfgLOGONS = 200, cfgNET_LOCKS = 201,
    cfgUSER_FILES = 205, cfgUSER_MEMORY = 206, cfgMAX_LOGONS = 209, cfgFEACHK2 = 239 };
#define GETCONNINFO 4
#define PORT_LINUX 0x22DDDD22   /* the platform code the monitor's PORT_ID format shows as Linux */
#define SNAPVER 21              /* snapshot layout version (client_ver, server_ver) */
#define SNAPFLVR 2              /* sflvr: values in the reader's own byte order (1 asks it to reverse) */
#define TIMBAS 1000000LL        /* scthrtimbas: elapsed times in microseconds */
#define TIMING_ACTIVE 0x10000000u       /* sct_diagflg bit while function timing is on */

struct user { char name[NAMELEN]; char pwd[NAMELEN]; char groups[256]; };     /* groups: "A,B" */
struct group { char name[NAMELEN]; char desc[64]; };

/* SYSMON message codes (the event kinds) */
enum { EV_LOGON = 1, EV_LOGOFF, EV_KILL, EV_QUIESCE, EV_STOP };
#define MAXMSG 64
#define MSGLEN 256

/* a SYSMON monitor: 0 main, 1 performance */
struct monitor {
    unsigned owner;             /* serial of the connection reading it; 0: not active */
    unsigned gen;               /* changes when it is cancelled or its reader goes */
    unsigned gone;              /* the reader it had when cancelled, until that one's next call */
    int n, first, code[MAXMSG];
    char msg[MAXMSG][MSGLEN];
};

/* ctQUIET action bits (ctmon.ctQT): what each one blocks, or unblocks, and its name */
enum { QT_FILES = 0x0002, QT_LOGON = 0x0010, QT_TRAN = 0x0020, QT_LOGFILES = 0x0100, QT_API = 0x4000,
    QT_FLUSH = 0x060000 };
static const struct { unsigned bit, blocks; const char *name; } qt_acts[] = {
    { 0x0002, QT_FILES, "files" }, { 0x0010, QT_LOGON, "logons" }, { 0x0020, QT_TRAN, "transactions" },
    { 0x0100, QT_LOGFILES, "log files" }, { 0x4000, QT_API, "API" },
    { 0x0800, QT_FILES, "files" }, { 0x0400, QT_LOGON, "logons" }, { 0x0200, QT_TRAN, "transactions" },
    { 0x1000, QT_FILES | QT_LOGFILES, "log files" }, { 0x8000, QT_API, "API" } };

/* a file definition (NAME.def) */
struct field { char name[NAMELEN]; int type, len, off; };
struct index { char name[64]; int dup, nseg, seg[MAXSEG]; };   /* seg: field numbers */
struct def {
    int ok;                     /* read from a definition */
    int variable, flags, super, reclen, nfld, nidx;     /* reclen: the fixed fields' length */
    struct field fld[MAXFLD];
    struct index idx[MAXIDX];
};

/* a file the server holds open for one or more connections */
struct sfile {
    int used;
    char name[256];
    int filtyp;                 /* 0 fixed data, 1 index, 2 variable data */
    struct def def;
    long long rdops, rdbyt, rdtim;      /* record reads */
};

/* a file number of a connection */
struct fh {
    short sf, dsf;              /* the server file + 1 (0: not open) and its data file's */
    short idx;                  /* index number, -1 for a data file */
    short mode;                 /* filmod */
    long long cur, nxt;         /* current record's position and the line after it (-1: none) */
};

struct settings {
    int loaded;
    char name[64];
    int port;
    int vmajor, vminor, vpatch;
    int ssl;                    /* 0 off, 1 on, 2 required */
    char sslcert[256];
    int files, connections, deadclient;
    int sql;
    int sqlcache[3];            /* dsc, ssc, lsc cache limits */
    int nusers, ngroups;
    struct user users[MAXUSERS];
    struct group groups[MAXUSERS];
    int cfgset[CFGLMT];
    int cfg[CFGLMT];
};

struct conn {
    int used;
    int external;               /* listed in clients.txt */
    unsigned serial;
    short task;
    short flags;                /* 1 while a call of this connection is running */
    int maxfil, userprof;       /* from InitISAMXtd */
    int logtim, rqstim, trntim;
    int nfiles, nlocks;
    int fn;
    int starts;                 /* function timing starts not yet stopped */
    unsigned ip4;
    unsigned ip6[4];
    long long mem;
    char node[NAMELEN], user[NAMELEN], comm[NAMELEN], rqst[NAMELEN];
    char files[512], locks[512];        /* as listed, for the open files and locks of later calls */
    struct fh fh[MAXFH];
};

struct inst {
    unsigned char gv[64];       /* the block GETCTREE returns; short at 46 = last error */
    int used;
    unsigned gen;
    char id[64];
    int conn;                   /* slot in server.conns or -1 */
    unsigned conn_serial;
    char node[NAMELEN];
    char cert[256];
    char wcd[256], wcdlast[256];        /* ctFILWCD: the mask and the last name given */
    int wcdon;
    unsigned char *hbuf;                /* CTHIST: the entries the first call chose */
    int *hoff, hn, hlen, hcap, hnext, hback, hon;
};

static struct {
    pthread_mutex_t mx;
    pthread_cond_t cv;          /* signalled on events, cancels, unblocks and connection ends */
    struct settings set;
    struct timespec set_mtime, cli_mtime;
    off_t set_size, cli_size;
    struct conn conns[MAXCONN];
    unsigned next_serial;
    short next_task;
    int peak_logons;
    long long peak_mem;
    struct inst inst[MAXINST];
    int nthreads;
    int thrd_init;
    long long calls, start_us, work_us;
    long long rdops, rdbyt, wrops, wrbyt, opens, closes;        /* the stand-in's own file work */
    int timing;                 /* function timing starts not yet stopped */
    unsigned timeset;           /* changes with each start, stop and clear */
    struct { unsigned cnt; long long tim; } fst[64];            /* by function number - 1 */
    struct sfile sf[MAXSF];
    struct monitor mon[2];
    time_t stop_at;             /* STPSRVX: when the server stops (0: not asked) */
    int stopped;
    unsigned qblock, qowner;    /* ctQUIET: the blocks in force and the serial of who set them */
    long long datfls;           /* files flushed by ctQUIET */
    unsigned memon;             /* ctMEMSTAT counters chosen (bit = kind) */
} srv = { PTHREAD_MUTEX_INITIALIZER, PTHREAD_COND_INITIALIZER };

static __thread int cur_slot = -1;
static __thread unsigned cur_gen;
static __thread int cur_fn;             /* the running call: function number, start, timing set */
static __thread long long cur_t0;
static __thread unsigned cur_timed;
static __thread short cur_refused;      /* the call was refused by a ctQUIET block */

/* function numbers (position from 1): new names go at the end; ServerCounters.CounterLists.cs
   FunctionNames holds a copy */
static const char *fn_names[] = { "InitISAMXtd", "CLISAM", "cttestfunc", "ctklusr", "STPUSR",
    "SYSCFG", "USERLIST", "USERINFO", "ctGetConnectionInfo", "SETNODE", "ctSNAPSHOT", "IOPERFORMANCEX",
    "CTSQLCTL", "OPNFIL", "CLSFIL", "OPNRFIL", "CLRFIL", "GETFIL", "GETIFIL", "GETDODA", "FRSVREC", "NXTVREC",
    "REDVREC", "REDRECPOS", "ctFILWCD", "CTHIST", "ctGetOpenFiles", "ctGetFileUsers", "ctGetFileLocks", "SYSMON",
    "ctMEMSTAT", "ctQUIET", "STPSRVX", "ctReplAgentOp", "SA_LOGON", "SA_LOGOF", "SA_USERS", "SA_GROUP", 0 };

static long long now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * TIMBAS + ts.tv_nsec / 1000;
}

static int fn_number(const char *fn)
{
    int i;
    for (i = 0; fn_names[i]; i++)
        if (!strcmp(fn_names[i], fn))
            return i + 1;
    return 0;
}

/* ---------------------------------------------------------------- folder */

static FILE *open_in_dir(const char *file, struct timespec *mt, off_t *sz, int *changed)
{
    char path[1024];
    struct stat st;
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    FILE *f;

    *changed = 0;
    if (dir == NULL || *dir == 0)
        return NULL;
    snprintf(path, sizeof(path), "%s/%s", dir, file);
    if (stat(path, &st) != 0) {
        *changed = mt->tv_sec != 0 || *sz != 0;
        mt->tv_sec = 0; mt->tv_nsec = 0; *sz = 0;
        return NULL;
    }
    if (st.st_mtim.tv_sec == mt->tv_sec && st.st_mtim.tv_nsec == mt->tv_nsec && st.st_size == *sz)
        return NULL;
    *mt = st.st_mtim;
    *sz = st.st_size;
    *changed = 1;
    if ((f = fopen(path, "r")) != NULL)
        srv.opens++;
    return f;
}

/* a line of a folder file, counted as one read */
static char *read_line(char *line, int n, FILE *f)
{
    if (fgets(line, n, f) == NULL)
        return NULL;
    srv.rdops++;
    srv.rdbyt += strlen(line);
    return line;
}

static void close_file(FILE *f)
{
    srv.closes++;
    fclose(f);
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

static void copy(char *dst, const char *src, size_t n)
{
    snprintf(dst, n, "%s", src ? src : "");
}

static void load_settings(void)
{
    char line[1024];
    int changed;
    FILE *f = open_in_dir("server.txt", &srv.set_mtime, &srv.set_size, &changed);
    struct settings *s = &srv.set;
    int i;

    if (!changed)
        return;
    if (srv.stopped) {          /* a stopped server starts again, with the listed clients */
        srv.stopped = 0;
        memset(&srv.cli_mtime, 0, sizeof(srv.cli_mtime));
        srv.cli_size = 0;
    }
    memset(s, 0, sizeof(*s));
    if (f == NULL)
        return;
    s->loaded = 1;
    while (read_line(line, sizeof(line), f)) {
        char *p = trim(line), *key, *val;
        if (*p == 0 || *p == '#')
            continue;
        key = strtok(p, " \t");
        val = strtok(NULL, "");
        val = val ? trim(val) : "";
        if (!strcasecmp(key, "name"))
            copy(s->name, val, sizeof(s->name));
        else if (!strcasecmp(key, "port"))
            s->port = atoi(val);
        else if (!strcasecmp(key, "version"))
            sscanf(val, "%d.%d.%d", &s->vmajor, &s->vminor, &s->vpatch);
        else if (!strcasecmp(key, "ssl"))
            s->ssl = !strcasecmp(val, "required") ? 2 : !strcasecmp(val, "on") ? 1 : 0;
        else if (!strcasecmp(key, "sslcert"))
            copy(s->sslcert, val, sizeof(s->sslcert));
        else if (!strcasecmp(key, "files"))
            s->files = atoi(val);
        else if (!strcasecmp(key, "connections"))
            s->connections = atoi(val);
        else if (!strcasecmp(key, "deadclient"))
            s->deadclient = atoi(val);
        else if (!strcasecmp(key, "sql"))
            s->sql = !strcasecmp(val, "on");
        else if (!strcasecmp(key, "sqlcache"))
            sscanf(val, "%d %d %d", &s->sqlcache[0], &s->sqlcache[1], &s->sqlcache[2]);
        else if (!strcasecmp(key, "user") && s->nusers < MAXUSERS) {
            char *n = strtok(val, " \t"), *pw = strtok(NULL, " \t");
            if (n) {
                copy(s->users[s->nusers].name, n, NAMELEN);
                copy(s->users[s->nusers].pwd, pw, NAMELEN);
                s->nusers++;
            }
        } else if (!strcasecmp(key, "group") && s->ngroups < MAXUSERS) {
            char *n = strtok(val, " \t"), *d = strtok(NULL, "");
            if (n) {
                copy(s->groups[s->ngroups].name, n, NAMELEN);
                copy(s->groups[s->ngroups].desc, d ? trim(d) : "", 64);
                s->ngroups++;
            }
        } else if (!strcasecmp(key, "member")) {
            char *u = strtok(val, " \t"), *g = strtok(NULL, " \t"), *l;
            for (i = 0; u && g && i < s->nusers; i++)
                if (!strcasecmp(s->users[i].name, u) && strlen(l = s->users[i].groups) + strlen(g) < 254)
                    sprintf(l + strlen(l), "%s%s", *l ? "," : "", g);
        } else if (!strcasecmp(key, "cfg")) {
            int i = -1, v = 0;
            if (sscanf(val, "%d %d", &i, &v) == 2 && i >= 0 && i < CFGLMT) {
                s->cfg[i] = v;
                s->cfgset[i] = 1;
            }
        }
    }
    close_file(f);
}

static short new_task(void)
{
    int i, clash;
    do {
        if (++srv.next_task <= 0)
            srv.next_task = 1;
        for (clash = 0, i = 0; i < MAXCONN; i++)
            if (srv.conns[i].used && srv.conns[i].task == srv.next_task)
                clash = 1;
    } while (clash);
    return srv.next_task;
}

static int count_list(const char *s)
{
    int n = 0;
    if (*s)
        for (n = 1; *s; s++)
            n += *s == ',';
    return n;
}

static void set_addr(struct conn *c, const char *a)
{
    struct in6_addr a6;
    if (inet_pton(AF_INET, a, &c->ip4) != 1) {
        c->ip4 = 0;
        if (inet_pton(AF_INET6, a, &a6) == 1)
            memcpy(c->ip6, &a6, 16);
    }
}

static void open_listed(struct conn *c);
static int count_conns(void);

static void load_clients(void)
{
    char line[2048];
    int changed, i;
    FILE *f = open_in_dir("clients.txt", &srv.cli_mtime, &srv.cli_size, &changed);

    if (!changed)
        return;
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].external)
            memset(&srv.conns[i], 0, sizeof(srv.conns[i]));
    if (f == NULL)
        return;
    while (read_line(line, sizeof(line), f)) {
        char *p = trim(line), *w, *save;
        struct conn c;
        struct tm tm;
        if (*p == 0 || *p == '#')
            continue;
        memset(&c, 0, sizeof(c));
        copy(c.comm, "TCPIP", NAMELEN);
        c.logtim = (int)time(NULL);
        for (w = strtok_r(p, " \t", &save); w; w = strtok_r(NULL, " \t", &save)) {
            char *v = strchr(w, '=');
            if (v == NULL)
                continue;
            *v++ = 0;
            if (!strcasecmp(w, "user")) copy(c.user, v, NAMELEN);
            else if (!strcasecmp(w, "node")) copy(c.node, v, NAMELEN);
            else if (!strcasecmp(w, "addr")) set_addr(&c, v);
            else if (!strcasecmp(w, "comm")) copy(c.comm, v, NAMELEN);
            else if (!strcasecmp(w, "last")) copy(c.rqst, v, NAMELEN), c.fn = fn_number(v);
            else if (!strcasecmp(w, "mem")) c.mem = atoll(v);
            else if (!strcasecmp(w, "files")) copy(c.files, v, sizeof(c.files));
            else if (!strcasecmp(w, "locks")) copy(c.locks, v, sizeof(c.locks));
            else if (!strcasecmp(w, "logon")) {
                memset(&tm, 0, sizeof(tm));
                if (strptime(v, "%Y-%m-%dT%H:%M:%S", &tm))
                    c.logtim = (int)timegm(&tm);
            }
        }
        for (i = 0; i < MAXCONN && srv.conns[i].used; i++)
            ;
        if (i == MAXCONN)
            break;
        c.used = c.external = 1;
        c.serial = ++srv.next_serial;
        c.task = new_task();
        c.rqstim = c.logtim;
        c.nfiles = count_list(c.files);
        c.nlocks = count_list(c.locks);
        srv.conns[i] = c;
        open_listed(&srv.conns[i]);
    }
    if (count_conns() > srv.peak_logons)
        srv.peak_logons = count_conns();
    close_file(f);
}

static void load(void)
{
    load_settings();
    if (!srv.stopped)
        load_clients();
}

/* ---------------------------------------------------------------- instances */

static struct inst *find_inst(const char *id)
{
    int i;
    for (i = 0; i < MAXINST; i++)
        if (srv.inst[i].used && id && !strcmp(srv.inst[i].id, id))
            return &srv.inst[i];
    return NULL;
}

static struct inst *add_inst(const char *id)
{
    int i;
    for (i = 0; i < MAXINST; i++)
        if (!srv.inst[i].used) {
            unsigned gen = srv.inst[i].gen + 1;
            memset(&srv.inst[i], 0, sizeof(srv.inst[i]));
            srv.inst[i].used = 1;
            srv.inst[i].gen = gen;
            srv.inst[i].conn = -1;
            copy(srv.inst[i].id, id, sizeof(srv.inst[i].id));
            return &srv.inst[i];
        }
    return NULL;
}

/* ends the instance's CTHIST scan */
static void hist_free(struct inst *in)
{
    free(in->hbuf);
    free(in->hoff);
    in->hbuf = NULL;
    in->hoff = NULL;
    in->hn = in->hlen = in->hcap = in->hnext = in->hon = 0;
}

static void make_current(struct inst *in)
{
    cur_slot = in ? (int)(in - srv.inst) : -1;
    cur_gen = in ? in->gen : 0;
}

/* the calling thread's instance; a thread without one gets its own (lock held) */
static struct inst *current(void)
{
    char id[32];
    struct inst *in;
    if (cur_slot >= 0 && srv.inst[cur_slot].used && srv.inst[cur_slot].gen == cur_gen)
        return &srv.inst[cur_slot];
    snprintf(id, sizeof(id), "#%d", ++srv.nthreads);
    in = add_inst(id);
    make_current(in);
    return in;
}

static short set_err(struct inst *in, short err)
{
    if (in)
        memcpy(in->gv + 46, &err, sizeof(err));
    return err;
}

/* the instance's connection if it is still alive (lock held) */
static struct conn *live(struct inst *in)
{
    struct conn *c;
    if (in == NULL || in->conn < 0)
        return NULL;
    c = &srv.conns[in->conn];
    if (!c->used || c->serial != in->conn_serial) {
        in->conn = -1;
        return NULL;
    }
    return c;
}

static void touch(struct conn *c, const char *fn)
{
    c->rqstim = (int)time(NULL);
    copy(c->rqst, fn, NAMELEN);
    c->fn = fn_number(fn);
}

/* ---------------------------------------------------------------- events, stop and blocks */

static struct timespec after(int sec)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += sec;
    return t;
}

static int passed(const struct timespec *t)
{
    struct timespec n = after(0);
    return n.tv_sec > t->tv_sec || (n.tv_sec == t->tv_sec && n.tv_nsec >= t->tv_nsec);
}

/* a server event: a message for each active monitor (when one holds MAXMSG, its oldest goes) */
static void post(int code, const char *fmt, ...)
{
    struct monitor *m;
    va_list ap;
    int i;
    for (m = srv.mon; m < srv.mon + 2; m++) {
        if (!m->owner)
            continue;
        if (m->n == MAXMSG) {
            m->first = (m->first + 1) % MAXMSG;
            m->n--;
        }
        i = (m->first + m->n++) % MAXMSG;
        m->code[i] = code;
        va_start(ap, fmt);
        vsnprintf(m->msg[i], MSGLEN, fmt, ap);
        va_end(ap);
    }
    pthread_cond_broadcast(&srv.cv);
}

static void mon_off(struct monitor *m)
{
    m->gone = m->owner;
    m->owner = 0;
    m->gen++;
    m->n = 0;
    pthread_cond_broadcast(&srv.cv);
}

/* ends a connection: ev (EV_LOGOFF, EV_KILL by, 0: none) goes to the monitors; the monitor it reads
   and its function timing starts end with it */
static void drop_conn(struct conn *c, int ev, struct conn *by)
{
    int m;
    if (ev == EV_KILL)
        post(ev, "Connection killed: user %s, task %d (by %s, task %d)", c->user, c->task, by->user, by->task);
    else if (ev)
        post(ev, "Logoff: user %s, task %d", c->user, c->task);
    for (m = 0; m < 2; m++)
        if (srv.mon[m].owner == c->serial)
            mon_off(&srv.mon[m]);
    if (c->starts) {
        srv.timing = srv.timing > c->starts ? srv.timing - c->starts : 0;
        srv.timeset++;
    }
    memset(c, 0, sizeof(*c));
    pthread_cond_broadcast(&srv.cv);
}

/* the STPSRVX delay is over: every connection ends, the blocks with them; logons fail until
   server.txt changes */
static void check_stop(void)
{
    int i;
    if (srv.stop_at == 0 || time(NULL) < srv.stop_at)
        return;
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used)
            drop_conn(&srv.conns[i], 0, NULL);
    srv.stopped = 1;
    srv.stop_at = 0;
    srv.qblock = 0;
}

/* waits for a signal (lock held), at most until *dl (NULL: no limit) or a due stop */
static void wait_change(const struct timespec *dl)
{
    struct timespec t = { 0, 0 };
    if (dl)
        t = *dl;
    if (srv.stop_at && (!dl || srv.stop_at < t.tv_sec)) {
        t.tv_sec = srv.stop_at;
        t.tv_nsec = 0;
    }
    if (t.tv_sec)
        pthread_cond_timedwait(&srv.cv, &srv.mx, &t);
    else
        pthread_cond_wait(&srv.cv, &srv.mx);
    check_stop();
}

/* the ctQUIET blocks that hold up a call of fn */
static unsigned blocked_by(const char *fn)
{
    char w[40];
    snprintf(w, sizeof(w), " %s ", fn);
    if (strstr(" CLISAM STPUSR cttestfunc SYSMON ctQUIET STPSRVX SA_LOGOF ", w))
        return 0;
    if (strstr(" InitISAMXtd SA_LOGON ", w))
        return QT_LOGON | QT_API;
    if (strstr(" OPNFIL OPNRFIL ", w))
        return QT_FILES | QT_LOGFILES | QT_API;
    return QT_API;
}

/* start of a server call: lock, read the folder, find the connection (NULL if none); a call that a
   ctQUIET block holds up (not one of the connection that set it) is refused at once (NULL, cur_refused) */
static struct conn *enter(struct inst **pin, const char *fn)
{
    struct conn *c;
    unsigned what = blocked_by(fn);
    pthread_mutex_lock(&srv.mx);
    cur_t0 = now_us();
    if (srv.start_us == 0)
        srv.start_us = cur_t0;
    srv.calls++;
    cur_fn = fn_number(fn);
    cur_timed = srv.timing ? srv.timeset : 0;
    cur_refused = 0;
    check_stop();
    load();
    *pin = current();
    c = live(*pin);
    if (c) {
        touch(c, fn);
        c->flags = 1;
    }
    if ((srv.qblock & what) && (c || (what & QT_LOGON)) && !(c && c->serial == srv.qowner)) {
        cur_refused = ERR_BLOCKED;
        if (c)
            c->flags = 0, c = NULL;
    }
    return c;
}

/* a call is timed when timing was on all through it, with no start, stop or clear in between */
static short leave(struct inst *in, struct conn *c, short err)
{
    long long el = now_us() - cur_t0;
    srv.work_us += el;
    if (cur_timed && cur_timed == srv.timeset && cur_fn) {
        srv.fst[cur_fn - 1].cnt++;
        srv.fst[cur_fn - 1].tim += el;
    }
    if (c && c->used)
        c->flags = 0;
    if (cur_refused)
        err = cur_refused;
    set_err(in, err);
    pthread_mutex_unlock(&srv.mx);
    return err;
}

short REGCTREE(char *regid)
{
    struct inst *in;
    short err = 0;
    pthread_mutex_lock(&srv.mx);
    if (find_inst(regid))
        err = ERR_REGISTERED;
    else if ((in = add_inst(regid)) == NULL)
        err = ERR_LIMIT;
    else
        make_current(in);
    pthread_mutex_unlock(&srv.mx);
    return err;
}

short SWTCTREE(char *regid)
{
    struct inst *in;
    pthread_mutex_lock(&srv.mx);
    in = find_inst(regid);
    if (in)
        make_current(in);
    pthread_mutex_unlock(&srv.mx);
    return in ? 0 : ERR_NOINST;
}

short UNRCTREE(char *regid)
{
    struct inst *in;
    struct conn *c;
    pthread_mutex_lock(&srv.mx);
    in = find_inst(regid);
    if (in) {
        c = live(in);
        if (c)
            drop_conn(c, EV_LOGOFF, NULL);
        hist_free(in);
        in->used = 0;
    }
    pthread_mutex_unlock(&srv.mx);
    return in ? 0 : ERR_NOINST;
}

char *WCHCTREE(void)
{
    struct inst *in;
    pthread_mutex_lock(&srv.mx);
    in = current();
    pthread_mutex_unlock(&srv.mx);
    return in ? in->id : NULL;
}

void *GETCTREE(char *regid)
{
    struct inst *in;
    pthread_mutex_lock(&srv.mx);
    in = regid ? find_inst(regid) : current();
    pthread_mutex_unlock(&srv.mx);
    return in ? in->gv : NULL;
}

int ctThrdInit(int numthreads, int mode)
{
    pthread_mutex_lock(&srv.mx);
    srv.thrd_init = 1;
    pthread_mutex_unlock(&srv.mx);
    return 0;
}

/* instances are per thread already; attaching only needs ctThrdInit done */
int ctThrdAttach(void)
{
    int err;
    pthread_mutex_lock(&srv.mx);
    err = srv.thrd_init ? 0 : ERR_NOINIT;
    pthread_mutex_unlock(&srv.mx);
    return err;
}

/* ---------------------------------------------------------------- logon */

short ctSetCommProtocolOption(short option, char *text)
{
    struct inst *in;
    short err = 0;
    pthread_mutex_lock(&srv.mx);
    in = current();
    if (option == 1 && in)
        copy(in->cert, text, sizeof(in->cert));
    else
        err = ERR_NOSVC;
    set_err(in, err);
    pthread_mutex_unlock(&srv.mx);
    return err;
}

void SETNODE(char *tp)
{
    struct inst *in;
    struct conn *c = enter(&in, "SETNODE");
    if (in)
        copy(in->node, tp, NAMELEN);
    if (c)
        copy(c->node, tp, NAMELEN);
    leave(in, c, 0);
}

/* checks a logon against the settings (lock held); *ssl set when SSL was asked for */
static short check_logon(const char *servname, const char *userid, const char *userword,
    const char *cert, int *ssl)
{
    char name[256], *p;
    const char *base;
    struct settings *s = &srv.set;
    int i;

    copy(name, servname, sizeof(name));
    *ssl = 0;
    if ((p = strchr(name, '^')) != NULL) {
        if (strcasecmp(p + 1, "fssltcp"))
            return ERR_SERVER;
        *ssl = 1;
        *p = 0;
    }
    if ((p = strchr(name, '@')) != NULL)
        *p = 0;                 /* any host is this machine */
    if (!s->loaded || srv.stopped)
        return ERR_SERVER;
    if (name[0] == '#' ? atoi(name + 1) != s->port || s->port == 0 : strcasecmp(name, s->name) != 0)
        return ERR_SERVER;
    if (*ssl) {
        base = strrchr(cert, '/') ? strrchr(cert, '/') + 1 : cert;
        if (s->ssl == 0 || (*cert && s->sslcert[0] && strcmp(base, s->sslcert)))
            return ERR_SSL;
    } else if (s->ssl == 2)
        return ERR_SSL;
    for (i = 0; i < s->nusers; i++)
        if (userid && !strcasecmp(s->users[i].name, userid))
            return userword && !strcmp(s->users[i].pwd, userword) ? 0 : ERR_PASS;
    return ERR_USER;
}

static int count_conns(void)
{
    int i, n = 0;
    for (i = 0; i < MAXCONN; i++)
        n += srv.conns[i].used;
    return n;
}

/* whether the settings' user is a member of group */
static int in_group(const char *user, const char *group)
{
    char list[260], key[40];
    int i;
    snprintf(key, sizeof(key), ",%s,", group);
    for (i = 0; i < srv.set.nusers; i++)
        if (user && !strcasecmp(srv.set.users[i].name, user)) {
            snprintf(list, sizeof(list), ",%s,", srv.set.users[i].groups);
            return strcasestr(list, key) != NULL;
        }
    return 0;
}

/* InitISAMXtd and SA_LOGON (an administrator's: a member of group ADMIN) */
static short logon(const char *fn, short fils, int userprof, char *userid, char *userword, char *servname)
{
    struct inst *in;
    struct conn *c = enter(&in, fn);
    int ssl, i;
    short err;

    if (in == NULL)
        return leave(in, NULL, ERR_NOINST);
    if (cur_refused)
        return leave(in, NULL, cur_refused);
    if (c)
        return leave(in, c, ERR_ACTIVE);
    err = check_logon(servname, userid, userword, in->cert, &ssl);
    if (err == 0 && !strcmp(fn, "SA_LOGON") && !in_group(userid, "ADMIN"))
        err = ERR_ADMIN;
    if (err)
        return leave(in, NULL, err);
    for (i = 0; i < MAXCONN && srv.conns[i].used; i++)
        ;
    if (i == MAXCONN || (srv.set.connections > 0 && count_conns() >= srv.set.connections))
        return leave(in, NULL, ERR_LIMIT);
    c = &srv.conns[i];
    memset(c, 0, sizeof(*c));
    c->used = 1;
    c->serial = ++srv.next_serial;
    c->task = new_task();
    c->logtim = (int)time(NULL);
    c->maxfil = fils;
    c->userprof = userprof;
    c->ip4 = htonl(INADDR_LOOPBACK);
    c->mem = sizeof(*c);
    copy(c->user, userid, NAMELEN);
    copy(c->node, in->node, NAMELEN);
    copy(c->comm, ssl ? "SSLTCP" : "TCPIP", NAMELEN);
    touch(c, fn);
    in->conn = i;
    in->conn_serial = c->serial;
    if (count_conns() > srv.peak_logons)
        srv.peak_logons = count_conns();
    post(EV_LOGON, "Logon: user %s, task %d", c->user, c->task);
    return leave(in, NULL, 0);
}

short InitISAMXtd(short bufs, short fils, short sect, short dbufs, int userprof, char *userid,
    char *userword, char *servname)
{
    return logon("InitISAMXtd", fils, userprof, userid, userword, servname);
}

/* fpwd (the security file's password) is not used */
int SA_LOGON(char *uid, char *pwd, char *fpwd, char *server)
{
    return logon("SA_LOGON", 0, 0, uid, pwd, server);
}

static void end_conn(struct inst *in, struct conn *c)
{
    if (c)
        drop_conn(c, EV_LOGOFF, NULL);
    if (in)
        in->conn = -1;
}

short CLISAM(void)
{
    struct inst *in;
    struct conn *c = enter(&in, "CLISAM");
    end_conn(in, c);
    return leave(in, NULL, 0);
}

int SA_LOGOF(void)
{
    struct inst *in;
    struct conn *c = enter(&in, "SA_LOGOF");
    end_conn(in, c);
    return leave(in, NULL, 0);
}

short STPUSR(void)
{
    struct inst *in;
    struct conn *c = enter(&in, "STPUSR");
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    end_conn(in, c);
    return leave(in, NULL, 0);
}

short cttestfunc(short mode)
{
    struct inst *in;
    struct conn *c = enter(&in, "cttestfunc");
    return leave(in, c, c ? 0 : ERR_CONN);
}

/* ends the connection with that task id; uid names who asks and is not checked */
short ctklusr(short task, char *uid)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctklusr");
    int i;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used && srv.conns[i].task == task) {
            drop_conn(&srv.conns[i], EV_KILL, c);
            if (&srv.conns[i] == c)
                in->conn = -1, c = NULL;
            return leave(in, c, 0);
        }
    return leave(in, c, ERR_NOTASK);
}

/* ---------------------------------------------------------------- server information */

static long long mem_held(void)
{
    int i;
    long long m = 0;
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used && !srv.conns[i].external)
            m += srv.conns[i].mem;
    for (i = 0; i < MAXINST; i++)
        m += srv.inst[i].used ? (long long)sizeof(srv.inst[i]) : 0;
    return m;
}

static long long mem_now(void)
{
    long long mem = mem_held();
    if (mem > srv.peak_mem)
        srv.peak_mem = mem;
    return mem;
}

/* the configuration array: int[CFGLMT] (ctmon.CFGLMT; Form1 passes int[256]) */
short SYSCFG(void *buffer)
{
    struct inst *in;
    struct conn *c = enter(&in, "SYSCFG");
    struct settings *s = &srv.set;
    int *cfg = buffer, i, files = 0, locks = 0;
    long long mem;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < CFGLMT; i++)
        cfg[i] = s->cfgset[i] ? s->cfg[i] : 0;
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used) {
            files += srv.conns[i].nfiles;
            locks += srv.conns[i].nlocks;
        }
    mem = mem_now();
    cfg[cfgFILES] = s->files;
    cfg[cfgUSERS] = cfg[cfgCONNECTIONS] = cfg[cfgMAX_CONNECT] = s->connections;
    cfg[cfgDEAD_CLIENT_INTERVAL] = s->deadclient;
    cfg[cfgTHREADapp] = 1;      /* this library serves several threads */
    if (s->vmajor >= 10)
        cfg[cfgVERSIONID] = (int)(0xC0000000u | (unsigned)(s->vmajor - 10) << 25 | (unsigned)s->vminor << 20 | (unsigned)s->vpatch);
    else
        cfg[cfgVERSIONID] = (int)((unsigned)(160 + s->vmajor) << 24 | (unsigned)s->vminor << (s->vmajor == 9 ? 20 : 12) | (unsigned)s->vpatch);
    cfg[cfgPORTID] = PORT_LINUX;
    cfg[cfgMEMORY_USAGE] = (int)mem;
    cfg[cfgMEMORY_HIGH] = (int)srv.peak_mem;
    cfg[cfgUSER_MEMORY] = (int)c->mem;
    cfg[cfgLOGONS] = count_conns();
    cfg[cfgMAX_LOGONS] = srv.peak_logons;
    cfg[cfgUSER_FILES] = files;
    cfg[cfgNET_LOCKS] = locks;
    if (!s->cfgset[cfgFEACHK2])
        cfg[cfgFEACHK2] |= GETCONNINFO;
    return leave(in, c, 0);
}

/* data[0] = count, data[1..] = task ids (callers pass short[8193]) */
short USERLIST(short *data)
{
    struct inst *in;
    struct conn *c = enter(&in, "USERLIST");
    int i, n = 0;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < MAXCONN && n < 8192; i++)
        if (srv.conns[i].used)
            data[++n] = srv.conns[i].task;
    data[0] = (short)n;
    return leave(in, c, 0);
}

/* usrprf, 160 bytes: task @0, flags @2, memory @4, logon @8, current @12, request @16,
   transaction @20, files @24, function @28, user @32, comm @64, request name @96, node @128 */
short USERINFO(short task, void *data)
{
    struct inst *in;
    struct conn *c = enter(&in, "USERINFO"), *k;
    unsigned char *e = data;
    int i, now = (int)time(NULL), mem;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < MAXCONN; i++) {
        k = &srv.conns[i];
        if (!k->used || k->task != task)
            continue;
        mem = (int)k->mem;
        memset(e, 0, 160);
        memcpy(e + 0, &k->task, 2);
        memcpy(e + 2, &k->flags, 2);
        memcpy(e + 4, &mem, 4);
        memcpy(e + 8, &k->logtim, 4);
        memcpy(e + 12, &now, 4);
        memcpy(e + 16, &k->rqstim, 4);
        memcpy(e + 20, &k->trntim, 4);
        memcpy(e + 24, &k->nfiles, 4);
        memcpy(e + 28, &k->fn, 4);
        memcpy(e + 32, k->user, NAMELEN - 1);
        memcpy(e + 64, k->comm, NAMELEN - 1);
        memcpy(e + 96, k->rqst, NAMELEN - 1);
        memcpy(e + 128, k->node, NAMELEN - 1);
        return leave(in, c, 0);
    }
    return leave(in, c, ERR_NOTASK);
}

/* one 192-byte entry of ctGetConnectionInfo, offsets as ctmon.UserInfoExt reads them */
static void put_coninf(unsigned char *e, struct conn *k, int now)
{
    memset(e, 0, 192);
    memcpy(e + 0, &k->task, 2);
    memcpy(e + 2, &k->flags, 2);
    memcpy(e + 8, &k->logtim, 4);
    memcpy(e + 12, &now, 4);
    memcpy(e + 16, &k->rqstim, 4);
    memcpy(e + 20, &k->trntim, 4);
    memcpy(e + 24, &k->nfiles, 4);
    memcpy(e + 28, &k->fn, 4);
    memcpy(e + 32, &k->ip4, 4);
    memcpy(e + 36, k->ip6, 16);
    memcpy(e + 52, k->node, NAMELEN - 1);
    memcpy(e + 84, k->user, NAMELEN - 1);
    memcpy(e + 116, k->comm, NAMELEN - 1);
    memcpy(e + 148, k->rqst, NAMELEN - 1);
    memcpy(e + 184, &k->mem, 8);
}

/* in: *pn = entries the buffer holds; out: entries filled (760 when more were there) */
short ctGetConnectionInfo(int versn, void *p, int *pn)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctGetConnectionInfo");
    int i, n = 0, now = (int)time(NULL);
    short err = 0;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used) {
            if (n == *pn) {
                err = ERR_TRUNC;
                break;
            }
            put_coninf((unsigned char *)p + 192 * n++, &srv.conns[i], now);
        }
    *pn = n;
    return leave(in, c, err);
}

/* ---------------------------------------------------------------- snapshots and counters */

#define PUT4(b, off, v) do { unsigned _v = (unsigned)(v); memcpy((b) + (off), &_v, 4); } while (0)
#define PUT8(b, off, v) do { long long _v = (long long)(v); memcpy((b) + (off), &_v, 8); } while (0)

/* the head every snapshot starts with: versions, fixed length, time */
static void snap_head(unsigned char *b, int size)
{
    memset(b, 0, size);
    PUT4(b, 0, SNAPVER);
    PUT4(b, 4, SNAPVER);
    PUT4(b, 8, size);
    PUT8(b, 24, time(NULL));
}

static void snap_flavor(unsigned char *b, int off)
{
    b[off] = SNAPFLVR;
    b[off + 1] = (unsigned char)_Alignof(long long);
    b[off + 2] = (unsigned char)sizeof(void *);
}

/* SystemSnapshotInfo, 1928 bytes (offsets: ServerMonitor.cs) */
static void system_snapshot(unsigned char *b)
{
    int i, n = 0, files = 0, locks = 0, busy = 0;
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used) {
            n++;
            files += srv.conns[i].nfiles;
            locks += srv.conns[i].nlocks;
            busy += srv.conns[i].flags;
        }
    snap_head(b, 1928);
    PUT8(b, 144, locks);                        /* sctlokcur */
    PUT8(b, 192, srv.calls);                    /* scttot_call */
    PUT8(b, 232, mem_now());                    /* sctmemsum */
    PUT8(b, 224, srv.peak_mem);                 /* sctmemhgh */
    PUT8(b, 272, srv.rdops);
    PUT8(b, 280, srv.rdbyt);
    PUT8(b, 288, srv.wrops);
    PUT8(b, 296, srv.wrbyt);
    PUT8(b, 456, TIMBAS);                       /* scthrtimbas */
    PUT8(b, 704, srv.work_us);                  /* selapwrktim: time spent in calls */
    PUT8(b, 712, now_us() - srv.start_us);      /* selapsrvtim: since the first call */
    PUT4(b, 992, files);                        /* sctactfil */
    PUT4(b, 1016, n);                           /* sctnusers */
    PUT4(b, 1020, srv.peak_logons);             /* sctnusersx */
    PUT4(b, 1024, locks);                       /* sctloknm */
    PUT4(b, 1068, srv.timing ? TIMING_ACTIVE : 0);      /* sct_diagflg */
    PUT4(b, 1176, busy);                        /* sctactusr */
    b[1248] = (unsigned char)srv.set.files;     /* sct_mxfil */
    b[1249] = (unsigned char)(srv.set.files >> 8);
    snap_flavor(b, 1252);
    PUT4(b, 1600, n);                           /* sctcurusr */
    PUT4(b, 1604, srv.set.connections);         /* sctmaxusr */
    PUT8(b, 1696, srv.opens);                   /* sphyopncnt */
    PUT8(b, 1704, srv.closes);                  /* sphyclscnt */
    PUT8(b, 1672, srv.datfls);                  /* sctdatfls: files flushed by ctQUIET */
}

/* GUMS, 576 bytes: one connection */
static void user_snapshot(unsigned char *b, struct conn *k)
{
    snap_head(b, 576);
    PUT8(b, 48, TIMBAS);
    PUT4(b, 320, k->task);                      /* slOWNR */
    PUT4(b, 356, k->nfiles);                    /* snbrfile */
    PUT4(b, 360, k->logtim);
    PUT4(b, 364, k->rqstim);
    PUT4(b, 368, k->fn);                        /* srqsfunc */
    PUT4(b, 376, k->flags);                     /* sactflag */
    PUT4(b, 388, k->userprof);
    PUT4(b, 392, k->maxfil);                    /* sctumxfil */
    PUT4(b, 432, k->nlocks);                    /* slokcur */
    memcpy(b + 448, &k->ip4, 4);
    memcpy(b + 452, k->ip6, 16);
    snap_flavor(b, 480);                        /* the client's */
    snap_flavor(b, 483);
    memcpy(b + 512, k->node, NAMELEN - 1);
    memcpy(b + 544, k->user, NAMELEN - 1);
}

/* the log opcode: appends the counters and the function times to snapshot.txt in the folder */
static short log_snapshot(struct conn *c)
{
    char path[1024], text[8192], stamp[32];
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    time_t t = time(NULL);
    FILE *f;
    int i, n;

    strftime(stamp, sizeof(stamp), "%Y-%m-%dT%H:%M:%S", gmtime(&t));
    n = snprintf(text, sizeof(text), "snapshot %s task %d user %s\n"
        "connections %d peak %d calls %lld memory %lld high %lld\n"
        "io reads %lld bytes %lld writes %lld bytes %lld opens %lld closes %lld\n",
        stamp, c->task, c->user, count_conns(), srv.peak_logons, srv.calls, mem_now(), srv.peak_mem,
        srv.rdops, srv.rdbyt, srv.wrops, srv.wrbyt, srv.opens, srv.closes);
    for (i = 0; fn_names[i]; i++)
        if (srv.fst[i].cnt)
            n += snprintf(text + n, sizeof(text) - n, "function %d %s calls %u time %lld\n",
                i + 1, fn_names[i], srv.fst[i].cnt, srv.fst[i].tim);
    snprintf(path, sizeof(path), "%s/snapshot.txt", dir ? dir : ".");
    if ((f = fopen(path, "a")) == NULL)
        return ERR_WRITE;
    srv.opens++;
    n = (int)fwrite(text, 1, (size_t)n, f);
    srv.wrops++;
    srv.wrbyt += n;
    close_file(f);
    return 0;
}

static short file_snapshot(unsigned char *b, int i);

int ctSNAPSHOT(int opcode, char *rqstdesc, void *snapbufr, int buflen)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctSNAPSHOT"), *k = NULL;
    unsigned char *b = snapbufr;
    int i, n;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    switch (opcode) {
    case 1:
        if (buflen < 1928)
            return leave(in, c, ERR_TRUNC);
        system_snapshot(b);
        break;
    case 2:
    case 3:
        if (buflen < 576)
            return leave(in, c, ERR_TRUNC);
        if (opcode == 3) {
            for (i = 0; i < MAXCONN; i++)
                if (srv.conns[i].used && rqstdesc && srv.conns[i].task == atoi(rqstdesc))
                    k = &srv.conns[i];
            if (k == NULL)
                return leave(in, c, ERR_NOTASK);
        }
        user_snapshot(b, k ? k : c);
        break;
    case 4:
        if (buflen < 640)
            return leave(in, c, ERR_TRUNC);
        return leave(in, c, file_snapshot(b, rqstdesc ? atoi(rqstdesc) : -1));
    case 5:
        for (n = 0; fn_names[n]; n++)
            ;
        if (buflen < 16 * (n + 1))
            return leave(in, c, ERR_TRUNC);
        memset(b, 0, 16);
        PUT4(b, 4, n);
        for (i = 0; i < n; i++) {
            PUT4(b, 16 * (i + 1), i + 1);
            PUT4(b, 16 * (i + 1) + 4, srv.fst[i].cnt);
            PUT8(b, 16 * (i + 1) + 8, srv.fst[i].tim);
        }
        break;
    case 7:
        srv.timing++;
        c->starts++;
        srv.timeset++;
        break;
    case 8:
        if (srv.timing > 0)
            srv.timing--;
        if (c->starts > 0)
            c->starts--;
        srv.timeset++;
        break;
    case 9:
        memset(srv.fst, 0, sizeof(srv.fst));
        srv.timeset++;
        break;
    case 23:
        return leave(in, c, log_snapshot(c));
    default:
        return leave(in, c, ERR_NOSVC);
    }
    return leave(in, c, 0);
}

/* unsigned int[32]: read operations, bytes read, write operations, bytes written */
short IOPERFORMANCEX(void *data)
{
    struct inst *in;
    struct conn *c = enter(&in, "IOPERFORMANCEX");
    unsigned *io = data;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    memset(io, 0, 32 * sizeof(*io));
    io[0] = (unsigned)srv.rdops;
    io[1] = (unsigned)srv.rdbyt;
    io[2] = (unsigned)srv.wrops;
    io[3] = (unsigned)srv.wrbyt;
    return leave(in, c, 0);
}

/* Inbuf = option. Without SQL (setting sql off): -454, and 454 for "SNAPSHOT" (the monitor stops
   asking then). With SQL: "SNAPSHOT" fills SQLS (168 bytes); any other option is unknown: 749. */
int CTSQLCTL(char *Ctlbuf, int CtlbufSize, char *Inbuf, int InbufSize, char *Outbuf, int OutbufSize)
{
    struct inst *in;
    struct conn *c = enter(&in, "CTSQLCTL");
    unsigned char *b = (unsigned char *)Outbuf;
    int snap = Inbuf && !strcmp(Inbuf, "SNAPSHOT");

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (!srv.set.sql) {
        leave(in, c, ERR_NOSVC);
        return snap ? ERR_NOSVC : -ERR_NOSVC;
    }
    if (!snap)
        return leave(in, c, ERR_SQLOPT);
    if (b == NULL || OutbufSize < 168)
        return leave(in, c, ERR_TRUNC);
    snap_head(b, 168);
    PUT4(b, 92, srv.set.sqlcache[0]);           /* sctdscmax */
    PUT4(b, 104, srv.set.sqlcache[1]);          /* sctsscmax */
    snap_flavor(b, 108);
    PUT4(b, 132, srv.set.sqlcache[2]);          /* sctlscmax */
    return leave(in, c, 0);
}

/* ---------------------------------------------------------------- conversions */

/* reverses the order of the len bytes at tp, in place */
void revobj(char *tp, int len)
{
    int i;
    for (i = 0; i < len / 2; i++) {
        char t = tp[i];
        tp[i] = tp[len - 1 - i];
        tp[len - 1 - i] = t;
    }
}

/* family 2 = IPv4, 23 (the program's AF_INET6) or 10 = IPv6; *len: in the buffer size, out the length */
char *ct_inet_ntop(int family, void *addr, char *str, int *len)
{
    int af = family == 2 ? AF_INET : (family == 23 || family == AF_INET6) ? AF_INET6 : -1;
    if (af < 0 || str == NULL || len == NULL || *len <= 0 || inet_ntop(af, addr, str, (socklen_t)*len) == NULL)
        return NULL;
    *len = (int)strlen(str);
    return str;
}

/* ---------------------------------------------------------------- files */

static const char *ftype_names[] = { "INT1", "UINT1", "INT2", "UINT2", "INT4", "UINT4", "INT8", "FLOAT",
    "DOUBLE", "FSTRING", "STRING", "VSTRING", "BINARY", "TIME4", 0 };
static const int ftype_size[] = { 1, 1, 2, 2, 4, 4, 8, 4, 8, 0, 0, 0, 0, 4 };     /* 0: LENGTH */
enum { fFLOAT = 8, fDOUBLE = 9, fFSTRING = 10, fSTRING = 11, fVSTRING = 12, fBINARY = 13, fTIME4 = 14 };

#define PUT2(b, off, v) do { short _v = (short)(v); memcpy((b) + (off), &_v, 2); } while (0)

struct datobj { char *fsymb; void *fadr; unsigned short ftype; short pad; unsigned flen; };

static const char *norm(const char *name)
{
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    size_t n = dir ? strlen(dir) : 0;
    if (n && !strncmp(name, dir, n) && (name[n] == '/' || dir[n - 1] == '/'))
        for (name += n; *name == '/'; name++)
            ;
    while (name[0] == '.' && name[1] == '/')
        name += 2;
    return name;
}

static int same_file(const char *a, const char *b)
{
    return !strcasecmp(norm(a), norm(b));
}

/* name with its extension replaced by ext */
static void with_ext(char *out, size_t n, const char *name, const char *ext)
{
    const char *dot = strrchr(name, '.'), *slash = strrchr(name, '/');
    int len = dot && (!slash || dot > slash) ? (int)(dot - name) : (int)strlen(name);
    snprintf(out, n, "%.*s%s", len, name, ext);
}

static int is_index(const char *name)
{
    const char *dot = strrchr(name, '.');
    return dot && !strcasecmp(dot, ".idx");
}

static void folder_path(char *path, size_t n, const char *name)
{
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    snprintf(path, n, "%s/%s", dir ? dir : ".", norm(name));
}

/* a folder file opened for reading, counted as an open */
static FILE *open_path(const char *name)
{
    char path[1024];
    FILE *f;
    folder_path(path, sizeof(path), name);
    if ((f = fopen(path, "r")) != NULL)
        srv.opens++;
    return f;
}

static void load_def(struct def *d, const char *name)
{
    char file[300], line[512], *w[4], *save, *seg;
    struct field *f;
    struct index *x;
    FILE *fp;
    int n, t;

    memset(d, 0, sizeof(*d));
    with_ext(file, sizeof(file), name, ".def");
    if ((fp = open_path(file)) == NULL)
        return;
    d->ok = 1;
    while (read_line(line, sizeof(line), fp)) {
        char *p = trim(line);
        if (*p == 0 || *p == '#')
            continue;
        memset(w, 0, sizeof(w));
        for (n = 0; n < 4 && (w[n] = strtok_r(n ? NULL : p, " \t", &save)) != NULL; n++)
            ;
        if (!strcasecmp(w[0], "record") && w[1])
            d->variable = !strcasecmp(w[1], "variable");
        else if (!strcasecmp(w[0], "flags") && w[1])
            d->flags = atoi(w[1]);
        else if (!strcasecmp(w[0], "super") && w[1])
            d->super = atoi(w[1]);
        else if (!strcasecmp(w[0], "field") && w[2] && d->nfld < MAXFLD) {
            for (t = 0; ftype_names[t] && strcasecmp(ftype_names[t], w[2]); t++)
                ;
            if (ftype_names[t] == NULL)
                continue;
            f = &d->fld[d->nfld];
            copy(f->name, w[1], NAMELEN);
            f->type = t + 1;
            f->len = ftype_size[t] ? ftype_size[t] : w[3] ? atoi(w[3]) : 0;
            if (f->len < 0 || f->len > 256)
                f->len = 256;
            f->off = d->nfld ? f[-1].off + f[-1].len : 0;
            if (f->type != fSTRING && f->type != fVSTRING)
                d->reclen += f->len;
            d->nfld++;
        } else if (!strcasecmp(w[0], "index") && w[3] && d->nidx < MAXIDX) {
            x = &d->idx[d->nidx++];
            copy(x->name, w[1], sizeof(x->name));
            x->dup = !strcasecmp(w[2], "dup");
            for (seg = strtok_r(w[3], "+", &save); seg && x->nseg < MAXSEG; seg = strtok_r(NULL, "+", &save))
                for (t = 0; t < d->nfld; t++)
                    if (!strcasecmp(d->fld[t].name, seg))
                        x->seg[x->nseg++] = t;
        }
    }
    close_file(fp);
}

/* how many connections hold each server file */
static void sf_refs(int *refs)
{
    int i, j;
    memset(refs, 0, MAXSF * sizeof(*refs));
    for (i = 0; i < MAXCONN; i++)
        for (j = 0; srv.conns[i].used && j < MAXFH; j++)
            if (srv.conns[i].fh[j].sf)
                refs[srv.conns[i].fh[j].sf - 1]++;
}

static int sf_find(const char *name)
{
    int i;
    for (i = 0; i < MAXSF; i++)
        if (srv.sf[i].used && same_file(srv.sf[i].name, name))
            return i;
    return -1;
}

/* the server's entry for a file; (re)made with its definition while no connection holds it */
static int sf_get(const char *name)
{
    int i = sf_find(name), refs[MAXSF];
    struct sfile *s;

    sf_refs(refs);
    if (i < 0)
        for (i = 0; i < MAXSF && srv.sf[i].used; i++)
            ;
    if (i == MAXSF)
        for (i = 0; i < MAXSF && refs[i]; i++)
            ;
    if (i == MAXSF)
        return -1;
    if (!srv.sf[i].used || !refs[i]) {
        s = &srv.sf[i];
        memset(s, 0, sizeof(*s));
        s->used = 1;
        copy(s->name, norm(name), sizeof(s->name));
        load_def(&s->def, name);
        s->filtyp = is_index(name) ? 1 : s->def.variable ? 2 : 0;
    }
    return i;
}

static void set_fh(struct fh *h, int sf, int dsf, int idx, int mode)
{
    h->sf = (short)(sf + 1);
    h->dsf = (short)(dsf + 1);
    h->idx = (short)idx;
    h->mode = (short)mode;
    h->cur = h->nxt = -1;
}

static void count_files(struct conn *c)
{
    int j;
    for (c->nfiles = 0, j = 0; j < MAXFH; j++)
        c->nfiles += c->fh[j].sf != 0;
}

/* the files a clients.txt connection holds open, at file numbers 0, 1, ... */
static void open_listed(struct conn *c)
{
    char list[512], *name, *save;
    int j = 0, sf;
    copy(list, c->files, sizeof(list));
    for (name = strtok_r(list, ",", &save); name && j < MAXFH; name = strtok_r(NULL, ",", &save))
        if ((sf = sf_get(name)) >= 0)
            set_fh(&c->fh[j++], sf, sf, -1, 0);
}

/* the next item of a locks= list (file, record position, lock type); NULL after the last */
static const char *next_lock(const char *p, char *file, long long *pos, int *typ)
{
    char item[300], *a;
    int n = (int)strcspn(p, ",");
    if (*p == 0)
        return NULL;
    snprintf(item, sizeof(item), "%.*s", n, p);
    *pos = 0;
    *typ = 9;
    if ((a = strchr(item, ':')) != NULL) {
        *a++ = 0;
        *pos = atoll(a);
        if ((a = strchr(a, ':')) != NULL)
            *typ = atoi(a + 1);
    }
    copy(file, item, 256);
    return p + n + (p[n] == ',');
}

static struct fh *handle(struct conn *c, int filno)
{
    return filno >= 0 && filno < MAXFH && c->fh[filno].sf ? &c->fh[filno] : NULL;
}

static int range_free(struct conn *c, int filno, int n)
{
    int i;
    for (i = filno; i <= filno + n; i++)
        if (c->fh[i].sf)
            return 0;
    return 1;
}

/* opens name at *filno, with its indexes at the numbers after it when resources is set */
static short open_file(struct conn *c, int *filno, const char *name, int filmod, int resources)
{
    char path[1024], idx[300];
    struct stat st;
    int sf, isf, n, k;

    if (name == NULL || (sf = sf_get(name)) < 0)
        return name ? ERR_LIMIT : ERR_NOFILE;
    folder_path(path, sizeof(path), name);
    if (is_index(name) ? !srv.sf[sf].def.ok : stat(path, &st) != 0)
        return ERR_NOFILE;
    if (resources && !srv.sf[sf].def.ok)
        return ERR_NODEF;
    n = resources ? srv.sf[sf].def.nidx : 0;
    if (*filno < 0)
        for (*filno = 0; *filno + n < MAXFH && !range_free(c, *filno, n); ++*filno)
            ;
    if (*filno + n >= MAXFH)
        return ERR_FILNO;
    if (!range_free(c, *filno, n))
        return ERR_INUSE;
    set_fh(&c->fh[*filno], sf, sf, -1, filmod);
    if (n) {
        with_ext(idx, sizeof(idx), name, ".idx");
        if ((isf = sf_get(idx)) < 0) {
            memset(&c->fh[*filno], 0, sizeof(struct fh));
            return ERR_LIMIT;
        }
        for (k = 0; k < n; k++)
            set_fh(&c->fh[*filno + 1 + k], isf, sf, k, filmod);
    }
    count_files(c);
    return 0;
}

short OPNFIL(short filno, char *filnam, int filmod)
{
    struct inst *in;
    struct conn *c = enter(&in, "OPNFIL");
    int f = filno;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    return leave(in, c, filno < 0 ? ERR_FILNO : open_file(c, &f, filnam, filmod, 0));
}

/* the file number used, or -1 (the error then at byte 46 of GETCTREE's block) */
short OPNRFIL(short filno, char *filnam, int filmod)
{
    struct inst *in;
    struct conn *c = enter(&in, "OPNRFIL");
    int f = filno;
    if (c == NULL) {
        leave(in, NULL, ERR_CONN);
        return -1;
    }
    return leave(in, c, open_file(c, &f, filnam, filmod, 1)) ? -1 : (short)f;
}

short CLSFIL(short filno, int filmod)
{
    struct inst *in;
    struct conn *c = enter(&in, "CLSFIL");
    struct fh *h;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if ((h = handle(c, filno)) == NULL)
        return leave(in, c, ERR_FILNO);
    memset(h, 0, sizeof(*h));
    count_files(c);
    return leave(in, c, 0);
}

/* closes the data file and the indexes OPNRFIL opened after it */
short CLRFIL(short filno)
{
    struct inst *in;
    struct conn *c = enter(&in, "CLRFIL");
    struct fh *h;
    int i;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if ((h = handle(c, filno)) == NULL)
        return leave(in, c, ERR_FILNO);
    for (i = filno + 1; i < MAXFH && c->fh[i].sf && c->fh[i].idx >= 0 && c->fh[i].dsf == h->sf; i++)
        memset(&c->fh[i], 0, sizeof(c->fh[i]));
    memset(h, 0, sizeof(*h));
    count_files(c);
    return leave(in, c, 0);
}

/* mode 38 (ctHFILEFLAGS): the flags of the definition; -1 on error */
int GETFIL(short filno, int mode)
{
    struct inst *in;
    struct conn *c = enter(&in, "GETFIL");
    struct fh *h = c ? handle(c, filno) : NULL;
    int flags;
    if (h == NULL) {
        leave(in, c, c == NULL ? ERR_CONN : ERR_FILNO);
        return -1;
    }
    flags = srv.sf[h->sf - 1].def.flags;
    leave(in, c, 0);
    return flags;
}

/* ctifil (340 bytes) and a ctiidx (404 bytes) for each index */
short GETIFIL(short filno, void *buf, int bufsiz)
{
    struct inst *in;
    struct conn *c = enter(&in, "GETIFIL");
    unsigned char *b = buf, *e;
    struct fh *h;
    struct def *d;
    int k, s, keylen;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if ((h = handle(c, filno)) == NULL)
        return leave(in, c, ERR_FILNO);
    d = &srv.sf[h->sf - 1].def;
    if (!d->ok)
        return leave(in, c, ERR_NODEF);
    if (bufsiz < 340 + 404 * d->nidx)
        return leave(in, c, ERR_TRUNC);
    memset(b, 0, 340 + 404 * d->nidx);
    with_ext((char *)b, 256, srv.sf[h->dsf - 1].name, "");
    PUT2(b, 256, filno);
    PUT2(b, 258, d->reclen);
    PUT2(b, 262, d->nidx);
    PUT4(b, 264, h->mode);
    if (d->nfld) {
        copy((char *)b + 276, d->fld[0].name, 32);
        copy((char *)b + 308, d->fld[d->nfld - 1].name, 32);
    }
    for (k = 0; k < d->nidx; k++) {
        e = b + 340 + 404 * k;
        for (keylen = 0, s = 0; s < d->idx[k].nseg; s++) {
            PUT2(e, 332 + 6 * s, d->fld[d->idx[k].seg[s]].off);
            PUT2(e, 334 + 6 * s, d->fld[d->idx[k].seg[s]].len);
            keylen += d->fld[d->idx[k].seg[s]].len;
        }
        PUT2(e, 0, keylen);
        PUT2(e, 4, d->idx[k].dup);
        PUT2(e, 10, d->idx[k].nseg);
        copy((char *)e + 12, d->idx[k].name, 64);
    }
    return leave(in, c, 0);
}

/* the fields (DATOBJ, 24 bytes each), their names packed into names */
short GETDODA(short filno, void *pdoda, int *pcount, char *names, int namsiz)
{
    struct inst *in;
    struct conn *c = enter(&in, "GETDODA");
    struct datobj *o = pdoda;
    struct fh *h;
    struct def *d;
    int i, n = 0;
    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if ((h = handle(c, filno)) == NULL)
        return leave(in, c, ERR_FILNO);
    d = &srv.sf[h->sf - 1].def;
    if (!d->ok)
        return leave(in, c, ERR_NODEF);
    for (i = 0; i < d->nfld; i++)
        n += (int)strlen(d->fld[i].name) + 1;
    if (*pcount < d->nfld || namsiz < n) {
        *pcount = d->nfld;
        return leave(in, c, ERR_TRUNC);
    }
    for (n = 0, i = 0; i < d->nfld; i++) {
        memset(&o[i], 0, sizeof(o[i]));
        o[i].fsymb = strcpy(names + n, d->fld[i].name);
        o[i].fadr = (void *)(intptr_t)d->fld[i].off;
        o[i].ftype = (unsigned short)d->fld[i].type;
        o[i].flen = (unsigned)d->fld[i].len;
        n += (int)strlen(d->fld[i].name) + 1;
    }
    *pcount = d->nfld;
    return leave(in, c, 0);
}

/* the field values of a record line, split into val (text copied into buf) */
static void split_values(struct def *d, const char *text, char *buf, size_t n, char **val)
{
    char *p = buf;
    int i;
    copy(buf, text, n);
    for (i = 0; i < d->nfld; i++)
        val[i] = p ? trim(strsep(&p, "|")) : "";
}

static int put_value(struct field *f, const char *v, unsigned char *o)
{
    long long i;
    double x;
    float y;
    unsigned short n;
    struct tm tm;
    int k;
    switch (f->type) {
    case fFLOAT:
        y = strtof(v, NULL);
        memcpy(o, &y, 4);
        return 4;
    case fDOUBLE:
        x = strtod(v, NULL);
        memcpy(o, &x, 8);
        return 8;
    case fTIME4:
        memset(&tm, 0, sizeof(tm));
        i = strptime(v, "%Y-%m-%dT%H:%M:%S", &tm) ? (long long)timegm(&tm) : atoll(v);
        memcpy(o, &i, 4);
        return 4;
    case fFSTRING:
        memset(o, 0, f->len);
        memcpy(o, v, strlen(v) < (size_t)f->len ? strlen(v) : (size_t)f->len);
        return f->len;
    case fSTRING:
    case fVSTRING:
        n = (unsigned short)(f->len && strlen(v) > (size_t)f->len ? (size_t)f->len : strlen(v));
        if (f->type == fVSTRING)
            memcpy(o, &n, 2);
        memcpy(o + (f->type == fVSTRING ? 2 : 0), v, n);
        if (f->type == fSTRING)
            o[n] = 0;
        return n + (f->type == fVSTRING ? 2 : 1);
    case fBINARY:
        memset(o, 0, f->len);
        for (k = 0; k < f->len && 2 * k < (int)strlen(v) && sscanf(v + 2 * k, "%2hhx", &o[k]) == 1; k++)
            ;
        return f->len;
    default:
        i = strtoll(v, NULL, 10);
        memcpy(o, &i, f->len);
        return f->len;
    }
}

/* the binary image of a record line (a file without definition: the text) */
static int make_image(struct def *d, const char *text, unsigned char *img)
{
    char buf[4096], *val[MAXFLD];
    int i, len = 0;
    if (!d->ok) {
        copy((char *)img, text, IMGMAX);
        return (int)strlen((char *)img);
    }
    split_values(d, text, buf, sizeof(buf), val);
    for (i = 0; i < d->nfld; i++)
        len += put_value(&d->fld[i], val[i], img + len);
    return len;
}

/* the key of index k of a record line: its bytes into key (length returned), its text into ktext */
static int make_key(struct def *d, int k, const char *text, unsigned char *key, char *ktext, size_t n)
{
    char buf[4096], *val[MAXFLD];
    int s, len = 0, f;
    split_values(d, text, buf, sizeof(buf), val);
    for (*ktext = 0, s = 0; s < d->idx[k].nseg; s++) {
        f = d->idx[k].seg[s];
        len += put_value(&d->fld[f], val[f], key + len);
        snprintf(ktext + strlen(ktext), n - strlen(ktext), "%s%s", s ? "|" : "", val[f]);
    }
    return len;
}

/* the record whose line starts at pos (exact) or the first one from pos on: its image, its position
   and the next line's; the image length, or -1 for none */
static int read_record(struct sfile *s, long long pos, int exact, long long *rpos, long long *next,
    unsigned char *img)
{
    char line[4096], *p;
    long long t0 = now_us();
    int len = -1;
    FILE *f;

    if (pos < 0 || (f = open_path(s->name)) == NULL)
        return -1;
    if (!exact || pos == 0 || (fseek(f, pos - 1, SEEK_SET) == 0 && getc(f) == '\n')) {
        fseek(f, pos, SEEK_SET);
        for (*rpos = ftell(f); read_line(line, sizeof(line), f); *rpos = ftell(f)) {
            s->rdops++;
            s->rdbyt += strlen(line);
            p = trim(line);
            if (*p && *p != '#') {
                *next = ftell(f);
                len = make_image(&s->def, p, img);
                break;
            }
            if (exact)
                break;
        }
    }
    close_file(f);
    s->rdtim += now_us() - t0;
    return len;
}

/* how: 0 first, 1 next, 2 the current one, 3 the one at pos; *plen in: the buffer's size, out: the
   record's length (153 and nothing copied when longer) */
static int get_record(const char *fn, short filno, int how, long long pos, void *rec, int *plen)
{
    struct inst *in;
    struct conn *c = enter(&in, fn);
    unsigned char img[IMGMAX];
    long long rpos, next;
    struct fh *h;
    int len;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if ((h = handle(c, filno)) == NULL)
        return leave(in, c, ERR_FILNO);
    if (how == 1 && h->cur < 0)
        how = 0;
    if (how == 2 && h->cur < 0)
        return leave(in, c, ERR_POS);
    len = read_record(&srv.sf[h->sf - 1], how == 0 ? 0 : how == 1 ? h->nxt : how == 2 ? h->cur : pos, how >= 2,
        &rpos, &next, img);
    if (len < 0)
        return leave(in, c, how >= 2 ? ERR_POS : ERR_EOF);
    h->cur = rpos;
    h->nxt = next;
    if (len > *plen) {
        *plen = len;
        return leave(in, c, ERR_LONG);
    }
    memcpy(rec, img, len);
    *plen = len;
    return leave(in, c, 0);
}

int FRSVREC(short filno, void *recptr, int *plen)
{
    return get_record("FRSVREC", filno, 0, 0, recptr, plen);
}

int NXTVREC(short filno, void *recptr, int *plen)
{
    return get_record("NXTVREC", filno, 1, 0, recptr, plen);
}

int REDVREC(short filno, void *recptr, int bufsiz)
{
    return get_record("REDVREC", filno, 2, 0, recptr, &bufsiz);
}

int REDRECPOS(short filno, long long recbyt, void *recptr, int *plen)
{
    return get_record("REDRECPOS", filno, 3, recbyt, recptr, plen);
}

/* a data file: a file beside its definition */
static int is_data_file(const char *name)
{
    char def[300], path[1024];
    const char *dot = strrchr(name, '.');
    struct stat st;
    with_ext(def, sizeof(def), name, ".def");
    folder_path(path, sizeof(path), def);
    if ((dot && !strcasecmp(dot, ".def")) || stat(path, &st) != 0)
        return 0;
    folder_path(path, sizeof(path), name);
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

/* opcode 1: the first data file matching the mask, 2: the next one (in name order) */
int ctFILWCD(char *infilnam, int opcode, char *outfilnam, int *poutfillen)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctFILWCD");
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    char best[256] = "", path[1024];
    struct dirent *e;
    DIR *d;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (opcode == 1) {
        copy(in->wcd, norm(infilnam), sizeof(in->wcd));
        in->wcdlast[0] = 0;
        in->wcdon = 1;
    }
    if (!in->wcdon || (d = opendir(dir ? dir : ".")) == NULL)
        return leave(in, c, ERR_END);
    while ((e = readdir(d)) != NULL)
        if (!fnmatch(in->wcd, e->d_name, FNM_CASEFOLD) && strcmp(e->d_name, in->wcdlast) > 0
            && (!best[0] || strcmp(e->d_name, best) < 0) && is_data_file(e->d_name))
            copy(best, e->d_name, sizeof(best));
    closedir(d);
    if (!best[0])
        return leave(in, c, ERR_END);
    folder_path(path, sizeof(path), best);
    if ((int)strlen(path) >= *poutfillen)
        return leave(in, c, ERR_TRUNC);
    strcpy(outfilnam, path);
    *poutfillen = (int)strlen(path);
    copy(in->wcdlast, best, sizeof(in->wcdlast));
    return leave(in, c, 0);
}

/* ctfilinfo entries (264 bytes) of one connection's (task id) or all (-1) open files */
int ctGetOpenFiles(short connection, void *p, int *pn)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctGetOpenFiles"), *k = NULL;
    int i, j, n = 0, status[MAXSF], seen[MAXSF];
    unsigned char *e;
    short err = 0;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; i < MAXCONN; i++)
        if (srv.conns[i].used && srv.conns[i].task == connection)
            k = &srv.conns[i];
    if (connection != -1 && k == NULL)
        return leave(in, c, ERR_BADCONN);
    memset(seen, 0, sizeof(seen));
    memset(status, 0, sizeof(status));
    for (i = 0; i < MAXCONN; i++)
        for (j = 0; srv.conns[i].used && (k == NULL || k == &srv.conns[i]) && j < MAXFH; j++) {
            struct fh *h = &srv.conns[i].fh[j];
            if (!h->sf)
                continue;
            if (k == NULL)
                status[h->sf - 1] |= h->mode;
            else if (!seen[h->sf - 1])
                status[h->sf - 1] = j;
            seen[h->sf - 1] = 1;
        }
    for (i = 0; i < MAXSF; i++)
        if (seen[i]) {
            if (n == *pn) {
                err = ERR_TRUNC;
                n++;
                continue;
            }
            e = (unsigned char *)p + 264 * n++;
            memset(e, 0, 264);
            PUT4(e, 0, i);
            PUT4(e, 4, status[i]);
            e[8] = (unsigned char)srv.sf[i].filtyp;
            e[9] = (unsigned char)srv.sf[i].def.super;
            memcpy(e + 12, srv.sf[i].name, strlen(srv.sf[i].name) < 251 ? strlen(srv.sf[i].name) : 251);
        }
    *pn = n;
    return leave(in, c, err);
}

/* ctusrinfo entries (40 bytes): the connections holding the file, with their file number */
int ctGetFileUsers(char *FileName, void *p, int *pn)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctGetFileUsers"), *k;
    int i, j, n = 0, sf = FileName ? sf_find(FileName) : -1;
    unsigned char *e;
    short err = 0;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; sf >= 0 && i < MAXCONN; i++) {
        k = &srv.conns[i];
        for (j = 0; k->used && j < MAXFH && k->fh[j].sf != sf + 1; j++)
            ;
        if (!k->used || j == MAXFH)
            continue;
        if (n == *pn) {
            err = ERR_TRUNC;
            n++;
            continue;
        }
        e = (unsigned char *)p + 40 * n++;
        memset(e, 0, 40);
        PUT4(e, 0, k->task);
        PUT4(e, 4, j);
        memcpy(e + 8, k->user, NAMELEN - 1);
    }
    *pn = n;
    return leave(in, c, err);
}

/* ctlokinfo entries (56 bytes): the record locks held on the file */
int ctGetFileLocks(char *FileName, int options, void *p, int *pn)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctGetFileLocks"), *k;
    char file[256];
    const char *l;
    long long pos;
    int i, typ, n = 0;
    unsigned char *e;
    short err = 0;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    for (i = 0; FileName && i < MAXCONN; i++)
        for (k = &srv.conns[i], l = k->locks; k->used && (l = next_lock(l, file, &pos, &typ)) != NULL; ) {
            if (!same_file(file, FileName))
                continue;
            if (n == *pn) {
                err = ERR_TRUNC;
                n++;
                continue;
            }
            e = (unsigned char *)p + 56 * n++;
            memset(e, 0, 56);
            PUT8(e, 0, pos);
            PUT4(e, 8, typ);
            PUT4(e, 12, k->task);
            memcpy(e + 20, k->user, NAMELEN - 1);
        }
    *pn = n;
    return leave(in, c, err);
}

/* record lines of a data file (what the real server keeps in the file's header: no read counted) */
static long long count_records(const char *name)
{
    char path[1024], line[4096], *p;
    long long n = 0;
    FILE *f;
    folder_path(path, sizeof(path), name);
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    while (fgets(line, sizeof(line), f))
        n += *(p = trim(line)) && *p != '#';
    fclose(f);
    return n;
}

/* GFMS (640 bytes) of server file i */
static short file_snapshot(unsigned char *b, int i)
{
    int refs[MAXSF], k, j, s, locks = 0, users = 0, typ, keylen = 0;
    char path[1024], file[256], base[256], other[256];
    struct sfile *f;
    struct stat st;
    const char *l;
    long long pos;

    sf_refs(refs);
    if (i < 0 || i >= MAXSF || !refs[i])
        return ERR_FILNO;
    f = &srv.sf[i];
    for (k = 0; k < MAXCONN; k++) {
        for (j = 0; srv.conns[k].used && j < MAXFH && srv.conns[k].fh[j].sf != i + 1; j++)
            ;
        users += srv.conns[k].used && j < MAXFH;
        for (l = srv.conns[k].locks; srv.conns[k].used && (l = next_lock(l, file, &pos, &typ)) != NULL; )
            locks += same_file(file, f->name);
    }
    snap_head(b, 640);
    PUT8(b, 16, time(NULL));                    /* snapshottm: at 16 in GFMS, not at 24 */
    PUT8(b, 24, 0);
    folder_path(path, sizeof(path), f->name);
    if (stat(path, &st) == 0) {
        PUT8(b, 24, st.st_size);                /* phyrec */
        PUT8(b, 64, st.st_mtime);               /* tstamp */
    }
    if (f->filtyp != 1)
        PUT8(b, 32, count_records(f->name));    /* numrec */
    else {
        with_ext(base, sizeof(base), f->name, "");
        for (k = 0; k < MAXSF; k++) {           /* the data file beside: same name, open */
            with_ext(other, sizeof(other), srv.sf[k].name, "");
            if (refs[k] && srv.sf[k].filtyp != 1 && same_file(base, other))
                PUT8(b, 48, count_records(srv.sf[k].name) * f->def.nidx);      /* nument */
        }
        for (s = 0; f->def.nidx && s < f->def.idx[0].nseg; s++)
            keylen += f->def.fld[f->def.idx[0].seg[s]].len;
        PUT4(b, 232, keylen);
        PUT4(b, 240, f->def.nidx ? f->def.nidx - 1 : 0);       /* nmem */
        b[366] = (unsigned char)(f->def.nidx && f->def.idx[0].dup);     /* autodup */
    }
    PUT8(b, 80, f->rdops);                      /* fredops */
    PUT8(b, 88, f->rdbyt);
    PUT8(b, 112, TIMBAS);
    PUT8(b, 128, f->rdtim);                     /* fredtim */
    PUT4(b, 212, f->def.reclen);
    PUT4(b, 228, f->filtyp);
    PUT4(b, 244, f->def.super);                 /* suptyp */
    PUT4(b, 288, locks);                        /* flokcur */
    PUT4(b, 316, users);                        /* fusrcnt */
    snap_flavor(b, 369);                        /* the file's */
    snap_flavor(b, 372);
    memcpy(b + 384, f->name, strlen(f->name) < 255 ? strlen(f->name) : 255);
    return 0;
}

/* ---------------------------------------------------------------- transaction history */

enum { hFIRST = 0x0002, hNEXT = 0x0004, hFORWARD = 0x0008, hUSER = 0x0010, hNODE = 0x0020, hPOS = 0x0040,
    hKEY = 0x0080, hNETCHG = 0x0100, hTERMINATE = 0x0200, hDATA = 0x1000, hINDEX = 0x2000 };
enum { H_ADD, H_UPD, H_DEL };
#define HFILES 32               /* files a scan tells apart */

struct hline {                  /* a line of history.txt */
    long long logpos, tranno, pos;
    int time, type, file, task;
    char user[NAMELEN], node[NAMELEN];
    char *img;
};

struct hquery { unsigned mode; const char *target; int recbyt, idx, all; };

/* adds the log entry of line l (image: the record's text; k: the index, -1 for the record) when it
   matches the query */
static void hist_emit(struct inst *in, struct hquery *q, struct hline *l, int type, struct def *d,
    const char *fname, const char *img, int k)
{
    unsigned char b[44 + 10 + IMGMAX + 2 * NAMELEN + 300];
    char t[256], *u = NULL, *nd = NULL, ktext[1024] = "", name[300];
    int len = 0, hdr = 0, map, n;

    if ((q->mode & (hUSER | hNODE)) && q->target) {
        copy(t, q->target, sizeof(t));
        if (q->mode & hUSER) {
            u = t;
            if ((q->mode & hNODE) && (nd = strchr(t, '|')) != NULL)
                *nd++ = 0;
        } else
            nd = t;
        if ((u && *u && strcasecmp(u, l->user)) || (nd && *nd && strcasecmp(nd, l->node)))
            return;
    }
    if ((q->mode & hPOS) && l->pos != q->recbyt)
        return;
    if (d->ok && d->nidx && (k >= 0 || (q->mode & hKEY)))
        len = make_key(d, k >= 0 ? k : 0, img, b + 44, ktext, sizeof(ktext));
    if ((q->mode & hKEY) && q->target && *q->target && (!d->nidx || strcmp(ktext, q->target)))
        return;
    if (k >= 0)
        map = type == 4 ? 0x0100 : 0x0400;
    else if (d->variable) {
        hdr = 10;
        map = 0x0800 | hdr;
        len = make_image(d, img, b + 44 + hdr);
        PUT2(b, 44, type == 13 ? 0xFDFD : 0xFAFA);
        PUT4(b, 46, len);
        PUT4(b, 50, len);
    } else {
        map = 0x0200;
        len = make_image(d, img, b + 44);
    }
    PUT4(b, 0, l->tranno >> 32);
    PUT4(b, 4, l->tranno);
    PUT4(b, 8, l->pos);
    PUT4(b, 12, 1);                             /* lognum */
    PUT4(b, 16, l->logpos);
    PUT4(b, 20, hdr + len);                     /* imglen */
    PUT4(b, 24, l->time);
    PUT4(b, 28, l->file + 1);                   /* trnfil */
    PUT4(b, 32, l->pos >> 32);                  /* rechgh */
    PUT2(b, 36, k >= 0 && q->idx < 0 ? k : 0);  /* membno */
    PUT2(b, 38, map);
    PUT2(b, 40, type);
    PUT2(b, 42, l->task);
    n = 44 + hdr + len;
    n += snprintf((char *)b + n, 2 * NAMELEN + 2, "%s|%s", l->user, l->node) + 1;
    if (k >= 0)
        with_ext(name, sizeof(name), fname, ".idx");
    else
        copy(name, fname, sizeof(name));
    n += snprintf((char *)b + n, 300, "%s", name) + 1;
    if (q->mode & hNETCHG)
        in->hn = in->hlen = 0;                  /* net change: the newest entry alone */
    if (in->hlen + n > in->hcap) {
        in->hcap = (in->hlen + n) * 2;
        in->hbuf = realloc(in->hbuf, in->hcap);
    }
    if (in->hn % 64 == 0)
        in->hoff = realloc(in->hoff, (in->hn + 64) * sizeof(int));
    in->hoff[in->hn++] = in->hlen;
    memcpy(in->hbuf + in->hlen, b, n);
    in->hlen += n;
}

/* the first call: reads history.txt and keeps the entries that match */
static short hist_first(struct inst *in, struct conn *c, short filno, const char *target, int recbyt,
    unsigned mode)
{
    struct hquery q = { mode, target, recbyt, -1, filno < 0 };
    struct hline *lines = NULL, *l;
    struct def *defs;
    struct fh *h = NULL;
    char line[8192], names[HFILES][256], *p, *w[8], *save, *img;
    const char *old, *now, *want = NULL;
    unsigned char key[IMGMAX];
    char k1[1024], k2[1024];
    int nl = 0, nf = 0, i, j, k, n, same;
    long long at = 0;
    struct tm tm;
    FILE *f;

    hist_free(in);
    if ((mode & hDATA) && (mode & hINDEX))
        return ERR_DATIDX;
    if (!!(mode & hPOS) + !!(mode & hKEY) + !!(mode & (hUSER | hNODE)) != 1)
        return ERR_CRIT;
    if ((mode & hNETCHG) && !(mode & (hPOS | hKEY)))
        return ERR_NET;
    if (filno >= 0) {
        if ((h = handle(c, filno)) == NULL)
            return ERR_FILNO;
        if ((mode & hINDEX) && h->idx < 0)
            return ERR_NOIDX;
        want = srv.sf[h->dsf - 1].name;
        q.idx = (mode & hINDEX) ? h->idx : -1;
    }
    if ((f = open_path("history.txt")) == NULL)
        return ERR_NOLOG;
    defs = calloc(HFILES, sizeof(*defs));
    for (; read_line(line, sizeof(line), f); at = ftell(f)) {
        p = trim(line);
        if (*p == 0 || *p == '#')
            continue;
        img = strchr(p, '|');
        if (img)
            *img++ = 0;
        for (n = 0; n < 8 && (w[n] = strtok_r(n ? NULL : p, " \t", &save)) != NULL; n++)
            ;
        if (n < 8)
            continue;
        for (j = 0; j < nf && !same_file(names[j], w[3]); j++)
            ;
        if (j == nf && nf == HFILES)
            continue;
        if (j == nf) {
            copy(names[nf], norm(w[3]), sizeof(names[nf]));
            load_def(&defs[nf++], w[3]);
        }
        if (nl % 64 == 0)
            lines = realloc(lines, (nl + 64) * sizeof(*lines));
        l = &lines[nl++];
        memset(l, 0, sizeof(*l));
        l->logpos = at;
        memset(&tm, 0, sizeof(tm));
        if (strptime(w[0], "%Y-%m-%dT%H:%M:%S", &tm))
            l->time = (int)timegm(&tm);
        l->tranno = atoll(w[1]);
        l->type = !strcasecmp(w[2], "add") ? H_ADD : !strcasecmp(w[2], "update") ? H_UPD : H_DEL;
        l->file = j;
        l->pos = atoll(w[4]);
        copy(l->user, w[5], NAMELEN);
        copy(l->node, w[6], NAMELEN);
        l->task = atoi(w[7]);
        l->img = strdup(img ? trim(img) : "");
    }
    close_file(f);
    for (i = 0; i < nl; i++) {
        l = &lines[i];
        if (want && !same_file(names[l->file], want))
            continue;
        old = NULL;
        now = l->type == H_DEL ? NULL : l->img;
        for (j = i - 1; l->type != H_ADD && j >= 0; j--)
            if (lines[j].file == l->file && lines[j].pos == l->pos) {
                old = lines[j].type == H_DEL ? NULL : lines[j].img;
                break;
            }
        if (l->type == H_DEL && *l->img)
            old = l->img;
        if (!(mode & hINDEX)) {
            if (old)
                hist_emit(in, &q, l, l->type == H_DEL ? 13 : 14, &defs[l->file], names[l->file], old, -1);
            if (now)
                hist_emit(in, &q, l, 12, &defs[l->file], names[l->file], now, -1);
            continue;
        }
        for (k = 0; k < defs[l->file].nidx; k++) {
            if (q.idx >= 0 && k != q.idx)
                continue;
            same = 0;
            if (old && now) {
                make_key(&defs[l->file], k, old, key, k1, sizeof(k1));
                make_key(&defs[l->file], k, now, key, k2, sizeof(k2));
                same = !strcmp(k1, k2);
            }
            if (old && !same)
                hist_emit(in, &q, l, 4, &defs[l->file], names[l->file], old, k);
            if (now && !same)
                hist_emit(in, &q, l, 2, &defs[l->file], names[l->file], now, k);
        }
    }
    for (i = 0; i < nl; i++)
        free(lines[i].img);
    free(lines);
    free(defs);
    in->hon = 1;
    in->hback = !(mode & hFORWARD);
    return 0;
}

/* one log entry a call into bufptr: 0, or 618 when there are no more */
short CTHIST(short filno, void *target, void *bufptr, int recbyt, int bufsiz, unsigned short mode)
{
    struct inst *in;
    struct conn *c = enter(&in, "CTHIST");
    short err;
    int e, len;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (mode & hTERMINATE) {
        hist_free(in);
        return leave(in, c, 0);
    }
    if (mode & hFIRST) {
        if ((err = hist_first(in, c, filno, target, recbyt, mode)) != 0)
            return leave(in, c, err);
    } else if (!(mode & hNEXT))
        return leave(in, c, ERR_HREQ);
    else if (!in->hon)
        return leave(in, c, ERR_NOFIRST);
    if (in->hnext >= in->hn)
        return leave(in, c, ERR_NOMORE);
    e = in->hback ? in->hn - 1 - in->hnext : in->hnext;
    len = (e + 1 < in->hn ? in->hoff[e + 1] : in->hlen) - in->hoff[e];
    if (len > bufsiz)
        return leave(in, c, ERR_HBUF);
    memcpy(bufptr, in->hbuf + in->hoff[e], len);
    in->hnext++;
    return leave(in, c, 0);
}

/* ---------------------------------------------------------------- monitors, quiesce, stop */

/* mode 0 main, 1 performance monitor: the next event message, its code the event kind (waits up to
   timeout seconds, -1: no limit); 100, 101 cancel that monitor (its reader's waiting or next call gets 128) */
short SYSMON(short mode, int timeout, char *buffer, int buflen)
{
    struct inst *in;
    struct conn *c = enter(&in, "SYSMON");
    struct timespec dl = after(timeout);
    struct monitor *m;
    unsigned gen;
    int code, cancelled;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    m = &srv.mon[mode % 100];
    if (mode >= 100) {
        mon_off(m);
        return leave(in, c, 0);
    }
    if (!(cancelled = m->gone == c->serial)) {
        if (m->owner && m->owner != c->serial)
            return leave(in, c, ERR_BUSY);
        m->owner = c->serial;
        for (gen = m->gen; m->gen == gen && m->n == 0 && (timeout < 0 || !passed(&dl)); )
            wait_change(timeout < 0 ? NULL : &dl);
        if ((c = live(in)) == NULL)
            return leave(in, NULL, ERR_CONN);
        cancelled = m->gen != gen;
    }
    if (cancelled) {
        if (m->gone == c->serial)
            m->gone = 0;
        snprintf(buffer, buflen, "%s monitor cancelled", mode ? "Performance" : "Main");
        return leave(in, c, ERR_END);
    }
    if (m->n == 0)
        return leave(in, c, ERR_TIMEOUT);
    if ((int)strlen(m->msg[m->first]) >= buflen)
        return leave(in, c, ERR_TRUNC);
    strcpy(buffer, m->msg[m->first]);
    code = m->code[m->first];
    m->first = (m->first + 1) % MAXMSG;
    m->n--;
    return leave(in, c, (short)code);
}

/* action: ctmon.ctQT bits. Blocks hold up the calls of the other connections (see enter); unblocks
   lift them (101: none of them was in force); a flush counts the files held open as
   flushed. Block and unblock together: 826 with 1 at byte 46. filespec is not used. */
int ctQUIET(char *filespec, int timeout, int action)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctQUIET");
    char text[MSGLEN];
    unsigned blk = 0, unb = 0;
    int i, k, n, refs[MAXSF];

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    n = snprintf(text, sizeof(text), "Quiesce:");
    for (i = 0; i < (int)(sizeof(qt_acts) / sizeof(qt_acts[0])); i++)
        if (action & qt_acts[i].bit) {
            n += snprintf(text + n, sizeof(text) - n, "%s %s", blk | unb ? "," : i < 5 ? " block" : " unblock",
                qt_acts[i].name);
            *(i < 5 ? &blk : &unb) |= qt_acts[i].blocks;
        }
    if (blk && unb) {
        leave(in, c, 1);
        return ERR_IMPROPER;
    }
    if (unb && !(srv.qblock & unb))
        return leave(in, c, ERR_EOF);
    srv.qblock = (srv.qblock | blk) & ~unb;
    if (blk) {
        srv.qowner = c->serial;
        n += snprintf(text + n, sizeof(text) - n, "; timeout %d s", timeout > 0 ? timeout : 0);
    }
    if (action & QT_FLUSH) {
        sf_refs(refs);
        for (k = 0, i = 0; i < MAXSF; i++)
            k += refs[i] > 0;
        srv.datfls += k;
        snprintf(text + n, sizeof(text) - n, "; %d files flushed", k);
    }
    post(EV_QUIESCE, "%s (by %s, task %d)", text, c->user, c->task);
    return leave(in, c, 0);
}

/* stops the server after delay seconds (see check_stop); admnuser must be a member of group ADMIN */
short STPSRVX(char *admnuser, char *userword, char *servname, short delay)
{
    struct inst *in;
    struct conn *c = enter(&in, "STPSRVX");
    int ssl;
    short err = check_logon(servname, admnuser, userword, in ? in->cert : "", &ssl);

    if (err == 0 && !in_group(admnuser, "ADMIN"))
        err = ERR_ADMIN;
    if (err)
        return leave(in, c, err);
    if (delay < 0)
        delay = 0;
    srv.stop_at = time(NULL) + delay;
    post(EV_STOP, "Server stop in %d s (by %s)", delay, admnuser);
    check_stop();
    return leave(in, c, 0);
}

int ctReplAgentOp(int opcd, char *ibuf, int ilen, char *obuf, int *polen)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctReplAgentOp");
    return leave(in, c, c ? ERR_NOSVC : ERR_CONN);
}

/* ---------------------------------------------------------------- memory */

static const char *mem_kinds[] = { "instances", "connections", "files", "buffers", "messages", 0 };

/* memory of kind k: allocated (entries and buffers held) and in use (instances with a connection, the
   program's own connections, files held open, bytes filled, messages queued) */
static void mem_kind(int k, long long *alc, long long *use)
{
    int i, refs[MAXSF];
    *alc = *use = 0;
    sf_refs(refs);
    for (i = 0; k == 0 && i < MAXINST; i++)
        if (srv.inst[i].used) {
            *alc += sizeof(struct inst);
            *use += live(&srv.inst[i]) ? sizeof(struct inst) : 0;
        }
    for (i = 0; k == 1 && i < MAXCONN; i++)
        if (srv.conns[i].used) {
            *alc += sizeof(struct conn);
            *use += srv.conns[i].external ? 0 : sizeof(struct conn);
        }
    for (i = 0; k == 2 && i < MAXSF; i++)
        if (srv.sf[i].used) {
            *alc += sizeof(struct sfile);
            *use += refs[i] ? sizeof(struct sfile) : 0;
        }
    for (i = 0; k == 3 && i < MAXINST; i++)
        if (srv.inst[i].used && srv.inst[i].hbuf) {
            *alc += srv.inst[i].hcap + (srv.inst[i].hn + 63) / 64 * 64 * sizeof(int);
            *use += srv.inst[i].hlen + srv.inst[i].hn * sizeof(int);
        }
    for (i = 0; k == 4 && i < 2; i++)
        if (srv.mon[i].owner) {
            *alc += sizeof(struct monitor);
            *use += srv.mon[i].n * (long long)sizeof(srv.mon[i].msg[0]);
        }
}

/* SCREEN_TRACKING: a line "YYYY-MM-DDTHH:MM:SS KIND ALLOCATED INUSE ..." of the chosen counters */
static short mem_unload(const char *filnam)
{
    char path[1100], text[1024];
    const char *dir = getenv("TORRATRA_SERVER_DIR");
    time_t t = time(NULL);
    long long alc, use;
    int k, n;
    FILE *f;

    if (srv.memon == 0)
        return 0;
    n = (int)strftime(text, sizeof(text), "%Y-%m-%dT%H:%M:%S", gmtime(&t));
    for (k = 0; mem_kinds[k]; k++)
        if (srv.memon & 1u << k) {
            mem_kind(k, &alc, &use);
            n += snprintf(text + n, sizeof(text) - n, " %s %lld %lld", mem_kinds[k], alc, use);
        }
    n += snprintf(text + n, sizeof(text) - n, "\n");
    if (filnam[0] == '/')
        copy(path, filnam, sizeof(path));
    else
        snprintf(path, sizeof(path), "%s/%s", dir ? dir : ".", filnam);
    if (filnam[0] == 0 || (f = fopen(path, "a")) == NULL)
        return ERR_WRITE;
    srv.opens++;
    srv.wrbyt += fwrite(text, 1, (size_t)n, f);
    srv.wrops++;
    close_file(f);
    return 0;
}

/* mode 1: memory by kind (memUSAGE: count, then 64-byte entries alloc, use, name); 3: append the
   chosen counters to the file named in the memSTAT block (relative: in the folder); 4: option text
   "+NAME,-NAME,..." chooses counters, NAME a kind or ALL */
int ctMEMSTAT(int mode, void *datblk)
{
    struct inst *in;
    struct conn *c = enter(&in, "ctMEMSTAT");
    unsigned char *b = datblk;
    char opts[1024], *w, *save;
    long long alc, use;
    int k, n, on;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (mode == 1) {
        for (n = 0; mem_kinds[n]; n++)
            ;
        if (*(int *)b < n)
            return leave(in, c, ERR_TRUNC);
        for (k = 0; k < n; k++) {
            mem_kind(k, &alc, &use);
            PUT8(b, 8 + 64 * k, alc);
            PUT8(b, 16 + 64 * k, use);
            copy((char *)b + 24 + 64 * k, mem_kinds[k], 48);
        }
        PUT4(b, 0, n);
        return leave(in, c, 0);
    }
    if (mode == 3)
        return leave(in, c, mem_unload((char *)b));
    if (mode != 4)
        return leave(in, c, ERR_NOSVC);
    copy(opts, (char *)b, sizeof(opts));
    for (w = strtok_r(opts, ",", &save); w; w = strtok_r(NULL, ",", &save)) {
        w = trim(w);
        on = *w != '-';
        w += *w == '+' || *w == '-';
        for (k = 0; mem_kinds[k]; k++)
            if (!strcasecmp(w, "ALL") || !strcasecmp(w, mem_kinds[k]))
                srv.memon = on ? srv.memon | 1u << k : srv.memon & ~(1u << k);
    }
    return leave(in, c, 0);
}

/* ---------------------------------------------------------------- security administration */

struct sausri { char pass[64], group[255], id[32], desc[64], memory[11], memrule[2], begdat[11], enddat[11],
    lgnlmt[11], lgnrsm[11], mstlgn[21], pwdexp[11]; struct sausri *next; };
struct sagrpi { char id[32], desc[64], memory[32], memrule[2], user[32]; struct sagrpi *next; };
static struct sausri *sa_users;         /* the lists SA_USERS and SA_GROUP gave last */
static struct sagrpi *sa_groups;

/* the error of the current instance's last call */
int SA_ERROR(void)
{
    struct inst *in;
    short err = 0;
    pthread_mutex_lock(&srv.mx);
    if ((in = current()) != NULL)
        memcpy(&err, in->gv + 46, sizeof(err));
    pthread_mutex_unlock(&srv.mx);
    return err;
}

/* action 1 (list): info->next = the settings' users (id, groups "A,B"; no passwords) */
int SA_USERS(short action, struct sausri *info)
{
    struct inst *in;
    struct conn *c = enter(&in, "SA_USERS");
    struct sausri **p, *u;
    int i;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (!in_group(c->user, "ADMIN"))
        return leave(in, c, ERR_ADMIN);
    for (; sa_users; sa_users = u) {
        u = sa_users->next;
        free(sa_users);
    }
    for (p = &sa_users, i = 0; i < srv.set.nusers; i++, p = &(*p)->next) {
        *p = calloc(1, sizeof(**p));
        copy((*p)->id, srv.set.users[i].name, sizeof((*p)->id));
        copy((*p)->group, srv.set.users[i].groups, sizeof((*p)->group));
    }
    info->next = sa_users;
    return leave(in, c, 0);
}

/* action 1 (list): info->next = the settings' groups (id, description, first member) */
int SA_GROUP(short action, struct sagrpi *info)
{
    struct inst *in;
    struct conn *c = enter(&in, "SA_GROUP");
    struct sagrpi **p, *g;
    int i, j;

    if (c == NULL)
        return leave(in, NULL, ERR_CONN);
    if (!in_group(c->user, "ADMIN"))
        return leave(in, c, ERR_ADMIN);
    for (; sa_groups; sa_groups = g) {
        g = sa_groups->next;
        free(sa_groups);
    }
    for (p = &sa_groups, i = 0; i < srv.set.ngroups; i++, p = &(*p)->next) {
        *p = calloc(1, sizeof(**p));
        copy((*p)->id, srv.set.groups[i].name, sizeof((*p)->id));
        copy((*p)->desc, srv.set.groups[i].desc, sizeof((*p)->desc));
        for (j = 0; j < srv.set.nusers && !in_group(srv.set.users[j].name, srv.set.groups[i].name); j++)
            ;
        if (j < srv.set.nusers)
            copy((*p)->user, srv.set.users[j].name, sizeof((*p)->user));
    }
    info->next = sa_groups;
    return leave(in, c, 0);
}
