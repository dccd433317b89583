/*
 * Binds the native ISAM library and converts between its memory layouts and managed types. Strings
 * are passed as ANSI copies in unmanaged memory that are freed after each call. The file
 * definition block is read into IFIL_STRUCT, and the field definitions into a list of
 * DATOBJ_STRUCT. Record images are decoded field by field into typed values and display strings.
 * Every call acts on the thread's current instance, which SwitchCtree selects and Isam_Err reads
 * the last error from. A reader therefore registers and switches to an instance, logs on with
 * InitISAMXtd, opens a file, then calls GetDodaArray once and FillDodaFormatted for each record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using TorraTra.ServerMonitor;

namespace TorraTra.Isam
{
/// <summary>
/// ctNORMOPEN has no bits set, so combining it with SHARED gives just SHARED.
/// </summary>
[Flags]
public enum FILE_MODE
	{
	ctNORMOPEN	= 0x0000 ,
	SHARED		= 0x0001
	}

public enum KEY_TYPE
	{
	}

/// <summary>
/// Field type codes of the native field definitions (DODA); the fields lie one after another in
/// the record.
/// </summary>
public enum FIELD_TYPE
	{
	INT1	= 1 ,
	UINT1	= 2 ,
	INT2	= 3 ,
	UINT2	= 4 ,
	INT4	= 5 ,
	UINT4	= 6 ,
	INT8	= 7 ,
	FLOAT	= 8 ,
	DOUBLE	= 9 ,
	FSTRING	= 10 ,
	STRING	= 11 ,
	VSTRING	= 12 ,
	BINARY	= 13 ,
	TIME4	= 14
	}

public enum GETFIL_MODE
	{
	ctHFILEFLAGS	= 38
	}

public enum CtreeReturnValues
	{
	SUCCESS		= 0 ,
	CONNECTION	= 7 ,		// connection invalid
	NOCONNECT	= 133 ,		// could not connect: no such server
	NOTCONNECTED	= 450 ,		// logon refused: unknown user
	SESLIMIT	= 451 ,		// logon refused: wrong password
	TASKINIT	= 518		// instance registered already
	}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagCTNUMBER
	{
	public sbyte digit_count;
	public sbyte dec_count;
	public sbyte sign;
	public sbyte pad;
	public fixed byte digits[32];
	}

[StructLayout(LayoutKind.Sequential)]
public struct iseg
	{
	public short soffset;
	public short slength;
	public short segmode;
	}

/// <summary>
/// This layout must match the native one; because it holds pointers its size follows the process
/// bitness, and GetDodaArray indexes a native array of these by that size.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct DATOBJ
	{
	public sbyte* fsymb;
	public void* fadr;
	public ushort ftype;
	public short pad;
	public uint flen;
	}

// file definition block returned by GETIFIL, followed by dnumidx ctiidx entries
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ctifil
	{
	/// <summary>
	/// Fixed arrays are stored inline, so sizeof(ctifil) covers the whole header and the index
	/// entries start right after it.
	/// </summary>
	public fixed sbyte pfilnam[256];
	public short dfilno;
	public ushort dreclen;
	public ushort dxtdsiz;
	public short dnumidx;
	public int dfilmod;
	public ushort ixtdsiz;
	public short tfilno;
	public int ifilmod;
	public fixed sbyte rfstfld[32];
	public fixed sbyte rlstfld[32];
	}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ctiidx
	{
	public short ikeylen;
	public short ikeytyp;
	public short ikeydup;
	public short inulkey;
	public short iempchr;
	public short inumseg;
	public fixed sbyte ridxnam[64];
	public fixed sbyte aidxnam[256];
	/// <summary>
	/// Holds 12 segments as triples of offset, length and mode, which GetIFile reads at s * 3, s *
	/// 3 + 1 and s * 3 + 2.
	/// </summary>
	public fixed short seg[36];	// 12 iseg
	}

/// <summary>
/// ISAM calls on the current instance of the calling thread.
/// </summary>
public static unsafe class mCtree
	{
	const string DLL = "TorraTraTool2.dll";

	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short REGCTREE(sbyte* regid);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short SWTCTREE(sbyte* regid);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short UNRCTREE(sbyte* regid);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern sbyte* WCHCTREE();
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern byte* GETCTREE(sbyte* regid);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short InitISAMXtd(short bufs, short fils, short sect, short dbufs, int userprof, sbyte* userid, sbyte* userword, sbyte* servname);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short CLISAM();
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short OPNFIL(short filno, sbyte* filnam, int filmod);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short CLSFIL(short filno, int filmod);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short OPNRFIL(short filno, sbyte* filnam, int filmod);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short CLRFIL(short filno);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern int GETFIL(short filno, int mode);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short GETIFIL(short filno, void* buf, int bufsiz);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern short GETDODA(short filno, DATOBJ* pdoda, int* pcount, sbyte* names, int namsiz);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern int FRSVREC(short filno, void* recptr, int* plen);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern int NXTVREC(short filno, void* recptr, int* plen);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern int REDVREC(short filno, void* recptr, int bufsiz);
	[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern int REDRECPOS(short filno, long recbyt, void* recptr, int* plen);

	// the error of the last call on the current instance
	public static int Isam_Err
		{
		get
			{
			// Looks up the block of the current instance; with no block it returns -1, and
			// otherwise it returns the 16-bit value stored at a fixed offset in that block.
			byte* p = GETCTREE(WCHCTREE());
			if (p == null)
				return -1;
			return *(short*)(p + 46);
			}
		}

	// calls f with an ANSI copy of s (null stays a null pointer)
	private static int WithAnsi(string s, Func<IntPtr, int> f)
		{
		// StringToHGlobalAnsi returns IntPtr.Zero for null, and the finally block frees the copy
		// even when f throws.
		IntPtr p = Marshal.StringToHGlobalAnsi(s);
		try
			{
			return f(p);
			}
		finally
			{
			Marshal.FreeHGlobal(p);
			}
		}

	public static int RegisterCtree(string id)
		{
		return WithAnsi(id, p => REGCTREE((sbyte*)p));
		}

	public static int SwitchCtree(string id)
		{
		return WithAnsi(id, p => SWTCTREE((sbyte*)p));
		}

	public static int UnRegisterCtree(string id)
		{
		return WithAnsi(id, p => UNRCTREE((sbyte*)p));
		}

	// the id of the current instance, null when none
	internal static string CurrentCtree()
		{
		sbyte* p = WCHCTREE();
		// Copies the zero-terminated ANSI id into a managed string, so the result stays valid
		// after later native calls.
		return p == null ? null : new string(p);
		}

	public static int InitISAMXtd(int bufs, int fils, int sect, int dbufs, int userprof, string user, string pwd, string server)
		{
		IntPtr u = Marshal.StringToHGlobalAnsi(user);
		IntPtr w = Marshal.StringToHGlobalAnsi(pwd);
		IntPtr s = Marshal.StringToHGlobalAnsi(server);
		// The counts are narrowed to short without a check, so for example 40000 arrives as
		// -25536.
		short ret = InitISAMXtd((short)bufs, (short)fils, (short)sect, (short)dbufs, userprof, (sbyte*)u, (sbyte*)w, (sbyte*)s);
		Marshal.FreeHGlobal(u);
		Marshal.FreeHGlobal(w);
		Marshal.FreeHGlobal(s);
		return ret;
		}

	public static int CloseIsam()
		{
		return CLISAM();
		}

	public static int OpenCtFile(short filno, string name, FILE_MODE mode)
		{
		return WithAnsi(name, p => OPNFIL(filno, (sbyte*)p, (int)mode));
		}

	public static int CloseCtFile(short filno)
		{
		return CLSFIL(filno, 0);
		}

	// returns the file number opened, -1 on error (see Isam_Err)
	public static int OpenFileWithResource(short filno, string name, FILE_MODE mode)
		{
		return WithAnsi(name, p => OPNRFIL(filno, (sbyte*)p, (int)mode));
		}

	public static int CloseRFile(short filno)
		{
		return CLRFIL(filno);
		}

	public static int GetCtFileInfo(short filno, GETFIL_MODE mode)
		{
		return GETFIL(filno, (int)mode);
		}

	public static IFIL_STRUCT GetIFile(short filno)
		{
		// The buffer holds the header plus room for 32 index entries, and its size is passed so
		// the native call knows the limit.
		int size = sizeof(ctifil) + 32 * sizeof(ctiidx);
		byte* buf = (byte*)Marshal.AllocHGlobal(size);
		try
			{
			short ret = GETIFIL(filno, buf, size);
			if (ret != 0)
				{
				// A nonzero code throws with the code in Error; the finally block still frees the
				// buffer.
				CtreeException ex = new CtreeException("GetIFile failed on file " + filno + ", error " + ret);
				ex.Error = ret;
				throw ex;
				}
			ctifil* f = (ctifil*)buf;
			List<IIDX_STRUCT> ix = new List<IIDX_STRUCT>();
			ctiidx* pi = (ctiidx*)(buf + sizeof(ctifil));
			for (int i = 0; i < f->dnumidx; i++, pi++)
				{
				List<ISEG_STRUCT> seg = new List<ISEG_STRUCT>();
				// At most 12 segments are read because seg holds 12 triples; with inumseg 15, 12
				// are read, while IIDX_STRUCT still receives 15.
				for (int s = 0; s < pi->inumseg && s < 12; s++)
					seg.Add(new ISEG_STRUCT(pi->seg[s * 3], pi->seg[s * 3 + 1], (SEG_MODE)pi->seg[s * 3 + 2]));
				ix.Add(new IIDX_STRUCT(pi->ikeylen, (KEY_TYPE)pi->ikeytyp, pi->ikeydup, pi->inulkey, pi->iempchr, pi->inumseg, seg,
					new string(pi->ridxnam), new string(pi->aidxnam)));
				}
			IFIL_STRUCT ifil = new IFIL_STRUCT(new string(f->pfilnam), f->dfilno, f->dreclen, f->dxtdsiz, (FILE_MODE)f->dfilmod, f->dnumidx,
				f->ixtdsiz, (FILE_MODE)f->ifilmod, ix, new string(f->rfstfld), new string(f->rlstfld));
			// tfilno is set after construction because the constructor takes no such argument.
			ifil.tfilno = f->tfilno;
			return ifil;
			}
		finally
			{
			Marshal.FreeHGlobal((IntPtr)buf);
			}
		}

	// ----- used by CtreeFile and TorraTra.CtreeDb -----

	internal static int FirstVRecord(short filno, byte[] buf, ref int len)
		{
		// l starts as the buffer's capacity, and the native call writes the record's length into
		// it; len receives that value whatever the return code.
		int l = buf.Length;
		int ret;
		fixed (byte* p = buf)
			ret = FRSVREC(filno, p, &l);
		len = l;
		return ret;
		}

	internal static int NextVRecord(short filno, byte[] buf, ref int len)
		{
		int l = buf.Length;
		int ret;
		fixed (byte* p = buf)
			ret = NXTVREC(filno, p, &l);
		len = l;
		return ret;
		}

	internal static int ReReadVRecord(short filno, byte[] buf, int len)
		{
		// len is passed as the buffer size, so it must be at most buf.Length.
		fixed (byte* p = buf)
			return REDVREC(filno, p, len);
		}

	// reads the record at recbyt; the returned array has the record's length
	internal static int ReadRecordAt(short filno, long recbyt, out byte[] record)
		{
		// The first try uses 8192 bytes. If the call returns 153 and reports a larger length, for
		// example 10000, it retries once with a buffer of exactly 10000 bytes. On success the
		// array is cut to the reported length, so a 300-byte record yields 300 bytes. On failure
		// it is left at its allocated size.
		record = new byte[8192];
		int l = record.Length;
		int ret;
		fixed (byte* p = record)
			ret = REDRECPOS(filno, recbyt, p, &l);
		if (ret == 153 && l > record.Length)
			{
			record = new byte[l];
			fixed (byte* p = record)
				ret = REDRECPOS(filno, recbyt, p, &l);
			}
		if (ret == 0)
			Array.Resize(ref record, l);
		return ret;
		}

	internal static List<DATOBJ_STRUCT> GetDodaArray(short filno, out int error)
		{
		List<DATOBJ_STRUCT> list = new List<DATOBJ_STRUCT>();
		// The buffers have room for 256 definitions and 64 name bytes for each; GETDODA writes the
		// actual count back through the pointer, which the loop then uses.
		int count = 256;
		int namsiz = 256 * 64;
		DATOBJ* doda = (DATOBJ*)Marshal.AllocHGlobal(count * sizeof(DATOBJ));
		sbyte* names = (sbyte*)Marshal.AllocHGlobal(namsiz);
		error = GETDODA(filno, doda, &count, names, namsiz);
		// On a nonzero error the list is returned empty, and the code is left in error for the
		// caller.
		if (error == 0)
			{
			for (int i = 0; i < count; i++)
				{
				// new string copies each name out of the names buffer, which must happen before
				// that buffer is freed below.
				DATOBJ_STRUCT d = new DATOBJ_STRUCT(new string(doda[i].fsymb), (FIELD_TYPE)doda[i].ftype, (ushort)doda[i].flen);
				d.fadr = (int)(long)doda[i].fadr;
				list.Add(d);
				}
			}
		Marshal.FreeHGlobal((IntPtr)doda);
		Marshal.FreeHGlobal((IntPtr)names);
		return list;
		}

	// sets data and formattedValue of every field from the record image
	internal static void FillDodaFormatted(List<DATOBJ_STRUCT> doda, byte[] rec)
		{
		// pos walks the record. Numeric and TIME4 fields take their fixed sizes, and FSTRING,
		// BINARY and other types take flen bytes. STRING runs up to the next zero byte, and
		// VSTRING is a 2-byte length followed by that many bytes.
		int pos = 0;
		foreach (DATOBJ_STRUCT d in doda)
			{
			// Each field is reset before it is decoded, so a field that does not fit ends with
			// null data and an empty formattedValue.
			d.data = null;
			d.formattedValue = "";
			int size = d.flen;
			switch (d.ftype)
				{
				case FIELD_TYPE.INT1: case FIELD_TYPE.UINT1: size = 1; break;
				case FIELD_TYPE.INT2: case FIELD_TYPE.UINT2: size = 2; break;
				case FIELD_TYPE.INT4: case FIELD_TYPE.UINT4: case FIELD_TYPE.FLOAT: case FIELD_TYPE.TIME4: size = 4; break;
				case FIELD_TYPE.INT8: case FIELD_TYPE.DOUBLE: size = 8; break;
				case FIELD_TYPE.STRING:
					size = 0;
					// For example, bytes 'A', 'B', 0 give size 2, and the terminator is skipped
					// later, so pos advances by 3.
					while (pos + size < rec.Length && rec[pos + size] != 0)
						size++;
					break;
				case FIELD_TYPE.VSTRING:
					// A length prefix of 5 gives size 7; with fewer than 2 bytes left, size is 2,
					// which makes the check below stop.
					size = pos + 2 <= rec.Length ? 2 + BitConverter.ToUInt16(rec, pos) : 2;
					break;
				}
			// Decoding stops at the first field that runs past the record; the fields after it are
			// not reset and keep their values from the previous fill.
			if (pos + size > rec.Length)
				break;
			switch (d.ftype)
				{
				case FIELD_TYPE.INT1: d.data = (sbyte)rec[pos]; break;
				case FIELD_TYPE.UINT1: d.data = rec[pos]; break;
				case FIELD_TYPE.INT2: d.data = BitConverter.ToInt16(rec, pos); break;
				case FIELD_TYPE.UINT2: d.data = BitConverter.ToUInt16(rec, pos); break;
				case FIELD_TYPE.INT4: d.data = BitConverter.ToInt32(rec, pos); break;
				case FIELD_TYPE.UINT4: d.data = BitConverter.ToUInt32(rec, pos); break;
				case FIELD_TYPE.INT8: d.data = BitConverter.ToInt64(rec, pos); break;
				case FIELD_TYPE.FLOAT: d.data = BitConverter.ToSingle(rec, pos); break;
				case FIELD_TYPE.DOUBLE: d.data = BitConverter.ToDouble(rec, pos); break;
				case FIELD_TYPE.TIME4:
					d.data = BitConverter.ToInt32(rec, pos);
					// The raw int stays in data, while the display text comes from
					// ctmon.DateFromTicks with spaces trimmed.
					d.formattedValue = ctmon.DateFromTicks((int)d.data).Trim();
					break;
				case FIELD_TYPE.FSTRING:
				case FIELD_TYPE.STRING:
					d.data = Converters.ByteArrayToString(Slice(rec, pos, size));
					break;
				case FIELD_TYPE.VSTRING:
					d.data = Converters.ByteArrayToString(Slice(rec, pos + 2, size - 2));
					break;
				default:
					// BINARY and any other type become hex without dashes, so bytes 0x0A, 0xFF
					// give "0AFF".
					d.data = BitConverter.ToString(rec, pos, size).Replace("-", "");
					break;
				}
			// Numbers are formatted in the invariant culture, so a double 1.5 always gives "1.5"
			// whatever the machine's locale.
			if (d.formattedValue.Length == 0)
				d.formattedValue = Convert.ToString(d.data, CultureInfo.InvariantCulture);
			pos += size;
			// Skips the zero byte that ends a STRING, since size counted only the characters
			// before it.
			if (d.ftype == FIELD_TYPE.STRING)
				pos++;
			}
		}

	private static byte[] Slice(byte[] src, int start, int count)
		{
		// Callers check the range before calling, since Array.Copy throws when start + count runs
		// past src.
		byte[] b = new byte[count];
		Array.Copy(src, start, b, 0, count);
		return b;
		}
	}
}
