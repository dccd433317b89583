using System;
using System.Runtime.InteropServices; // Needed for DLL Functions
using System.Runtime.CompilerServices;
using System.Text;
using System.Security;
using System.Collections.Generic;
using Microsoft.Win32;


namespace TorraTra.Isam
{
        // -----------------------------
	// old key description structure
	// -----------------------------
        public struct ISEG_STRUCT
        {
            public short soffset;
            public short slength;
            public SEG_MODE segmode;
            public ISEG_STRUCT(short soffset, short slength, SEG_MODE segmode)
            {
                this.soffset = soffset;
                this.slength = slength;
                this.segmode = segmode;
            }
        }

        // ------------------------------------------
	// structure used in the old datafile structure
	// ------------------------------------------
        public struct IIDX_STRUCT { // index
            public short ikeylen;
            public KEY_TYPE ikeytyp;
            public short ikeydup;
            public short inulkey;
            public short iempchr;
            public short inumseg;
            /// <summary>
            /// inumseg is stored separately from seg, and the constructor does not check that it
            /// matches seg.Count.
            /// </summary>
            public List<ISEG_STRUCT> seg;
            public String ridxnam;
            public String aidxnam;
            public short[] altseq;
            public Byte pvbyte;
            
            /// <summary>
            /// altseq and pvbyte are not set by this constructor and keep their default values
            /// (null and 0).
            /// </summary>
            public IIDX_STRUCT(short ikeylen, KEY_TYPE ikeytyp, short ikeydup, short inulkey, short iempchr, short inumseg, List<ISEG_STRUCT> seg, String ridxnam, String aidxnam) : this()
            {
                this.ikeylen = ikeylen;
                this.ikeytyp = ikeytyp;
                this.ikeydup = ikeydup;
                this.inulkey = inulkey;
                this.iempchr = iempchr;
                this.inumseg = inumseg;
                this.seg = seg;
                this.ridxnam = ridxnam;
                this.aidxnam = aidxnam;
            }
        }

        // -----------------------------------------------
	// old or first datafile object structure - ISAM API
	// (until 7.0.1)
	// -----------------------------------------------
        public struct IFIL_STRUCT  // file
        {
            public String pfilnam;
            public Int16 dfilno;
            public UInt16 dreclen;
            public UInt16 dxtdsiz;
            public FILE_MODE dfilmod;
            public Int16 dnumidx;
            public UInt16 ixtdsiz;
            public FILE_MODE ifilmod;
            public List<IIDX_STRUCT> ix;
            public String rfstfld;
            public String rlstfld;
            public Int16 tfilno;
            public bool isValid;
            /// <summary>
            /// Unboxes the argument, so it throws InvalidCastException unless it is a boxed
            /// IFIL_STRUCT. The ix list is a reference, so the copy shares the same index list as
            /// the source.
            /// </summary>
            public IFIL_STRUCT(ValueType ifil) : this()
            {
                pfilnam = ((IFIL_STRUCT)ifil).pfilnam;
                dfilno = ((IFIL_STRUCT)ifil).dfilno;
                dreclen = ((IFIL_STRUCT)ifil).dreclen;
                dxtdsiz = ((IFIL_STRUCT)ifil).dxtdsiz;
                dfilmod= ((IFIL_STRUCT)ifil).dfilmod;
                dnumidx= ((IFIL_STRUCT)ifil).dnumidx;
                ixtdsiz= ((IFIL_STRUCT)ifil).ixtdsiz;
                ifilmod= ((IFIL_STRUCT)ifil).ifilmod;
                ix= ((IFIL_STRUCT)ifil).ix;
                rfstfld=((IFIL_STRUCT)ifil).rfstfld;
                rlstfld=((IFIL_STRUCT)ifil).rlstfld;
                tfilno=((IFIL_STRUCT)ifil).tfilno;
                // Marks the struct as filled in. A default-constructed value keeps isValid false.
                isValid = true;
            }
            /// <summary>
            /// dnumidx and the count of ix are stored as given. Nothing here checks that they
            /// agree.
            /// </summary>
            public IFIL_STRUCT(String pfilnam, Int16 dfilno, UInt16 dreclen, UInt16 dxtdsiz, FILE_MODE dfilmod, Int16 dnumidx, UInt16 ixtdsiz, FILE_MODE ifilmod, List<IIDX_STRUCT> ix, String rfstfld, String rlstfld) : this()
            {
                this.pfilnam = pfilnam;
                this.dfilno = dfilno;
                this.dreclen = dreclen;
                this.dxtdsiz = dxtdsiz;
                this.dfilmod = dfilmod;
                this.dnumidx = dnumidx;
                this.ixtdsiz = ixtdsiz;
                this.ifilmod = ifilmod;
                this.ix = ix;
                this.rfstfld = rfstfld;
                this.rlstfld = rlstfld;
                isValid = true;
            }
        }

