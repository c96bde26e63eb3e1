/*
 * Mirrors the canonical WAV header in field order: RIFF tag and file size, WAVE tag, the fmt
 * chunk's format fields, then the data chunk tag and size.
 */
using System;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Util;

namespace GALRALIX.DT.Lib2.IO.BMF
{
    public class DTWAVFileHeader
    {
        public char[] RIFF = new char[4];
        public uint filesize=0;
        public char[] WAVE=new char[4];
        
        public char[] fmt=new char[4];
        public uint hedersize=0;
        public UInt16 formattag=0;
        public ushort nchannels=0;
        public uint nsamplespersec=0;
        public uint navgbytespersec=0;
        public ushort nblockalign=0;
        public ushort nbitspersample=0;

        public char[] data=new char[4];
        public uint datasize=0;
    }
}
