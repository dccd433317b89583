using System;
using char_t = System.Char;
using u_char = System.Byte;
using size_t = System.Int32;
using long64 = System.Int64;
using FCInt16 = System.Int16;
using FCInt32 = System.Int32;
using SByte = System.SByte;
using FCUint = System.UInt32;
using FCLong = System.Int32;
using long32 = System.Int32;
using FINT1 = System.Byte;
using FUINT1 = System.SByte;
using FINT2 = System.Int16;
using FUINT2 = System.UInt16;
using FINT4 = System.Int32;
using FUINT4 = System.UInt32;
using FINT8 = System.Int64;
namespace TorraTra.Isam {
	/// <summary>
	/// Bit values that can be combined to say which data a notification carries.
	/// </summary>
	public enum CTNOTIFY_CONTENT {
		NONE		 =	 	0,
		UNQKEY_		 =	 	1,
		NODNAM		 =	 	2,
		RECBUF		 =	 	4
	}

	public enum CTNOTIFY_OPCODE {
		ADDREC		 =	 	1, // add record
		DELREC		 =	 	2, // delete record
		RWTREC		 =	 	4, // rewrite record
		CLSOBJ		 =	 	8, // close file/table/index node
		TOUCH		 =	 	16, // touch file/table/index node
		PARTIAL_	 =	 	32, // node was partially closed
		/// <summary>
		/// Set together with RWTREC when only part of the record was rewritten.
		/// </summary>
		RWTPREC		 =	 	64, // partial-record rewrite MEANS ONLY RWTREC WAS PARTIAL
		BLKIREC		 =	 	128, // BLOB partial write
		/// <summary>
		/// Combined mask of the record-changing opcodes: 1|2|4|64 = 71.
		/// </summary>
		ISMUPD		 =	 	CTNOTIFY_OPCODE.ADDREC | 
						CTNOTIFY_OPCODE.DELREC | 
						CTNOTIFY_OPCODE.RWTREC | 
						CTNOTIFY_OPCODE.RWTPREC
	}

	public enum CTNOTIFY_CONTROLS {
		NONE		 =	 	0,
		STOP		 =	 	1
	}

	/// <summary>
	/// Plain managed struct with default sequential layout: four single bytes, then three 32-bit
	/// counts.
	/// </summary>
	public struct CONVMAP_STRUCT {
		public SByte flavor;
		public SByte align;
		public SByte flddelm;
		public SByte padding;
		public FCInt32 maplen;
		public FCInt32 nbrflds;
		public FCInt32 nbrblks;
	}

	/// <summary>
	/// Members take implicit values from 0 upward in order, so inserting or reordering one shifts
	/// every later value.
	/// </summary>
	public enum ENCRYPTION {
		ENCR,
		DES8,
		DES16,
		DES24,
		TWF16,
		TWF24,
		TWF32,
		RIJ16,
		RIJ24,
		RIJ32,
		BLF8,
		BLF9,
		BLF10,
		BLF11,
		BLF12,
		BLF13,
		BLF14,
		BLF15,
		BLF16,
		BLF17,
		BLF18,
		BLF19,
		BLF20,
		BLF21,
		BLF22,
		BLF23,
		BLF24,
		BLF25,
		BLF26,
		BLF27,
		BLF28,
		BLF29,
		BLF30,
		BLF31,
		BLF32,
		BLF33,
		BLF34,
		BLF35,
		BLF36,
		BLF37,
		BLF38,
		BLF39,
		BLF40,
		BLF41,
		BLF42,
		BLF43,
		BLF44,
		BLF45,
		BLF46,
		BLF47,
		BLF48,
		BLF49,
		BLF50,
		BLF51,
		BLF52,
		BLF53,
		BLF54,
		BLF55,
		BLF56,
		ENCRV,
		AES16,
		AES24,
		AES32
	}

	/// <summary>
	/// Flags may be combined; 16, 32, 64 and 1024 are left unused.
	/// </summary>
	[Flags]
	public enum BLKMODE {
		FBBLOCK		 =	 	1, // file blocking on commit
		FBUNBLOCK	 =	 	2, // file unblocking on commit
		FBISAM		 =	 	4, // TorraTra mode - datrecords not overwritten with nulls on delre
		FBLOWL		 =	 	8, // low level lock mode for (BTRIEVE)
		FBAUTOPEN	 =	 	128, // automatically open file
		FBAPPOPEN	 =	 	256, // application opened file
		FBDIFUSER	 =	 	512, // user already in critical loop
		FBPERSIST	 =	 	2048 // persistent file
	}
}