        // ------------------------------------------
        // datafldobject structure used in table API
        // is a copy of the FTI_STRUCT
        // ------------------------------------------
        public class DATOBJ_STRUCT
        {
            public String fsymb;
            public Int32 fadr;
            public FIELD_TYPE ftype;
            public UInt16 flen;
            public Int16 fwhat;
            public Int16 flev;
            public UInt16 fhrc;
            public Int16 frsv;
            public unsafe void* fusrp;
            public unsafe void* frsrv;
            public Object data;
            public String formattedValue;
            /// <summary>
            /// data starts null and formattedValue starts empty, so readers can test them without a
            /// null check on formattedValue.
            /// </summary>
            public DATOBJ_STRUCT()
            {
                data = null;
                formattedValue = "";
            }
            /// <summary>
            /// Only the name, type and length are set. fadr and the other numeric fields stay 0,
            /// and the native pointers stay null.
            /// </summary>
            public DATOBJ_STRUCT(String fsymb, FIELD_TYPE ftype, UInt16 flen)
            {
                this.fsymb = fsymb;
                this.ftype = ftype;
                this.flen = flen;
                data = null;
                formattedValue = "";
            }
        }

        // used to store resource file entries
        public struct RESOURCE_STRUCT
        {
            public UInt32 type;
            public UInt32 number;
            public UInt32 length;
            public UInt64 offset;
            public String name;
            public byte[] info;
            /// <summary>
            /// size is cast to int, so a size above Int32.MaxValue becomes negative and the array
            /// creation throws OverflowException.
            /// </summary>
            public RESOURCE_STRUCT(UInt32 size) : this()
            {
                this.info = new byte[(int)size];
            }
        }

        // ---------------------
        // Verify output block
        // ---------------------
        public class VERIFY_OUTPUT
        {
            public int smtynod;
            public int sbadnod;
            public int sununod;
            public int sresnod;
            public int smisnod;
            public int sbadlnk;
            public Int32[] snodcnt;/* number of nodes by node type */
            public VERIFY_OUTPUT()
            {
                // Holds 15 counters, one per node type, indexed 0 to 14.
                snodcnt = new Int32[15];
            }
        }

        // -------------------------
        //  Verify file input data
        // -------------------------
        public class VERIFY_FILE
        {
            public VERIFY_FILE_OPTIONS options; // flags passed into routine
            public Int32 chkkey; // not used
            public String datnam; // name of data file
            public String fileword; // logfile word for output
            public VERIFY_FILE()
            {
                  
            }
        }

