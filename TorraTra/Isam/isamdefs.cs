/*
 * Declares flag and code enums, sequential-layout structs and one callback delegate, none of which
 * holds state or logic, so each type's meaning rests on its numeric values and field order. Some
 * enums marked [Flags] have overlapping or consecutive members, so whether OR-ing values is
 * meaningful has to be judged enum by enum.
 */
using System;
using System.Runtime.InteropServices;
using TorraTra.ServerMonitor;

namespace TorraTra.Isam
{
[Flags]
public enum TRAN_BEGIN_MODE
	{
	/// <summary>
	/// TRNLOG_ (0x30) includes the PREIMG_ bit 0x10, so mode.HasFlag(PREIMG_) is also true when
	/// only TRNLOG_ is set.
	/// </summary>
	TRNLOG_ 	= 0x30 ,
	PREIMG_ 	= 0x10 ,
	ENABLE_ 	= 0x2 ,
	READREC_ 	= 0x4 ,
	LK_BLOCK_ 	= 0x1 ,
	LK_RECR_ 	= 0x200 ,
	SAVENV_ 	= 0x100 ,
	AUTOSAVE_ 	= 0x8000 ,
	COMMIT_SWAP_ 	= 0x4000
	}

[Flags]
public enum TRAN_END_MODE
	{
	/// <summary>
	/// These values overlap rather than being separate bits: KEEP_OUT_ (41 = 0x29) contains every
	/// bit of KEEP_ (9 = 0x09), while KEEP_OUT_ALL_ (42 = 0x2A) lacks bit 0x01, so HasFlag(KEEP_)
	/// is true for KEEP_OUT_ but false for KEEP_OUT_ALL_.
	/// </summary>
	FREE_ 		= 0 ,
	KEEP_ 		= 9 ,
	KEEP_OUT_ 	= 41 ,
	KEEP_OUT_ALL_ 	= 42
	}



	
public enum RESET_MODE 
	{
	SAVCURI_ 	= 0 ,
	RSTCURI_ 	= 1 ,
	SWTCURI_ 	= 2
	}

[Flags]
public enum USER_PROF : short
		{
		NONE		= 0x00,
		NTKEY		= 0x01,
		SAV_ENV		= 0x02,
		TRANREPL	= 0x04,
		SERIAL		= 0x08,
		MEMABS		= 0x10,
		NDATA		= 0x20,
		LOCLIB		= 0x40,
		PTHTMP		= 0x80,
		CODCNV		= 0x100,
		CLRCHK		= 0x200,
		CUSTOM		= 0x400,
		ENCRYPT		= 0x800,
		ADMSPCL		= 0x1000,
		LOGRED		= 0x2000,
		REPLWRT		= 0x4000
		}
       
public enum THREAD_MODE
    {
    AUTO  = 0x0,
    FIXED = 0x01
    }

[Flags]
public enum VERIFY_FILE_OPTIONS
        {
    OPEN_EXCLUSIVE               = 0x0001,
    CHK_DATA_ONLY                = 0x0002,
    CHK_DATA_WITH_KEYS           = 0x0004,
    CHK_INDEX_ONLY               = 0x0008,
    CHK_INDEX_WITH_RECORDS       = 0x0010
    }

