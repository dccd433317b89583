using System;
using System.Runtime.InteropServices;

namespace TorraTra.ServerMonitor
{
    public partial class ctmon
    {
        /// <summary>
        /// Holds the error detail from the most recent QuiesceServer call, or -1 when it could not
        /// be read.
        /// </summary>
        public static int sysIOCode = 0;

        //***********************************************
        // Public/CTSTAT.H Ctree Server mirroring status
        //***********************************************
        public enum FILEINFO
        {
            RECLEN_ = 0,
            KEYLEN_ = 1,
            FILTYP_ = 2,
            FILMOD_ = 3,
            REVMAP_ = 4,
            KEYTYP_ = 5,
            KEYDUP_ = 6,
            NULKEY_ = 7,
            LOGSIZ_ = 10,
            PHYSIZ_ = 11,
            NODSIZ_ = 12,
            KEYMEM_ = 13,
            KEYPAD_ = 14,
            FLDELM_ = 15,
            RECPAD_ = 16,
            MIRRST_ = 17,
            RELKEY_ = 18,
            PERMSK_ = 19,
            FILDEF_ = 20,
            ALIGNM_ = 21,
            EXTSIZ_ = 22,
            SUPTYP_ = 23,
            SUPMBR_ = 24,
            UPDFLG_ = 25,
            XFLMOD_ = 26,
            LXTSIZ_ = 27,
            FXTSIZ_ = 28,
            NKYMEM_ = 29,
            PRTKEY_ = 30,
            BEGBYT_ = 31,
            UNQKEY_ = 32,
            FLMODE2_ = 33,
            FLMODE3_ = 34,
            FILEID_ = 35,
            TIMEID_ = 36,
            SERVID_ = 37
        }

        public enum FIND_FILE
        {
            FIND_FIRST = 1,
            FIND_NEXT = 2,
            FIND_CLOSE = 4,
            ctFF_FIRST = FIND_FIRST,
            ctFF_NEXT = FIND_NEXT
        }

        // flags for ctGetDODAInfo() opcode paramater
        public enum GETDODA_MODE
        {
            SCHEMA_MAP_ = 1,        // get locmap  buffer
            SCHEMA_NAMES_ = 2,       // get locname buffer
            SCHEMA_MAPandNAMES_ = 3,  // get locmap and locname buffers
            SCHEMA_DODA_ = 4         // get complete doda
        }

        /// <summary>
        /// The values are bit masks that may be combined.
        /// </summary>
        [Flags]
        public enum HISTORY_MODE
        {
            LOG = 0x0001,
            FIRST = 0x0002,
            NEXT = 0x0004,
            FORWARD = 0x0008,
            USER = 0x0010,
            NODE = 0x0020,
            POS = 0x0040,
            KEY = 0x0080,
            DATA = 0x1000,
            INDEX = 0x2000,
            NET = 0x4000,
            INFO = 0x8000,
            ctHISTfirst = FIRST,
            ctHISTnext = NEXT,
            ctHISTforward = FORWARD,
            ctHISTuser = USER,
            ctHISTnode = NODE,
            ctHISTpos = POS,
            ctHISTkey = KEY,
            ctHISTdata = DATA,
            ctHISTixmapped = INDEX,
            ctHISTnet = NET,
            ctHISTinfo = INFO,
            ctHISTnetchgOnly = 0x0100,
            ctHISTterminate = 0x0200
        }

        public enum HISTORY_TYPE
        {
            LADDKEY_ = 2,
            LDELKEY_ = 4,
            NEWLINK_ = 10,
            NEWIMAGE_ = 12,
            OLDFILL_ = 13,
            OLDIMAGE_ = 14,
            DIFIMAGE_ = 15,
            LOGEXTFIL_ = 18,
            NODEXTFIL_ = 19,
            tTRNINDEXADD = LADDKEY_,
            tTRNINDEXDEL = LDELKEY_,
            tTRNINDEXSTK = NEWLINK_,
            tTRNADD = NEWIMAGE_,
            tTRNDEL = OLDFILL_,
            tTRNUPD = OLDIMAGE_,
            tTRNDIF = DIFIMAGE_,
            tTRNEXTRCLEN = LOGEXTFIL_,
            tTRNEXTRCML = NODEXTFIL_
        }