        // --------------------
        // CTSQLIMP options
        // --------------------
        public class CTSQLIMP_OPTS
        {
            public String tblnam;
            public String symnam;
            public String prefix;
            public String dbsnam;
            public String srvnam;
            public String usrnam;
            public String usrpwd;
            public String tblown;
            public String prikey;
            public String paddin;
            public unsafe void* clbkfn;
            public Int32 chkfld;
            public Int32 skpidx;
            public Int32 rmlink;
            public Int32 frctbl;
            public Int32 grntpb;
            public Int32 nonint;
            public Int32 grntro;
            public Int32 promot;
            public Int32 prmver;
            public Int32 strinz;
            public Int32 lobsiz;
            public Int32 ignnam;
            public Int32 nintrl;
            public String script;
            public String extdef;
            public unsafe void* print_message;
            public unsafe void* fget_input;
            public unsafe void* usertag;
            public Int32 dropstrict;
            public bool keepextra;
            public CTSQLIMP_OPTS()
            {

            }
        }

        /// <summary>
        /// The field order follows the layer-1 data file header, so fields must not be reordered,
        /// inserted or resized if values are mapped onto that layout.
        /// </summary>
        public struct HEADER_STRUCT      /* data file header, layer 1 */
        {
            /// <summary>
            /// A static field is not part of each header value, so it adds nothing to the
            /// per-instance field layout below.
            /// </summary>
            public static byte[] rspad = new Byte[56];
            public Int32 phyrec1;        /* current physical record count */
            public Int32 delstk1;        /* # of deleted recs.(also node free) */
            public Int32 numrec1;        /* current count of records in data */
            public Int32 reshdr1;        /* spare - must be set to 0 for integrity */
            public Int32 lstmbr1;        /* current pointer past last record */
            public Int32 sernum1;        /* serial numbert to track order in cache */
            public Int32 nument1;        /* number of file entries in index file */
            public Int32 root1;          /* node ptr location for B-Tree root */
            public Int32 fileid;         /* file ID */
            public Int32 servid;         /* file's server ID */
            public UInt16 verson;         /* version number (original/licensed flag) */
            public UInt16 recszh;         /* cdInfo.s->cdPurchID.S rec size, MSW */
            public UInt16 reclen;         /* data record length */
            public UInt16 extsiz;         /* number of records in extension 1&2 */
            public UInt16 flmode;         /* data file file mode */
            public UInt16 logtyp;         /* transaction file type */
            public UInt16 maxkbl;         /* max index buffer length */
            public UInt16 maxkbn;         /* max index buffer length */
            public SByte updflg;         /* file update flag (in trans. or not) */
            public SByte ktype;          /* key type for 'short' form keys */
            public SByte keydup;         /* flag indicating max dupl allowed */
            public SByte deltyp;         /* reclaimed space handling flag */
            public Byte keypad;          /* intra record used/delete pad byte */
            public Byte flflvr;          /* file flavor major/minor */
            public Byte flalgn;          /* file configuration */
            public Byte flpntr;          /* file pointer sizes (extended files) */
            public UInt16 clstyp;         /* file index cluster type */
            public Int16 length;         /* index hdr length - fxed UTILE */
            public Int16 nmem;           /* max number of members per index node */
            public Int16 kmem;           /* max number of members per key */
            public Int32 lanchr1;        /* last member anchor, diagnostic only */
            public Int32 supid;          /* file's superfile ID */
            public Int32 hdrpos1;        /* starting pos from PFIL, diag only */
            public Int32 sihdr;          /* index hdr length fxd, XTND file diag */
            public Int32 timeid;         /* 'time as ID' of last btfil operation */
            public UInt16 suptyp;         /* for replication file, 0x05 if V4.9  */
            public UInt16 maxmrk;         /* maximum no marks (for V11 index order)
                                       CT_MAXORDSEG, bump up if changed */
            public UInt16 namlen;         /* formerly index segment count */
            public UInt16 xflmod;         /* file operation mode (formerly 'xpndmd') 
                                       for 32 bit records */
            public Int32 defrel;         /* default retry time for trans ready */
            public Int32 hghtrn;         /* synchronization number */
            public Int32 hdrseq1;        /* sequence number when hdr w/open, diag */
            public Int32 tstamp;         /* time and date of creation */
            public Int32 camanc;         /* anchor point in core index node */
            public Int32 xtdhdr1;        /* initial extension header pointer */
            public Int32 cretrn;         /* synchronization number of creator */
            public Int32 phyrec2;        /* second level physical rec count for xtnded */
            public Int32 delstk2;        /* second level of the deleted rec mem stack */
            public Int32 numrec2;        /* second level of cnt of recs (xtnded file) */
            public Int32 reshdr2;        /* unused - set to 0 for integrity check */
            public Int32 lstmbr2;        /* second lvl pntr past last rec in xtndd file */
            public Int32 sernum2;        /* serial numbert to track order in cache */
            public Int32 nument2;        /* second level of file entry count */
            public Int32 root2;          /* second level of the ptr for root */
            public Int32 seganc2;        /* seg anchor pointer level 2 */
            public Int32 seganc1;        /* seg anchor is internal btfil structure */
            public Int32 lxtsiz;         /* extension 2 size */
            public Int32 fxtsiz;         /* extension 1 size */
            public Int32 flmode2;        /* rest of file op mode (spill into 3rd one) */
            public Int32 segsiz2;        /* second seg size  */
            public Int32 segsiz1;        /* segment size is the minimum initial
                                     allocation of data file space */
            public Int32 mxfilz2;        /* second level of max file size when x */
            public Int32 mxfilz1;        /* max file size for extended files */
            public Int32 sghdrz;         /* seg desk hdr with system name */
            public Int32 lanchr2;        /* second level of data pointer anchor */
            public Int32 segmax;         /* max spot to add a new segment FF -> no */
            public Int32 hdrpos2;        /* second level of diagnostic position hdr. */
            public Int32 x8sign;         /* new file id to get 8-byte + keys */
            public Int32 timeid2;        /* secondary for 64 bit, ctstime */
            public Int32 seglst;         /* pnt to last seg in fil desktop cache==test */
            public Int32 prawno;         /* flg for pre1013 comp repair needed */
            public Int32 flmode3;        /* 3rd file op mode for 64 bit recs */
            public Int32 hghtrn2;        /* 2nd level hgh trn, diagnostic */
            public Int32 hdrseq2;        /* lvl2 file hdr sequence no's, diag */
            public Int32 tstamp2;        /* second level time and date of creation */
            public UInt32 dskful;   /* max size file will grow to on device */
            public Int32 xtdhdr2;        /* xtnsion header lvl2, should = hghtrn2 */
            public Int32 cretrn2;        /* create synchronization number */
            public UInt16 hsrlpos;       /* sret position, (WRANGE) was pour rsrv1 */
            public Int16 hsrllen;
            public UInt16 crsv1;         /* reserved */
            public UInt16 schmid;        /* schema id file */
            public Int32 prtkey;
            public UInt32 splcnt;
            public Int32 xtdcmp;         /* most recent extend.cmp -=is=- xtdhdr2 */
            public Int32 idxhgt;
            public Int32 dstent1;
            public Int32 dstent2;
            public Int32 dstsegx;
            public Int32 dstsegn;
            /* seg desk hdrs */
            public Int32 dstsegs_0;
            public Int32 dstsegs_1;
            public Int32 dstsegs_2;
            public Int32 dstsegs_3;
            public Int32 dstsegl_0;
            public Int32 dstsegl_1;
            public Int32 dstsegl_2;
            public Int32 dstsegl_3;
            public Int32 dstseg1_0;
            public Int32 dstseg1_1;
            public Int32 dstseg1_2;
            public Int32 dstseg1_3;
            public Int32 dstseg2_0;
            public Int32 dstseg2_1;
            public Int32 dstseg2_2;
            public Int32 dstseg2_3;
            public Int32 dstrsvd_0;
            public Int32 dstrsvd_1;
            public Int32 dstrsvd_2;
            public Int32 dstrsvd_3;
            public Int32 dstrsvd_4;
            public Int32 dstrsvd_5;
            public Int32 dstrsvd_6;
            public Int32 dstrsvd_7;
            public Int32 darhdr2;        /* array IO level 2 header */
            public Int32 darhdr1;        /* array IO level 1 header */
            public byte darnbr_0;        /* array IO extension counter 0 */
            public byte darnbr_1;        /* array IO extension counter 1 */
            public byte darnbr_2;
            public byte darnbr_3;
            public byte darnbr_4;
            public byte darnbr_5;
            public byte darnbr_6;
            public byte darnbr_7;        /* array IO extension counter 7 */
            public Int32 pinstnc;        /* hdr keeps, prog instr.counter for debug */
            public UInt32 dfrkctr;        /* defrag restart ctr in restart file */
            public Int64 pprgent8;
            public Int64 pachent8;       /* anchor ptr - filid w/ 8-byte keys */
            public Int64 dfrkops;
        }

