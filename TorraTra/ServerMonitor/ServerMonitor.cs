/*
 * Defines sequential-layout statistics records (GFMS, SystemSnapshotInfo, GUMS, SQLS, raSTAT),
 * smaller records with string fields, and enums for replication agent codes and states; nothing
 * here holds logic, so each struct's byte layout comes from field order and types alone. GFMS,
 * SystemSnapshotInfo, GUMS and SQLS all begin with the same four uint fields, and raSTAT begins
 * with the first two of them. Runs of private fields named after a preceding public one, such as
 * filename1 to filename31, act as inline fixed-size storage: only the first element is public, and
 * each run must keep its length for every later offset to stay put.
 */
using System.Runtime.InteropServices;
using TorraTra.Isam;

namespace TorraTra.ServerMonitor
{
#region class Fair_GFMS


/// <summary>
/// With 8-byte alignment for long, the four leading uints take offsets 0 to 15, the 22 longs take
/// 16 to 191, the 43 four-byte fields take 192 to 363, and the twelve single-byte fields take 364
/// to 375. Because 376 is a multiple of 8, availt1 follows with no padding and the filename run
/// starts at 384.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct GFMS
    {
    public uint	client_ver;
    public uint	server_ver;
    public uint	fixlen;
    public uint	varlen;
    public long	snapshottm;
    public long phyrec ;
    public long numrec ;
    public long sernum ;
    public long nument ;
    public long hghtrn ;
    public long tstamp ;
    public long mxfilz ;
    public long fredops ;
    public long fredbyt ;
    public long fwrtops ;
    public long fwrtbyt ;
    public long scthrtimbas ;
    public long mhghbyt ;
    public long fredtim ;
    public long fwrttim ;
    /// <summary>
    /// avail8 and avail81 to avail85 reserve six longs (48 bytes); nothing in this struct reads
    /// them, but removing any of them would shift every field after them.
    /// </summary>
    public long avail8 ;
    private long avail81 ;
    private long avail82 ;
    private long avail83 ;
    private long avail84 ;
    private long avail85 ;
    public int idxhgt ;
    public uint fileid ;
    public uint servid ;
    public uint timeid ;
    public uint nodsiz ;
    public uint reclen ;
    public uint logtyp ;
    public uint maxkbl ;
    public uint maxkbn ;
    public uint filtyp ;
    public uint keylen ;
    public uint kmem ;
    public uint nmem ;
    public uint suptyp ;
    public uint maxmrk ;
    public uint hdrseq ;
    public uint floktry ;
    public uint flokhlk ;
    public uint flokblk ;
    public uint flokhbk ;
    public uint flokdlk ;
    public uint flokdny ;
    public uint flokfre ;
    public uint flokrel ;
    public uint flokcur ;
    public uint fblkcur ;
    public uint datlmt ;
    public uint datspl ;
    public uint bufcnt ;
    public uint datcnt ;
    public uint numchn ;
    public uint fusrcnt ;
    public uint memcnt ;
    public uint hghcnt ;
    public uint flokkil ;
    /// <summary>
    /// avail4 with avail41 to avail44 likewise reserves five uints, 20 bytes.
    /// </summary>
    public uint avail4 ;
    private uint avail41 ;
    private uint avail42 ;
    private uint avail43 ;
    private uint avail44 ;
    public uint contents ;
    public int segmax ;
    public int seglst ;
    public byte updflg ;
    public byte ktype ;
    public byte autodup ;
    public byte deltyp ;
    public byte keypad ;
    public byte flflvr ;
    public byte flalgn ;
    public byte flpntr ;
    public byte sflvr ;
    public byte salgn ;
    public byte spntr ;
    public sbyte availt ;
    private long availt1 ;
    /// <summary>
    /// filename through filename31 are 32 longs, 256 bytes of inline storage; only the first 8
    /// bytes have a public name, and the other 248 travel with the struct only when it is copied or
    /// marshaled as a whole.
    /// </summary>
    public long filename;
    private long filename1;
    private long filename2;
    private long filename3;
    private long filename4;
    private long filename5;
    private long filename6;
    private long filename7;
    private long filename8;
    private long filename9;
    private long filename10;
    private long filename11;
    private long filename12;
    private long filename13;
    private long filename14;
    private long filename15;
    private long filename16;
    private long filename17;
    private long filename18;
    private long filename19;
    private long filename20;
    private long filename21;
    private long filename22;
    private long filename23;
    private long filename24;
    private long filename25;
    private long filename26;
    private long filename27;
    private long filename28;
    private long filename29;
    private long filename30;
    private long filename31;
    }
#endregion

#region class Fair_GSMS

/// <summary>
/// Six leading uints fill 24 bytes and twenty longs follow, so sct_compflg3 starts at offset 184;
/// it and sctrqtmonint fill 8 bytes together, which keeps scttot_call on an 8-byte boundary at 192.
/// Later uint pairs between longs, such as sctcmtlopmax with sctcmtmaxadp, keep the alignment the
/// same way.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SystemSnapshotInfo
    {
    public uint client_ver;
    public uint server_ver;
    public uint fixlen;
    public uint varlen;
    public uint contents;
    public uint logsets;
    public long snapshottm;
    public long sctdnd_red;
    public long sctdnd_wrt;
    public long sctdnd_rwt;
    public long sctdnd_abn;
    public long sctdnd_rmv;
    public long sctdnd_non;
    public long sctloktry;
    public long sctlokhlk;
    public long sctlokdny;
    public long sctlokblk;
    public long sctlokhbk;
    public long sctlokdlk;
    public long sctlokfre;
    public long sctlokrel;
    public long sctlokcur;
    public long sctblkcur;
    public long scttrntim;
    public long scttrncnt;
    public long scttrnmax;
    public uint sct_compflg3;
    public int  sctrqtmonint;
    public long scttot_call;
    public long scttot_recv;
    public long scttot_work;
    public long scttot_send;
    public long sctmemhgh;
    public long sctmemsum;
    public long sct_dbrqs;
    public long sct_dbhit;
    public long sct_ibrqs;
    public long sct_ibhit;
    public long sct_rdops;
    public long sct_rdbyt;
    public long sct_wrops;
    public long sct_wrbyt;
    public long sct_rcops;
    public long sct_rcbyt;
    public long sct_wcops;
    public long sct_wcbyt;
    public long sctwlgops;
    public long sctwlgbyt;
    public long sctrlgops;
    public long sctrlgbyt;
    public long sctxlgops;
    public long sctxlgbyt;
    public long sct_trbeg;
    public long sct_trend;
    public long sct_trabt;
    public long sct_trsav;
    public long sct_trrst;
    public long sct_trfls;
    public long sctsync_dosfls;
    public long sctsync_logfil;
    public long sctsync_regfil;
    public long scthrtimbas;
    public long sctchkpnttim;
    public long sctchkpntsiz;
    /// <summary>
    /// sctchkpnt and its seven private followers form eight longs, 64 bytes; stimchk below has the
    /// same shape.
    /// </summary>
    public long sctchkpnt;
    private long sctchkpnt1;
    private long sctchkpnt2;
    private long sctchkpnt3;
    private long sctchkpnt4;
    private long sctchkpnt5;
    private long sctchkpnt6;
    private long sctchkpnt7;
    public long sctcmtdlytry;
    public long sctcmtdlycnt;
    public long sctcmtdlycoh;
    public long sctcmtcohmax;
    public long sctcmtdlyclr;
    public long sctcmtlopclr;
    public long sctcmtdlynot;
    public long sctcmtlopfls;
    public long sctcmtdlydfr;
    public uint sctcmtlopmax;
    public uint sctcmtmaxadp;
    public long sctcmtavgadp;
    public long sctcmtlopfls2;
    public long stimchk ;
    private long stimchk1;
    private long stimchk2;
    private long stimchk3;
    private long stimchk4;
    private long stimchk5;
    private long stimchk6;
    private long stimchk7;
    public long selapwrktim;
    public long selapsrvtim;
    public long sctcmtblktim;
    public long sctcmtclrtim;
    public long stimchktarget;
    public long stimchkconsec;
    public long stimchkavg;
    public long sctcmtdlyfls;
    public long sctcmtfls;
    public long sctbegfls;
    public long sctidxfls;
    public long sctupdfls;
    public long sctcmtavgdfr;
    public long sctcmtmaxdfr;
    public long sctcmtdlyfls2;
    public long scttrnbox;
    public long sctlogfls;
    public long sctlogtim;
    public long sctSQLmemsum;
    public long sctDBmemsum;
    public long sctredcmtlpc;
    public long sctrepfls;
    public long sctchkbufwrt;
    public long sctchkchewrt;
    /// <summary>
    /// scttrndet with scttrndet1 to scttrndet23 is a run of 24 uints, 96 bytes.
    /// </summary>
    public uint scttrndet;
    private uint scttrndet1;
    private uint scttrndet2;
    private uint scttrndet3;
    private uint scttrndet4;
    private uint scttrndet5;
    private uint scttrndet6;
    private uint scttrndet7;
    private uint scttrndet8;
    private uint scttrndet9;
    private uint scttrndet10;
    private uint scttrndet11;
    private uint scttrndet12;
    private uint scttrndet13;
    private uint scttrndet14;
    private uint scttrndet15;
    private uint scttrndet16;
    private uint scttrndet17;
    private uint scttrndet18;
    private uint scttrndet19;
    private uint scttrndet20;
    private uint scttrndet21;
    private uint scttrndet22;
    private uint scttrndet23;
    public int sctactfil;
    public int scttotfil;
    public int scttotblk;
    public int sctactfilx;
    public int scttotfilx;
    public int scttotblkx;
    public int sctnusers;
    public int sctnusersx;
    public int sctloknm;
    public int sctloknmx;
    public uint sct_mxbuf;
    public uint sctbufcnt;
    public uint sctbufhgh;
    public uint sct_dxbuf;
    public uint sctdatcnt;
    public uint sctdathgh;
    public uint scmtblkseq;
    public uint sct_compflg;
    public uint sct_compflg2;
    public uint sct_diagflg;
    public uint sct_diagflg2;
    public int sct_cmtdly;
    public int sct_chkdly;
    public uint sct_cmtscl;
    public uint sct_cmtbas;
    public uint stimchkusec;
    public uint stimchkiter;
    public uint sct_udefer_thld;
    public uint sct_udefer_64yd;
    public uint sctITIMretry;
    public uint sctTPNDretry;
    public uint sctITIMlimit;
    public uint sctITIMfailed;
    public uint sctredcmtdfr;
    public uint sctredcmtlpr;
    public uint sctITIMdefer;
    /// <summary>
    /// After the long sctchkchewrt come 60 four-byte fields (24 scttrndet, 10 ints, 26 more), 240
    /// bytes in all, which is a multiple of 8, so sctismaddcnt needs no padding.
    /// </summary>
    public long sctismaddcnt;
    public long sctismdelcnt;
    public uint sct_dxspllmt;
    public uint sct_dxsplcnt;	
    public uint sct_dxsplhgh;
    public uint sctcpcnt;
    public int sct_numvfil;
    public int sct_avlfil;
    public int sctactusr;
    public int sct_nutcnt;
    public int sct_nupcnt;
    public int sct_dutcnt;
    public int sct_dupcnt;
    public int sctwatshtdwn;
    public long sct_wrtcmp;
    public long sct_no_cmp;
    public long sct_tp_cmp;
    public long sct_rj_cmp;
    public long sct_bytcmp;
    public int sctlogcmpfloor;
    public int sctlogcmpfactor;
    /// <summary>
    /// After the long sct_bytcmp, sctlogcmpfloor and sctlogcmpfactor (8 bytes), the two shorts (4)
    /// and the four single-byte fields (4) add up to 16 bytes, so sctlokkil lands on an 8-byte
    /// boundary with no padding.
    /// </summary>
    public short sct_mxfil;
    public short sct_ndsec;
    public byte sflvr ;
    public byte salgn ;
    public byte spntr ;
    public sbyte availt ;
    public long sctlokkil ;
    public long sctismupdcnt ;
    public long sctismredcnt ;
    public long sctloktim;
    public long sctlokcnt;
    public long sctlokmax;
    public long sctlokbox;
    /// <summary>
    /// sctlokdet here and sctxlkdet below are each a run of 16 uints, 64 bytes, each preceded by
    /// four longs with the same prefix.
    /// </summary>
    public uint sctlokdet;
    private uint sctlokdet1;
    private uint sctlokdet2;
    private uint sctlokdet3;
    private uint sctlokdet4;
    private uint sctlokdet5;
    private uint sctlokdet6;
    private uint sctlokdet7;
    private uint sctlokdet8;
    private uint sctlokdet9;
    private uint sctlokdet10;
    private uint sctlokdet11;
    private uint sctlokdet12;
    private uint sctlokdet13;
    private uint sctlokdet14;
    private uint sctlokdet15;
    public long sctxlktim;
    public long sctxlkcnt;
    public long sctxlkmax;
    public long sctxlkbox;
    public uint sctxlkdet;
    private uint sctxlkdet1;
    private uint sctxlkdet2;
    private uint sctxlkdet3;
    private uint sctxlkdet4;
    private uint sctxlkdet5;
    private uint sctxlkdet6;
    private uint sctxlkdet7;
    private uint sctxlkdet8;
    private uint sctxlkdet9;
    private uint sctxlkdet10;
    private uint sctxlkdet11;
    private uint sctxlkdet12;
    private uint sctxlkdet13;
    private uint sctxlkdet14;
    private uint sctxlkdet15;
    /// <summary>
    /// description and description1 to description15 hold 16 longs, 128 bytes inline.
    /// </summary>
    public long description;
    private long description1;
    private long description2;
    private long description3;
    private long description4;
    private long description5;
    private long description6;
    private long description7;
    private long description8;
    private long description9;
    private long description10;
    private long description11;
    private long description12;
    private long description13;
    private long description14;
    private long description15;
    public int sctcurusr;
    public int sctmaxusr;
    public uint scti_svvr;
    public uint sctioblkretry;
    public uint sct_compflg4;
    public uint sct_dxscan;
    public uint sct_dxscancnt;
    public uint sct_dxscanhgh;
    public uint sct_hbTbuf;
    public uint sct_hbRbuf;
    public uint sct_hbTcac;
    public uint sct_hbRcac;
    public uint sct_diagflg3;
    public uint sctmldmsec;
    public int  sarplogint;
    public int  sarptimout;
    public long sctdatflschk;
    public long sctdatfls;
    public long sctmldfls;
    public int  sarpoptions;
    public int  sarplastlog;
    public long sphyopncnt;
    public long sphyclscnt;
    /// <summary>
    /// The fields ending in 0 and those ending in 1 form two groups of identical shape, each two
    /// longs and fourteen ints: 16 + 56 = 72 bytes, a multiple of 8, so the second group's longs
    /// start aligned with no padding.
    /// </summary>
    public long sctntdfls0;
    public long sctntifls0;
    public int  sctntdlmt0;
    public int  sctntilmt0;
    public int  sctntdage0;
    public int  sctntiage0;
    public int  sctntdbkt0;
    public int  sctntdbkc0;
    public int  sctntibkt0;
    public int  sctntibkc0;
    public int  sctntdmax0;
    public int  sctntimax0;
    public int  sctntdMsec0;
    public int  sctntdFlsh0;
    public int  sctntiMsec0;
    public int  sctntiFlsh0;
    public long sctntdfls1;
    public long sctntifls1;
    public int  sctntdlmt1;
    public int  sctntilmt1;
    public int  sctntdage1;
    public int  sctntiage1;
    public int  sctntdbkt1;
    public int  sctntdbkc1;
    public int  sctntibkt1;
    public int  sctntibkc1;
    public int  sctntdmax1;
    public int  sctntimax1;
    public int  sctntdMsec1;
    public int  sctntdFlsh1;
    public int  sctntiMsec1;
    public int  sctntiFlsh1;
    public long slogopncnt;
    public long slogclscnt;
    public long sfilcrecnt;
    public long sfilrencnt;
    public long sfildelcnt;
    /// <summary>
    /// savail83 and the three private longs after it close the struct with 32 reserved bytes.
    /// </summary>
    public long savail83;
    private long avail831;
    private long avail832;
    private long avail833;
    }
#endregion    
    
#region class Fair_GUMS    
   
/// <summary>
/// With 8-byte alignment for long, six uints fill offsets 0 to 23, twenty-one longs fill 24 to 191,
/// seventy-two uints fill 192 to 479, and the six single-byte fields fill 480 to 485. availt needs
/// 8-byte alignment, so two padding bytes precede it at 488, and the record ends at 576 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct GUMS
    {
    public uint	client_ver ;
    public uint	server_ver ;
    public uint	fixlen ;
    public uint	varlen ;
    public uint	contents ;
    public uint	unused ;
    public long	snapshottm ;
    public long strntsum ;
    public long strntmax ;
    public long scthrtimbas ;
    public long strntbox ;
    public long avail8 ;
    private long avail81 ;
    private long avail82 ;
    private long avail83 ;
    private long avail84 ;
    private long avail85 ;
    private long avail86 ;
    private long avail87 ;
    /// <summary>
    /// smarktim and smarkcnt below are runs of eight longs and eight uints, and strntdet is a run
    /// of 24 uints, 96 bytes.
    /// </summary>
    public long smarktim ;
    private long smarktim1 ;
    private long smarktim2 ;
    private long smarktim3 ;
    private long smarktim4 ;
    private long smarktim5 ;
    private long smarktim6 ;
    private long smarktim7 ;
    public uint smarkcnt ;
    private uint smarkcnt1;
    private uint smarkcnt2;
    private uint smarkcnt3;
    private uint smarkcnt4;
    private uint smarkcnt5;
    private uint smarkcnt6;
    private uint smarkcnt7;
    public uint strntdet ;
    private uint strntdet1;
    private uint strntdet2;
    private uint strntdet3;
    private uint strntdet4;
    private uint strntdet5;
    private uint strntdet6;
    private uint strntdet7;
    private uint strntdet8;
    private uint strntdet9;
    private uint strntdet10;
    private uint strntdet11;
    private uint strntdet12;
    private uint strntdet13;
    private uint strntdet14;
    private uint strntdet15;
    private uint strntdet16;
    private uint strntdet17;
    private uint strntdet18;
    private uint strntdet19;
    private uint strntdet20;
    private uint strntdet21;
    private uint strntdet22;
    private uint strntdet23;
    public uint slOWNR ;
    public uint sisolev ;
    public uint sctops ;
    public uint sctstate ;
    public uint sabnlog ;
    public uint strntcnt ;
    public uint sctutrbeg ;
    public uint sctutrend ;
    public uint sctutrabt ;
    public uint snbrfile ;
    public uint slogtime ;
    public uint srqstime ;
    public uint srqsfunc ;
    public uint srqssubf ;
    public uint sactflag ;
    public uint sct_trdflg ;
    public uint sabnflg ;
    public uint sctusrprf ;
    public uint sctumxfil ;
    public uint scthghfil ;
    public uint sloktry ;
    public uint slokhlk ;
    public uint slokblk ;
    public uint slokhbk ;
    public uint slokdlk ;
    public uint slokdny ;
    public uint slokfre ;
    public uint slokrel ;
    public uint slokcur ;
    public uint sblkcur ;
    public uint sctstat2 ;
    public uint slokkil ;
    /// <summary>
    /// sipaddr is one uint, and sip6addr through sip6addr3 are four public uints that sit back to
    /// back as 16 bytes.
    /// </summary>
    public uint sipaddr ;
    public uint sip6addr ;
    public uint sip6addr1 ;
    public uint sip6addr2 ;
    public uint sip6addr3 ;
    public uint avail4 ;
    private uint avail41 ;
    private uint avail42 ;
    public byte clflvr ;
    public byte clalgn ;
    public byte clpntr ;
    public byte sflvr ;
    public byte salgn ;
    public byte spntr ;
    public long availt ;
    private long availt1 ;
    private long availt2 ;
    /// <summary>
    /// snodname and sct_userid are each four longs, 32 bytes of inline storage with only the first
    /// 8 bytes public.
    /// </summary>
    public long snodname;
    private long snodname1;
    private long snodname2;
    private long snodname3;
    public long sct_userid;
    private long sct_userid1;
    private long sct_userid2;
    private long sct_userid3;
    }
#endregion
   
/// <summary>
/// Two uints fill the first 8 bytes, so tim starts on an 8-byte boundary and the record is 16 bytes
/// with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct WRKSTT
  {
  public uint	fnc ;
  public uint	cnt ;
  public long	tim ;
  }

/// <summary>
/// Unlike the statistics records, this struct holds a string, so it is not blittable: the marshaler
/// converts filnam to and from a pointer to null-terminated text in StructLayout's default
/// character set. The two sbytes are followed by padding up to that pointer's alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ctFileInfo
    {
    public int filno;
    public int status;
    public sbyte filtyp;
    public sbyte suptyp;
    public string filnam;
    }

/// <summary>
/// recbyt (a long) leads and three ints follow, ending at offset 20, so on 64-bit the pointer for
/// usrnam is padded to offset 24.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ctLockInfo
    {
    public long recbyt;
    public int loktyp;
    public int taskid;
    public int waitcnt;
    public string usrnam;
    }

/// <summary>
/// Two ints followed by one string pointer, converted by the marshaler in the same way as filnam in
/// ctFileInfo.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ctUserInfo
    {
    public int taskid;
    public int ufilno;
    public string usrnam;
    }

#region raSTAT

/// <summary>
/// Two uints (8 bytes) come first, then 24 longs from fnseqno to efcls at offsets 8 to 199, then
/// six ints at 200 to 223. Since 224 is a multiple of 8, nsalt follows with no padding and the
/// record ends at 256 bytes. Most n-prefixed counters have an e-prefixed counterpart, but ntusr has
/// none.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct raSTAT
   {
   public uint	client_ver;
   public uint	server_ver;
   public long	fnseqno ;
   public long ntotl ;
   public long nappl ;
   public long ntbeg ;
   public long ntabt ;
   public long ntend ;
   public long ntsuc ;
   public long ntusr ;
   public long nradd ;
   public long nrupd ;
   public long nrdel ;
   public long nfopn ;
   public long nfcls ;
   public long etotl ;
   public long eappl ;
   public long etbeg ;
   public long etabt ;
   public long etend ;
   public long etsuc ;
   public long eradd ;
   public long erupd ;
   public long erdel ;
   public long efopn ;
   public long efcls ;
   public int lognum ;
   public int logpos ;
   public int curstate ;
   public int curctfunc ;
   public int constate ;
   public int tdelta ;
   public long nsalt;
   public long esalt;
   public long nsrsc;
   public long esrsc;
   }
#endregion

#region MUSRPRF

/// <summary>
/// Two shorts precede the first string pointer, so on 64-bit four padding bytes follow uactflg;
/// each string field is marshaled as a pointer, not as inline text.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MUSRPRF
   {
   public short utaskid;
   public short uactflg;
   public string uname;
   public string ucominfo;
   public string urqst;
   public int umemsum;
   public int ulogtim;
   public int ucurtim;
   public int urqstim;
   public int utrntim;
   public int unbrfil;
   public int urqstfn;
   public string unodnam;
   }


/// <summary>
/// Holds the same kinds of fields as MUSRPRF but in a different order: the four strings come after
/// the ints, there is an extra avail int, and umemsum8 is a ulong in place of the int umemsum. The
/// two structs therefore cannot be read through each other's layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MUSRPRFEX
   {
   public short utaskid;
   public short uactflg;
   public int avail;
   public int ulogtim;
   public int ucurtim;
   public int urqstim;
   public int utrntim;
   public int unbrfil;
   public int urqstfn;
   public uint sipaddr;
   public string unodnam;
   public string uname;
   public string ucominfo;
   public string urqst;
   public ulong umemsum8;
   public uint sip6addr0;
   public uint sip6addr1;
   public uint sip6addr2;
   public uint sip6addr3;
   }

/// <summary>
/// Repeats MUSRPRF's fields in the same order and types, then appends sipaddr and the four sip6addr
/// uints, so every MUSRPRF field sits at the same offset here and the extra 20 bytes come at the
/// end.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MUSRPRFEXV1
   {
   public short utaskid;
   public short uactflg;
   public string uname;
   public string ucominfo;
   public string urqst;
   public int umemsum;
   public int ulogtim;
   public int ucurtim;
   public int urqstim;
   public int utrntim;
   public int unbrfil;
   public int urqstfn;
   public string unodnam;
   public uint sipaddr;
   public uint sip6addr0;
   public uint sip6addr1;
   public uint sip6addr2;
   public uint sip6addr3;
   }
#endregion

#region SQLS

/// <summary>
/// Six uints (0 to 23), seven longs (24 to 79) and seven ints (80 to 107) precede the four
/// single-byte fields at 108 to 111, so sctdyn starts at 112 unpadded. The next six ints end at
/// 136, a multiple of 8, so the closing four longs need no padding and the record is 168 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SQLS
   {
   public uint	client_ver ;
   public uint	server_ver ;
   public uint	fixlen ;
   public uint	varlen ;
   public uint	contents ;
   public uint unused ;
   public long	snapshottm ;
   public long sctmemhgh ;
   public long sctmemsum ;
   public long sctdscrqs ;
   public long sctdschit ;
   public long sctsscrqs ;
   public long sctsschit ;
   public int  sctmemcnt ;
   public int  sctdsctot ;
   public int  sctdschgh ;
   public int  sctdscmax ;
   public int  sctssctot ;
   public int  sctsschgh ;
   public int  sctsscmax ;
   public byte sflvr ;
   public byte salgn ;
   public byte spntr ;
   public sbyte availt ;
   public int  sctdyn ;
   public int  sctsta ;
   public int  sctloc ;
   public int  sctlsctot ;
   public int  sctlschgh ;
   public int  sctlscmax ;
   public long sctlscrqs ;
   public long sctlschit ;
   public long sctidxonly ;
   public long sctidxrec ;
   }
#endregion


/// <summary>
/// The last three members are second names for the first three, so RA_OP_GET_STATUS equals GETSTATS
/// (2), and converting 2 to a string may yield either name.
/// </summary>
public enum REPL_AGENT_CODE
  {
  SHUTDOWN  = 1,
  GETSTATS  = 2,
  PAUSE     = 3,
  RA_OP_GET_STATUS       = GETSTATS,
  REPL_AGENT_OP_PAUSE    = PAUSE,
  REPL_AGENT_OP_SHUTDOWN = SHUTDOWN,
  }

public enum REPL_AGENT_STATUS
  {
  IDLE    = 0,
  MASTER  = 1,
  LOCAL_  = 2,
  PAUSED  = 3,
  }
  
/// <summary>
/// MASTER and LOCAL_ have the same values (1 and 2) as in REPL_AGENT_STATUS, so casting between the
/// two enums preserves them, while IDLE and PAUSED have no counterpart here.
/// </summary>
public enum REPL_AGENT_STATUS2
  {
  MASTER  = 1,
  LOCAL_  = 2
  }

/// <summary>
/// Nine ints (36 bytes) and four 2-byte fields (8 bytes) make a 44-byte record; no field is wider
/// than 4 bytes, so no padding appears anywhere.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct HistoryHeader
   {
   public int tranno2;
   public int tranno;
   public int recbyt;
   public int lognum;
   public int logpos;
   public int imglen;
   public int trntim;
   public int trnfil;
   public int rechgh;
   public ushort  membno;
   public ushort  imgmap;
   public short   trntyp;
   public short   trnusr;
   }

} // namespace
