/*
 * Wraps a native server administration library: logon and logoff, the last error code,
 * communication options, and user and group listings. After a logon returns 0, ListUsersAndGroups
 * asks the native side for its user and group chains and keeps their heads in two static cursors.
 * UserNext and GroupNext then walk those chains one node per call, copying each node's fixed byte
 * buffers into managed strings. The cursors are shared by every caller and only move forward.
 * Before any successful logon they are null, so both Next methods return false.
 */
using System;
using System.Runtime.InteropServices;
using TorraTra.Isam;
namespace TorraTra.ServerAdmin {
public unsafe class ctsa {
    /// <summary>
    /// Managed copy of one _saUSRI node, filled field by field by UpdateUsr.
    /// </summary>
    public unsafe struct USRINFO {
        public string usr_pass;
        public string usr_group;
        public string usr_id;
        public string usr_desc;
        public string usr_memory;
        public string usr_memrule;
        public string usr_xbegdat;
        public string usr_xenddat;
        public string usr_xlgnlmt;
        public string usr_xlgnrsm;
        public string usr_xmstlgn;
        public string usr_xpwdexp;
    }

    public unsafe struct GRPINFO {                                 /* group information                */
        public string grp_id;                                 /* group identification              */
        public string grp_desc;                               /* group description                 */
        public string grp_memory;                             /* amount of allowable memory          */
        public string grp_memrule;                            /* memory allocation rule              */
        public string grp_user;                               /* next user in group                */
    }

    public unsafe struct FILINFO {                              /* file information                 */
        public string fil_pass;                               /* password necessary for file access  */
        public string fil_group;                              /* group which owns file             */
        public string fil_name;                               /* file name                         */
        public string fil_mask;                               /* active permission list              */
        public string fil_owner;                              /* current owner of the file          */
    }