        public enum MEMSTAT_MODE
        {
            MEMSTATfull = 0,
            MEMSTATaggr = 1,
            MEMSTATgetseq = 2,
            MEMSTATunload = 3,
            MEMSTATopts = 4,
            MS_COUNTER = MEMSTATopts,
            SCREEN_TRACKING = MEMSTATunload
        }

        public enum SYSMON_MODE
        {
            MAIN = 0,
            PERF = 1,
            OFF = 99,
            CANCEL_MAIN = 100,
            CANCEL_PERF = 101,
            SYSMON_ON = MAIN,
            SYSMON_PERF_ON = PERF,
            SYSMON_OFF = CANCEL_MAIN,
            SYSMON_PERF_OFF = CANCEL_PERF,
            MAIN_OFF = CANCEL_MAIN,
            PERF_OFF = CANCEL_PERF
        }

        public enum ctQT
        {
            // Option #2 - SET QUIET Operations
            // setting/clearing defaults for file/logon/transaction blocking
            BlockAllFiles = 0x0002,
            BlockLogons = 0x0010,
            BlockTransactions = 0x0020,
            BlockError = 0x0040,  // causes automatic transaction abort on next '15 or logoff

            // Option #3 - SET QUIET Interaction
            NoActiveTran = 0x0080,  // QUIET should wait until no active transaction only
            BlockLogFiles = 0x0100,  // causes all file opens to delay until re-enabled, recovery
            //                                         force, backup ...

            UnblockTransactions = 0x0200, // clear transactions block
            UnblockLogons = 0x0400, // clear new logon block
            UnblockFiles = 0x0800, // clear files blocked on file open only
            UnblockLogFiles = 0x1000, // clear files blocked on file open & log file opens

            BlockAPI = 0x4000,  // causes all calls to API to delay until re-released
            UnblockAPI = 0x8000,  // clear API block

            FlushTranFiles = 0x020000,  // flush trans files and also flushes non-trans files
            FlushNonTranFiles = 0x040000,  // flush non trans files also if Flush files selected

            /// <summary>
            /// These combinations are ORed bit masks and can be passed directly as a single Action.
            /// </summary>
            BlockALL = BlockAllFiles | BlockLogFiles | BlockAPI,
            FlushAllFiles = FlushTranFiles | FlushNonTranFiles,
            UnblockALL = UnblockFiles | UnblockLogons | UnblockTransactions | UnblockLogFiles | UnblockAPI
        }; // QUIESCE operation XTDSETQT_OPS


        //***********************************************
        // CTSTRUCT.H include Structures for monitoring
        //***********************************************
        public static int MULTI = 171;         // Logon Information:
        public static int CFGLMT = 256;        // fcc_flparm.inmbs
        public static int IXPLMT = 32;         // MAX_INDEXES
        public static int DEADCLNT = 121;         // Time stamp for Poll
        public static int NUMFILES = 0;         // pprs->freeChann - Files in use
        public static int NUMCONNECTIONS = 100;       // maxClientSessions - Number of client connections
        public static int VERSIONID = 184;
        public static int FEACHK2 = 239;       // FEACH API compatible server
        public static int GETCONNINFO = 4;         // GetConnectionInfo API compatible server

        // -- Get Connection stats
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short ctGetConnectionInfo(int versn, ctconinf* pconninfo, int* pnconnections);

        // -- That will get a list of files and user accounts.
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctGetOpenFiles(short ConnectionNumber, ctfilinfo* pFileInfo, int* pNbrFiles);

        // -- that will get a list of users for a specific file name.
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctGetFileUsers(sbyte* FileName, ctusrinfo* pFileUserInfo, int* pNbrUsers);

        // -- same as the previous API but it includes information about the task ID, 
        // -- node name, and application that the user is using.
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctGetFileLocks(sbyte* FileName, int options, ctlokinfo* pFileLockInfo, int* pNbrLocks);


        // the command does not interact at all with the API functions we may port through 
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int CTSRVCTL(sbyte* ctlbufptr, int ctlbufsiz, sbyte* inbufptr, int inbufsiz, sbyte* outbufptr, int outbufsiz);