        public class NOTIFY_STRUCT
        {
            public UInt32 action;
            public Int32 actor;
            public Int32 tranhw;
            public Int32 tranlw;
            public Int32 opcode;
            public Int32 objhandle;
            public Int32 idxmemno;
            public UInt32 contents;
            public UInt32 controls;
            public Int32 datahw;
            public Int32 datalw;
            public Int32 auxdhw;
            public Int32 auxdlw;
            public UInt32 varlen;         /* data length */
            public UInt32 extra;

            /// <summary>
            /// Each field takes the 4 bytes found at its 4-byte-aligned offset in source, so
            /// source must hold at least 60 bytes or an ArgumentException is thrown.
            /// </summary>
            public NOTIFY_STRUCT(byte[] source)
            {
                this.action = BitConverter.ToUInt32(source, 0);
                this.actor = BitConverter.ToInt32(source, 4);
                this.tranhw = BitConverter.ToInt32(source, 8);
                this.tranlw = BitConverter.ToInt32(source, 12);
                this.opcode = BitConverter.ToInt32(source, 16);
                this.objhandle = BitConverter.ToInt32(source, 20);
                this.idxmemno = BitConverter.ToInt32(source, 24);
                this.contents = BitConverter.ToUInt32(source, 28);
                this.controls = BitConverter.ToUInt32(source, 32);
                this.datahw = BitConverter.ToInt32(source, 36);
                this.datalw = BitConverter.ToInt32(source, 40);
                this.auxdhw = BitConverter.ToInt32(source, 44);
                this.auxdlw = BitConverter.ToInt32(source, 48);
                this.varlen = BitConverter.ToUInt32(source, 52);
                this.extra = BitConverter.ToUInt32(source, 56);
            }
         };

