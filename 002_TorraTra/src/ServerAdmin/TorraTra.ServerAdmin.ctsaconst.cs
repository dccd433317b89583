using System;
using TorraTra.Isam;
using char_t = System.Char;
using SByte = System.SByte;
namespace TorraTra.ServerAdmin {
}
