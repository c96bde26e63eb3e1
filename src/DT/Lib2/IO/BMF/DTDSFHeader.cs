using System;

namespace GALRALIX.DT.Lib2.IO.BMF
{
    /// <summary>
    /// DTDSFHeader
    /// </summary>
    public class DTDSFHeader
    {
        /// <summary>
        /// name0 - chunk type - 1st byte
        /// </summary>
        public char name0;
        /// <summary>
        /// name1 - chunk type - 2nd byte
        /// </summary>
        public char name1;
        /// <summary>
        /// name2 - chunk type - 3rd byte
        /// </summary>
        public char name2;
        /// <summary>
        /// name3 - chunk type - 4th byte
        /// </summary>
        public char name3;
        /// <summary>
        /// size - The size in bytes of the data following the header
        /// </summary>
        public uint size;
        /// <summary>
        /// type - type of data in this chunk
        ///        0 = Application defined - Buffer type1
        ///        1 = signal (DTDSFSignalHeader2) - Buffer type2
        /// </summary>
        public byte type;
        /// <summary>
        /// Converts to the byte array.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ToByteArray()
        {
            // The layout is packed with no alignment padding: four name bytes at 0 to 3, size at 4
            // to 7 and type at 8, 9 bytes in all.
            byte[] b = new byte[Size()];
            // Casting a char keeps only its low 8 bits, so a name round-trips only for characters
            // up to 255.
            b[0] = (byte)name0;
            b[1] = (byte)name1;
            b[2] = (byte)name2;
            b[3] = (byte)name3;

            // BitConverter uses the host byte order, so the layout is little-endian only on
            // little-endian hosts. FromByteArray must run on a host with the same order.
            Array.Copy(BitConverter.GetBytes(size), 0, b, 4, 4);

            b[8] = type;

            return b;
        }
        /// <summary>
        /// Convert from the byte array
        /// </summary>
        /// <param name="b">byte array</param>
        /// <param name="st">starting position in byte array</param>
        public void FromByteArray(byte[] b, int st)
        {
            // b must hold at least 9 bytes from st; a shorter array throws.
            name0 = (char)b[st];
            name1 = (char)b[1 + st];
            name2 = (char)b[2 + st];
            name3 = (char)b[3 + st];
            size = BitConverter.ToUInt32(b, 4 + st);
            type = b[8 + st];
        }
        /// <summary>
        /// Gets the size of the DTDSFHeader.
        /// </summary>
        /// <returns>The size.</returns>
        public static int Size()
        {
            // This must agree with the offsets used above; changing a field's width means changing
            // both.
            return 4 + 4 + 1;
        }
    }
    /// <summary>
    /// DTDSFHeader2 - second part of DTDSF header
    /// </summary>
    public class DTDSFHeader2
    {
        /// <summary>
        /// signals - number of used entries in the signals array.  When state.domain_type==DTDSFSignalHeader state.num_signals ==  header.signals
        /// </summary>
        public uint signals;
        /// <summary>
        /// signals_start - offset to the signals array.   When state.domain_type==DTDSFSignalHeader state.signal_ptr == header.signals_start
        /// </summary>
        public uint signals_start;
        /// <summary>
        /// reserved0 - for future expansion
        /// </summary>
        public uint reserved0;
        /// <summary>
        /// reserved1 - for future expansion
        /// </summary>
        public uint reserved1;
        /// <summary>
        /// reserved2 - for future expansion
        /// </summary>
        public uint reserved2;
        /// <summary>
        /// reserved3 - for future expansion
        /// </summary>
        public uint reserved3;
        /// <summary>
        /// Converts to byte array.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ToByteArray()
        {
            // Six 4-byte fields sit at offsets 0, 4, 8, 12, 16 and 20, 24 bytes in all. The
            // reserved fields are included so the record size stays fixed.
            byte[] b = new byte[Size()];
            Array.Copy(BitConverter.GetBytes(signals), 0, b, 0, 4);
            Array.Copy(BitConverter.GetBytes(signals_start), 0, b, 4, 4);
            Array.Copy(BitConverter.GetBytes(reserved0), 0, b, 8, 4);
            Array.Copy(BitConverter.GetBytes(reserved1), 0, b, 12, 4);
            Array.Copy(BitConverter.GetBytes(reserved2), 0, b, 16, 4);
            Array.Copy(BitConverter.GetBytes(reserved3), 0, b, 20, 4);
            return b;
        }
        /// <summary>
        /// Converts from byte array
        /// </summary>
        /// <param name="b">byte array</param>
        /// <param name="st">start</param>
        public void FromByteArray(byte[] b, int st)
        {
            // b must hold at least 24 bytes from st.
            signals = BitConverter.ToUInt32(b, st);
            signals_start = BitConverter.ToUInt32(b, 4 + st);
            reserved0 = BitConverter.ToUInt32(b, 8 + st);
            reserved1 = BitConverter.ToUInt32(b, 12 + st);
            reserved2 = BitConverter.ToUInt32(b, 16 + st);
            reserved3 = BitConverter.ToUInt32(b, 20 + st);
        }
        /// <summary>
        /// Gets the size of the DTDSF Header2.
        /// </summary>
        /// <returns>The size.</returns>
        public static int Size()
        {
            return 4 + 4 + 4 + 4 + 4 + 4;
        }
    }
    /// <summary>
    /// DTDSFHeader1
    /// </summary>
    public class DTDSFHeader1
    {
        /// <summary>
        /// Converts to byte array.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ToByteArray()
        {
            // This is a zero-length record: it writes nothing and reads nothing, so offsets after
            // it are unchanged.
            return new byte[Size()];
        }
        /// <summary>
        /// Converts from byte array.
        /// </summary>
        /// <param name="b">byte array</param>
        /// <param name="st">start</param>
        public void FromByteArray(byte[] b, int st)
        {
        }
        /// <summary>
        /// Gets the size of the DTDSF Header1.
        /// </summary>
        /// <returns>The size.</returns>
        public static int Size()
        {
            return 0;
        }
    }
    /// <summary>
    /// DTDSFSignalHeader1
    /// </summary>
    public class DTDSFSignalHeader1
    {
        /// <summary>
        /// type - 1 means standard DSI Studio data container.
        /// </summary>
        public uint type;
        /// <summary>
        /// version[2] - version number of the signal container definition being used.  Currently this has the value 2.0.
        /// </summary>
        public byte version0;
        /// <summary>
        /// version[2] - version number of the signal container definition being used.  Currently this has the value 2.0.
        /// </summary>
        public byte version1;
        /// <summary>
        /// encoding - 1 means encoding information is provided.
        /// </summary>
        public byte encoding;
        /// <summary>
        /// encoding_info_start - offset into data chunk where encoding information section of this signal can be found.
        /// </summary>
        public uint encoding_info_start;
        /// <summary>
        /// sound - 1 means sound information is provided.
        /// </summary>
        public byte sound;
        /// <summary>
        /// sound_start - offset into data chunk where sound information section for this signal can be found.
        /// </summary>
        public uint sound_start;
        /// <summary>
        /// other_info - 1 indicates that other info is in use.
        /// </summary>
        public byte other_info;
        /// <summary>
        /// other_info_start - offset into data chunk where other information section for this signal can be found.
        /// </summary>
        public uint other_info_start;
        /// <summary>
        /// channels - number of entries in the channel array.
        /// </summary>
        public uint channels;
        /// <summary>
        /// channels_start - offset into data chunk where channel array begins
        /// </summary>
        public uint channels_start;
        /// <summary>
        /// reserved0 - reserved for future expansion
        /// </summary>
        public uint reserved0;   
        /// <summary>
        /// reserved1 - reserved for future expansion
        /// </summary>
        public uint reserved1;   
        /// <summary>
        /// reserved2 - reserved for future expansion
        /// </summary>
        public uint reserved2;   
        /// <summary>
        /// reserved3 - reserved for future expansion
        /// </summary>
        public uint reserved3;   
        /// <summary>
        /// reserved4 - reserved for future expansion
        /// </summary>
        public uint reserved4;   
        /// <summary>
        /// reserved5 - reserved for future expansion
        /// </summary>
        public uint reserved5;   
        /// <summary>
        /// reserved6 - reserved for future expansion
        /// </summary>
        public uint reserved6;   
        /// <summary>
        /// reserved7 - reserved for future expansion
        /// </summary>
        public uint reserved7;   
        /// <summary>
        /// reserved8 - reserved for future expansion
        /// </summary>
        public uint reserved8;   
        /// <summary>
        /// reserved9 - reserved for future expansion
        /// </summary>
        public uint reserved9;   
        /// <summary>
        /// Converts to byte array.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ToByteArray()
        {
            // type is not written, and the record starts with version0 at offset 0. FromByteArray
            // sets type back to 1, so any other value is lost in a round trip.
            byte[] b = new byte[Size()];
            b[0] = version0;
            b[1] = version1;
            b[2] = encoding;
            // The 4-byte fields sit at odd offsets such as 3, 13 and 17; BitConverter reads and
            // writes them at any offset.
            Array.Copy(BitConverter.GetBytes(encoding_info_start), 0, b, 3, 4);
            b[7] = sound;
            Array.Copy(BitConverter.GetBytes(sound_start), 0, b, 8, 4);
            b[12] = other_info;
            Array.Copy(BitConverter.GetBytes(other_info_start), 0, b, 13, 4);
            Array.Copy(BitConverter.GetBytes(channels), 0, b, 17, 4);
            Array.Copy(BitConverter.GetBytes(channels_start), 0, b, 21, 4);
            // Ten reserved fields fill offsets 25 to 64, ending exactly at the 65-byte size.
            Array.Copy(BitConverter.GetBytes(reserved0), 0, b, 25, 4);
            Array.Copy(BitConverter.GetBytes(reserved1), 0, b, 29, 4);
            Array.Copy(BitConverter.GetBytes(reserved2), 0, b, 33, 4);
            Array.Copy(BitConverter.GetBytes(reserved3), 0, b, 37, 4);
            Array.Copy(BitConverter.GetBytes(reserved4), 0, b, 41, 4);
            Array.Copy(BitConverter.GetBytes(reserved5), 0, b, 45, 4);
            Array.Copy(BitConverter.GetBytes(reserved6), 0, b, 49, 4);
            Array.Copy(BitConverter.GetBytes(reserved7), 0, b, 53, 4);
            Array.Copy(BitConverter.GetBytes(reserved8), 0, b, 57, 4);
            Array.Copy(BitConverter.GetBytes(reserved9), 0, b, 61, 4);

            return b;
        }
        /// <summary>
        /// Converts from byte array
        /// </summary>
        /// <param name="b">byte array</param>
        /// <param name="st">start</param>
        public void FromByteArray(byte[] b, int st)
        {
            // type is set rather than read, since it has no bytes in the record.
            type = 1;
            version0 = b[st];
            version1 = b[1 + st];
            encoding = b[2 + st];
            encoding_info_start = BitConverter.ToUInt32(b, 3 + st);
            sound = b[7 + st];
            sound_start = BitConverter.ToUInt32(b, 8 + st);
            other_info = b[12 + st];
            other_info_start = BitConverter.ToUInt32(b, 13 + st);
            channels = BitConverter.ToUInt32(b, 17 + st);
            channels_start = BitConverter.ToUInt32(b, 21 + st);
            reserved0 = BitConverter.ToUInt32(b, 25 + st);
            reserved1 = BitConverter.ToUInt32(b, 29 + st);
            reserved2 = BitConverter.ToUInt32(b, 33 + st);
            reserved3 = BitConverter.ToUInt32(b, 37 + st);
            reserved4 = BitConverter.ToUInt32(b, 41 + st);
            reserved5 = BitConverter.ToUInt32(b, 45 + st);
            reserved6 = BitConverter.ToUInt32(b, 49 + st);
            reserved7 = BitConverter.ToUInt32(b, 53 + st);
            reserved8 = BitConverter.ToUInt32(b, 57 + st);
            reserved9 = BitConverter.ToUInt32(b, 61 + st);
        }
        /// <summary>
        /// Gets the size of the DTDSFSignalheader1.
        /// </summary>
        /// <returns>The size.</returns>
        public static int Size()
        {
            // 1 + 1 + 1 + 4 + 1 + 4 + 1 + 4 + 4 + 4 + 40 = 65. type has no term because it is not
            // serialised.
            return 1 + 1 + 1 + 4 + 1 + 4 + 1 + 4 + 4 + 4 + 4 * 10;
        }
    }
    /// <summary>
    /// DTDSFSignalHeader2
    /// </summary>
    public class DTDSFSignalHeader2
    {
        /// <summary>
        /// header - Header form SignalHeader1
        /// </summary>
        public DTDSFSignalHeader1 header = new DTDSFSignalHeader1();
        /// <summary>
        /// signal_size - total number of bytes used for this signal container.
        /// </summary>
        public uint signal_size;
        /// <summary>
        /// signal_type - 0 for signals
        /// </summary>
        public uint signal_type;
        /// <summary>
        /// reserved0 - reserved for future expansion
        /// </summary>
        public uint reserved0;
        /// <summary>
        /// reserved1 - reserved for future expansion
        /// </summary>
        public uint reserved1;
        /// <summary>
        /// reserved2 - reserved for future expansion
        /// </summary>
        public uint reserved2;
        /// <summary>
        /// reserved3 - reserved for future expansion
        /// </summary>
        public uint reserved3;
        /// <summary>
        /// Converts to byte array.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ToByteArray()
        {
            // The six 4-byte fields fill offsets 0 to 23 and the nested header follows at 24,
            // giving 24 + 65 = 89 bytes.
            byte[] b = new byte[Size()];
            Array.Copy(BitConverter.GetBytes(signal_size), 0, b, 0, 4);
            Array.Copy(BitConverter.GetBytes(signal_type), 0, b, 4, 4);
            Array.Copy(BitConverter.GetBytes(reserved0), 0, b, 8, 4); 
            Array.Copy(BitConverter.GetBytes(reserved1), 0, b, 12, 4); 
            Array.Copy(BitConverter.GetBytes(reserved2), 0, b, 16, 4); 
            Array.Copy(BitConverter.GetBytes(reserved3), 0, b, 20, 4);
            // The nested header is copied last, and its own layout restarts at 0 within its 65
            // bytes.
            Array.Copy(header.ToByteArray(), 0, b, 24, DTDSFSignalHeader1.Size());
            return b;
        }
        /// <summary>
        /// Converts from byte array
        /// </summary>
        /// <param name="b">byte array</param>
        /// <param name="st">start</param>
        public void FromByteArray(byte[] b, int st)
        {
            signal_size = BitConverter.ToUInt32(b, st);
            signal_type = BitConverter.ToUInt32(b, 4 + st);
            reserved0 = BitConverter.ToUInt32(b, 8 + st);
            reserved1 = BitConverter.ToUInt32(b, 12 + st);
            reserved2 = BitConverter.ToUInt32(b, 16 + st);
            reserved3 = BitConverter.ToUInt32(b, 20 + st);
            // The nested header is read from st + 24, so b must hold 89 bytes from st. type is set
            // to 1 again after the nested read.
            header.FromByteArray(b, 24 + st);
            header.type = 1;
        }
        /// <summary>
        /// Gets the size of the DTDSFSignalHeader2.
        /// </summary>
        /// <returns>The size.</returns>
        public static int Size()
        {
            // This total follows the nested size, so a change in DTDSFSignalHeader1 shifts it too.
            return 4+4+4+4+4+4+DTDSFSignalHeader1.Size();
        }
    }
}
