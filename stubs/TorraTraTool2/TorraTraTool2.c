/*
 * TorraTraTool2.c - a stand-in for the maker's native client library (TorraTraTool2.dll) and
 * for the database server it talks to. It is not the real library: the "server" lives in the
 * calling program's own process (no network, no second process). Its state is read from the
 * folder named by the environment variable TORRATRA_SERVER_DIR and changed by the calls the
 * program makes. Built by 002_TorraTra/TorraTra.csproj into libTorraTraTool2.so; Mono loads it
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
 *     sslcert FILE         when set, an SSL logon's certificate (its file name part) must be FILE
 *                          (an SSL logon: server name + "^fssltcp", the certificate given before
 *                          by ctSetCommProtocolOption option 1; the connection's comm is SSLTCP)
 *     files N              configured file limit (SYSCFG cfgFILES)
 *     connections N        configured connection limit (cfgUSERS, cfgCONNECTIONS, cfgMAX_CONNECT);
 *                          a logon beyond it is refused with 11
 *     deadclient N         dead client interval in seconds (cfgDEAD_CLIENT_INTERVAL)
 *     sql on|off           the server runs SQL (CTSQLCTL answers; default off)
 *     sqlcache D S L       SQL cache limits shown by the SQL snapshot (sctdscmax, sctsscmax, sctlscmax)
 *     user NAME PASSWORD   a user allowed to log on (names case-insensitive, passwords exact)
 *     cfg INDEX VALUE      any other configuration value, at its SYSCFG array index
 *
 *   clients.txt  connections of other clients, one connection a line of key=value words:
 *     user=NAME node=NODE addr=IPv4-or-IPv6 comm=PROTOCOL logon=YYYY-MM-DDTHH:MM:SS
 *     last=FUNCTION mem=BYTES files=a.dat,b.dat locks=a.dat:OFFSET,...
 *     (all but user optional; files and locks are the files they hold open and their locks).
 *     They get task ids when the file is read; a killed one stays gone until the file changes.
 *
 *   snapshot.txt written, not read: ctSNAPSHOT opcode 23 appends a block of plain text lines:
 *     snapshot YYYY-MM-DDTHH:MM:SS task N user NAME          (UTC; the caller's connection)
 *     connections N peak N calls N memory BYTES high BYTES
 *     io reads N bytes N writes N bytes N opens N closes N
 *     function NUMBER NAME calls N time MICROSECONDS         (a line for each timed function with calls)
 *
 * Counters (counted by the stand-in from its own work, since the library was loaded):
 *   calls: every call of a server function (scttot_call); elapsed times from a monotonic clock in
 *   microseconds (scthrtimbas = 1000000): selapwrktim = time inside calls, selapsrvtim = since the
 *   first call; memory = what it holds for instances and its own connections (high mark kept);
 *   io: each line read from a folder file is one read (its bytes), each snapshot.txt append one
 *   write; opens / closes of folder files (sphyopncnt, sphyclscnt); files and locks of the
 *   connections as listed. Fields it has no value for are 0.
 *
 * ctSNAPSHOT(opcode, rqstdesc, buffer, buflen): 1 system snapshot (SystemSnapshotInfo, 1928
 * bytes), 2 user snapshot of the caller's connection (GUMS, 576), 3 of the task id in rqstdesc as
 * decimal text, 4 file snapshot (GFMS; no file can be open yet: 22), 5 function times (WRKSTT
 * entries of 16 bytes: entry 0 cnt = n, entries 1..n = function number, calls, time), 7 start
 * function timing (nests), 8 stop, 9 clear, 23 log to snapshot.txt. A call is timed when timing
 * is on all through it (the start, stop and clear calls themselves are not); sct_diagflg has
 * 0x10000000 while timing is on. Snapshots: client_ver = server_ver = 21, fixlen = the size,
 * sflvr = 2 (not 1: no reversing), salgn 8, spntr 8.
 * IOPERFORMANCEX: unsigned int[32] = read operations, bytes read, write operations, bytes written.
 * CTSQLCTL: see the function.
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
 *   11 connection or instance limit reached; 101 no connection with that task id (ctklusr, USERINFO,
 *   ctSNAPSHOT 3); 22 file number not open (ctSNAPSHOT 4); 37 snapshot.txt cannot be written;
 *   749 unknown SQL control option (CTSQLCTL of an SQL server);
 *   133 no such server (name / #port not the folder's, or no folder); 450 unknown user;
 *   451 wrong password; 454 service not supported; 518 instance registered already;
 *   519 no such instance; 166 instance already logged on; 760 truncated (buffer too small);
 *   1104 SSL logon refused (SSL off, no or wrong certificate, or SSL required but not asked).
 *
 * Instances: REGCTREE registers an instance (process wide) and makes it the calling thread's
 * current one; SWTCTREE switches; the current instance is per thread. A thread without one gets
 * its own "#n" instance. Each instance holds at most one connection; the error of its last call
 * sits at byte 46 of the block GETCTREE returns.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <pthread.h>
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

enum { ERR_NOINIT = 1, ERR_CONN = 7, ERR_LIMIT = 11, ERR_FILNO = 22, ERR_WRITE = 37, ERR_NOTASK = 101,
    ERR_ACTIVE = 166, ERR_SERVER = 133, ERR_USER = 450, ERR_PASS = 451, ERR_NOSVC = 454, ERR_REGISTERED = 518,
    ERR_NOINST = 519, ERR_SQLOPT = 749, ERR_TRUNC = 760, ERR_SSL = 1104 };

/* SYSCFG array indexes (SYSCFG_IDX in ServerCounters.2.cs) */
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

