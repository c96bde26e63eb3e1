/*
 * Serialises a signal, or a measurement holding several signals, into the binary DSF layout on the
 * stream held in the inherited fileStream field. A single signal produces a main header, header1,
 * one signal header, a fixed-size info block, one record per channel and a trailing table of
 * channel offsets. A measurement with two or more signals produces a main header, header2, then
 * for each signal a signal header2 followed by the same inner sequence, and finally a table of
 * signal offsets. Both Write overloads first emit headers holding provisional sizes and offsets,
 * append the data, then seek back and rewrite those headers once the real positions are known.
 * OpenStream has to succeed first, and every fixed-width field passes through WriteByteArray,
 * which zero-pads or cuts data to the declared width.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.IO.BMF
{
    /// <summary>
    /// DTDSFWrite - object for writting DSF files
    /// </summary>
    public class DTDSFWrite : DTDSF
    {
        /// <summary>
        /// Create a new object
        /// </summary>
        public DTDSFWrite() : base() { }

        /// <summary>
        /// Create a new object, and associate a file with it
        /// </summary>
        /// <param name="f"></param>
        public DTDSFWrite(IDSStorageFile f) : base(f) { }

        /// <summary>
        /// Create a new object, and associated a stream with it
        /// </summary>
        /// <param name="fs"></param>
        public DTDSFWrite(Stream fs) : base(fs) { }

        /// <summary>
        /// Open the stream
        /// </summary>
        /// <returns></returns>
        public async override Task<Stream> OpenStream()
        {
            //close the stream
            CloseStream();

            //if no file, nothing to do
            if (File == null)
            {
                // Callers get null both here and when the open fails below, so a null result has
                // to be treated as "no stream" before any Write call.
                return null;
            }

            //try to open an output stream
            try
            {
                // Create mode starts a new file; the writers below seek backwards to rewrite
                // headers, so the stream returned here must support seeking.
                fileStream = await File.OpenFile(FileAccess.ReadWrite, DSFileMode.Create);
            }
            catch (Exception ex)
            {
                // Open failures are logged at Information level and not rethrown.
                DSLog.Log(DSLogLevel.Information, "DTDSFWrite", "OpenStream()", ex);
                // Clearing the field makes WriteHeader and the other null-checking writers report
                // -1, so Write then fails at its first stage with -101 or -1001.
                fileStream = null;
            }

            // The same object is kept in fileStream, and every writer in this class uses it.
            return fileStream;
        }

        /// <summary>
        /// Write DSF header (note: this method must be called before any other)
        /// </summary>
        /// <param name="dsfHeader"></param>
        /// <returns></returns>
        public int WriteHeader(DTDSFHeader dsfHeader)
        {
            //return error
            if (fileStream == null || dsfHeader == null)
            {
                // -1 means either no open stream or no header object; Write folds it into its own
                // error bands.
                return -1;
            }

            //seek position
            fileStream.Seek(offset, SeekOrigin.Begin);

            //write header
            WriteByteArray(dsfHeader.ToByteArray(), 0, DTDSFHeader.Size());

            // The main header always goes to the inherited offset, so a second call overwrites it
            // in place; both Write overloads rely on this to store the final file size after
            // everything else is written.
            return 1;
        }

        /// <summary>
        /// Write DSF header1 (note: this method must be called after WriteHeader())
        /// </summary>
        /// <param name="dsfHeader1"></param>
        /// <returns></returns>
        public int WriteHeader1(DTDSFHeader1 dsfHeader1)
        {
            //return error
            if (fileStream == null || dsfHeader1 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            fileStream.Seek(offset + DTDSFHeader.Size(), SeekOrigin.Begin);

            //write header1
            WriteByteArray(dsfHeader1.ToByteArray(), 0, DTDSFHeader1.Size());

            // Header1 occupies the slot directly after the main header, which is the same slot
            // WriteHeader2 uses, so a file carries one or the other; Write(DTSignal) pairs it with
            // main header type 1.
            return 1;
        }

        /// <summary>
        /// Write DSF signal header1 (note: this method must be called after WriteHeader())
        /// </summary>
        /// <param name="dsfSignalHeader1"></param>
        /// <returns></returns>
        public int WriteSignalHeader1(DTDSFSignalHeader1 dsfSignalHeader1)
        {
            //return error
            if (fileStream == null || dsfSignalHeader1 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            fileStream.Seek(offset + DTDSFHeader.Size() + DTDSFHeader1.Size(), SeekOrigin.Begin);

            //write signal header1
            WriteByteArray(dsfSignalHeader1.ToByteArray(), 0, DTDSFSignalHeader1.Size());

            // The position is fixed right after header1, so this writer only fits the
            // single-signal layout; in multi-signal files the same header is embedded in signal
            // header2 and written through WriteSignalHeader2.
            return 1;
        }

        /// <summary>
        /// Write DSF header2 (note: this method must be called right after WriteHeader())
        /// </summary>
        /// <param name="dsfHeader2"></param>
        /// <returns></returns>
        public int WriteHeader2(DTDSFHeader2 dsfHeader2)
        {
            //return error
            if (fileStream == null || dsfHeader2 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            fileStream.Seek(offset + DTDSFHeader.Size(), SeekOrigin.Begin);

            //write header2
            WriteByteArray(dsfHeader2.ToByteArray(), 0, DTDSFHeader2.Size());

            // Header2 takes the place of header1 in files whose main header type is 2;
            // Write(DTMeasurement) calls it once with a provisional signals_start and again once
            // the signal offset table's position is known.
            return 1;
        }

        /// <summary>
        /// Write DSF signal header2 (note: this method must be called after WriteHeader())
        /// </summary>
        /// <param name="dsfSignalHeader2"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int WriteSignalHeader2(DTDSFSignalHeader2 dsfSignalHeader2, int pos)
        {
            //return error
            if (fileStream == null || dsfSignalHeader2 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            if (pos > 0)
            {
                // A positive pos is taken relative to the inherited offset; a pos of 0 or less
                // skips the seek, so the header is written wherever the stream currently stands.
                fileStream.Seek(offset + pos, SeekOrigin.Begin);
            }

            //write signal header2
            WriteByteArray(dsfSignalHeader2.ToByteArray(), 0, DTDSFSignalHeader2.Size());

            // Write(DTMeasurement) passes each signal's recorded start, so its second call
            // overwrites the signal header2 written by the first.
            return 1;
        }

        /// <summary>
        /// Write DSF channel starts (note: this method must be called after WriteSignalHeader1())
        /// </summary>
        /// <param name="channelstarts"></param>
        /// <param name="dsfSignalHeader1"></param>
        /// <returns></returns>
        public int WriteChannelStarts(uint[] channelstarts, DTDSFSignalHeader1 dsfSignalHeader1)
        {
            //return error
            if (fileStream == null || dsfSignalHeader1 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            if (dsfSignalHeader1.channels > 0)
            {
                // Write sets channels_start to the stream position just after the last channel
                // record, so the table extends the file rather than overwriting data.
                fileStream.Seek(offset + dsfSignalHeader1.channels_start, SeekOrigin.Begin);
                // The number of entries follows the array length, not the channels count in the
                // header; with zero channels nothing is written and 1 is still returned.
                for (int i = 0; i < channelstarts.Length; i++)
                {
                    // Each entry is the 4 bytes BitConverter produces for a uint, in the
                    // platform's byte order.
                    WriteByteArray(BitConverter.GetBytes(channelstarts[i]), 0, 4);
                }
            }

            return 1;
        }

        /// <summary>
        /// Write DSF signal starts
        /// </summary>
        /// <param name="signalstarts"></param>
        /// <param name="dsfHeader2"></param>
        /// <returns></returns>
        public int WriteSignalStarts(uint[] signalstarts, DTDSFHeader2 dsfHeader2)
        {
            //return error
            if (fileStream == null || dsfHeader2 == null)
            {
                // Same -1 convention as WriteHeader.
                return -1;
            }

            //seek position
            if (dsfHeader2.signals > 0)
            {
                // Write(DTMeasurement) sets signals_start to the end of the last signal, so the
                // signal offset table follows all signal data.
                fileStream.Seek(offset + dsfHeader2.signals_start, SeekOrigin.Begin);
                for (int i = 0; i < signalstarts.Length; i++)
                {
                    // Entries for null signals were never filled in and are written as 0.
                    WriteByteArray(BitConverter.GetBytes(signalstarts[i]), 0, 4);
                }
            }

            return 1;
        }

        /// <summary>
        /// Write a byte array filling it with 0x00 if neeed
        /// </summary>
        /// <param name="ba"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int WriteByteArray(byte[] ba, int offset, int count)
        {
            //check if the full size is available
            if (offset + count <= ba.Length)
            {
                // The parameter offset here shadows the inherited stream offset: it indexes into
                // ba, not into the file. When ba holds enough bytes, exactly count of them are
                // written and any extra bytes are dropped, e.g. a 100-byte string in a 64-byte
                // field keeps only its first 64 bytes.
                fileStream.Write(ba, offset, count);
            }
            //write ba in the middle and pad with 0x00 the rest, if needed
            else
            {
                // Short source: copy what remains of ba from offset, then zero-fill, so exactly
                // count bytes reach the stream. Example: ba of 10 bytes, offset 0, count 64 writes
                // 10 bytes and then 54 zeros.
                int count_left = count;

                //write ba in the middle
                if (offset < ba.Length)
                {
                    fileStream.Write(ba, offset, ba.Length - offset);
                    // Only the copied bytes are subtracted, so the padding below makes up the rest
                    // of the field.
                    count_left = count_left - (ba.Length - offset);
                }

                //pad the rest with 0x00
                for (int i = 0; i < count_left; i++)
                {
                    // count_left is still count when offset was at or past the end of ba, giving a
                    // field of all zeros; a null string from GetBytes arrives as an empty array
                    // and takes this path.
                    fileStream.WriteByte(0x00);
                }
            }

            //return
            return count;
        }

        /// <summary>
        /// Write DSF data that identifies patient, measurement and signal info
        /// </summary>
        /// <param name="patientinfo"></param>
        /// <param name="measurementinfo"></param>
        /// <param name="signalinfo"></param>
        /// <param name="dsfSignalHeader1"></param>
        /// <returns></returns>
        public int WriteOtherInfo(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, DTSignalInfo signalinfo, DTDSFSignalHeader1 dsfSignalHeader1)
        {
            // Writes one info record at the current stream position. Every field has a set width
            // whatever its content, so the record is always 50375 bytes and fields can be located
            // by position alone. i1 is the 4-byte value written first and is not used for anything
            // else.
            uint i1 = 0xB43F;
            byte[] ba;
            int size = 0;
            int count = 0;
            // d1 is never assigned after this, so every field written from it below is a zero
            // placeholder of its width.
            double d1 = 0;

            //content
            size = 4;
            // BitConverter output uses the platform's byte order, and this holds for every numeric
            // field in the record.
            WriteByteArray(BitConverter.GetBytes(i1), 0, 4);
            count += size;

            //content type
            fileStream.WriteByte(0x01);
            count += 1;

            //fname
            size = 64;
            // Strings are UTF-8 encoded and fitted to 64 bytes: shorter text is zero-padded, and
            // longer text is cut at a byte boundary, which can split a multi-byte character.
            ba = GetBytes(patientinfo.fname);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //lname
            size = 64;
            // The remaining name, location and contact fields up to idn use the same 64-byte
            // width, and their order here is their order in the file.
            ba = GetBytes(patientinfo.lname);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //mname
            size = 64;
            ba = GetBytes(patientinfo.mname);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //city
            size = 64;
            ba = GetBytes(patientinfo.city);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //state
            size = 64;
            ba = GetBytes(patientinfo.state);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //country
            size = 64;
            ba = GetBytes(patientinfo.country);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //zipcode
            size = 64;
            ba = GetBytes(patientinfo.zipcode);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //email
            size = 64;
            ba = GetBytes(patientinfo.email);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //phone
            size = 64;
            ba = GetBytes(patientinfo.phone);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //profession
            size = 64;
            ba = GetBytes(patientinfo.profession);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //organization
            size = 64;
            ba = GetBytes(patientinfo.organization);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //department
            size = 64;
            ba = GetBytes(patientinfo.department);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //mrn
            size = 64;
            ba = GetBytes(patientinfo.mrn);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //idn
            size = 64;
            ba = GetBytes(patientinfo.idn);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //address
            size = 128;
            // The two address fields get 128 bytes each; the second is read from address1.
            ba = GetBytes(patientinfo.address);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //address2
            size = 128;
            ba = GetBytes(patientinfo.address1);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //symptoms
            size = 256;
            // The free-text fields from here to other4 get 256 bytes each and are drawn from both
            // measurementinfo and patientinfo.
            ba = GetBytes(measurementinfo.symptoms);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //medicaments
            size = 256;
            ba = GetBytes(measurementinfo.medicaments);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //comment1
            size = 256;
            ba = GetBytes(patientinfo.patientcomment1);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //resultcomment1
            size = 256;
            ba = GetBytes(measurementinfo.resultcomment1);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //resultcomment2
            size = 256;
            ba = GetBytes(measurementinfo.resultcomment2);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //resultcomment3
            size = 256;
            ba = GetBytes(measurementinfo.resultcomment3);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //other1
            size = 256;
            ba = GetBytes(measurementinfo.other1);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //other2
            size = 256;
            ba = GetBytes(measurementinfo.other2);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //other3
            size = 256;
            ba = GetBytes(measurementinfo.other3);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //other4
            size = 256;
            ba = GetBytes(measurementinfo.other4);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //patientID
            size = 32;
            // Identifier and code fields are 32 bytes each; DBID comes from patientinfo here and
            // from measurementinfo three fields later.
            ba = GetBytes(patientinfo.DBID);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //sessioncode
            size = 32;
            ba = GetBytes(measurementinfo.sessioncode);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //usercode
            size = 32;
            ba = GetBytes(patientinfo.usercode);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //measurementID
            size = 32;
            ba = GetBytes(measurementinfo.DBID);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //hw_sn
            size = 32;
            ba = GetBytes(measurementinfo.hw_sn);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //sw_sn
            size = 32;
            ba = GetBytes(measurementinfo.sw_sn);
            WriteByteArray(ba, 0, size);
            count = count + size;

            //weight
            size = 8;
            // The explicit cast means weight and height are stored as 8-byte doubles whatever
            // their declared type.
            ba = BitConverter.GetBytes((double)patientinfo.weight);
            WriteByteArray(ba, 0, size);
            count += size;

            //height
            size = 8;
            ba = BitConverter.GetBytes((double)patientinfo.height);
            WriteByteArray(ba, 0, size);
            count += size;

            //type
            size = 4;
            // type and status each take 4 bytes; WriteByteArray cuts or pads whatever BitConverter
            // returns for them to that width.
            ba = BitConverter.GetBytes(measurementinfo.type);
            WriteByteArray(ba, 0, size);
            count += size;

            //status
            size = 4;
            ba = BitConverter.GetBytes(measurementinfo.status);
            WriteByteArray(ba, 0, size);
            count += size;

            //test, test1, test2
            if (signalinfo == null || signalinfo.test == 0)
            {
                //test
                size = 4;
                // With no signalinfo, or one whose test is 0, all three test fields come from the
                // measurement; otherwise all three come from signalinfo, never a mix. test passes
                // through GetDSFTest with 0 as its second argument, while test1 and test2 are
                // written as they are.
                ba = BitConverter.GetBytes(DTDSF.GetDSFTest(measurementinfo.test, 0));
                WriteByteArray(ba, 0, size);
                count += size;

                //test1
                size = 4;
                ba = BitConverter.GetBytes(measurementinfo.test1);
                WriteByteArray(ba, 0, size);
                count += size;

                //test2
                size = 4;
                ba = BitConverter.GetBytes(measurementinfo.test2);
                WriteByteArray(ba, 0, size);
                count += size;

            }
            else
            {
                //test
                size = 4;
                ba = BitConverter.GetBytes(DTDSF.GetDSFTest(signalinfo.test, 0));
                WriteByteArray(ba, 0, size);
                count += size;

                //test1
                size = 4;
                ba = BitConverter.GetBytes(signalinfo.test1);
                WriteByteArray(ba, 0, size);
                count += size;

                //test2
                size = 4;
                ba = BitConverter.GetBytes(signalinfo.test2);
                WriteByteArray(ba, 0, size);
                count += size;
            }

            //deviceinfo
            size = 4;
            // deviceinfo is taken from measurementinfo.test through GetDSFTest no matter which
            // branch above ran.
            ba = BitConverter.GetBytes(DTDSF.GetDSFTest(measurementinfo.test, 0));
            WriteByteArray(ba, 0, size);
            count += size;

            //hwtype
            size = 4;
            // The int cast fixes hw at 4 bytes.
            ba = BitConverter.GetBytes((int)measurementinfo.hw);
            WriteByteArray(ba, 0, size);
            count += size;

            //hwtype1
            size = 4;
            ba = BitConverter.GetBytes(measurementinfo.hw1);
            WriteByteArray(ba, 0, size);
            count += size;

            //traininglevel
            size = 4;
            // Training level is stored shifted down by 2, e.g. a level of 5 is written as 3.
            ba = BitConverter.GetBytes(patientinfo.traininglevel - 2);
            WriteByteArray(ba, 0, size);
            count += size;

            //hr_rest
            size = 4;
            ba = BitConverter.GetBytes(patientinfo.hr_rest);
            WriteByteArray(ba, 0, size);
            count += size;

            //hr_max
            size = 4;
            ba = BitConverter.GetBytes(patientinfo.hr_max);
            WriteByteArray(ba, 0, size);
            count += size;

            //hr_max_ae1
            size = 4;
            ba = BitConverter.GetBytes(patientinfo.hr_max_ae);
            WriteByteArray(ba, 0, size);
            count += size;

            //hr_max_ae2
            size = 4;
            // hr_max_ae2, an and an1 are written from d1, so each is 4 zero bytes.
            ba = BitConverter.GetBytes((int)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //an
            size = 4;
            ba = BitConverter.GetBytes((int)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //an1
            size = 4;
            ba = BitConverter.GetBytes((int)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //sex
            size = 1;
            // GetBytes on an Int16 yields 2 bytes and only the first is kept, which is the low
            // byte on little-endian platforms; values above 255 lose their high part, e.g. 300 is
            // stored as 44.
            ba = BitConverter.GetBytes((Int16)patientinfo.sex);
            WriteByteArray(ba, 0, size);
            count += size;

            //agecategory
            size = 1;
            // Age is cut to one byte the same way as sex.
            ba = BitConverter.GetBytes((Int16)patientinfo.age);
            WriteByteArray(ba, 0, size);
            count += size;

            //birhtdate
            if (patientinfo.birhtDate != null)
            {
                // Birth date takes three bytes in year, month, day order, with the year counted
                // from 1900: 1985 becomes 85. The byte cast wraps years past 2155.
                int year = 1900;

                fileStream.WriteByte((byte)(patientinfo.birhtDate.Year - year));
                count += 1;
                fileStream.WriteByte((byte)patientinfo.birhtDate.Month);
                count += 1;
                fileStream.WriteByte((byte)patientinfo.birhtDate.Day);
                count += 1;
            }
            else
            {
                //write null
                fileStream.WriteByte((byte)0);
                // Without a birth date the three bytes are zeros, which keeps the record length
                // unchanged.
                count += 1;
                fileStream.WriteByte((byte)0);
                count += 1;
                fileStream.WriteByte((byte)0);
                count += 1;
            }

            //measurement date
            int day = measurementinfo.date.Day;
            // The measurement date uses a different order from the birth date: day, month, year
            // from 1900, hour, minute, one byte each, so seconds are not stored.
            fileStream.WriteByte((byte)day);
            count += 1;

            int month = measurementinfo.date.Month;
            fileStream.WriteByte((byte)month);
            count += 1;

            int year1 = measurementinfo.date.Year;
            // Same 1900 base as the birth year, e.g. 2021 is written as 121.
            fileStream.WriteByte((byte)(year1 - 1900));
            count += 1;

            int hour = measurementinfo.date.Hour;
            fileStream.WriteByte((byte)hour);
            count += 1;

            int minute = measurementinfo.date.Minute;
            fileStream.WriteByte((byte)minute);
            count += 1;

            //vo2max
            size = 8;
            // vo2max is the only double in this group taken from the patient; the seven doubles
            // after it come from d1 and are zeros.
            ba = BitConverter.GetBytes((double)patientinfo.vo2max);
            WriteByteArray(ba, 0, size);
            count += size;

            //vo2max1
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //vo2max2
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //vo2max3
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //bp_sis
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //bp_sis1
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //bp_sis2
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //bp_sis3
            size = 8;
            ba = BitConverter.GetBytes((double)d1);
            WriteByteArray(ba, 0, size);
            count += size;

            //userprofile
            size = 32;
            // userprofile gets 32 bytes, like the codes above.
            ba = GetBytes(patientinfo.userprofile);
            WriteByteArray(ba, 0, size);
            count += size;

            //param
            int param_length = 2048;

            // From here on each field has a 4-byte length prefix equal to its fixed width,
            // followed by exactly that many bytes, so the prefix never reflects the actual text
            // length.
            size = 4;
            ba = BitConverter.GetBytes(param_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = param_length;
            // param is fitted to 2048 bytes whatever its length.
            ba = GetBytes(measurementinfo.param);
            WriteByteArray(ba, 0, size);
            count += size;

            //param1
            int param1_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(param1_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = param1_length;
            ba = GetBytes(measurementinfo.param1);
            WriteByteArray(ba, 0, size);
            count += size;

            //whenisdone
            int whenisdone_length = 1024;

            size = 4;
            ba = BitConverter.GetBytes(whenisdone_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = whenisdone_length;
            // whenisdone, both patient condition fields, collectoptions and systeminfo use
            // 1024-byte slots.
            ba = GetBytes(measurementinfo.whenisdone);
            WriteByteArray(ba, 0, size);
            count += size;

            //patientcondition
            int patientcondition_length = 1024;

            size = 4;
            ba = BitConverter.GetBytes(patientcondition_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = patientcondition_length;
            ba = GetBytes(measurementinfo.patientcondition);
            WriteByteArray(ba, 0, size);
            count += size;

            //patientcondition1
            int patientcondition_length1 = 1024;

            size = 4;
            ba = BitConverter.GetBytes(patientcondition_length1);
            WriteByteArray(ba, 0, size);
            count += size;

            size = patientcondition_length1;
            ba = GetBytes(measurementinfo.patientcondition1);
            WriteByteArray(ba, 0, size);
            count += size;

            //collectoptions
            int collectoptions_length = 1024;

            size = 4;
            ba = BitConverter.GetBytes(collectoptions_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = collectoptions_length;
            ba = GetBytes(measurementinfo.collectoptions);
            WriteByteArray(ba, 0, size);
            count += size;

            //collectdata
            int collectdata_length = 4096;

            size = 4;
            ba = BitConverter.GetBytes(collectdata_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = collectdata_length;
            // collectdata and, further on, options get 4096 bytes.
            ba = GetBytes(measurementinfo.collectdata);
            WriteByteArray(ba, 0, size);
            count += size;

            //systeminfo
            int systeminfo_length = 1024;

            size = 4;
            ba = BitConverter.GetBytes(systeminfo_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = systeminfo_length;
            ba = GetBytes(measurementinfo.systeminfo);
            WriteByteArray(ba, 0, size);
            count += size;

            //doctorcomments
            int doctorcomments_length = 8192;

            size = 4;
            ba = BitConverter.GetBytes(doctorcomments_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = doctorcomments_length;
            // doctorcomments and testprocedure take the largest slots, 8192 bytes each.
            ba = GetBytes(measurementinfo.doctorcomments);
            WriteByteArray(ba, 0, size);
            count += size;

            //options
            int options_length = 4096;

            size = 4;
            ba = BitConverter.GetBytes(options_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = options_length;
            ba = GetBytes(measurementinfo.options);
            WriteByteArray(ba, 0, size);
            count += size;

            //testprocedure
            int testprocedure_length = 8192;

            size = 4;
            ba = BitConverter.GetBytes(testprocedure_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = testprocedure_length;
            ba = GetBytes(measurementinfo.testprocedure);
            WriteByteArray(ba, 0, size);
            count += size;

            //physician
            int physician_length = 64;

            size = 4;
            ba = BitConverter.GetBytes(physician_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = physician_length;
            // The physician names are read from patientinfo and go back to 64-byte slots.
            ba = GetBytes(patientinfo.physician);
            WriteByteArray(ba, 0, size);
            count += size;

            //physician1
            int physician1_length = 64;

            size = 4;
            ba = BitConverter.GetBytes(physician1_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = physician1_length;
            ba = GetBytes(patientinfo.physician1);
            WriteByteArray(ba, 0, size);
            count += size;

            //infousercode
            int infousercode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infousercode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infousercode_length;
            // The six info code slots are filled from an empty string, so each is its length
            // prefix followed by 2048 zero bytes.
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            //infosessioncode
            int infosessioncode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infosessioncode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infosessioncode_length;
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            //infopatientcode
            int infopatientcode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infopatientcode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infopatientcode_length;
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            //infomeasurementcode
            int infomeasurementcode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infomeasurementcode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infomeasurementcode_length;
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            //infoprofilecode
            int infoprofilecode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infoprofilecode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infoprofilecode_length;
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            //infosignalcode
            int infosignalcode_length = 2048;

            size = 4;
            ba = BitConverter.GetBytes(infosignalcode_length);
            WriteByteArray(ba, 0, size);
            count += size;

            size = infosignalcode_length;
            ba = GetBytes("");
            WriteByteArray(ba, 0, size);
            count += size;

            // The result is always 1, so a failure here shows up as an exception from the stream
            // rather than as a negative code.
            return 1;
        }

        /// <summary>
        /// convert a string to byte array
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public byte[] GetBytes(string s)
        {
            // A null string becomes an empty array, which WriteByteArray turns into a field of
            // zeros; Encoding.UTF8.GetBytes would throw on null.
            if (s == null)
            {
                return new byte[0];
            }

            // UTF-8 can need more bytes than characters, e.g. "é" takes 2, so a fixed-width field
            // holds fewer non-ASCII characters than its byte count suggests.
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Write DSF data for a channel
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="dsfSignalHeader1"></param>
        /// <returns></returns>
        public int WriteChannel(DTChannel ch, DTDSFSignalHeader1 dsfSignalHeader1)
        {
            // Only signal header content type 1 is handled; anything else returns -7, which Write
            // reports as -507 and Write(DTMeasurement) as -1407.
            if (dsfSignalHeader1.type == 1)
            {
                // The channel info record is filled from the channel and written first, and the
                // sample data follows it directly in the stream.
                DTDSFChannelInfo di = new DTDSFChannelInfo();

                di.type = (uint)ch.ch_cattype;
                di.type1 = (uint)ch.ch_type1;
                di.type2 = (uint)ch.ch_type2;
                di.mode = (uint)ch.mode;
                di.view_type = (uint)ch.view_type;
                di.view_type1 = (uint)ch.view_type1;
                di.is_signed = (byte)DSConvert.ToInt(DSConvert.IsDataTypeSigned(ch.data_type), 0);
                di.frequency = (uint)ch.frequency;
                // The uint cast truncates, so a rate between 0 and 1 would become 0; it is raised
                // to 1 instead, while frequency1 takes the uncast value. E.g. 0.5 gives frequency
                // 1 and frequency1 0.5; 250.7 gives 250 and 250.7.
                if (ch.frequency < 1 && ch.frequency > 0)
                {
                    di.frequency = 1;
                }
                di.frequency1 = ch.frequency;

                di.bit = (byte)ch.bit;

                di.XStart = ch.XStart;
                // The channel's V axis goes into the Y slots of the record for start, step and
                // label.
                di.YStart = ch.VStart;
                di.ZStart = ch.ZStart;
                di.TStart = ch.TStart;

                di.XStep = ch.XStep;
                di.YStep = ch.VStep;
                di.ZStep = ch.ZStep;
                di.TStep = ch.TStep;

                di.XLabel = ch.XLabel;
                di.YLabel = ch.VLabel;
                di.ZLabel = ch.ZLabel;
                di.TLabel = ch.TLabel;

                di.Min = ch.Min;
                di.Max = ch.Max;

                // XSize comes from GetSize(0), the same count used below as the number of rows
                // written.
                di.XSize = (uint)ch.GetSize(0);
                di.YSize = (uint)ch.YSize;
                di.ZSize = (uint)ch.ZSize;
                di.TSize = (uint)ch.TSize;

                di.invalid_value = ch.invalid_value;
                di.filters_high_pass = ch.filters_high_pass;
                di.filters_low_pass = ch.filters_low_pass;
                di.filters_notch = ch.filters_notch;

                di.sensor_type = (byte)ch.sensor_type;
                di.sensor_type1 = (byte)ch.sensor_type1;
                di.source_type = (byte)ch.source_type;
                di.amplification = (byte)ch.amplification;
                di.pos = (byte)ch.pos;

                // The sizes are unsigned, so these checks only catch 0; an absent dimension is
                // stored as 1 so the product used for di.size is not zero.
                if (di.YSize <= 0)
                {
                    di.YSize = 1;
                }

                if (di.ZSize <= 0)
                {
                    di.ZSize = 1;
                }

                if (di.TSize <= 0)
                {
                    di.TSize = 1;
                }

                // Bytes per value use integer division, e.g. 16 bits give 2 and 12 bits give 1;
                // this width sets both di.size and the SetData offsets.
                int size_per_value = di.bit / 8;

                int total_size = (int)ch.GetSize(0);
                // Example: 1000 samples of 16 bits with Y, Z and T of 1 give 2000 payload bytes,
                // and di.size adds the record's own size on top.
                int total_size_per_line = (int)(ch.GetSize(0) * size_per_value * di.YSize * di.ZSize * di.TSize);
                di.size = (uint)(total_size_per_line + DTDSFChannelInfo.Size());

                // The record lands at the current position, which the caller has just saved as
                // this channel's start.
                WriteByteArray(di.ToByteArray(), 0, DTDSFChannelInfo.Size());

                double d1 = 0;

                //1 dim
                if (ch.mode == 0 || ch.mode == 1)
                {
                    // Modes 0 and 1 write one value per x; n stays 0, so each value goes to the
                    // start of the reused buffer.
                    int vals = size_per_value;

                    byte[] data = new byte[vals];

                    for (int x = 0; x < total_size; x++)
                    {
                        int n = 0;

                        d1 = ch[x];
                        DSConvert.SetData(ch.data_type, data, n * size_per_value, d1);

                        WriteByteArray(data, 0, vals);
                    }
                }
                //2 dim
                else if (ch.mode == 2 || ch.mode == 4)
                {
                    // Modes 2 and 4 write YSize values per x, each at byte offset y *
                    // size_per_value; every slot is rewritten before a row is flushed, so the
                    // shared buffer carries no values over from the previous row.
                    int vals = size_per_value * (int)di.YSize;

                    byte[] data = new byte[vals];

                    for (int x = 0; x < total_size; x++)
                    {
                        for (uint y = 0; y < di.YSize; y++)
                        {
                            int n = (int)y;

                            d1 = ch[x, y, 0, 0];
                            DSConvert.SetData(ch.data_type, data, n * size_per_value, d1);
                        }

                        WriteByteArray(data, 0, vals);
                    }
                }
                //3 dim
                else if (ch.mode == 3)
                {
                    // Mode 3 writes YSize * ZSize values per x in y-major order: with ZSize 3, y=1
                    // and z=2 land in slot 5, at byte offset 5 * size_per_value. The T index is
                    // always 0.
                    int vals = size_per_value * (int)di.YSize * (int)di.ZSize;

                    byte[] data = new byte[vals];

                    for (int x = 0; x < total_size; x++)
                    {
                        for (uint y = 0; y < di.YSize; y++)
                        {
                            for (uint z = 0; z < di.ZSize; z++)
                            {
                                int n = (int)(y * di.ZSize + z);

                                d1 = ch[x, y, z, 0];
                                DSConvert.SetData(ch.data_type, data, n * size_per_value, d1);
                            }
                        }

                        WriteByteArray(data, 0, vals);
                    }
                }
            }
            else
            {
                return -7;
            }

            // Reached for type 1 in any mode; a mode outside 0 to 4 leaves only the info record in
            // the stream.
            return 1;
        }

        /// <summary>
        /// Write DSF data based on a signal
        /// </summary>
        /// <param name="sig"></param>
        /// <returns></returns>
        public int Write(DTSignal sig)
        {
            //return error
            if (sig == null)
            {
                // A null signal fails before anything is written.
                return -1;
            }

            uint i1 = 0;
            int result = 0;

            //write file header
            DTDSFHeader dsfHeader = new DTDSFHeader();
            // The main header starts with the four characters "DSF " and a size of 0; the size is
            // filled in at the end, once the file length is known. Type 1 marks the single-signal
            // layout with header1.
            dsfHeader.name0 = 'D';
            dsfHeader.name1 = 'S';
            dsfHeader.name2 = 'F';
            dsfHeader.name3 = ' ';
            dsfHeader.size = 0;
            dsfHeader.type = 1;

            result = WriteHeader(dsfHeader);
            if (result < 0)
            {
                // Each stage has its own band of a hundred, so the failing stage and its cause can
                // both be read back: -1 from WriteHeader becomes -101.
                return -100 + result;
            }

            //write file header1
            DTDSFHeader1 header1 = new DTDSFHeader1();

            // header1 is written with its default field values.
            result = WriteHeader1(header1);
            if (result < 0)
            {
                return -200 + result;
            }

            //write signal header
            DTDSFSignalHeader1 signalheader1 = new DTDSFSignalHeader1();

            //content type
            signalheader1.type = 1;

            //content version
            signalheader1.version0 = 2;
            signalheader1.version1 = 0;

            //encoding info
            signalheader1.encoding = 0;
            signalheader1.encoding_info_start = 0;

            //sound
            signalheader1.sound = 0;
            signalheader1.sound_start = 0;

            //other info
            signalheader1.other_info = 1;
            // The info block sits directly after the three headers, which is where the stream
            // stands once WriteSignalHeader1 returns.
            signalheader1.other_info_start = (uint)(DTDSFHeader.Size() + DTDSFHeader1.Size() + DTDSFSignalHeader1.Size());

            //channels
            signalheader1.channels = (uint)sig.Size;
            // channels_start is provisional here; after the channel data is written it is replaced
            // by the actual position of the channel offset table, and the header is rewritten.
            signalheader1.channels_start = (uint)(DTDSFHeader.Size() + DTDSFHeader1.Size() + DTDSFSignalHeader1.Size() + 10203 + 13312 + 8292 + 14336);

            signalheader1.reserved0 = 0;
            signalheader1.reserved1 = 0;
            signalheader1.reserved2 = 0;
            signalheader1.reserved3 = 0;
            signalheader1.reserved4 = 0;
            signalheader1.reserved5 = 0;
            signalheader1.reserved6 = 0;
            signalheader1.reserved7 = 0;
            signalheader1.reserved8 = 0;
            signalheader1.reserved9 = 0;

            result = WriteSignalHeader1(signalheader1);
            if (result < 0)
            {
                return -300 + result;
            }

            //write other info
            result = WriteOtherInfo(sig.patientinfo, sig.measurementinfo, sig.signalinfo, signalheader1);
            // WriteOtherInfo writes at the current position, right after signal header1, and
            // always returns 1.
            if (result < 0)
            {
                return -400 + result;
            }

            //write channels data
            uint[] channelstarts = new uint[signalheader1.channels];

            // Each channel's start is the absolute stream position before its info record;
            // channelstarts was sized from sig.Size, so the indexes match.
            for (i1 = 0; i1 < sig.Size; i1++)
            {
                //save channel start position
                channelstarts[i1] = (uint)fileStream.Position;

                //write channel info
                result = WriteChannel(sig.GetChannel(i1), signalheader1);
                if (result < 0)
                {
                    return -500 + result;
                }
            }

            //write channel starts
            signalheader1.channels_start = (uint)fileStream.Position;

            // Rewrites signal header1 in place with the real channels_start, which leaves the
            // stream just after that header.
            result = WriteSignalHeader1(signalheader1);
            if (result < 0)
            {
                return -600 + result;
            }

            // WriteChannelStarts seeks back to the end of the channel data and appends one 4-byte
            // offset per channel.
            result = WriteChannelStarts(channelstarts, signalheader1);
            if (result < 0)
            {
                return -700 + result;
            }

            //update file header size
            dsfHeader.size = (uint)fileStream.Position;

            // The final size is the stream position after the offset table, i.e. the end of the
            // file, and rewriting the main header at the inherited offset stores it.
            result = WriteHeader(dsfHeader);
            if (result < 0)
            {
                return -800 + result;
            }

            // On success the file holds the headers, the info block, the channel records and the
            // channel offset table, in that order.
            return 1;
        }

        /// <summary>
        /// Write DSF data based on a measurement obj
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns></returns>
        public int Write(DTMeasurement measurement)
        {
            //return error
            if (measurement == null || measurement.GetSize() <= 0)
            {
                // -1 for a null measurement or one with no signals.
                return -1;
            }

            //idendify if the measurement obj has just one signal
            if (measurement.GetSize() == 1)
            {
                //write the signal
                return Write(measurement[0]);
            }

            // Only measurements with two or more signals reach this point; a single signal is
            // written in the single-signal layout, with main header type 1 and that overload's
            // error codes.
            uint i1 = 0;
            int result = 0;

            //write file header
            DTDSFHeader dsfHeader = new DTDSFHeader();
            dsfHeader.name0 = 'D';
            dsfHeader.name1 = 'S';
            dsfHeader.name2 = 'F';
            dsfHeader.name3 = ' ';
            dsfHeader.size = 0;
            // Type 2 selects the layout with header2 and one signal header2 per signal.
            dsfHeader.type = 2;

            result = WriteHeader(dsfHeader);
            if (result < 0)
            {
                // Error bands here start at -1000, so they do not overlap the single-signal codes:
                // -1 from WriteHeader gives -1001.
                return -1000 + result;
            }

            //write file header2
            DTDSFHeader2 header2 = new DTDSFHeader2();
            header2.signals = (uint)measurement.GetSize();
            // signals_start is provisional and points just past the two headers; once all signals
            // are written it is overwritten with the position of the signal offset table.
            header2.signals_start = (uint)(DTDSFHeader.Size() + DTDSFHeader2.Size());
            header2.reserved0 = 0;
            header2.reserved1 = 0;
            header2.reserved2 = 0;
            header2.reserved3 = 0;

            result = WriteHeader2(header2);
            if (result < 0)
            {
                return -1100 + result;
            }

            //write signals
            uint[] signalstarts = new uint[header2.signals];

            // i indexes both the measurement and signalstarts, whose length is the same count.
            for (int i = 0; i < measurement.GetSize(); i++)
            {
                DTSignal sig = measurement[i];

                // Null signals are skipped: nothing is written for them, and their signalstarts
                // entry stays 0.
                if (sig != null)
                {
                    //signal start position
                    signalstarts[i] = (uint)fileStream.Position;

                    //write signal header
                    DTDSFSignalHeader2 signalheader2 = new DTDSFSignalHeader2();
                    // signal_size is written as 0 first and filled in after the signal's channels
                    // are written.
                    signalheader2.signal_size = 0;
                    signalheader2.signal_type = (uint)sig.type;
                    signalheader2.reserved0 = 0;
                    signalheader2.reserved1 = 0;
                    signalheader2.reserved2 = 0;
                    signalheader2.reserved3 = 0;

                    //signal header1
                    signalheader2.header.type = 1;

                    //content version
                    signalheader2.header.version0 = 0x02;
                    signalheader2.header.version1 = 0x00;

                    //encoding info
                    signalheader2.header.encoding = 0;
                    signalheader2.header.encoding_info_start = 0;

                    //sound
                    signalheader2.header.sound = 0;
                    signalheader2.header.sound_start = 0;

                    //other info
                    signalheader2.header.other_info = 1;
                    // Offsets inside each signal are absolute stream positions built from that
                    // signal's start; e.g. a signal starting at 5000 has its info block at 5000
                    // plus the signal header2 size.
                    signalheader2.header.other_info_start = (uint)(DTDSFSignalHeader2.Size() + signalstarts[i]);
                    //channels
                    signalheader2.header.channels = (uint)sig.Size;
                    // channels_start is provisional and is replaced below with the real end of
                    // this signal's channel data.
                    signalheader2.header.channels_start = (uint)(signalstarts[i] + DTDSFSignalHeader2.Size()) + 10203 + 13312 + 8292 + 14336;

                    signalheader2.header.reserved0 = 0;
                    signalheader2.header.reserved1 = 0;
                    signalheader2.header.reserved2 = 0;
                    signalheader2.header.reserved3 = 0;
                    signalheader2.header.reserved4 = 0;
                    signalheader2.header.reserved5 = 0;
                    signalheader2.header.reserved6 = 0;
                    signalheader2.header.reserved7 = 0;
                    signalheader2.header.reserved8 = 0;
                    signalheader2.header.reserved9 = 0;

                    // The signal header2 is written at this signal's recorded start, the position
                    // the stream already holds, and the embedded header is written along with it.
                    result = WriteSignalHeader2(signalheader2, (int)signalstarts[i]);
                    if (result < 0)
                    {
                        return -1200 + result;
                    }

                    //write signal other info
                    result = WriteOtherInfo(sig.patientinfo, sig.measurementinfo, sig.signalinfo, signalheader2.header);
                    // The info block follows the signal header2 directly at the current position.
                    if (result < 0)
                    {
                        return -1300 + result;
                    }

                    //write channels data
                    uint[] channelstarts = new uint[signalheader2.header.channels];

                    // Channel starts are absolute positions, as in Write(DTSignal).
                    for (i1 = 0; i1 < sig.Size; i1++)
                    {
                        //save channel start position
                        channelstarts[i1] = (uint)fileStream.Position;

                        //write channel info
                        result = WriteChannel(sig.GetChannel(i1), signalheader2.header);
                        if (result < 0)
                        {
                            return -1400 + result;
                        }
                    }

                    //write channel starts
                    signalheader2.header.channels_start = (uint)fileStream.Position;
                    // signal_size covers everything from the signal's start to the end of its
                    // channel offset table: start 1000, channels_start 60000 and 3 channels give
                    // 59000 + 12 = 59012.
                    signalheader2.signal_size = (uint)((signalheader2.header.channels_start - signalstarts[i]) + sig.Size * (4));

                    // Rewriting at the recorded start updates channels_start and signal_size in
                    // place; WriteChannelStarts then seeks forward to append the table, which
                    // leaves the stream where the next signal begins.
                    result = WriteSignalHeader2(signalheader2, (int)signalstarts[i]);
                    if (result < 0)
                    {
                        return -1500 + result;
                    }

                    result = WriteChannelStarts(channelstarts, signalheader2.header);
                    if (result < 0)
                    {
                        return -1600 + result;
                    }
                }
            }

            //write signal starts
            header2.signals_start = (uint)fileStream.Position;

            // header2 is rewritten with the real start of the signal offset table, which follows
            // the last signal.
            result = WriteHeader2(header2);
            if (result < 0)
            {
                return -1700 + result;
            }

            // One 4-byte entry per signal slot, with zeros for any null signals.
            result = WriteSignalStarts(signalstarts, header2);
            if (result < 0)
            {
                return -1800 + result;
            }

            //update file header size
            dsfHeader.size = (uint)fileStream.Position;

            // The final size is the end of the signal offset table, recorded by rewriting the main
            // header in place.
            result = WriteHeader(dsfHeader);
            if (result < 0)
            {
                return -1900 + result;
            }

            return 1;
        }
    }
}
