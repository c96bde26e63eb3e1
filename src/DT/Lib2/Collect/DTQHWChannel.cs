/*
 * Converts one channel description between its object form and a fixed binary record, using
 * BitConverter in the machine's byte order. SetData parses a record at a given offset: a 2-byte
 * size and a 1-byte type come first, and only type 1 is decoded, either as a 63-byte base or, when
 * the buffer and the declared size allow, as a 147-byte extended form. GetData always writes the
 * extended form in the same field order, so SetData can read back a record that GetData produced.
 * Fields held as double travel as 4-byte floats or 2-byte integers, so their values can change on
 * a round trip.
 */
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Holds one channel's settings as public fields that SetData fills and GetData serializes;
    /// fields not part of the record, such as XSize, TStart or zoom_min, are never touched by
    /// either method.
    /// </summary>
    public class DTQHWChannel
    {
        public string name;
        public uint ch_cattype;
        public uint ch_type1;
        public uint ch_type2;
        /// <summary>
        /// Stored in the record as a single byte, so only values 0 to 255 survive GetData
        /// unchanged.
        /// </summary>
        public UInt32 mode = 1;
        public byte data_type;
        public double XSize;
        public double YSize = 1;
        public double ZSize = 1;
        public double TSize = 1;
        public double VSize = 1;
        public double XStep;
        public double YStep = 1;
        public double ZStep = 1;
        public double TStep = 1;
        public double VStep = 1;
        public double XStart;
        public double YStart;
        public double ZStart;
        public double TStart;
        public double VStart;
        public string XLabel = "";
        public string YLabel = "";
        public string ZLabel = "";
        public string TLabel = "";
        public string VLabel = "";
        /// <summary>
        /// Written as a float, this default does not survive a round trip exactly: -99999999.0 has
        /// no exact float form and becomes -100000000.
        /// </summary>
        public double invalid_value = -99999999.0;
        public double invalid_min;
        public double invalid_max;
        public double filters_high_pass;
        public double filters_low_pass;
        public double filters_notch;
        public UInt32 sensor_type = 1;
        public UInt32 sensor_type1 = 1;
        public UInt32 source_type = 1;
        public UInt32 reserve;
        public UInt32 amplification;
        public double Min;
        public double Max;
        public double zoom_min;
        public double zoom_max;
        public int round_value = -1;
        /// <summary>
        /// Decodes the record at offset into this object's fields and returns the position just
        /// past the last byte it read, or -1 if the input is too short. The returned position
        /// depends on how much was parsed, not on the declared record size: offset+3 for a type
        /// other than 1, offset+63 for the base form, offset+147 for the extended form.
        /// </summary>
        public int SetData(IList<byte> bdata1, int offset = 0)
        {

            // The 45-byte minimum is checked against the whole list regardless of offset, while
            // the offset+3 check makes sure the size and type header can be read.
            if(bdata1 == null || bdata1.Count<45 || bdata1.Count < offset + 3)
            {
                return -1;
            }

            int newoffset = 0;

            int offseta = offset;
            // BitConverter works on a byte array, so the list is turned into an array before any
            // field is read.
            byte[] bdata = DSConvert.GetByteArray(bdata1);

            // The declared size is used only to decide whether the extended fields are present;
            // the read position never advances by it.
            uint recsize = BitConverter.ToUInt16(bdata, offseta);
            offseta += 2;
            byte data_type11 = bdata[offseta];
            offseta++;
            // For any other type nothing beyond the header is read, the fields keep their previous
            // values, and the method returns offset+3.
            if (data_type11 == 1)
            {
                // The base form is 63 bytes: 3 header, 6 for the three channel types, 1 mode, 40
                // for ten floats, 5 single bytes and an 8-byte VLabel. On failure here no field
                // has been changed yet.
                if (bdata.Length < offset + 63)
                {
                    return -1;
                }
                
                ch_cattype = BitConverter.ToUInt16(bdata, offseta);
                offseta += 2;
                ch_type1 = BitConverter.ToUInt16(bdata, offseta);
                offseta += 2;
                ch_type2 = BitConverter.ToUInt16(bdata, offseta);
                offseta += 2;
                mode = bdata[offseta];
                offseta++;
                // Each float is widened to a double field; GetData narrows it back, so the value
                // round-trips unchanged.
                filters_high_pass = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                filters_low_pass = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                filters_notch = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                XStart = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                XStep = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                // A zero step in the record is stored as 1, so XStep is never zero after parsing;
                // the same rule holds for VStep, YStep and ZStep and for YSize and ZSize below.
                if(XStep==0)
                {
                    XStep = 1;
                }
                invalid_value = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                invalid_min = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                invalid_max = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                Min = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                Max = BitConverter.ToSingle(bdata, offseta);
                offseta += 4;
                // These five values each occupy one byte, so after parsing they are always in the
                // range 0 to 255.
                sensor_type = bdata[offseta];
                offseta++;
                sensor_type1 = bdata[offseta];
                offseta++;
                source_type = bdata[offseta];
                offseta++;
                reserve = bdata[offseta];
                offseta++;
                amplification = bdata[offseta];
                offseta++;
                VLabel = DSConvert.GetUTF8String(bdata, offseta, 8);
                offseta += 8;
                // The 84 extended bytes (three labels, a 32-byte name, V, Y and Z axis values) are
                // read only when both the buffer holds all 147 bytes and the declared size is at
                // least 132; otherwise name and the Y, Z and T fields keep their earlier values.
                if (bdata.Length>= offset + 147 && recsize>=132)
                {
                    YLabel = DSConvert.GetUTF8String(bdata, offseta, 8);
                    offseta += 8;
                    ZLabel = DSConvert.GetUTF8String(bdata, offseta, 8);
                    offseta += 8;
                    TLabel = DSConvert.GetUTF8String(bdata, offseta, 8);
                    offseta += 8;
                    name = DSConvert.GetUTF8String(bdata, offseta, 32);
                    offseta += 32;
                    VStart = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    VStep = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    if (VStep == 0)
                    {
                        VStep = 1;
                    }
                    // Sizes are 2-byte unsigned integers stored in double fields, so they are
                    // whole numbers from 1 to 65535 after the zero check.
                    YSize = BitConverter.ToUInt16(bdata, offseta);
                    offseta += 2;
                    if (YSize == 0)
                    {
                        YSize = 1;
                    }
                    YStart = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    YStep = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    if (YStep == 0)
                    {
                        YStep = 1;
                    }
                    ZSize = BitConverter.ToUInt16(bdata, offseta);
                    offseta += 2;
                    if (ZSize == 0)
                    {
                        ZSize = 1;
                    }
                    ZStart = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    ZStep = BitConverter.ToSingle(bdata, offseta);
                    offseta += 4;
                    if (ZStep == 0)
                    {
                        ZStep = 1;
                    }
                }
            }
            
            newoffset = offseta;
           


            return newoffset;
        }


        /// <summary>
        /// Writes the record in the same field order that SetData reads. The header always declares
        /// size 147 and type 1.
        /// </summary>
        public IList<byte> GetData(IList<byte> bdata = null, int offset = 0)
        {
            // Fills the 147-byte record starting at offset and returns the same buffer. The field
            // order matches SetData's read order, so SetData on the result reads every field back,
            // apart from changes the float and integer casts make.
            int bca = offset;
            IList<byte> btmp = null;
            byte data_type = 1;

            // The size written into the header is fixed at 147 even though the fields written
            // below add up to exactly that many bytes.
            UInt32 lensize = 147;
            // With no buffer given, a new 147-byte array is used and writing starts at the given
            // offset. A buffer the caller supplies must have room from the offset onward.
            if (bdata == null)
            {
                bdata = new byte[lensize];
            }
            // The size header takes the low two bytes of the size, followed by type 1, which is
            // the only type SetData decodes.
            btmp = BitConverter.GetBytes((UInt16)lensize);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = data_type;

            // The uint fields are cast to UInt16, which in the default unchecked context keeps
            // only the low 16 bits: a ch_cattype of 65537 is written as 1.
            btmp = BitConverter.GetBytes((UInt16)ch_cattype);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];

            btmp = BitConverter.GetBytes((UInt16)ch_type1);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            btmp = BitConverter.GetBytes((UInt16)ch_type2);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = (byte)mode;
            //double filters_high_pass
            btmp = BitConverter.GetBytes((float)filters_high_pass);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //double filters_low_pass
            btmp = BitConverter.GetBytes((float)filters_low_pass);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //double filters_notch
            btmp = BitConverter.GetBytes((float)filters_notch);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //double XStart
            btmp = BitConverter.GetBytes((float)XStart);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //double XStep
            btmp = BitConverter.GetBytes((float)XStep);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //invalid_value
            btmp = BitConverter.GetBytes((float)invalid_value);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //invalid_min
            btmp = BitConverter.GetBytes((float)invalid_min);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //invalid_max
            btmp = BitConverter.GetBytes((float)invalid_max);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //Min
            btmp = BitConverter.GetBytes((float)Min);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            //Max
            btmp = BitConverter.GetBytes((float)Max);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            // Casting to byte keeps the low 8 bits, so an amplification of 300 is written as 44.
            bdata[bca++] = (byte)sensor_type;
            bdata[bca++] = (byte)sensor_type1;
            bdata[bca++] = (byte)source_type;
            bdata[bca++] = (byte)reserve;
            bdata[bca++] = (byte)amplification;

            // A label is written as its UTF-8 bytes, cut to at most 8, and padded with zero bytes
            // to a fixed 8-byte field, so every later field stays at a fixed position. For
            // example, "mV" takes 8 bytes.
            btmp = Encoding.UTF8.GetBytes(VLabel);
            // The cut counts bytes, not characters, so a character made of several UTF-8 bytes may
            // be split at the 8-byte boundary.
            for (int i = 0; i < btmp.Count; i++)
            {
                if (i >= 8)
                {
                    break;
                }
                bdata[bca++] = btmp[i];
            }
            // When the label had 8 or more bytes this loop does not run, so the field is always
            // exactly 8 bytes: "mV" gives 2 text bytes and 6 zeros, a 10-byte label gives its
            // first 8 bytes.
            for (int i = btmp.Count; i < 8; i++) bdata[bca++] = (byte)(0);


            btmp = Encoding.UTF8.GetBytes(YLabel);
            for (int i = 0; i < btmp.Count; i++)
            {
                if (i >= 8)
                {
                    break;
                }
                bdata[bca++] = btmp[i];
            }
            for (int i = btmp.Count; i < 8; i++) bdata[bca++] = (byte)(0);

            btmp = Encoding.UTF8.GetBytes(ZLabel);
            for (int i = 0; i < btmp.Count; i++)
            {
                if (i >= 8)
                {
                    break;
                }
                bdata[bca++] = btmp[i];
            }
            for (int i = btmp.Count; i < 8; i++) bdata[bca++] = (byte)(0);


            btmp = Encoding.UTF8.GetBytes(TLabel);
            for (int i = 0; i < btmp.Count; i++)
            {
                if (i >= 8)
                {
                    break;
                }
                bdata[bca++] = btmp[i];
            }
            for (int i = btmp.Count; i < 8; i++) bdata[bca++] = (byte)(0);



            // The name is cut to at most 32 bytes and padded with zero bytes to its fixed 32-byte field.
            btmp = Encoding.UTF8.GetBytes(name ?? "");
            for (int i = 0; i < btmp.Count; i++)
            {
                if (i >= 32)
                {
                    break;
                }
                bdata[bca++] = btmp[i];
            }
            for (int i = btmp.Count; i < 32; i++) bdata[bca++] = (byte)(0);


            // The tail mirrors SetData's extended read: V start and step, then for Y and Z a
            // 2-byte size followed by start and step.
            btmp = BitConverter.GetBytes((float)VStart);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            btmp = BitConverter.GetBytes((float)VStep);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            // YSize and ZSize are cast to UInt16, so a fractional part is dropped: a YSize of 2.7
            // is written as 2.
            btmp = BitConverter.GetBytes((UInt16)YSize);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            btmp = BitConverter.GetBytes((float)YStart);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            btmp = BitConverter.GetBytes((float)YStep);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            btmp = BitConverter.GetBytes((UInt16)ZSize);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];

            btmp = BitConverter.GetBytes((float)ZStart);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];
            btmp = BitConverter.GetBytes((float)ZStep);
            bdata[bca++] = btmp[0];
            bdata[bca++] = btmp[1];
            bdata[bca++] = btmp[2];
            bdata[bca++] = btmp[3];

            // The returned list is the buffer that was written into, either the caller's or the
            // new 147-byte array.
            return bdata;
        }


    }
}