        // Used to retrieve DODA information from the server - refer to CTSRVCTL.H 
        // for OPCODES used with SRVCTL_GET_DODA
        // ctlbuf.subopcode declared in // CTSRVCTL.H (ctSrvCtlGetDODA_ *) for
        // various subopcode information commands supported by the server.
        // for Script: see CTSCRIPT.C
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int CTSQLCTL(sbyte* Ctlbuf, int CtlbufSize, sbyte* Inbuf, int InbufSize, sbyte* Outbuf, int OutbufSize);
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short IOPERFORMANCEX(void* data);

        // C-TREE FUNCTION: ctsethgh()
        // set size of history buffer
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ctSETHGH(int hw);

        // Used to start/stop/report/clear collect of function timing
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctSNAPSHOT(int opcode, sbyte* rqstdesc, void* snapbufr, int buflen);

        // C-TREE FUNCTION: CTHIST()  
        // This function is used to get information from the history
        // buffer and transaction log file in disk. This function only
        // provides history information in Ctree Format
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short CTHIST(short filno, void* target, void* bufptr, int recbyt, int bufsiz, ushort mode);

        // C-TREE FUNCTION: ctgetifnw()
        // This function is used to get Server Configuration information and more
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int GetServerInfoXtd(void* buffer, int bufsiz, ushort port, int sec);

        // C-TREE FUNCTION: ctFILWCD()
        // This function File wildcard utility that gets file information.
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctFILWCD(sbyte* infilnam, int opcode, sbyte* outfilnam, int* poutfillen);

