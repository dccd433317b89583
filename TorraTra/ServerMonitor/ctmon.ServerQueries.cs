/*
 * Wraps the server's native monitoring and administration calls for managed callers. The structs
 * mirror native blocks byte for byte, so results can be read through pointers. Each public method
 * allocates unmanaged buffers, marshals strings to ANSI, makes one native call, copies the results
 * into managed types and frees the buffers. Methods that return a status code leave it to the
 * caller to act on, while the snapshot and memory-usage calls turn a nonzero status into a
 * CtreeException through Fail. List calls take an array sized by the caller and never fill more
 * entries than its length.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using TorraTra.Isam;

namespace TorraTra.ServerMonitor
{
    // Native blocks read through pointers; sizes and offsets are listed in the native contract.

    // 192-byte connection entry, read by ctmon.UserInfoExt at its offsets
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ctconinf
    {
        /// <summary>
        /// Offsets follow from the sequential layout: ipaddr sits at byte 32, the four ip6addr
        /// words at 36 to 51 and the four 32-byte strings at 52 to 179. pad is at 180 and memsum8
        /// at 184, which gives the 192 bytes named above.
        /// </summary>
        public short task;
        public short flag;
        public int avail;
        public int logtim;
        public int curtim;
        public int rqstim;
        public int trntim;
        public int nbrfil;
        public int rqstfn;
        public uint ipaddr;
        public fixed uint ip6addr[4];
        public fixed sbyte nodnam[32];
        public fixed sbyte uname[32];
        public fixed sbyte cominfo[32];
        public fixed sbyte rqst[32];
        public int pad;
        public long memsum8;
    }

    /// <summary>
    /// Each entry is 264 bytes: filno at 0, status at 4, the two type bytes at 8 and 9, two pad
    /// bytes, and the name from byte 12. GetOpenFilesByUser reads filnam up to its first zero byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ctfilinfo
    {
        public int filno;
        public int status;
        public sbyte filtyp;
        public sbyte suptyp;
        public fixed sbyte pad[2];
        public fixed sbyte filnam[252];
    }

    /// <summary>
    /// Each entry is 40 bytes. It is the element type of the buffer that GetFileUsers hands to
    /// ctGetFileUsers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ctusrinfo
    {
        public int taskid;
        public int ufilno;
        public fixed sbyte usrnam[32];
    }

    /// <summary>
    /// recbyt comes first at byte 0, and the four trailing pad bytes bring the entry to 56 bytes, a
    /// multiple of 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ctlokinfo
    {
        public long recbyt;
        public int loktyp;
        public int taskid;
        public int waitcnt;
        public fixed sbyte usrnam[32];
        public int pad;
    }

    /// <summary>
    /// The block is 160 bytes: the two shorts and seven 4-byte counters end at byte 32, followed by
    /// four 32-byte strings. UserInfo copies it field by field into MUSRPRF.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct usrprf
    {
        public short utaskid;
        public short uactflg;
        public int umemsum;
        public int ulogtim;
        public int ucurtim;
        public int urqstim;
        public int utrntim;
        public int unbrfil;
        public int urqstfn;
        public fixed sbyte uname[32];
        public fixed sbyte ucominfo[32];
        public fixed sbyte urqst[32];
        public fixed sbyte unodnam[32];
    }

    // per-instance block of GETCTREE: the short at byte 46 is the error of the last call
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ctgvars
    {
        public fixed byte rsvd[46];
        public short uerr_cod;
    }

    /// <summary>
    /// Because filnam is a managed array, this struct is not an unmanaged type. Unlike the structs
    /// above, it cannot be addressed with a pointer or measured with sizeof.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct memSTAT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] filnam;
        public long seqlow;
        public long seqhgh;
    }

    // memory usage by kind, filled by ctmon.GetMemoryUsage
    public class GMMS
    {
        public long[] memalc;
        public long[] memuse;
        public string[] memdsc;

        /// <summary>
        /// The three arrays are parallel, with one slot per memory kind at the same index.
        /// GetMemoryUsage replaces all three with arrays of the reported length, so count only
        /// sizes them until that call.
        /// </summary>
        public GMMS(int count)
        {
            memalc = new long[count];
            memuse = new long[count];
            memdsc = new string[count];
        }
    }

    // quiesce flags under the names the Quiesce dialog combines
    public static class CTQT
    {
        public const ctmon.ctQT QTFILES = ctmon.ctQT.BlockAllFiles;
        public const ctmon.ctQT QTLOGON = ctmon.ctQT.BlockLogons;
        public const ctmon.ctQT QTTRAN = ctmon.ctQT.BlockTransactions;
        public const ctmon.ctQT QTBLOCKERROR = ctmon.ctQT.BlockError;
        public const ctmon.ctQT QTNOACTTRAN = ctmon.ctQT.NoActiveTran;
        /// <summary>
        /// QTLOGFILES and QTBLOCKLOGFILES carry the same flag, so either name yields BlockLogFiles
        /// when flags are combined.
        /// </summary>
        public const ctmon.ctQT QTLOGFILES = ctmon.ctQT.BlockLogFiles;
        public const ctmon.ctQT QTBLOCKLOGFILES = ctmon.ctQT.BlockLogFiles;
        public const ctmon.ctQT QTAPI = ctmon.ctQT.BlockAPI;
        public const ctmon.ctQT QTUNBLOCKAPI = ctmon.ctQT.UnblockAPI;
        public const ctmon.ctQT QTUNBLOCKLOGON = ctmon.ctQT.UnblockLogons;
        public const ctmon.ctQT QTUNBLOCKTRAN = ctmon.ctQT.UnblockTransactions;
        public const ctmon.ctQT QTUNBLOCKFILES = ctmon.ctQT.UnblockFiles;
        public const ctmon.ctQT QTUNBLOCKLOGFILES = ctmon.ctQT.UnblockLogFiles;
        public const ctmon.ctQT QTFLUSHTRANFILES = ctmon.ctQT.FlushTranFiles;
        public const ctmon.ctQT QTFLUSHALLFILES = ctmon.ctQT.FlushNonTranFiles;
        public const ctmon.ctQT QTFLUSHTRANALLFILES = ctmon.ctQT.FlushAllFiles;
    }

    public partial class ctmon
    {
        /// <summary>
        /// Sets Error on the exception as well as the message, so handlers can branch on the code;
        /// Form1.DoException compares it with 454.
        /// </summary>
        private static void Fail(string what, int error)
        {
            CtreeException ex = new CtreeException(what + " failed, error " + error);
            ex.Error = error;
            throw ex;
        }

        // SYSMON: waits for the next server event message of the main or performance monitor
        public static unsafe int SysMon(SYSMON_MODE Mode, int Timeout, StringBuilder Message)
        {
            // Capacity sets the size of the native buffer, with a floor of one byte so an empty
            // builder still has room for a terminator. The first byte is zeroed so that an
            // untouched buffer reads back as an empty string.
            int size = Math.Max(Message.Capacity, 1);
            IntPtr P = Marshal.AllocHGlobal(size);
            *(sbyte*)P = 0;
            int ret = SYSMON((short)Mode, Timeout, (sbyte*)P, size);
            // Message is replaced whatever the call returned, and the status is passed back
            // unchanged.
            Message.Length = 0;
            Message.Append(new String((sbyte*)P));
            Marshal.FreeHGlobal(P);
            return ret;
        }

        // seconds since 1970 as "ddd MMM dd HH:mm:ss yyyy" (local time)
        public static string DateFromTicks(int Ticks)
        {
            // Ticks is taken as Unix time in seconds. For example, 0 gives "Thu Jan 01 00:00:00
            // 1970" where local time is UTC, and other zones shift the hour. The invariant culture
            // keeps English day and month names.
            DateTime t = DateTimeOffset.FromUnixTimeSeconds(Ticks).LocalDateTime;
            return t.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each Rev method passes the address of its own copy of Value, with its width in bytes (8,
        /// 4, 4 or 2), to revobj. It then returns that copy as revobj left it, so the caller's
        /// variable is not touched.
        /// </summary>
        public static unsafe long RevInt64(long Value)
        {
            revobj((sbyte*)&Value, 8);
            return Value;
        }

        public static unsafe int RevInt32(int Value)
        {
            revobj((sbyte*)&Value, 4);
            return Value;
        }

        public static unsafe uint RevUInt32(uint Value)
        {
            revobj((sbyte*)&Value, 4);
            return Value;
        }

        public static unsafe short RevInt16(short Value)
        {
            revobj((sbyte*)&Value, 2);
            return Value;
        }

        public static unsafe int ReplAgentOp(REPL_AGENT_CODE Code, String Option, ref raSTAT Stat)
        {
            // The native call writes into the local copy st, and len starts at its full size. Stat
            // is overwritten only when the call returns 0, so a failed call leaves the caller's
            // struct unchanged. A null Option is sent as a zero pointer with length 0.
            raSTAT st = Stat;
            int len = sizeof(raSTAT);
            IntPtr P = Marshal.StringToHGlobalAnsi(Option);
            int ret = ctReplAgentOp((int)Code, (sbyte*)P, Option == null ? 0 : Option.Length, (sbyte*)&st, &len);
            Marshal.FreeHGlobal(P);
            if (ret == 0)
                Stat = st;
            return ret;
        }

        // CTHIST: Target may be null; Buffer receives the header, image and names of one entry
        public static unsafe int TransactionHistory(HISTORY_MODE Mode, int FileNumber, String Target, long Recbyt, byte[] Buffer)
        {
            // A null Target becomes a zero pointer. Buffer is pinned for the call and its full
            // length is passed as the size. Recbyt is cast to int before it is passed.
            IntPtr P = Marshal.StringToHGlobalAnsi(Target);
            int ret;
            fixed (byte* B = Buffer)
                ret = CTHIST((short)FileNumber, (void*)P, B, (int)Recbyt, Buffer.Length, (ushort)Mode);
            Marshal.FreeHGlobal(P);
            return ret;
        }

        /// <summary>
        /// Shared by the snapshot methods: Opcode and the optional Request text go to ctSNAPSHOT,
        /// which fills Size bytes at Block. Any nonzero status throws through Fail, so callers
        /// return their struct only after a successful call.
        /// </summary>
        private static unsafe void Snapshot(int Opcode, String Request, void* Block, int Size, string What)
        {
            IntPtr P = Marshal.StringToHGlobalAnsi(Request);
            int ret = ctSNAPSHOT(Opcode, (sbyte*)P, Block, Size);
            Marshal.FreeHGlobal(P);
            if (ret != 0)
                Fail(What, ret);
        }

        public static unsafe SystemSnapshotInfo SystemSnapShot()
        {
            SystemSnapshotInfo S = new SystemSnapshotInfo();
            Snapshot(1, null, &S, sizeof(SystemSnapshotInfo), "System snapshot");
            return S;
        }

        public static unsafe GUMS UserSnapShot()
        {
            GUMS S = new GUMS();
            Snapshot(2, null, &S, sizeof(GUMS), "User snapshot");
            return S;
        }

        public static unsafe GUMS UserSnapShotByTaskId(String TaskId)
        {
            GUMS S = new GUMS();
            Snapshot(3, TaskId, &S, sizeof(GUMS), "User snapshot");
            return S;
        }

        public static unsafe GFMS FileSnapShot(int FileNumber)
        {
            GFMS S = new GFMS();
            // The file number goes as decimal text in the request string; for example, 12 becomes
            // "12".
            Snapshot(4, FileNumber.ToString(), &S, sizeof(GFMS), "File snapshot");
            return S;
        }

        // entry 0 holds the number of entries that follow in its cnt
        public static unsafe WRKSTT[] FunctionsSnapShot()
        {
            // The array has 1025 entries: entry 0 plus 1024 more. It is pinned for the call, and
            // its whole byte size is given.
            WRKSTT[] W = new WRKSTT[1025];
            fixed (WRKSTT* P = W)
                Snapshot(5, null, P, W.Length * sizeof(WRKSTT), "Function snapshot");
            return W;
        }

        public static unsafe SQLS SqlCacheSnapShot()
        {
            SQLS S = new SQLS();
            // 9 is the length of "SNAPSHOT" plus its terminating zero byte.
            IntPtr P = Marshal.StringToHGlobalAnsi("SNAPSHOT");
            int ret = CTSQLCTL(null, 0, (sbyte*)P, 9, (sbyte*)&S, sizeof(SQLS));
            Marshal.FreeHGlobal(P);
            if (ret != 0)
                Fail("SQL snapshot", ret);
            return S;
        }

        // CTSQLCTL: Option is the input; the only caller passes null for Control and Output
        public static unsafe int SQLCTL(StringBuilder Control, String Option, StringBuilder Output)
        {
            IntPtr I = Marshal.StringToHGlobalAnsi(Option);
            // Option.Length + 1 counts the terminating zero. A null Option goes as a zero pointer
            // with length 0.
            int ret = CTSQLCTL(null, 0, (sbyte*)I, Option == null ? 0 : Option.Length + 1, null, 0);
            Marshal.FreeHGlobal(I);
            return ret;
        }

        public static unsafe void Inet_ntop(int Family, void* Address, StringBuilder Text)
        {
            // Uses a 64-byte stack buffer whose size is passed by address in len. If ct_inet_ntop
            // returns null, Text is left empty.
            sbyte* buf = stackalloc sbyte[64];
            int len = 64;
            sbyte* res = ct_inet_ntop(Family, Address, buf, &len);
            Text.Length = 0;
            if (res != null)
                Text.Append(new String(res));
        }

        private static unsafe string Text(sbyte* p)
        {
            // Reads the fixed native string up to its first zero byte.
            string s = new String(p);
            return s.Length == 0 ? "-" : s;
        }

        // USERINFO: blank strings come back as "-"; on error the profile stays empty
        public static unsafe MUSRPRF UserInfo(short TaskId)
        {
            usrprf U;
            MUSRPRF M = new MUSRPRF();
            // U is read only when USERINFO returns 0; otherwise M keeps its default field values.
            if (USERINFO(TaskId, &U) == 0)
            {
                M.utaskid = U.utaskid;
                M.uactflg = U.uactflg;
                M.umemsum = U.umemsum;
                M.ulogtim = U.ulogtim;
                M.ucurtim = U.ucurtim;
                M.urqstim = U.urqstim;
                M.utrntim = U.utrntim;
                M.unbrfil = U.unbrfil;
                M.urqstfn = U.urqstfn;
                M.uname = Text(U.uname);
                M.ucominfo = Text(U.ucominfo);
                M.urqst = Text(U.urqst);
                M.unodnam = Text(U.unodnam);
            }
            return M;
        }

        // ctGetOpenFiles: TaskId -1 lists the files of the whole server. One entry of Files is
        // left empty, so the list always ends with a null filnam.
        public static unsafe int GetOpenFilesByUser(int TaskId, ctFileInfo[] Files)
        {
            // One slot is held back as the terminator. A 100-entry array asks the server for at
            // most 99 files, and the copy loop is bounded both by n after the call and by
            // Files.Length - 1. Arrays of length 0 or 1 ask for none, but one native entry is
            // still allocated so the pointer is valid.
            int n = Math.Max(Files.Length - 1, 0);
            ctfilinfo* P = (ctfilinfo*)Marshal.AllocHGlobal(Math.Max(n, 1) * sizeof(ctfilinfo));
            int ret = ctGetOpenFiles((short)TaskId, P, &n);
            if (ret == 0)
            {
                for (int I = 0; I < n && I < Files.Length - 1; I++)
                {
                    Files[I].filno = P[I].filno;
                    Files[I].status = P[I].status;
                    Files[I].filtyp = P[I].filtyp;
                    Files[I].suptyp = P[I].suptyp;
                    Files[I].filnam = new String(P[I].filnam);
                }
            }
            Marshal.FreeHGlobal((IntPtr)P);
            return ret;
        }

        public static unsafe int GetFileUsers(String FileName, ctUserInfo[] Users)
        {
            // Unlike GetOpenFilesByUser, the whole array is offered and no entry is reserved as a
            // terminator, so callers must bound their loops by the array length.
            int n = Users.Length;
            ctusrinfo* P = (ctusrinfo*)Marshal.AllocHGlobal(Math.Max(n, 1) * sizeof(ctusrinfo));
            IntPtr F = Marshal.StringToHGlobalAnsi(FileName);
            int ret = ctGetFileUsers((sbyte*)F, P, &n);
            if (ret == 0)
            {
                for (int I = 0; I < n && I < Users.Length; I++)
                {
                    Users[I].taskid = P[I].taskid;
                    Users[I].ufilno = P[I].ufilno;
                    Users[I].usrnam = new String(P[I].usrnam);
                }
            }
            Marshal.FreeHGlobal(F);
            Marshal.FreeHGlobal((IntPtr)P);
            return ret;
        }

        // ctGetFileLocks: when Locks is too small the result is minus the number of locks
        public static unsafe int GetFileLocks(String FileName, ctLockInfo[] Locks)
        {
            // size keeps the requested capacity because n is passed by address and can change.
            // With a 1024-entry Locks array, 1023 entries are requested. If the call returns 760
            // with n set to 1500, the method returns -1500. A 760 with n not above size is
            // returned unchanged.
            int n = Math.Max(Locks.Length - 1, 0);
            int size = n;
            ctlokinfo* P = (ctlokinfo*)Marshal.AllocHGlobal(Math.Max(n, 1) * sizeof(ctlokinfo));
            IntPtr F = Marshal.StringToHGlobalAnsi(FileName);
            int ret = ctGetFileLocks((sbyte*)F, 0, P, &n);
            if (ret == 760 && n > size)
                ret = -n;
            else if (ret == 0)
            {
                for (int I = 0; I < n && I < size; I++)
                {
                    Locks[I].recbyt = P[I].recbyt;
                    Locks[I].loktyp = P[I].loktyp;
                    Locks[I].taskid = P[I].taskid;
                    Locks[I].waitcnt = P[I].waitcnt;
                    Locks[I].usrnam = new String(P[I].usrnam);
                }
            }
            Marshal.FreeHGlobal(F);
            Marshal.FreeHGlobal((IntPtr)P);
            return ret;
        }

        // ctFILWCD: the next file name matching Mask goes into Name
        public static unsafe int FindFileByName(String Mask, FIND_FILE Mode, StringBuilder Name)
        {
            // Name.Capacity sizes the output buffer, with at least one byte, and the first byte is
            // zeroed. Name is replaced only when the call returns 0, so on an error it keeps its
            // previous text.
            int len = Math.Max(Name.Capacity, 1);
            IntPtr O = Marshal.AllocHGlobal(len);
            *(sbyte*)O = 0;
            IntPtr M = Marshal.StringToHGlobalAnsi(Mask);
            int ret = ctFILWCD((sbyte*)M, (int)Mode, (sbyte*)O, &len);
            if (ret == 0)
            {
                Name.Length = 0;
                Name.Append(new String((sbyte*)O));
            }
            Marshal.FreeHGlobal(M);
            Marshal.FreeHGlobal(O);
            return ret;
        }

        // ctMEMSTAT aggregate: memory allocated and in use by kind
        public static unsafe void GetMemoryUsage(GMMS Usage)
        {
            const int MAXKIND = 256;
            // The buffer is an 8-byte header whose first int is set to the capacity, 256, followed
            // by 256 entries of 64 bytes: 16392 bytes in all.
            byte* P = (byte*)Marshal.AllocHGlobal(8 + MAXKIND * 64);
            *(int*)P = MAXKIND;
            int ret = ctMEMSTAT((int)MEMSTAT_MODE.MEMSTATaggr, (IntPtr)P);
            if (ret != 0)
            {
                // The buffer is freed here because the exception thrown by Fail skips the free at
                // the end.
                Marshal.FreeHGlobal((IntPtr)P);
                Fail("Memory usage", ret);
            }
            // After the call, the first int is read as the entry count and capped at MAXKIND, so
            // the reads stay inside the buffer.
            int n = Math.Min(*(int*)P, MAXKIND);
            Usage.memalc = new long[n];
            Usage.memuse = new long[n];
            Usage.memdsc = new string[n];
            for (int I = 0; I < n; I++)
            {
                byte* E = P + 8 + I * 64;
                Usage.memalc[I] = *(long*)E;
                Usage.memuse[I] = *(long*)(E + 8);
                Usage.memdsc[I] = new String((sbyte*)(E + 16), 0, 48).Split('\0')[0];
            }
            Marshal.FreeHGlobal((IntPtr)P);
        }
    }
}