        public class Converters
        {
            // Number Functions
            // ----------------
            private static Encoding iso = Encoding.GetEncoding(28591);

            /// <summary>
            /// All native helpers use the cdecl convention, so the caller clears the stack. The
            /// ToString variants write into a caller-supplied buffer of the given size.
            /// </summary>
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbCurrencyToString(Int64 Number, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbMoneyToString(Int32 Number, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbNumberToString(tagCTNUMBER* pNumber, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbDateToString(UInt32 date, Int32 datetype, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbTimeToString(UInt32 time, Int32 timetype, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbDateTimeToString(Double times, Int32 datetype, Int32 timetype, SByte* pStr, Int32 size);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToMoney([MarshalAs(UnmanagedType.LPStr)]String Value, Int32* Number);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToNumber([MarshalAs(UnmanagedType.LPStr)]String Value, tagCTNUMBER* pNumber);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToCurrency([MarshalAs(UnmanagedType.LPStr)]String Value, Int64* Number);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToDate([MarshalAs(UnmanagedType.LPStr)]String Value, Int32 datetype, UInt32* date);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToTime([MarshalAs(UnmanagedType.LPStr)]String Value, Int32 datetype, UInt32* time);
            [DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern unsafe Int16 ctdbStringToDateTime([MarshalAs(UnmanagedType.LPStr)]String Value, Double* datetime, Int32 datetype, Int32 timetype);

            /// <summary>
            /// Returns the bytes from StartIndex up to the first zero byte, or to the end of the
            /// buffer if none, as a string. The zero byte is not included. Encoding 28591 maps each
            /// byte to exactly one char, so any byte content decodes without loss or error.
            /// Example: with { 0x41, 0x42, 0, 0x43 } and StartIndex 0 the result is "AB".
            /// </summary>
            public static String ByteArrayToString(byte[] Buffer, int StartIndex) {
                String result;
                int index, length;

                index = StartIndex;
                length = Buffer.Length;
                // When StartIndex equals the buffer length the loop is skipped and the count
                // passed to GetString is 0, so the result is empty. A StartIndex past the end is
                // still handed to GetString unchanged.
                if (StartIndex < length) {
                    while (Buffer[index] != 0) {
                        index++;
                        // Stops at the end of an unterminated buffer so the scan never reads past
                        // Buffer.Length.
                        if (index >= length)
                            break;
                    }
                }
                result = iso.GetString(
                                Buffer,
                                StartIndex,
                                index - StartIndex
                            );
                return result;
            }

            public static String ByteArrayToString(byte[] Buffer) {
                return ByteArrayToString(Buffer, 0);
            }

            /// <summary>
            /// Copies the segment list into one block of native memory. Each entry takes three
            /// 16-bit values (offset, length, mode), so 6 bytes per segment; for example, 4
            /// segments use 24 bytes. The caller owns the block and must release it with
            /// Marshal.FreeHGlobal.
            /// </summary>
            public unsafe static iseg* ConvertIseg(List<ISEG_STRUCT> isegStructList)
            {
                iseg* pIseg;
                Int32 i;
                // The size is computed from the list count at this moment, so the list must not
                // change while it is being copied.
                IntPtr isegPtr = Marshal.AllocHGlobal(isegStructList.Count * (sizeof(Int16) + sizeof(Int16) + sizeof(Int16)));
                pIseg = (iseg*)isegPtr.ToPointer();
                for (i = 0; i < isegStructList.Count; i++)
                {
                    ISEG_STRUCT managedIseg = isegStructList[i];
                    pIseg->soffset = managedIseg.soffset;
                    pIseg->slength = managedIseg.slength;
                    // The enum is narrowed to short to fit the 16-bit native mode field.
                    pIseg->segmode = (short)managedIseg.segmode;
                    ++pIseg;
                }
                // Returns the start of the block, not pIseg, which has been advanced past the last
                // entry.
                return (iseg*)isegPtr.ToPointer();
            }

            /// <summary>
            /// Frees an array of count native field entries. Each fsymb string is released first
            /// and the array itself last, so the array is never read after it is freed. dodaPtr
            /// must point to the first entry. Every fsymb and the array must have come from
            /// Marshal.AllocHGlobal, and none of them may be used afterwards.
            /// </summary>
            public unsafe static void ReleaseDoda(DATOBJ* dodaPtr, Int32 count)
            {
                // Keeps the start address, because dodaPtr is advanced while the loop walks the
                // entries.
                IntPtr dodaStart = (IntPtr)dodaPtr;
                // With count 0 or below, no names are freed and only the array is released.
                for (int i = count; i > 0; i--)
                {
                    Marshal.FreeHGlobal((IntPtr)dodaPtr->fsymb);
                    ++dodaPtr;
                }
                Marshal.FreeHGlobal(dodaStart);
            }
        }

        /// <summary>
        /// Error is set to -999 for exceptions raised from message text alone, keeping them
        /// separate from error codes returned by the engine.
        /// </summary>
        public class CtreeException : Exception
        {
            public int Error;
            public CtreeException(String msg) : base(msg)
            {
                this.Error = -999;
            }
        }
}