 public enum VERIFY_FILE_PROGRESS_OPCODE
    {
    VFYFILdataStart              = -1,
    VFYFILdataPct                = -2,
    VFYFILdataEnd                = -3,
    VFYFILindexStart             = -4,
    VFYFILindexPct               = -5,
    VFYFILindexEnd               = -6
    }







[Flags]
public enum RESOURCE_MODE
	{
	LOCK	= 0x01 ,
	TYPNUM	= 0x02 ,
	TYPE	= 0x04 ,
	FIRST	= 0x08 ,
	NAME	= 0x10 ,
	POS		= 0x20 ,
	LENGTH	= 0x40 ,
	NEXT	= 0x80 ,
	SRVR	= 0x100 ,
	PPND	= 0x200 ,
	ENUM	= 0x400
	}

/// <summary>
/// prdspec is a raw pointer, so this struct is usable only in unsafe code, and the garbage
/// collector does not track what prdspec points to.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct REC_DSC
	{
	public int		rdtype ;
	public int		rdcount ;
	public int		oldrln ;
	public int		newrln ;
	
	unsafe public void * prdspec ;
	}


public delegate void delFindPos(ulong recbyt);

[StructLayout(LayoutKind.Sequential)]
public struct ctVFERRINF
    {
    public int errcod ;
    public int syscod ;
    }

/// <summary>
/// Under default sequential alignment, two padding bytes follow numexc so predsr2 sits at offset 8,
/// and two more follow nkv so nkb sits at 28, giving a 36-byte layout; moving any field shifts
/// these offsets.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct nodeTreeBuf
    {
    public int		predsr1;
    public short 	numexc;
    public int 		predsr2;
    public int 		leaf;
    public int 		sucesr1;
    public int 		sucesr2;
    public ushort	nkv;
    public uint 	nkb;
    public int		bmem;
    }
    
/// <summary>
/// The low four bits hold one type code (0x0 to 0xf) rather than independent flags, SEGMSK_ (0x10f)
/// extracts that code together with bit 0x100, and DSCSEG_ through UNCSEG_ are separate bits
/// outside the mask; for example VARSEG_ | DSCSEG_ = 0x14, and 0x14 &amp; SEGMSK_ = 0x4, which is
/// VARSEG_. XTDSEG_ and RECBYT_ have the same value.
/// </summary>
[Flags]
public enum SEG_MODE
	{
	REGSEG_	= 0x0 ,
	INTSEG_	= 0x1 ,
	UREGSEG_	= 0x2 ,
	SRLSEG_	= 0x3 ,
	VARSEG_	= 0x4 ,
	UVARSEG_	= 0x5 ,
	YOURSEG1_	= 0x6 ,
	YOURSEG2_	= 0x7 ,
	SGNSEG_	= 0x8 ,
	FLTSEG_	= 0x9 ,
	DECSEG_	= 0xa ,
	BCDSEG_	= 0xb ,
	SCHSEG_	= 0xc ,
	USCHSEG_	= 0xd ,
	VSCHSEG_	= 0xe ,
	UVSCHSEG_	= 0xf ,
	XTDSEG_	= 0x100 ,
	RECBYT_	= 0x100 ,
	SCHSRL_	= 0x101 ,
	SEGMSK_	= 0x10f ,
	DSCSEG_	= 0x10 ,
	ALTSEG_	= 0x20 ,
	ENDSEG_	= 0x40 ,
	UNCSEG_	= 0x80
	}

[StructLayout(LayoutKind.Sequential)]
public struct XCREBLK_STRUCT
	{
	public int x8mode ;
	public uint segsiz ;
	public int mxfilzhw ;
	public int mxfilzlw ;
	public int fxtsiz ;
	public int lxtsiz ;
	public int segmax ;
	public uint dskful ;
	public uint filkey ;
	public int prtkey ;
	public int splval ;
	public int rs4_0 ;
	public int rs4_1 ;
	public int rs4_2 ;
	public int instnc ;
	public int callparm ;
	}


[Flags]
public enum XCREblk_splval
    {
    FILEOPENED = 0x0001,
    INDEX4MEMF = 0x0002,
    KEEPOPEN = 0x0004,
    REPLICATE = 0x0008,
    REPLICATEint = 0x0010,
    MEMFILEint = 0x0020,
    AUTO_PREIMGint = 0x0040,
    AUTO_TRNLOGint = 0x0080,
    ATODEP = 0x0100,
    CompressRec = 0x0200,
    AugmentedFxd = 0x0400,
    IDFIELDint = 0x0800,
    AUTOMKDIR = 0x1000
    }

/// <summary>
/// Each prefix group is a NONE_ bit followed by four bits, and its _ALL_ value is the OR of those
/// four only: OPF_ALL_ 0x1E = 0x02|0x04|0x08|0x10, which leaves out OPF_NONE_ 0x01.
/// </summary>
[Flags]
public enum PERMISSION_MASK
{
    OPF_NONE_       = 0x0001,
    OPF_READ_       = 0x0002,
    OPF_WRITE_      = 0x0004,
    OPF_DEF_        = 0x0008,
    OPF_DELETE_     = 0x0010,
    OPF_ALL_        = 0x001E,
    GPF_NONE_       = 0x0020,
    GPF_READ_       = 0x0040,
    GPF_WRITE_      = 0x0080,
    GPF_DEF_        = 0x0100,
    GPF_DELETE_     = 0x0200,
    GPF_ALL_        = 0x03C0,
    WPF_NONE_       = 0x0400,
    WPF_READ_       = 0x0800,
    WPF_WRITE_      = 0x1000,
    WPF_DEF_        = 0x2000,
    WPF_DELETE_     = 0x4000,
    WPF_ALL_        = 0x7800,
    OPF_NOPASS_     = 0x8000,
    GPF_NOPASS_     = 0x10000,
    WPF_NOPASS_     = 0x20000,
    OPF_ISAMKOFF_   = 0x40000
}

/// <summary>
/// Despite [Flags], these members are consecutive codes: FUNCTION_MONITOR | CHECKPOINT_MONITOR
/// gives 3, which is MEMORY_MONITOR.
/// </summary>
[Flags]
public enum SETCFG
{
    FUNCTION_MONITOR            = 0x0001,
    CHECKPOINT_MONITOR          = 0x0002,
    MEMORY_MONITOR              = 0x0003,
    REQUEST_TIME_MONITOR        = 0x0004,
    DYNAMIC_DUMP_DEFER          = 0x0005,
    DYNAMIC_DUMP_DEFER_INTERVAL = 0x0006,
    CTSTATUS_MASK               = 0x0007,
    DIAGNOSTICS                 = 0x0008,
    VSS_WRITER                  = 0x0009,
    CONFIG_OPTION               = 0x000A,
    LOADKEY_OPTION              = 0x000B
}
	
} // namespace
