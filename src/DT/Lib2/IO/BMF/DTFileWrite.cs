/*
 * Converts a DTMeasurement into XML, EDF, BMF or CSV and writes the result to one destination: a
 * storage file, a path or a caller-supplied stream. Setting any one of the three destination
 * properties clears or replaces the other two, so at most one source is used when a stream is
 * opened. Each Write method builds the whole payload in memory through a static converter and then
 * hands it to WriteFileData. WriteFileData opens the stream lazily through OpenStream, writes,
 * flushes and closes it, so no stream stays open after a write. Return codes are 1 for success, -1
 * for null or empty input and -2 when no stream could be opened.
 */
using System;
using System.IO;
using System.Threading.Tasks;



using GALRALIX.Lib.Core;
using GALRALIX.Lib.DO.Measurement;
using GALRALIX.Lib.IO;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.Lib.Utils.IO;


namespace GALRALIX.DT.Lib2.IO.BMF
{
    public class DTFileWrite {

        protected uint start;
        protected String fileName;
        
        protected IDSStorageFile file;
        /// <summary>
        /// Assigning a storage file also copies its FullPath into fileName, so FileName still
        /// reports the path and the BMF writers can stamp it; assigning null clears both.
        /// </summary>
        public IDSStorageFile File {
            get {
                return file;
            }
            set {
                file = value;
                fileName = file?.FullPath;
            }
        }
        
