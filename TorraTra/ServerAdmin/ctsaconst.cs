using System;
using System.Runtime.InteropServices;
using TorraTra.Isam;
using char_t = System.Char;
using SByte = System.SByte;
namespace TorraTra.ServerAdmin {
    // native file security record of SA_FILES, with the fields of ctsa.FILINFO
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public unsafe struct saFILINFO {
        public fixed sbyte fil_pass[64];
        public fixed sbyte fil_group[32];
        public fixed sbyte fil_name[256];
        public fixed sbyte fil_mask[16];
        public fixed sbyte fil_owner[32];
        public saFILINFO* fil_next;
    }
}