        // C-TREE FUNCTION: ct_inet_ntop
        // This function Converts an IPV4 or IPV6 bit to a string ip address
        [DllImport("TorraTraTool2.dll", BestFitMapping = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe sbyte* ct_inet_ntop(int family, void* addptr, sbyte* strptr, int* len);

        // C-TREE FUNCTION: ctReplAgentOp()
        [DllImport("TorraTraTool2.dll", BestFitMapping = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctReplAgentOp(int opcd, sbyte* ibuf, int ilen, sbyte* obuf, int* polen);

        // C-TREE FUNCTION: ctmemstat()
        // This function checks the server memory
        [DllImport("TorraTraTool2.dll", BestFitMapping = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ctMEMSTAT(int mode, IntPtr datblk);

        // calling this will freeze the application up to the amount of time set with the timeout argument.
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int ctQUIET(sbyte* tp, int timeoutSec, int action);

        // This function is used to set options before the calling INITISAM() or LOCKISAM()
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short ctSetCommProtocolOption(short option, sbyte* text);

        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short USERINFO(short task, usrprf* data);

        // ------------------------------------------------------------------------
        // Function purpose:
        //
        // This function is used to get the user list
        // short   UALISTFUNC(short * data);
        //
        // Parameters:
        // * data  - (IN/OUT) is an array of shorts with a size of CFMAXU
        //
        // Returns:
        //
        //  0 on success
        // !0 on failure
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short USERLIST(short* data);

        // Remove a connected user
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short ctklusr(short task, sbyte* uid);

        // Command Codes descriptions:
        //
        // cttestfunc() can be called using any command code specified in:
        // Public/CTDEFS.H or Public/CTERRORS.H with a called parameter mode option of 0
        //
        // Command Code equal to:
        //
        // 0       - NOTIFY_ SPECIAL NOTIFY KEEPALIVE REQUEST
        // 2       - RETURN HARDWARE COUNTER CPYLNG    
        // 4       - RETURN COUNTER FOR COPYING
        // 5       - RETURN IP_ADDR H.S.W
        // A-Z     - SEE BELOW SYNOPSIS FOR MORE DETAILS
        //
        // Synopsis:
        //
        // 66-99   - RETURN HARDWARE INFORMATION
        // 101-119 - SET KEEPALIVE- U/D/S/I
        // 120-139 - CHECK MEMORY(sysmon) 
        // 121     - return err_int
        // 151-170 - RETURN TRFILES SALVAGED
        // 186-189 - get/set allocation source
        // 190     - return process id
        // 192     - allocate task
        // 200-231 - GET SNAPSHOT STATUS 
        // 232     - IO_THREAD_CREATION_STATUS stat
        // 233-234 - couttcnt
        // 239     - set key pattern numbers
        // 240-258 - GET THREADS FOR PERFORMANCE MONITOR
        // 512-600 - ACCESS VERSION ID # 
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern short cttestfunc(short mode);

        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SETNODE(sbyte* tp);

        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern short STPUSR();

        // This function sends server a request to stop
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short STPSRVX(sbyte* admnuser, sbyte* userword, sbyte* servname, short delay);

        // This function retrieves server configuration information 
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short SYSCFG(void* buffer);

        // Starts or stops the server's continuous output of performance statistics
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short SYSMON(short mode, int timeout, sbyte* buffer, int buflen);

        // Uses  a string rearrange  Public/isam.h for swapping bytes function CTENTRY and COMPSWAP
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void revbyt(sbyte* tp, int len);

        // Uses  a string rearrange  Public/isam.h for swapping bytes function CTENTRY and COMPSWAP
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void revlng(sbyte* tp, int len);

        // Uses  a string rearrange  Public/isam.h for swapping bytes function CTENTRY and COMPSWAP
        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void revobj(sbyte* tp, int len);

        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe ctgvars* GETCTREE(sbyte* regid);

        [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe sbyte* WCHCTREE();

        // IOPERFORMANCE - Retrieves Communication performance statistics
        public static unsafe int IOPerformanceX(uint[] Buffer)
        {
            IntPtr P = IntPtr.Zero;
            // The array is pinned for the length of the native call so the collector cannot move
            // it while the server writes into it. It must be large enough for everything the call
            // writes.
            GCHandle GH = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            P = GH.AddrOfPinnedObject();
            short ret = IOPERFORMANCEX((void*)P);
            GH.Free();
            return ret;
        }

        // cttestfunc - Used to call a variety of functions
        public static int KeepAlive()
        {
            // Mode 0 sends a keepalive request so an idle connection is not dropped.
            return cttestfunc(0);
        }

        // ctSetCommProtocolOption( ) - This function is used to set options before the calling INITISAM() or LOCKISAM(). 
        // Communications
        public static unsafe int SetCommProtocolOption(short Option, String Text)
        {
            IntPtr P = Marshal.StringToHGlobalAnsi(Text);
            return ctSetCommProtocolOption(Option, (sbyte*)P.ToPointer());
        }

        // User Listing: Usage: implement his class to list connected Users
        // ctGetOpenFiles
        // ctGetFileUsers
        // ctGetFileLocks
        // USERLIST
        // ctklusr
        // User Connection Information: Usage: Implement this class to list Connected Users and their information like memmory, rec reads, ip adress, etc
        // GetConnectionInfo
        // USERINFO
        public static int Logon(String UserId, String UserPassword, String ServerName)
        {
            // The same fixed init sizes are used in both Logon overloads, so changing one should
            // be matched in the other.
            return TorraTra.Isam.mCtree.InitISAMXtd(10, 10, 16, 10, 0, UserId, UserPassword, ServerName);
        }

        // Logon: -- collect any options due to a new CTSQL connection because we need any protocol options 
        // set before the init in order for them to take effect.
        public static unsafe int Logon(String UserId, String UserPassword, String ServerName, int SslMode, String SslCert)
        {
            // ssl connection here:
            if (SslMode > 0)
            {
                // Adding this suffix to the server name selects the SSL transport. The certificate
                // option is set before InitISAMXtd because protocol options only take effect if
                // set before the init.
                ServerName = ServerName + "^fssltcp";
                IntPtr P = Marshal.StringToHGlobalAnsi(SslCert);
                // Option 1 carries the certificate text.
                ctSetCommProtocolOption(1, (sbyte*)P.ToPointer());
            }

            return TorraTra.Isam.mCtree.InitISAMXtd(10, 10, 16, 10, 0, UserId, UserPassword, ServerName);
        }

        // USERLIST: -- ctgxix2(Clist);  ** The above method replaces this and all fields are returned. 
        // short clst[32]; call this with a size of CFMAXU
        public static unsafe int ListUsers(short[] Clist)
        {
            IntPtr P;
            // Clist is filled in place by the native call, so it must hold the full user list size
            // the call expects.
            GCHandle GH = GCHandle.Alloc(Clist, GCHandleType.Pinned);
            P = GH.AddrOfPinnedObject();
            short ret = USERLIST((short*)P);
            GH.Free();
            return ret;
        }

        // Remove a connected user ctklusr
        public static unsafe int KillUser(short TaskId, String UserId)
        {
            IntPtr Ptr;
            Ptr = Marshal.StringToHGlobalAnsi(UserId);
            short ret;

            ret = ctklusr(TaskId, (sbyte*)Ptr.ToPointer());
            // The ANSI copy of the user id is released after the native call has finished with it.
            Marshal.FreeHGlobal(Ptr);

            return ret;
        }

        // GetConnectionInfo: -- Same as above but is better at extracting UserName and other connection information - added with server V8.1 SP1
        // For versions 8.1.1.1 or above, pconninfo must be memset to 0 in order to avoid an error.
        // All fields besides task, flag, uname, nname and size memsum8 are unsigned therefore, I return everything in a MUSRPRFEX
        public static unsafe short UserInfoExt(int versn, MUSRPRFEX[] pconninfo, int* pnconnections)
        {
            ctconinf* psconninfo;

            // Avoid 64k boundry during allocation...
            IntPtr ptr = Marshal.AllocHGlobal(192 * (*pnconnections));
            Marshal.Copy(new byte[192 * (*pnconnections)], 0, ptr, 192 * (*pnconnections));
            psconninfo = (ctconinf*)ptr.ToPointer();

            // retrieve
            short RetVal;
            // pnconnections is both an input and an output. The server receives the capacity and
            // returns how many entries it filled, and the loop below copies only that many.
            RetVal = ctGetConnectionInfo(versn, psconninfo, pnconnections);
            if (RetVal == 0)
            {
                int I;
                // pconninfo must have at least as many elements as the count returned in
                // *pnconnections, or the indexing below throws.
                for (I = 0; I < (*pnconnections); I++)
                {
                    // Each entry is read at a stride of 192 bytes, and pTemp points 184 bytes into
                    // it. Every other field is then reached by a negative offset from there. For
                    // entry 2, pTemp is base+568, the task id is read at base+384 and the node
                    // name at base+436.
                    ctconinf* pTemp = (ctconinf*)((long)psconninfo + ((192 * I) + 184));
                    pconninfo[I].utaskid = *(short*)((long)pTemp - 184); /* filchn( task )         */;
                    pconninfo[I].uactflg = *(short*)((long)pTemp - 182); /* channel flags          */;
                    // The 8-byte memory total sits at pTemp itself, which is the last 8 bytes of
                    // each 192-byte entry, at offsets 184 to 191.
                    pconninfo[I].umemsum8 = (ulong)(*(long*)((long)pTemp)); /* 8 byte sum size memory */;
                    pconninfo[I].ulogtim = *(int*)((long)pTemp - 176);   /* actual logon time   */;
                    pconninfo[I].ucurtim = *(int*)((long)pTemp - 172);   /* last activity time  */;
                    pconninfo[I].urqstim = *(int*)((long)pTemp - 168);   /* last record time    */;
                    pconninfo[I].utrntim = *(int*)((long)pTemp - 164);   /* last transaction    */;
                    pconninfo[I].unbrfil = *(int*)((long)pTemp - 160);   /* nbr files in use    */;
                    pconninfo[I].urqstfn = *(int*)((long)pTemp - 156);   /* last client function */;
                    // The signed ints are reinterpreted as uint so the address words keep their
                    // bit pattern for later formatting.
                    pconninfo[I].sipaddr = (uint)(*((int*)((long)pTemp - 152))); /* .ina.s_addr;       */;
                    pconninfo[I].sip6addr0 = (uint)(*((int*)((long)pTemp - 148))); /* .ip6_addr[0]; */;
                    pconninfo[I].sip6addr1 = (uint)(*((int*)((long)pTemp - 144))); /* .ip6_addr[1]; */;
                    pconninfo[I].sip6addr2 = (uint)(*((int*)((long)pTemp - 140))); /* .ip6_addr[2]; */;
                    pconninfo[I].sip6addr3 = (uint)(*((int*)((long)pTemp - 136))); /* .ip6_addr[3]; */;

                    // The four text fields start at offsets 60, 92, 124 and 156 of the entry, 32
                    // bytes apart. Each is read up to its first zero byte.
                    pconninfo[I].unodnam = new String((sbyte*)((long)pTemp - 132));
                    pconninfo[I].uname = new String((sbyte*)((long)pTemp - 100));
                    pconninfo[I].ucominfo = new String((sbyte*)((long)pTemp - 68));
                    pconninfo[I].urqst = new String((sbyte*)((long)pTemp - 36));
                }
            }

            // release memory
            Marshal.FreeHGlobal(ptr);

            // feedback
            return RetVal;
        }

        // Logoff: NOTE: When using any of the 'ADV' connection, it is recommended to use Close() method instead of CloseISAM.  The Close() member function will handle both client server with 'ADV' connections and 'normal'
        public static int Logof()
        {
            return TorraTra.Isam.mCtree.CloseIsam();
        }

        // Returns IOCode
        public static int GetSysIOCode()
        {
            return sysIOCode;
        }

        // QNOOP- Quiesce routine for database administration
        // 10.1 and newer servers only.  If this is a 10.0 server simply return NOT_IMPLEMENTED_ERROR with err_int 0
        // FileSpec is a wildcard string to unblock parameter only, for quiesce use NULL pointer
        // This routine can block/quiesce operations on a per file basis after 10.1, if that behavior is
        // desired pass the file name in FileSpec parameter.  If not desired NULL pointer is allowed.
        // Timeout is in seconds, 0 will be an automatic immediate timeout
        public static unsafe int QuiesceServer(String FileSpec, int Timeout, ctmon.ctQT Action)
        {
            short errint;
            IntPtr P;

            // A null FileSpec gives a zero pointer from StringToHGlobalAnsi, which passes a NULL
            // file spec to the quiesce call.
            P = Marshal.StringToHGlobalAnsi(FileSpec);
            // Action is passed as the raw flag bits, so combined values such as BlockALL or
            // UnblockALL go through unchanged. Timeout is in seconds.
            int ret = ctQUIET((sbyte*)P.ToPointer(), Timeout, (int)Action);

            // GETCTREE(WCHCTREE()) is called twice. A null result means no per-instance state is
            // available, and -1 is stored in its place.
            if (GETCTREE(WCHCTREE()) == null)
                errint = -1;
            else
                errint = *(short*)((long)GETCTREE(WCHCTREE()) + 46);

            // store in class
            sysIOCode = errint;

            // release mem
            Marshal.FreeHGlobal(P);

            // return result
            return ret;
        }

        // SETNOD - Set Node Function
        public static unsafe void SetNode(String NodeName)
        {
            IntPtr Ptr;
            Ptr = Marshal.StringToHGlobalAnsi(NodeName);
            SETNODE((sbyte*)Ptr.ToPointer());

            // release
            Marshal.FreeHGlobal(Ptr);
        }

        // STPUSR (77) Stop the user function
        public static int StopUser()
        {
            return STPUSR();
        }

        // Stop server function: STPSRVX
        // The method provides an external stop call, the server can only be shutdown from  the  Administration user,  
        // any user shutting down the server writes an entry to system .fst file
        // using ctlSTPSRVX() (Function Number 1471)
        public static unsafe int StopServer(String UserId, String UserPassword, String ServerName, short Delay)
        {
            IntPtr Ptr, Ptr1;
            Ptr = Marshal.StringToHGlobalAnsi(UserId);
            Ptr1 = Marshal.StringToHGlobalAnsi(UserPassword);
            IntPtr Ptr2;
            Ptr2 = Marshal.StringToHGlobalAnsi(ServerName);
            short ret;
            ret = STPSRVX((sbyte*)Ptr.ToPointer(), (sbyte*)Ptr1.ToPointer(), (sbyte*)Ptr2.ToPointer(), Delay); // release

            // All three ANSI strings stay allocated until STPSRVX returns, because the native side
            // reads them during the call.
            Marshal.FreeHGlobal(Ptr);
            Marshal.FreeHGlobal(Ptr1);

            Marshal.FreeHGlobal(Ptr2);

            return ret;
        }

        // SYSCFG -   Retrieve Server Configuration Information 
        public static unsafe int SysCfg(int[] Buffer)
        {
            IntPtr P;
            // SYSCFG writes its configuration block straight into Buffer, so the array must be at
            // least as large as that block.
            GCHandle GH = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            P = GH.AddrOfPinnedObject();
            short ret = SYSCFG((void*)P);
            GH.Free();
            return ret;
        }

        // GetOpenFiles Function (Overloaded Method): Queries Server for open files
        public static int GetOpenFilesByServer(ctFileInfo[] files)
        {
            // A connection number of -1 asks for open files across the whole server instead of one
            // connection.
            return GetOpenFilesByUser(-1, files);
        }

        // snapshot stuff
        // Snapshot: Start snapshot collect.
        // Call may be nested, call requires administrative permissions
        public static unsafe int StartFunctionTiming()
        {
            // Opcode 7 starts collection, 8 stops it, 9 clears it and 23 logs it. Starts may be
            // nested, so each start needs a matching stop.
            return ctSNAPSHOT(7, null, null, 0);
        }

        // Snapshot: Stop snapshot collect.
        // Call must be in number of starts, always check for <0 as an error
        public static unsafe int StopFunctionTiming()
        {
            // A negative return signals an error.
            return ctSNAPSHOT(8, null, null, 0);
        }

        // Snapshot: Clear snapshot collect
        // call resets all snapshot collect timers back to zero
        public static unsafe int ClearFunctionTiming()
        {
            return ctSNAPSHOT(9, null, null, 0);
        }

        // Snapshot: Log snapshot function times to snapshot file (rev 10.2 SP1 or better)
        public static unsafe int LogToSnapshot()
        {
            return ctSNAPSHOT(23, null, null, 0);
        }

        // ctSETHGH Function
        public static int SetHigh(int hw)
        {
            return ctSETHGH(hw);
        }

        // Memory Status Function // MEMSTAT - Checks Server memory
        public static unsafe int MemStat(ctmon.MEMSTAT_MODE Mode, String Option, long Seqlow, long Seqhgh)
        {
            IntPtr P;
            int i, j, ret;

            // The options mode sends only the option text, or a null pointer when Option is null.
            // All other modes build a memSTAT block instead.
            if (Mode == ctmon.MEMSTAT_MODE.MEMSTATopts)
            {
                P = IntPtr.Zero;
                if (Option != null)
                    P = Marshal.StringToHGlobalAnsi(Option);

                ret = ctMEMSTAT((int)ctmon.MEMSTAT_MODE.MEMSTATopts, P);
                Marshal.FreeHGlobal(P);
                return ret;
            }
            else
            {
                P = IntPtr.Zero;
                if (Option != null)
                    P = Marshal.StringToHGlobalAnsi(Option);

                // allocate structure
                memSTAT MS = new memSTAT();

                MS.filnam = new Byte[1024];
                sbyte* CBuff = (sbyte*)P.ToPointer();
                // A null Option leaves filnam empty. Each byte is copied with a zero after it, so
                // filnam stays terminated. filnam holds 1024 bytes, which bounds the option length.
                for (i = 0; Option != null && i < Option.Length; ++i)
                {
                    j = i + 1;
                    MS.filnam[i] = (byte)CBuff[i];
                    MS.filnam[j] = 0;
                }
                Marshal.FreeHGlobal(P);

                MS.seqhgh = Seqhgh;
                MS.seqlow = Seqlow;

                // setup the params
                IntPtr IP;
                // The block is sized for the structure with its 1024-byte name plus padding, and
                // StructureToPtr must not write past it.
                IP = Marshal.AllocHGlobal(1040 + 10); // up to 1k path of file the 10 is padding overhead
                Marshal.StructureToPtr(MS, IP, false);
                ret = ctMEMSTAT((int)Mode, IP);
                Marshal.FreeHGlobal(IP);
                return ret;
            }
        }
    }
}