    /// <summary>
    /// Must match the native user record byte for byte: sequential order, the fixed buffer sizes
    /// shown, and then the link pointer. Changing a size or the order shifts every later field and
    /// the usr_next pointer the walk depends on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public unsafe struct _saUSRI {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
        public fixed sbyte usr_pass[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=255)]
        public fixed sbyte usr_group[255];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
        public fixed sbyte usr_id[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
        public fixed sbyte usr_desc[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_memory[11];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public fixed sbyte usr_memrule[2];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_xbegdat[11];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_xenddat[11];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_xlgnlmt[11];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_xlgnrsm[11];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=21)]
        public fixed sbyte usr_xmstlgn[21];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
        public fixed sbyte usr_xpwdexp[11];
        /// <summary>
        /// Link to the next user node; null ends the chain, and UserNext returns false when it
        /// reaches null.
        /// </summary>
        public _saUSRI* usr_next;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public unsafe struct _saGRPI {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
        public fixed sbyte grp_id[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
        public fixed sbyte grp_desc[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
        public fixed sbyte grp_memory[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public fixed sbyte grp_memrule[2];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
        public fixed sbyte grp_user[32];
        /// <summary>
        /// Link to the next group node; null ends the chain walked by GroupNext.
        /// </summary>
        public _saGRPI* grp_next;
    }

    const string CTSA_ISAM_DLL = "TorraTraTool2.dll";
    /// <summary>
    /// Action code passed to SA_USERS and SA_GROUP in ListUsersAndGroups to request the linked
    /// lists.
    /// </summary>
    const short SA_LIST = 1;

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint="SA_ERROR", CharSet = CharSet.Ansi)]
    static extern int SA_ERROR();

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint="SA_LOGOF", CharSet = CharSet.Ansi)]
    static extern int SA_LOGOF();

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SA_LOGON", CharSet = CharSet.Ansi)]
    static extern int SA_LOGON(sbyte* uid, sbyte* pwd, sbyte* fpwd, sbyte* server);

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ctSetCommProtocolOption", CharSet = CharSet.Ansi)]
    static extern short ctSetCommProtocolOption(short option, sbyte* text);

    /// <summary>
    /// Takes the saFILINFO record declared in ctsaconst.cs, whose layout must match the native file
    /// record in the same way as _saUSRI.
    /// </summary>
    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint="SA_FILES", CharSet = CharSet.Ansi)]
    static extern int SA_FILES(short action, [In, Out] saFILINFO* filinfo);

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint="SA_GROUP", CharSet = CharSet.Ansi)]
    static extern int SA_GROUP(short action, [In, Out] _saGRPI* grpinfo);

    [DllImport(CTSA_ISAM_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint="SA_USERS", CharSet = CharSet.Ansi)]
    static extern int SA_USERS(short action, [In, Out] _saUSRI* usrinfo);

    public static int GetError() {
        return SA_ERROR();
    }

    public static int Logof() {
        return SA_LOGOF();
    }

    /// <summary>
    /// When SslMode &gt; 0, the server name gets "^fssltcp" appended (for example "srv" becomes
    /// "srv^fssltcp") and SslCert is passed as protocol option 1 before connecting. With SslMode 0
    /// or below, SslCert is ignored and this acts like the four-argument overload.
    /// </summary>
    public static int Logon(string admnuid, string admnpwd, string filepwd, string servername, int SslMode, string SslCert) {
        if ( SslMode > 0 )
        {
            servername = servername + "^fssltcp";
            IntPtr sslpemname = Marshal.StringToHGlobalAnsi(SslCert);
            // Option 1 is set before SA_LOGON so it is already in force when the connection is
            // made.
            ctSetCommProtocolOption( 1, (sbyte *)sslpemname.ToPointer() );
        };
        // Each string is copied into unmanaged ANSI memory, and the pointers stay valid until the
        // FreeHGlobal calls after SA_LOGON returns. A null string becomes IntPtr.Zero, so the
        // native side receives a null pointer.
        IntPtr ip1 = Marshal.StringToHGlobalAnsi(admnuid);
        IntPtr ip2 = Marshal.StringToHGlobalAnsi(admnpwd);
        IntPtr ip3 = Marshal.StringToHGlobalAnsi(filepwd);
        IntPtr ip4 = Marshal.StringToHGlobalAnsi(servername);
        int ret = SA_LOGON((sbyte *)ip1.ToPointer(), (sbyte *)ip2.ToPointer(), (sbyte *)ip3.ToPointer(), (sbyte *)ip4.ToPointer());
        Marshal.FreeHGlobal(ip1);
        Marshal.FreeHGlobal(ip2);
        Marshal.FreeHGlobal(ip3);
        Marshal.FreeHGlobal(ip4);
        // The lists are fetched only on success; a failed logon leaves both cursors where they
        // were.
        if (ret == 0) ListUsersAndGroups();
        return ret;
    }

    public static int Logon(string admnuid, string admnpwd, string filepwd, string servername) {
        IntPtr ip1 = Marshal.StringToHGlobalAnsi(admnuid);
        IntPtr ip2 = Marshal.StringToHGlobalAnsi(admnpwd);
        IntPtr ip3 = Marshal.StringToHGlobalAnsi(filepwd);
        IntPtr ip4 = Marshal.StringToHGlobalAnsi(servername);
        int ret = SA_LOGON((sbyte *)ip1.ToPointer(), (sbyte *)ip2.ToPointer(), (sbyte *)ip3.ToPointer(), (sbyte *)ip4.ToPointer());
        Marshal.FreeHGlobal(ip1);
        Marshal.FreeHGlobal(ip2);
        Marshal.FreeHGlobal(ip3);
        Marshal.FreeHGlobal(ip4);
        if (ret == 0) ListUsersAndGroups();
        return ret;
    }

    /// <summary>
    /// Public entry for any protocol option: copies Text to unmanaged ANSI memory and returns the
    /// native short result unchanged.
    /// </summary>
    public static int SetCommProtocolOption(short Option, string Text) {
        IntPtr ip = Marshal.StringToHGlobalAnsi(Text);
        return ctSetCommProtocolOption(Option, (sbyte *)ip.ToPointer());
    }

    /// <summary>
    /// Cursor into the native group chain, advanced by GroupNext and reset only by a successful
    /// Logon.
    /// </summary>
    static _saGRPI * sp_grp_list;
    /// <summary>
    /// Copies the current group node into grpinfo and moves the cursor to grp_next. At the end it
    /// returns false and leaves grpinfo untouched. Restarting the walk requires another successful
    /// Logon.
    /// </summary>
    public static bool GroupNext(ref GRPINFO grpinfo) {
        _saGRPI *plocal = sp_grp_list;
        if (plocal != null) {
            UpdateGrp(plocal, ref grpinfo);
            sp_grp_list = plocal->grp_next;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cursor into the native user chain, advanced by UserNext and reset only by a successful
    /// Logon.
    /// </summary>
    static _saUSRI * sp_usr_list;
    /// <summary>
    /// Points both cursors at the lists of users and groups the native side holds; run after a logon.
    /// </summary>
    static void ListUsersAndGroups() {
        // Zeroed header records on the stack are handed to the native calls. Only their next
        // pointers are kept, so the first listed entry is the node after the header, and the
        // header's own fields are never read.
        _saUSRI usr = new _saUSRI();
        _saGRPI grp = new _saGRPI();
        SA_USERS(SA_LIST, &usr);
        sp_usr_list = usr.usr_next;
        SA_GROUP(SA_LIST, &grp);
        sp_grp_list = grp.grp_next;
    }
    /// <summary>
    /// Same walk as GroupNext over the user chain: copies the current node, then advances to
    /// usr_next, and returns false once the cursor is null.
    /// </summary>
    public static bool UserNext(ref USRINFO usrinfo) {
        _saUSRI *plocal = sp_usr_list;
        if (plocal != null) {
            UpdateUsr(plocal, ref usrinfo);
            sp_usr_list = plocal->usr_next;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each new string(sbyte*) reads bytes from a fixed buffer up to the first zero byte. It
    /// therefore expects the native side to zero-terminate every field within its declared size.
    /// </summary>
    static void UpdateUsr(_saUSRI * pusr, ref USRINFO usrinfo) {
        usrinfo.usr_id = new string( pusr->usr_id );
        usrinfo.usr_desc = new string( pusr->usr_desc );
        usrinfo.usr_pass = new string( pusr->usr_pass );
        usrinfo.usr_memory = new string( pusr->usr_memory );
        usrinfo.usr_memrule = new string( pusr->usr_memrule );
        usrinfo.usr_group = new string( pusr->usr_group );
        usrinfo.usr_xbegdat = new string( pusr->usr_xbegdat );
        usrinfo.usr_xenddat = new string( pusr->usr_xenddat );
        usrinfo.usr_xlgnlmt = new string( pusr->usr_xlgnlmt );
        usrinfo.usr_xmstlgn = new string( pusr->usr_xmstlgn );
        usrinfo.usr_xlgnrsm = new string( pusr->usr_xlgnrsm );
        usrinfo.usr_xpwdexp = new string( pusr->usr_xpwdexp );
    }

    /// <summary>
    /// Group counterpart of UpdateUsr: it copies the five group buffers into grpinfo in the same
    /// way.
    /// </summary>
    static void UpdateGrp(_saGRPI * pgrp, ref GRPINFO grpinfo) {
        grpinfo.grp_id = new string( pgrp->grp_id );
        grpinfo.grp_desc = new string( pgrp->grp_desc );
        grpinfo.grp_memory = new string( pgrp->grp_memory );
        grpinfo.grp_memrule = new string( pgrp->grp_memrule );
        grpinfo.grp_user = new string( pgrp->grp_user );
    }
}
}