        /// <summary>
        /// Setting a path drops any storage file, so OpenStream falls back to opening by name
        /// through DSStorageUtils.
        /// </summary>
        public String FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
                file = null;
            }
        }
        protected Stream fileStream;

        /// <summary>
        /// A stream set here clears both file and name, so once CloseStream disposes it, OpenStream
        /// has nothing to reopen and WriteFileData returns -2 on the next call.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        public Stream FileStream {
            get {
                return fileStream;
            }
            set {
                fileStream = value;
                fileName = null;
                file = null;
            }
        }
        
        
        public DTFileWrite() {
        }
        
        public DTFileWrite(String f)
        {
            this.FileName = f;
        }
        public DTFileWrite(IDSStorageFile f)
        {
            this.File = f;
        }
        public DTFileWrite(Stream fs)
        {
            this.FileStream = fs;
        }
        /// <summary>
        /// Releases any stream still held when the object is collected, including one supplied
        /// through FileStream.
        /// </summary>
        ~DTFileWrite() {
            CloseStream();
        }


        /// <summary>
        /// Closes any current stream first, then opens for writing while letting others read; the
        /// storage file wins over the path, and with neither set it returns null.
        /// </summary>
        public virtual async Task<Stream> OpenStream() {
            CloseStream();
            if (File != null)
                fileStream = await File.OpenFile(FileAccess.Write, (int)FileShare.Read);
            else
                if (fileName == null)
                    return null;
                else fileStream = await DSStorageUtils.OpenFile(fileName, FileAccess.Write, (int)FileShare.Read);
            return fileStream;
        }
        
        /// <summary>
        /// Exceptions from Close are swallowed so that Dispose and the reset to null still run; the
        /// null is what WriteFileData checks to decide whether to open again.
        /// </summary>
        public virtual void CloseStream() {
            if (fileStream != null) {
                try
                {
                    fileStream.Close();
                }
                catch
                {
                }
                fileStream.Dispose();
                fileStream = null;
            }}
        
        
        /// <summary>
        /// Returns -1 for null data and -2 when no stream can be opened; a stream set through
        /// FileStream is used as is and is not reopened.
        /// </summary>
        public async Task<int> WriteFileData(byte[] file_data) {
            if (file_data == null)
                return -1;
            if (fileStream == null)
                fileStream = await OpenStream();
            if (fileStream == null)
                return -2;
            // The whole buffer goes out in one write, and the stream is closed right after, so
            // each call writes one complete payload and a later call reopens the destination.
            fileStream.Write(file_data, 0, file_data.Length);
            fileStream.Flush();
            CloseStream();
            return 1;
        }



        /// <summary>
        /// Returns an empty string for a null or empty measurement; otherwise wraps the patient and
        /// measurement blocks and every signal's XML in a single EVRALIO root element.
        /// </summary>
        public static String MeasurementToXML(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return "";
            String xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
            xml += "<EVRALIO>";
            // Both info blocks are written only when both are present, so a measurement with only
            // one of them gets no info section.
            if (measurement.measurementinfo != null && measurement.patientinfo != null)
            {
                DTMeasurement m = measurement;
                xml += m.patientinfo.ToXML();
                xml += m.measurementinfo.ToXML();
            }
            // Signals that are null or have no channels are skipped, but the loop index is still
            // passed to ToXML, so if signal 0 is empty the next one is still written as index 1.
            for (int i = 0; i < measurement.GetSize(); i++)
            {
                var s = measurement[i];
                if (s == null || s.GetChannelCount() <= 0)
                    continue;
                xml += s.ToXML(i);
            }
            xml += "</EVRALIO>";
            return xml;
        }

        /// <summary>
        /// The XML string is encoded as UTF-8, which matches the encoding declared in its prolog.
        /// </summary>
        public async Task<int> WriteXML(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return -1;
            String xml = DTFileWrite.MeasurementToXML(measurement);
            var data = System.Text.Encoding.UTF8.GetBytes(xml);
            return await WriteFileData(data);
        }




        /// <summary>
        /// Builds an EDF file from the first signal only: a fixed-width ASCII header followed by
        /// two bytes per sample. Each global field and each per-channel field is padded or cut by
        /// ToFixStringSize to its exact width. Returns null for a null or empty measurement, and
        /// also when the first signal yields no samples.
        /// </summary>
        public static byte[] MeasurementToEDF(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return null;
            int size = 0;
            // Version field, eight characters wide.
            String h = ToFixStringSize("0", 8);
            if (measurement.patientinfo != null && measurement.measurementinfo != null)
            {
                DTMeasurement m = measurement;
                // Patient field: first and last name joined by an underscore with spaces replaced,
                // then F when sex is 2 and M otherwise, then the birth date and the joined name
                // again, all cut to 80 characters.
                String s = m.patientinfo.fname + "_" + m.patientinfo.lname;
                s = s.Replace(" ", "_");
                s += " ";
                if (m.patientinfo.sex == 2)
                    s += "F ";
                else
                    s += "M ";
                s += m.patientinfo.birhtDate.ToString("dd.MMM.yyyy");
                s += (m.patientinfo.fname + "_" + m.patientinfo.lname).Replace(" ", "_");
                h += ToFixStringSize(s, 80);
                // Recording field holds "Startdate", the measurement date and the measurement
                // DBID, cut to 80 characters.
                s = "Startdate ";
                s += m.measurementinfo.date.ToString("dd.MMM.yyyy") + " ";
                s += m.measurementinfo.DBID;
                h += ToFixStringSize(s, 80);
                h += ToFixStringSize(m.measurementinfo.date.ToString("dd.MM.yy"), 8);
                h += ToFixStringSize(m.measurementinfo.date.ToString("T"), 8);
            }
            else
            {
                // Without both info blocks, the patient, recording, date and time fields are left
                // as blanks of the same widths, so every later field keeps its offset.
                h += ToFixStringSize("", 80);
                h += ToFixStringSize("", 80);
                h += ToFixStringSize("", 8);
                h += ToFixStringSize("", 8);
            }
            // Header-length field, filled with a placeholder here and overwritten once the real
            // header length is known.
            h += ToFixStringSize("768", 8);
            h += ToFixStringSize("", 44);
            // Only index 0 is visited, so any signals after the first never reach the EDF output.
            for (int k = 0; k < 1; k++)
            {
                var s = measurement[k];
                if (s == null || s.GetChannelCount() <= 0)
                    continue;
                // The whole recording is declared as a single data record.
                h += ToFixStringSize("1", 8); //" Datarecords";
                if (s.GetChannel(0) != null)
                {
                    // The record duration is channel 0's sample count times its XStep; for
                    // example, 1000 samples at 0.004 give 4.
                    var val = s.GetChannel(0).GetSize(0) * s.GetChannel(0).XStep;
                    h += ToFixStringSize(val + "", 8);
                }
                else
                    h += ToFixStringSize("", 8);
                // This counts only the channels that the per-channel blocks below keep, skipping
                // null or empty ones.
                int kept = 0;
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c != null && c.GetSize(0) > 0)
                        kept++;
                }
                // The channel count field must equal the number of per-channel entries written
                // below. Each of those loops applies the same null-or-empty skip, which keeps the
                // field blocks aligned.
                h += ToFixStringSize(kept + "", 4);
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // An empty or null channel name falls back to the name DTDefinitions derives
                    // from the channel's category and type.
                    if ((c.name ?? "") != "")
                        h += ToFixStringSize(c.name ?? "", 16);
                    else
                        h += ToFixStringSize(DTDefinitions.GetChannelNameStatic(c.ch_cattype, c.ch_type1) ?? "", 16);
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Transducer field, left blank at 80 characters per channel.
                    h += ToFixStringSize("", 80); //" SignalsType key0=value1 key1=value2...";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // The physical unit comes from the channel's VLabel.
                    h += ToFixStringSize(c.VLabel ?? "", 8); //" physidal Units";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    h += ToFixStringSize(c.Min + "", 8); //" physidal Mines";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    h += ToFixStringSize(c.Max + "", 8); //" physidal Maxes";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Every channel declares 0 as its digital minimum.
                    h += ToFixStringSize("" + 0, 8); //" digital Mines ";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Digital maximum is the value range divided by VStep, e.g. Min 0, Max 10,
                    // VStep 0.5 gives 20; a zero VStep gives an infinite or NaN text.
                    h += ToFixStringSize(((c.Max - c.Min) / c.VStep) + "", 8); //" digital Maxes ";
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Prefiltering field, left blank at 80 characters per channel.
                    h += ToFixStringSize("", 80);
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Because there is one data record, samples per record equals the channel's
                    // total sample count, and size sums these counts to size the data area.
                    h += ToFixStringSize(c.GetSize(0) + "", 8); //" Signals Size";
                    size += (int)c.GetSize(0);
                }
                for (int i = 0; i < s.GetChannelCount(); i++)
                {
                    var c = s.GetChannel(i);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    // Reserved field, 32 characters per channel. Each kept channel thus adds
                    // 16+80+8+8+8+8+8+80+8+32 = 256 header bytes.
                    h += ToFixStringSize("", 32);
                }
            }
            // No kept samples means no data area, so no file is produced.
            if (size <= 0)
                return null;
            if (h == "")
                return null;
            // The fixed global fields take 8+80+80+8+8 = 184 characters, so the header-length
            // field sits at offsets 184–191 and is replaced with the real length. For example, one
            // channel gives 256 + 256 = 512.
            h = h.Substring(0, 184) + ToFixStringSize(h.Length + "", 8) + h.Substring(192);
            var header = System.Text.Encoding.ASCII.GetBytes(h);
            // The buffer holds the ASCII header plus two bytes for every sample counted in size.
            var d = new byte[(header.Length + size * 2)];
            int total = 0;
            for (int i = 0; i < header.Length; i++)
            {
                d[total] = header[i];
                total++;
            }
        // Samples are appended one channel after another, with the same skip rule as the header,
        // so the data order matches the channel labels.
        for (int i = 0; i < 1; i++)
            {
                var s = measurement[i];
                if (s == null || s.GetChannelCount() <= 0)
                    continue;
                for (int j = 0; j < s.GetChannelCount(); j++)
                {
                    var c = s.GetChannel(j);
                    if (c == null || c.GetSize(0) <= 0)
                        continue;
                    for (int k = 0; k < c.GetSize(0); k++)
                    {
                        // Each sample is cast to int and only the first two bytes of its
                        // BitConverter encoding are kept. On a little-endian host these are the
                        // low 16 bits, so values beyond the 16-bit range wrap.
                        byte[] b = BitConverter.GetBytes((int)(c[k]));
                        d[total] = b[0];
                        d[total + 1] = b[1];

                        total += 2;
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// When the converter returns null, WriteFileData turns it into -1, so an empty first
        /// signal reports the same code as an empty measurement.
        /// </summary>
        public async Task<int> WriteEDF(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return -1;
            var edf = MeasurementToEDF(measurement);
            return await WriteFileData(edf);
        }

        /// <summary>
        /// Null becomes empty, longer text is cut to k characters and shorter text is right-padded
        /// with spaces; for example, ("768", 8) gives "768" followed by five spaces.
        /// </summary>
        public static String ToFixStringSize(String s, int k)
        {
            if (s == null)
                s = "";
            if (s.Length > k)
                s = s.Substring(0, k);
            if (s.Length < k)
            {
                int n = k - s.Length;
                for (int i = 0; i < n; i++)
                    s += " ";
            }
            return s;
        }

        /// <summary>
        /// Produces exactly the same output as WriteEDF.
        /// </summary>
        public async Task<int> WriteEDFPlus(DTMeasurement measurement) {//not implemented
            return await WriteEDF(measurement);}

        /// <summary>
        /// Each call creates a fresh DTQFile to do the conversion, so no converter state is shared
        /// between calls.
        /// </summary>
        public static async Task<byte[]> MeasurementToBMF(DTMeasurement measurement)
        {


            var qfile = new DTQFile();
            return await qfile.MeasurementToBMF(measurement);
        }

        public static byte[] MeasurementToBMF01(DTMeasurement measurement)
        {
            var qfile = new DTQFile();
            return qfile.MeasurementToBMF01(measurement);
        }

        /// <summary>
        /// A null BMF payload reaches WriteFileData and comes back as -1. After a successful write,
        /// the path is recorded on the measurement info and on each signal's info, so the data
        /// records where it was saved.
        /// </summary>
        public async Task<int> WriteBMF(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return -1;
            int res = 0;


            var BMF = await MeasurementToBMF(measurement);
            res = await this.WriteFileData(BMF);
            
            if (res <= 0)
                return res;
            // The path is recorded only when FileName is non-empty, which is true after File or
            // FileName was set, but not after a stream was supplied through FileStream.
            if (measurement?.measurementinfo != null && FileName?.IsNotEmpty() == true)
            {
                measurement.measurementinfo.fileName = FileName;
                for (int i = 0; i < measurement.Size; i++)
                {
                    if (measurement.GetSignal(i)?.measurementinfo != null)
                        measurement.GetSignal(i).measurementinfo.fileName = FileName;
                }
            }
            return res;
        }


        /// <summary>
        /// Writes synchronously through System.IO.File.WriteAllBytes using only FileName, bypassing
        /// the storage file and any supplied stream.
        /// </summary>
        public int WriteBMFSync(DTMeasurement measurement)
        {
            var qfile = new DTQFile();
            var BMF = qfile.MeasurementToBMF01(measurement);
            int res = -1;
            
            if (BMF!=null)
            {
                // Any exception, including one from a null or invalid FileName, is swallowed and
                // leaves the result at -1, as does a null payload.
                try
                {
                    System.IO.File.WriteAllBytes(FileName, BMF);
                    res = 1;
                }
                catch { }
            }
            if (res <= 0)
                return res;
            if (measurement?.measurementinfo != null && FileName?.IsNotEmpty() == true)
            {
                measurement.measurementinfo.fileName = FileName;
                for (int i = 0; i < measurement.Size; i++)
                {
                    if (measurement.GetSignal(i)?.measurementinfo != null)
                        measurement.GetSignal(i).measurementinfo.fileName = FileName;
                }
            }
            return res;
        }


        public async Task<int> WriteSCP(DTMeasurement measurement)
        {
            return -1;
        }


        /// <summary>
        /// Returns an empty string for a null or empty measurement. Otherwise it writes an optional
        /// "file info" section of key:value pairs. For each non-empty signal it then writes a
        /// "signal" line and a property line, and for each non-empty channel a property block
        /// followed by a "channel data" line of comma-joined samples.
        /// </summary>
        public static String MeasurementToCSV(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return "";

            string csv = "";
            if (measurement.patientinfo != null && measurement.measurementinfo != null)
            {
                DTMeasurement m = measurement;
                String s = "";
                s += "file info\n";
                s += "lname:" + m.patientinfo.lname + ",fname:" + m.patientinfo.fname + ",";
                s += "address:" + m.patientinfo.address + ",profession:" + m.patientinfo.profession + ",organization:" + m.patientinfo.organization + ",department:" + m.patientinfo.department + ",";
                s += "patientcomment1:" + m.patientinfo.patientcomment1 + ",resultcomment1:" + m.measurementinfo.resultcomment1 + ",resultcomment2:" + m.measurementinfo.resultcomment2 + ",resultcomment3:" + m.measurementinfo.resultcomment3 + ",resultcomment4:" + m.measurementinfo.resultcomment4 + ",resultcomment5:" + m.measurementinfo.resultcomment5 + ",";
                // The measurement date is emitted twice: once in the default DateTime text form,
                // and once assembled as day/month/year hour:minute.
                s += "age:" + m.patientinfo.age + ",birthdate:" + m.patientinfo.birhtDate + ",date:" + m.measurementinfo.date + ",duration:" + m.measurementinfo.duration + ",test:" + (int)(m.measurementinfo.test) + ",test1:" + m.measurementinfo.test1 + ",test2:" + m.measurementinfo.test2 + ",type:" + m.measurementinfo.type + ",sex:" + m.patientinfo.sex + ",weight:" + m.patientinfo.weight + ",height:" + m.patientinfo.height + ",traininglevel:" + m.patientinfo.traininglevel + ",vo2max:" + m.patientinfo.vo2max + ",date:" + m.measurementinfo.date.Day + "/" + m.measurementinfo.date.Month + "/" + m.measurementinfo.date.Year + " " + m.measurementinfo.date.Hour + ":" + m.measurementinfo.date.Minute + ",";
                s += "mrn:" + m.patientinfo.mrn + ",idn:" + m.patientinfo.idn + ",whenisdone:" + m.measurementinfo.whenisdone + ",patientcondition:" + m.measurementinfo.patientcondition + ",patientcondition1:" + m.measurementinfo.patientcondition1 + ",patientcode:" + m.patientinfo.DBID + ",sessioncode:" + m.measurementinfo.sessioncode + ",usercode:" + m.patientinfo.usercode + ",resultcode:" + m.measurementinfo.DBID + ",userprofile:" + m.patientinfo.userprofile + ",";
                s += "param:" + m.measurementinfo.param + ",param1:" + m.measurementinfo.param1 + ",doctorcomments:" + m.measurementinfo.doctorcomments + ",collectoptions:" + m.measurementinfo.collectoptions + ",testprocedure:" + m.measurementinfo.testprocedure + ",options:" + m.measurementinfo.options;

                s += "\n";
                csv += s;
            }

            for (int i = 0; i < measurement.GetSize(); i++)
            {
                var signal = measurement[i];
                if (signal == null || signal.GetChannelCount() <= 0 )
                    continue;
                // Signal and channel labels use their original indices, so skipped entries leave
                // gaps such as signal0 followed by signal2.
                csv = csv + "signal" + i.ToString() + "\n";
                csv = csv + "name:" + signal.name + ",type:" + signal.type + ",test:" + (int)(signal.test) + ",test1:" + signal.test1 + ",test2:" + signal.test2 + ",size:" + signal.Size + "\n";
                for (int j = 0; j < signal.GetChannelCount(); j++)
                {
                    var channel = signal.GetChannel(j);
                    if (channel == null || channel.GetSize(0) <= 0 )
                        continue;
                    String s = "";
                    s += "channel" + j + "\n";

                    s += "name:" + channel.name + ",type:" + (int)(channel.ch_cattype) + ",type1:" + channel.ch_type1 + ",type2:" + channel.ch_type2 + ",mode:" + channel.mode + ",size:" + channel.GetSize(0) + ",nb:" + j + ",";
                    s += "data_type:" + (int)(channel.data_type) + ",data_type1:" + channel.data_type1 + ",data_type2:" + channel.data_type2 + ",frequency:" + channel.frequency + ",bit:" + channel.bit + ",view_type:" + channel.view_type + ",view_type1:" + channel.view_type1 + ",pos:" + channel.pos + ",";
                    s += "XStep:" + channel.XStep + ",XStart:" + channel.XStart + ",XLabel:" + channel.XLabel + ",XSize:" + channel.XSize + ",";
                    s += "YStep:" + channel.YStep + ",YStart:" + channel.YStart + ",YLabel:" + channel.YLabel + ",YSize:" + channel.YSize + ",";
                    s += "ZStep:" + channel.ZStep + ",ZStart:" + channel.ZStart + ",ZLabel:" + channel.ZLabel + ",ZSize:" + channel.ZSize + ",";
                    s += "VStep:" + channel.VStep + ",VStart:" + channel.VStart + ",VLabel:" + channel.VLabel + ",VSize:" + channel.VSize + ",";
                    s += "Min:" + channel.Min + ",Max:" + channel.Max + ",invalid_value:" + channel.invalid_value + ",invalid_min:" + channel.invalid_min + ",invalid_max:" + channel.invalid_max + ",param:" + channel.param + ",";
                    s += "filters_high_pass:" + channel.filters_high_pass + ",filters_low_pass:" + channel.filters_low_pass + ",filters_notch:" + channel.filters_notch + ",";
                    s += "sensor_type:" + channel.sensor_type + ",sensor_type1:" + channel.sensor_type1 + ",source_type:" + channel.source_type + ",amplification:" + channel.amplification + "\n";

                    csv += s;
                    DSStringBuilder sb = new DSStringBuilder();

                    for (int k = 0; k < channel.GetSize(0); k++)
                    {
                        if (k != 0)
                            sb.Append(",");
                        // Modes 0 to 4 all append the raw sample; for any other mode only the
                        // separating commas are written.
                        if (channel.mode==0 || channel.mode==1 || channel.mode==4)
                            sb.Append(channel[k]);
                        else if (channel.mode == 2)
                            sb.Append(channel[k]);
                        else if (channel.mode == 3)
                            sb.Append(channel[k]);
                    }
                    csv = csv + "channel data\n" + sb + "\n";
                }
            }
            return csv;
        }

        /// <summary>
        /// The CSV text is encoded as UTF-8 and sent through the same single-write path as the
        /// other formats.
        /// </summary>
        public async Task<int> WriteCSV(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
                return -1;
            String CSV = DTFileWrite.MeasurementToCSV(measurement);
            var data = System.Text.Encoding.UTF8.GetBytes(CSV);
            return await WriteFileData(data);
        }
    }
}