struct user { char name[NAMELEN]; char pwd[NAMELEN]; };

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
    int nusers;
    struct user users[MAXUSERS];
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
    unsigned ip4;
    unsigned ip6[4];
    long long mem;
    char node[NAMELEN], user[NAMELEN], comm[NAMELEN], rqst[NAMELEN];
    char files[512], locks[512];        /* as listed, for the open files and locks of later calls */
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
};

static struct {
    pthread_mutex_t mx;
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
} srv = { PTHREAD_MUTEX_INITIALIZER };

static __thread int cur_slot = -1;
static __thread unsigned cur_gen;
static __thread int cur_fn;             /* the running call: function number, start, timing set */
static __thread long long cur_t0;
static __thread unsigned cur_timed;

/* function numbers (position from 1): new names go at the end; 003's ServerCounters.4.cs
   FunctionNames holds a copy */
static const char *fn_names[] = { "InitISAMXtd", "CLISAM", "cttestfunc", "ctklusr", "STPUSR",
    "SYSCFG", "USERLIST", "USERINFO", "ctGetConnectionInfo", "SETNODE", "ctSNAPSHOT", "IOPERFORMANCEX",
    "CTSQLCTL", 0 };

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

    if (!changed)
        return;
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
            else if (!strcasecmp(w, "last")) copy(c.rqst, v, NAMELEN);
            else if (!strcasecmp(w, "mem")) c.mem = atoll(v);
            else if (!strcasecmp(w, "files")) copy(c.files, v, sizeof(c.files));
            else if (!strcasecmp(w, "locks")) copy(c.locks, v, sizeof(c.locks));
            else if (!strcasecmp(w, "logon")) {
                memset(&tm, 0, sizeof(tm));
                if (strptime(v, "%Y-%m-%dT%H:%M:%S", &tm))
                    c.logtim = (int)timegm(&tm);
            }
        }
        if (c.user[0] == 0)
            continue;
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
    }
    close_file(f);
}

static void load(void)
{
    load_settings();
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

/* start of a server call: lock, read the folder, find the connection (NULL if none) */
static struct conn *enter(struct inst **pin, const char *fn)
{
    struct conn *c;
    pthread_mutex_lock(&srv.mx);
    cur_t0 = now_us();
    if (srv.start_us == 0)
        srv.start_us = cur_t0;
    srv.calls++;
    cur_fn = fn_number(fn);
    cur_timed = srv.timing ? srv.timeset : 0;
    load();
    *pin = current();
    c = live(*pin);
    if (c) {
        touch(c, fn);
        c->flags = 1;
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
            memset(c, 0, sizeof(*c));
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
    if (!s->loaded)
        return ERR_SERVER;
    if (name[0] == '#' ? atoi(name + 1) != s->port || s->port == 0 : strcasecmp(name, s->name) != 0)
        return ERR_SERVER;
    if (*ssl) {
        base = strrchr(cert, '/') ? strrchr(cert, '/') + 1 : cert;
        if (s->ssl == 0 || *cert == 0 || (s->sslcert[0] && strcmp(base, s->sslcert)))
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

short InitISAMXtd(short bufs, short fils, short sect, short dbufs, int userprof, char *userid,
    char *userword, char *servname)
{
    struct inst *in;
    struct conn *c = enter(&in, "InitISAMXtd");
    int ssl, i;
    short err;

    if (in == NULL)
        return leave(in, NULL, ERR_NOINST);
    if (c)
        return leave(in, c, ERR_ACTIVE);
    err = check_logon(servname, userid, userword, in->cert, &ssl);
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
    touch(c, "InitISAMXtd");
    in->conn = i;
    in->conn_serial = c->serial;
    if (count_conns() > srv.peak_logons)
        srv.peak_logons = count_conns();
    return leave(in, NULL, 0);
}

static void end_conn(struct inst *in, struct conn *c)
{
    if (c)
        memset(c, 0, sizeof(*c));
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
    if (mode != 0)
        return leave(in, c, ERR_NOSVC);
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
            if (&srv.conns[i] == c)
                end_conn(in, c), c = NULL;
            else
                memset(&srv.conns[i], 0, sizeof(srv.conns[i]));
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
        return leave(in, c, ERR_FILNO);         /* no file functions yet: no file is open */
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
        srv.timeset++;
        break;
    case 8:
        if (srv.timing > 0)
            srv.timing--;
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
