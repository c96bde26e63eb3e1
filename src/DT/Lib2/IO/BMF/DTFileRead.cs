/*
 * Loads biomedical recordings into DTMeasurement objects from several formats: EDF, a tag-based
 * XML layout, WAV audio, WFDB header and data pairs, WFDB annotation streams, and BMF and QHW
 * files that are handed to DTQFile. An instance holds one input source, which is a storage file
 * object, a path or URL, or an already open stream. The Read* methods pull the whole source into a
 * byte array through ReadFileData and pass it to a parser. The static From* methods work on byte
 * arrays alone and need no instance. The XML parsers are instance methods because they share the
 * xmlnode_position field, which every GetXMLNode call overwrites with the position of the node it
 * found.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;

namespace GALRALIX.DT.Lib2.IO.BMF
{
	/// <summary>
	/// Keeps its source in three fields that the setters hold apart: setting File also sets
	/// fileName from the file's path, setting FileName drops the file object, and setting
	/// FileStream drops both. The other two setters do not clear an open stream, and ReadFileData
	/// reads any stream it still holds before opening anything new. Each read closes the stream at
	/// its end, so a stream handed in through FileStream is disposed after one read.
	/// </summary>
	public class DTFileRead
	{
		protected uint start = 0;
		protected string fileName = null;
		protected IDSStorageFile file = null;
		protected Stream fileStream = null;
		NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
		/// <summary>
		/// Start offset of the node most recently returned by GetXMLNode or GetXMLNode1, written
		/// through their out parameter. The node loops read it right after each search and before
		/// parsing the node, because nested parsing calls GetXMLNode again and overwrites it.
		/// </summary>
		public int xmlnode_position = 0;
		//
		public enum WFDBAnnotations { NOTQRS=0, NORMAL=1, LBBB=2, RBBB=3, ABERR=4, PVC=5, FUSION=6, NPC=7, APC=8, SVPB=9, VESC=10,	NESC=11, PACE=12, UNKNOWN=13, NOISE=14, ARFCT=16, STCH=18,	TCH=19, SYSTOLE=20, DIASTOLE=21, NOTE=22,	MEASURE=23, PWAVE = 24, BBB=25, PACESP =26, TWAVE = 27, RHYTHM=28, UWAVE=29, LEARN=30, FLWAV=31, VFON=32, VFOFF=33, AESC=34, SVESC=35, LINK=36, NAPC=37, PFUS=38,  WFON=39, PQ=39, WFOFF=40, JPT=40, RONT=41,	ACMAX=49 };
		public IDSStorageFile File
		{ 
			get { return file; }
			set
			{ 
				file = value;
				// Keeps fileName in step with the file object, so the URL check in ReadFileData
				// and the BMF readers see the file's full path; a null file clears the name as
				// well.
				fileName = (file != null) ? file.FullPath : null;
			}
		}
		public string FileName 
		{ 
			get { return fileName; } 
			set 
			{
				// Dropping the file object makes OpenStream open fileName by path, since
				// OpenStream prefers the file object whenever one is set.
				file = null;
				fileName = value;
			} 
		}
		//
		[System.ComponentModel.Bindable(false)]
		public Stream FileStream 
		{ 
			get { return fileStream; } 
			set 
			{ 
				fileStream = value; 
				// With both path sources cleared, this stream is the only source left; once a read
				// has closed it, OpenStream has nothing to open and returns null.
				fileName = null; 
				file = null;
			} 
		}

		public DTFileRead() { }
		/// <summary>
		/// Going through the property fills fileName from the file at construction, as the setter
		/// does.
		/// </summary>
		public DTFileRead(IDSStorageFile f)
		{
			this.File = f;
		}
		public DTFileRead(string f)
		{
			this.FileName = f;
		}
		/// <summary>
		/// The finalizer releases a stream that was opened but never read and closed through
		/// ReadFileData.
		/// </summary>
		~DTFileRead() 
		{
			CloseStream(); 
		}
		//
		public virtual async Task<Stream> OpenStream()
		{
			// Any stream already held is closed first, so repeated calls never leave an earlier
			// stream open; this also closes a stream that was assigned through FileStream.
			CloseStream();
			if (file != null)
			{
				// The storage file object wins over a plain path when both are set, and the File
				// setter makes both set at once.
				fileStream = await file.OpenFile(FileAccess.Read, 1);
			}
			else
			{
				// With no file object and no path there is nothing to open, and fileStream stays
				// null after the CloseStream call above.
				if (fileName == null) return null;
				fileStream = await DSStorageUtils.OpenFile(fileName, FileAccess.Read, 1);
			}
			// The stream is returned and also kept in fileStream, so CloseStream can release it
			// later.
			return fileStream;
		}
		public virtual void CloseStream()
		{ 
			// Once the field has been set to null, further calls do nothing.
			if(fileStream != null)
			{ 
				// An error from Close is swallowed so that Dispose and the null assignment still
				// run; otherwise a failing close would leave the field holding a broken stream.
				try 
				{ 
					fileStream.Close (); 
				} 
				catch(Exception) 
				{ 
					;
				}
				fileStream.Dispose();
				fileStream = null;
			}
		}
		//
		public async Task<byte []> ReadFileData(long totalBytes=-1)
		{
			// A name starting with http is downloaded and returned whole, bypassing the stream
			// handling and ignoring totalBytes.
			if (fileName!=null && fileName.IndexOf("http")==0)
			{
				return await DSWeb.ReadURLDataAsync(fileName, null, null, 0);
			}

			// A stream already held, for example one set through FileStream, is read as it is;
			// otherwise a stream is opened from the file object or the path.
			if (fileStream == null) fileStream = await OpenStream();
			if(fileStream == null) return null;

			// A negative totalBytes, the default, means read the whole source, sized from the
			// stream's Length, which requires a seekable stream.
			if (totalBytes < 0)
			{
				totalBytes = 0;
				if (fileStream != null)
				{
					totalBytes = fileStream.Length;
				}
				else
				if (file != null)
				{
					totalBytes = (new FileInfo(file.FullPath)).Length;
				}
				else
				if (fileName != null)
				{
					totalBytes = (new FileInfo(fileName)).Length;
				}
			}
			// An empty source, or an explicit size of zero, returns null rather than an empty
			// array, and the stream is released before returning.
			if(totalBytes <= 0) 
			{ 
				CloseStream();
				return null;
			}
			// An explicit totalBytes larger than the source keeps the buffer at that size and
			// leaves the unread tail as zero bytes; ReadBMF_Header asks for 2048 bytes this way.
			byte []data_bytes = new byte[totalBytes];
			// Stream.Read may return fewer bytes than asked, so the loop keeps reading until the
			// buffer is full or a read returns 0 at end of stream. Example: a 10000-byte file
			// delivered in chunks of 4096, 4096 and 1808 bytes ends with n = 10000.
			int n = 0, r;
			while (n < totalBytes && (r = fileStream.Read(data_bytes, n, (int)totalBytes - n)) > 0) n += r;
			// The stream is closed after each read, so the next Read* call reopens the source from
			// its start.
			CloseStream();
			return data_bytes;
		}
		//
		//
		//
		public static DTMeasurement MeasurementFromEDF(byte []data)
		{
			// Very short input is rejected here; the header-size checks below are what make sure
			// the first 256 bytes and all per-channel fields exist.
			if (data==null || data.Length<=200)
				return null;
			// The first byte must be 48, the ASCII digit 0 that EDF writes at the start of its
			// version field.
			if (data[0] != 48) return null;

			string s="";
			//
			// https://www.edfplus.info/2015/08/
			int edf_hedersize=DSConvert.ToInt(System.Text.Encoding.ASCII.GetString(data, 184, 8).Trim(), 0);
			// The header length is an 8-character ASCII number at offset 184; it must be at least
			// 200 and must not exceed the data length.
			if (edf_hedersize<200 || edf_hedersize>data.Length) return null;
			// The channel count is a 4-character field at offset 252 and is limited to 1..30
			// channels.
			int edf_channels=DSConvert.ToInt(System.Text.Encoding.ASCII.GetString(data, 252, 4).Trim(), 0);
			if (edf_channels <1 || edf_channels>30) return null;
			// EDF stores a 256-byte fixed part plus 256 header bytes per channel, so 4 channels
			// need a header of at least 256 + 4*256 = 1280 bytes; this check keeps every Substring
			// on the header string below in range.
			if (edf_hedersize < 256 + edf_channels * 256) return null;
			// The header is decoded as ASCII once; every field below is a fixed-width slice of
			// this string, trimmed of its space padding.
			s=System.Text.Encoding.ASCII.GetString(data, 0, edf_hedersize);
			//
			DTMeasurement measurement = new DTMeasurement(1);
			DTSignal s1 = new DTSignal();
			measurement[0] = s1;
			if (s1.patientinfo == null) s1.patientinfo = new DTPatientInfo();
			if (s1.measurementinfo == null) s1.measurementinfo = new DTMeasurementInfo();
			if (s1.signalinfo == null) s1.signalinfo = new DTSignalInfo();
			s1.measurementinfo.test = DTTestType.VitalSign;
			s1.signalinfo.test = s1.measurementinfo.test;
			measurement.patientinfo = s1.patientinfo;
			measurement.measurementinfo = s1.measurementinfo;
			//
			int start=8;
			// The 80-character patient field is split on single spaces and read by position: the
			// first token becomes both last name and DBID, the second sets sex to 2 for F and
			// otherwise to 1, the third gives the birth date, and a fourth token of two or more
			// characters replaces the last name.
			string patient_info=s.Substring(start, 80).Trim();
			if (patient_info!="")
			{
				string []ss=patient_info.Split(' ');
				if (ss!=null && ss.Length>=1)
				{
					s1.patientinfo.lname=ss[0];
					s1.patientinfo.DBID=ss[0];
				}
				if (ss!=null && ss.Length>=2)
				{
					s1.patientinfo.sex=1;
					if (ss[1]=="M") s1.patientinfo.sex=1;
					if (ss[1]=="F") s1.patientinfo.sex=2;
				}
				if (ss!=null && ss.Length>=3 && ss[2]!=null && ss[2].Length>=11)		// DD-MMM-YYYY
				{
					// For a date text of 11 or more characters, the year comes from characters
					// 7-10 and the day from characters 0-1, and the month is set to 1 whatever the
					// text holds. The DateTime constructor throws when these numbers do not form a
					// valid date, and nothing here catches it.
					s1.patientinfo.birhtDate = (DSDateTime)new DateTime(DSConvert.ToInt(ss[2].Substring(7, 4)), 1, DSConvert.ToInt(ss[2].Substring(0, 2)));
				}
				else
				if (ss!=null && ss.Length>=3 && ss[2]!=null && ss[2].Length==10)
				{
					// A 10-character date text takes the year from characters 6-9 and the day from
					// character 0 alone, again with month 1.
					s1.patientinfo.birhtDate = (DSDateTime)new DateTime(DSConvert.ToInt(ss[2].Substring(6, 4)), 1, DSConvert.ToInt(ss[2].Substring(0, 1)));
				}
				if (ss!=null && ss.Length>=4 && ss[3]!=null && ss[3].Length>1)
				{
					s1.patientinfo.lname=ss[3];
				}
			}
			start=start+80;
			string recording_info=s.Substring(start, 80).Trim();
			start=start+80;

			// Start date and start time are read as one 16-character slice: day at 0-1, month at
			// 3-4, a two-digit year at 6-7 added to 2000, hour at 8-9 and minute at 11-12; the
			// seconds at 14-15 are dropped.
			string dateinfo =s.Substring(start, 16).Trim();
			// dd.mm.yyhh.mm.ss
			if (dateinfo!="" && dateinfo!=null && dateinfo.Length>=16)
			{
				s1.measurementinfo.date=new DSDateTime(2000 + DSConvert.ToInt(dateinfo.Substring(6, 2)), DSConvert.ToInt(dateinfo.Substring(3, 2)), DSConvert.ToInt(dateinfo.Substring(0, 2)), DSConvert.ToInt(dateinfo.Substring(8, 2)), DSConvert.ToInt(dateinfo.Substring(11, 2)), 0, 0);
				s1.signalinfo.date=s1.measurementinfo.date;
			}
			start=start+16;

			// Skips the 8-character header length field, which was read above.
			start=start+8;

			// Skips the 44 reserved bytes, which leaves start at offset 236, where the record
			// count begins.
			start=start+44;
			int nrecords=DSConvert.ToInt(s.Substring(start, 8).Trim(), 0);
			start=start+8;
			int nduration=DSConvert.ToInt(s.Substring(start, 8).Trim(), 0);
			start=start+8;
			// Skips the 4-character channel count read earlier; start is now 256, the first
			// per-channel field.
			start=start+4;
			// Zero records is accepted and gives empty channels, but a record duration of zero or
			// less is rejected because the per-record sample count is divided by it below.
			if (nrecords < 0 || nduration <= 0) return null;
			// Counts the 16-bit samples of all channels together after the header. It caps each
			// channel's buffer, so a header that claims more records than the file holds does not
			// size buffers past the data. Example: 3000 bytes after the header give 1500 samples.
			int available_samples = (data.Length - edf_hedersize) / 2;

			// names of the channels
			for (int i=0; i<edf_channels; i++)
			{
				DTChannel channel = new DTChannel();
				// Channels are added in header order, so GetChannel(i) below returns the channel
				// of the i-th header column.
				s1.AddChannel(channel, false);

				// Labels are classified by substring in a fixed order (ECG, then EOG, then EEG,
				// then EMG), so a label containing both ECG and EEG counts as ECG. Three exact EEG
				// labels are reclassified and renamed as ECG or EOG channels.
				channel.name = s.Substring(start, 16).Trim();
				channel.ch_cattype=DTChCatType.Unknown;
				channel.ch_type1=0;
				if (channel.name.IndexOf("ECG") >= 0 || channel.name == "EEG 24A-24R")
				{
					channel.ch_cattype=DTChCatType.ECG;
					if(channel.name=="EEG 24A-24R") channel.name="ECG";
				}
				else
				if (channel.name.IndexOf("EOG") >= 0 || channel.name == "EEG 061" || channel.name =="EEG 062")
				{
					channel.ch_cattype=DTChCatType.EOG;
					if(channel.name=="EEG 062") channel.name="EOG1";
					if(channel.name=="EEG 061") channel.name="EOG2";
				}
				else
				if (channel.name.IndexOf("EEG") >= 0)
				{
					channel.ch_cattype=DTChCatType.EEG;
				}
				else
				if (channel.name.IndexOf("EMG") >= 0)
				{
					channel.ch_cattype=DTChCatType.EMG;
				}
				start=start+16;
			}
			// transducer types
			for (int i=0; i<edf_channels; i++)
			{
				// Transducer type fields, 80 characters per channel, are skipped.
				start=start+80;
			}
			// physical dimension, physical min and max
			for (int i=0; i<edf_channels; i++)
			{
				// The physical dimension text becomes the channel's value-axis label.
				s1.GetChannel(i).VLabel = s.Substring(start, 8).Trim();
				start=start+8;
			}
			for (int i=0; i<edf_channels; i++)
			{
				s1.GetChannel(i).Min = DSConvert.ToDouble(s.Substring(start, 8).Trim());
				start=start+8;
			}
			for (int i=0; i<edf_channels; i++)
			{
				s1.GetChannel(i).Max = DSConvert.ToDouble(s.Substring(start, 8).Trim());
				start=start+8;
			}
			//
			int []dim_dig_min = new int[edf_channels];
			for (int i=0; i<edf_channels; i++)
			{
				dim_dig_min[i] =DSConvert.ToInt(s.Substring(start, 8).Trim());
				start=start+8;
			}
			int []dim_dig_max = new int[edf_channels];
			for (int i=0; i<edf_channels; i++)
			{
				dim_dig_max[i] =DSConvert.ToInt(s.Substring(start, 8).Trim());
				start=start+8;
			}
			for (int i=0; i<edf_channels; i++)
			{
				DTChannel channel = s1.GetChannel(i);
				// Stored integers are mapped linearly onto the physical range: VStep is the
				// physical span over the digital span, and VStart is the physical value of digital
				// zero. Example: physical -3200..3200 with digital -32768..32767 gives VStep
				// 6400/65535, about 0.09766, and VStart -3200 + 32768*0.09766, about 0.0488.
				if (dim_dig_max[i]-dim_dig_min[i]>0 && channel.Max-channel.Min>0)
				{
					channel.VStart=channel.Min - dim_dig_min[i] * (channel.Max - channel.Min) / (dim_dig_max[i] - dim_dig_min[i]);
					channel.VStep=(channel.Max - channel.Min) / (dim_dig_max[i] - dim_dig_min[i]);
				}
				else
				{
					// When either span is zero or negative, samples are kept as raw integers with
					// step 1 and no offset.
					channel.VStart=0;
					channel.VStep=1;
				}
			}
			// Prefiltering fields, 80 characters per channel, are skipped.
			for (int i=0; i<edf_channels; i++)
			{
				start=start+80;
			}
			// Samples in each record
			for (int i=0; i<edf_channels; i++)
			{
				// A channel's samples per data record, divided by the record duration, give its
				// sampling rate. Example: 256 samples in 1-second records give 256 Hz and a time
				// step of 1/256 s.
				int dim_size_in_rec =DSConvert.ToInt(s.Substring(start, 8).Trim());
				// A negative sample count rejects the whole file.
				if (dim_size_in_rec < 0) return null;
				DTChannel channel = s1.GetChannel(i);
				channel.frequency=(double)dim_size_in_rec/nduration;
				channel.XStart=0;
				channel.XStep=1.0/channel.frequency;
				channel.XLabel="s";
				// The buffer holds every sample the header promises, nrecords times the per-record
				// count, multiplied in long so the product cannot overflow int, but never more
				// than the samples present after the header.
				channel.initData((int)Math.Min((long)nrecords * dim_size_in_rec, (long)available_samples));
				// Samples are stored as 16-bit integers, the width EDF uses, and are scaled
				// through the VStart and VStep set above.
				channel.DataType = DSDataType.Int16;
				channel.ZStep=1;
				start=start+8;
			}
			// The 32 reserved bytes per channel are skipped; the line after the loop then sets
			// start explicitly from the header length field.
			for (int i=0; i<edf_channels; i++)
			{
				start=start+32;
			}
			// data
			start=edf_hedersize;
			// Data records follow one another, and inside each record every channel's block
			// follows the previous channel's block. Example: with 2 channels of 256 and 128
			// samples per record, a record is 256*2 + 128*2 = 768 bytes, with channel 1's samples
			// starting 512 bytes into it.
			for (int j=0; j<nrecords; j++)
			{
				for (int i=0; i<edf_channels; i++)
				{
					DTChannel chan=s1.GetChannel(i);
					// For each record they are first the channel 1 data, next the channel 2 data, up to the last channel.
					int ndig=(int)Math.Round(nduration * chan.frequency);
					for (int k=0; k<ndig; k++)
					{
						// Truncated data ends this channel's block early; the remaining channels
						// and records still loop but find no bytes either, so their samples are
						// left unwritten.
						if (data.Length<start+2) break;
						// EDF samples are two-byte little-endian integers; BitConverter reads them
						// in machine byte order, which matches on little-endian platforms.
						double d=(int)BitConverter.ToInt16(data, start);
						// Record j of this channel starts at index j*ndig, so the per-record
						// blocks join into one continuous series.
						chan[j * ndig + k] = d;
						start=start+2;
					}

				}
			}
			//
			int nedf=0;
			int n_ecg=0;
			for (int i=0; i<s1.Size; i++)
			{
				if (s1!=null && s1[i]?.ch_cattype==DTChCatType.EEG) nedf++;
				if (s1!=null && s1[i]?.ch_cattype==DTChCatType.ECG) n_ecg++;
			}
			// Any EEG channel turns the whole recording into an EEG test; otherwise it stays a
			// vital-sign test.
			if (nedf>0)
			{
				s1.measurementinfo.test=DTTestType.EEG;
				s1.signalinfo.test=s1.measurementinfo.test;
			}
			return measurement;
		}

		/// <summary>
		/// Any failed header check in the parser shows as a null result, the same as an empty or
		/// unreadable source.
		/// </summary>
		public async Task<DTMeasurement> ReadEDF()
		{
			byte []data=await ReadFileData();
			if (data == null || data.Length == 0) return null;
			return DTFileRead.MeasurementFromEDF(data);
		}
		/// <summary>
		/// EDF+ files go through the same parser; an annotation channel is read as an ordinary
		/// 16-bit channel.
		/// </summary>
		public async Task<DTMeasurement> ReadEDFPlus()
		{
			return await ReadEDF();
		}
		//
		public async Task<DTMeasurement> ReadSCP()
		{
			return null;
		}
//
		public DTMeasurement MeasurementFromXML(byte[] data)
		{
			// The bytes are decoded as UTF-8 over their full length before the string parser runs.
			string s=DSConvert.GetUTF8String(data, 0, data.Length);
			return MeasurementFromXML(ref s);
		}
		public DTMeasurement MeasurementFromXML(ref string xml_data)
		{
			// patient info
			DTPatientInfo patientinfo = new DTPatientInfo();
			DTMeasurementInfo measurementinfo = new DTMeasurementInfo();
			// The first patient_info and measurement_info elements found from the start of the
			// whole document are taken, which can be elements nested inside a measurement.
			string content = GetXMLNodeContent("patient_info", ref xml_data, 0);
			GetPatientInfoByXML(ref patientinfo, ref content);
			content="";
			content = GetXMLNodeContent("measurement_info", ref xml_data, 0);
			GetMeasurementInfoByXML(ref measurementinfo, ref content);
			content="";
			//
			DSArrayList<DTMeasurement> measurements = GetMeasurementsByXML(ref xml_data);
			// Null is returned when no measurement element yields a measurement with a positive
			// size.
			if (measurements == null || measurements.Count <= 0)
				return null;

			for(int i = 0; i < measurements.Count; i++)
			{
				DTMeasurement measurement = (DTMeasurement)measurements[i];
				if(measurement != null)
				{
					// The first measurement always takes the document-level info objects and loses
					// its own; later measurements take them only when they have none.
					if(i == 0 || measurement.patientinfo == null) 
					{
						measurement.patientinfo = patientinfo;
					}
					// A later measurement also takes the document-level measurement info when its
					// test value is zero or less.
					if(i == 0 || measurement.measurementinfo == null || measurement.test <= 0) 
					{
						measurement.measurementinfo = measurementinfo;
					}
				}
			}
			// Only the first measurement is returned, although every measurement element is
			// parsed.
			return (DTMeasurement)measurements[0];
		}

		public DTSignal[] SignalsFromXML(ref string xml_data)
		{
			// patient info
			DTPatientInfo patientinfo = new DTPatientInfo();
			DTMeasurementInfo measurementinfo = new DTMeasurementInfo();
			string content = GetXMLNodeContent("patient_info", ref xml_data, 0);
			GetPatientInfoByXML(ref patientinfo, ref content);
			content="";
			content = GetXMLNodeContent("measurement_info", ref xml_data, 0);
			GetMeasurementInfoByXML(ref measurementinfo, ref content);
			content="";
			//
			DSArrayList<DTSignal> signals = GetSignalsByXML(ref xml_data, patientinfo, measurementinfo);
			if (signals == null || signals.Count <= 0)
				return null;

			DTSignal []signals_res=new DTSignal[signals.Count];

			for(int i = 0; i < signals.Count; i++)
			{
				signals_res[i]=(DTSignal)signals[i];
				if(signals_res[i] != null)
				{
					if(signals_res[i].patientinfo==null) 
					{
						signals_res[i].patientinfo = patientinfo;
					}
					// A measurement info whose test value is zero or less is swapped for the
					// document-level one.
					if(signals_res[i].measurementinfo==null || signals_res[i].measurementinfo.test <= 0) 
					{
						signals_res[i].measurementinfo = measurementinfo;
					}
				}
			}
			return signals_res;
		}
		//
		public DSArrayList<DTChannel> GetChannelsByXML(ref string xml_data)
		{
			// Walks the channel elements in document order; each new search starts at the reported
			// start of the previous node plus that node's length, so a node is never returned
			// twice.
			DSArrayList<DTChannel> channels = new DSArrayList<DTChannel>();
			int k = 0;
			int position = k;
			string xml_node = GetXMLNode("channel", ref xml_data, k);
			// The start offset of the node just returned, read before the next search replaces it.
			int position1 = xmlnode_position;
			while(xml_node != null && xml_node.Length > 0)
			{
				DTChannel channel = GetChannelByXML(null, ref xml_node);
				// Channels that come out with zero size are left out, so the list can be shorter
				// than the number of channel elements.
				if (channel != null && channel.GetSize() > 0)
					channels.Add(channel);
				position = position1 + xml_node.Length;
				xml_node = GetXMLNode("channel", ref xml_data, position);
				position1 = xmlnode_position;
			}
			return channels;
		}

		/// <summary>
		/// Fills the given channel, or a new one when null, from the child elements of one channel
		/// fragment. Each lookup searches from offset 0 of the fragment, so the first element with
		/// a given name wins.
		/// </summary>
		public DTChannel GetChannelByXML(DTChannel item, ref string xml)
		{
			if(xml == null || xml.Length <= 0)
				return null;
			if (item == null)
				item = new DTChannel();
			//
			item.name = GetXMLNodeContent("name", ref xml, 0);
			item.name_code = GetXMLNodeContent("name_code", ref xml, 0);

			item.ch_cattype = (DTChCatType)ToInt(GetXMLNodeContent("ch_cattype", ref xml, 0));
			item.ch_type1 = ToInt(GetXMLNodeContent("ch_type1", ref xml, 0));
			item.ch_type2 = ToInt(GetXMLNodeContent("ch_type2", ref xml, 0));
			item.mode = ToInt(GetXMLNodeContent("mode", ref xml, 0));
			item.view_type = ToInt(GetXMLNodeContent("view_type", ref xml, 0));
			item.view_type1 = ToInt(GetXMLNodeContent("view_type1", ref xml, 0));
			item.group = ToInt(GetXMLNodeContent("group", ref xml, 0));

			// The size is set before the sample text is parsed, because the parse loop below stops
			// at GetSize() and ignores any extra values.
			item.SetSize(ToInt(GetXMLNodeContent("size", ref xml, 0)));
			item.data_type = (DSDataType)ToInt(GetXMLNodeContent("data_type", ref xml, 0));
			item.data_type1 = ToInt(GetXMLNodeContent("data_type1", ref xml, 0));
			item.data_type2 = ToInt(GetXMLNodeContent("data_type2", ref xml, 0));

			item.status = ToInt(GetXMLNodeContent("status", ref xml, 0));
			item.frequency = ToDouble(GetXMLNodeContent("frequency", ref xml, 0));
			item.bit = ToInt(GetXMLNodeContent("bit", ref xml, 0));
			item.pos = ToInt(GetXMLNodeContent("pos", ref xml, 0));

			item.XStep = ToDouble(GetXMLNodeContent("XStep", ref xml, 0));
			item.YStep = ToDouble(GetXMLNodeContent("YStep", ref xml, 0));
			item.XStart = ToDouble(GetXMLNodeContent("XStart", ref xml, 0));
			item.YStart = ToDouble(GetXMLNodeContent("YStart", ref xml, 0));
			item.Min = ToDouble(GetXMLNodeContent("Min", ref xml, 0));
			item.Max = ToDouble(GetXMLNodeContent("Max", ref xml, 0));
			item.ZStep = ToDouble(GetXMLNodeContent("ZStep", ref xml, 0));
			item.ZStart = ToDouble(GetXMLNodeContent("ZStart", ref xml, 0));
			item.TStep = ToDouble(GetXMLNodeContent("TStep", ref xml, 0));
			item.TStart = ToDouble(GetXMLNodeContent("TStart", ref xml, 0));
			item.VStep = ToDouble(GetXMLNodeContent("VStep", ref xml, 0));
			item.VStart = ToDouble(GetXMLNodeContent("VStart", ref xml, 0));

			item.SetSizeY((long)ToDouble(GetXMLNodeContent("YSize", ref xml, 0)));
			item.SetSizeZ((long)ToDouble(GetXMLNodeContent("ZSize", ref xml, 0)));
			item.SetSizeT(ToDouble(GetXMLNodeContent("TSize", ref xml, 0)));
			item.SetSizeV(ToDouble(GetXMLNodeContent("VSize", ref xml, 0)));

			// invalid_value is converted with -99999999 as its default instead of 0; the invalid
			// range bounds use 0.
			item.SetInvalidValue(ToDouble(GetXMLNodeContent("invalid_value", ref xml, 0), -99999999),
				ToDouble(GetXMLNodeContent("invalid_min", ref xml, 0)), 
				ToDouble(GetXMLNodeContent("invalid_max", ref xml, 0)));

			item.filters_high_pass = ToDouble(GetXMLNodeContent("filters_high_pass", ref xml, 0));
			item.filters_low_pass = ToDouble(GetXMLNodeContent("filters_low_pass", ref xml, 0));
			item.filters_notch = ToDouble(GetXMLNodeContent("filters_notch", ref xml, 0));
			item.filter1_type = ToInt(GetXMLNodeContent("filter1_type", ref xml, 0));
			item.filter2_type = ToInt(GetXMLNodeContent("filter2_type", ref xml, 0));
			item.view_filter_type = ToInt(GetXMLNodeContent("view_filter_type", ref xml, 0));
			item.average_filter_type = ToInt(GetXMLNodeContent("average_filter_type", ref xml, 0));
			item.filter1_settings = GetXMLNodeContent("filter1_settings", ref xml, 0);
			item.filter2_settings = GetXMLNodeContent("filter2_settings", ref xml, 0);
			item.view_filter_settings = GetXMLNodeContent("view_filter_settings", ref xml, 0);
			item.average_filter_settings = GetXMLNodeContent("average_filter_settings", ref xml, 0);

			item.sensor_type = ToInt(GetXMLNodeContent("sensor_type", ref xml, 0));
			item.sensor_type1 = ToInt(GetXMLNodeContent("sensor_type1", ref xml, 0));
			item.source_type = ToInt(GetXMLNodeContent("source_type", ref xml, 0));
			item.amplification = ToInt(GetXMLNodeContent("amplification", ref xml, 0));

			item.sensor_name = GetXMLNodeContent("sensor_name", ref xml, 0);
			item.source_name = GetXMLNodeContent("source_name", ref xml, 0);
			item.filter_name = GetXMLNodeContent("filter_name", ref xml, 0);

			item.data_mode = ToInt(GetXMLNodeContent("data_mode", ref xml, 0));
			item.data_mode1 = ToInt(GetXMLNodeContent("data_mode1", ref xml, 0));
			item.data_chunk_size = ToInt(GetXMLNodeContent("data_chunk_size", ref xml, 0));

			item.XLabel = GetXMLNodeContent("XLabel", ref xml, 0);
			item.YLabel = GetXMLNodeContent("YLabel", ref xml, 0);
			item.ZLabel = GetXMLNodeContent("ZLabel", ref xml, 0);
			item.TLabel = GetXMLNodeContent("TLabel", ref xml, 0);
			item.VLabel = GetXMLNodeContent("VLabel", ref xml, 0);
			item.xlabel_type = (DSUnitType)ToInt(GetXMLNodeContent("xlabel_type", ref xml, 0));
			item.ylabel_type = (DSUnitType)ToInt(GetXMLNodeContent("ylabel_type", ref xml, 0));
			item.zlabel_type = (DSUnitType)ToInt(GetXMLNodeContent("zlabel_type", ref xml, 0));
			item.tlabel_type = (DSUnitType)ToInt(GetXMLNodeContent("tlabel_type", ref xml, 0));
			item.vlabel_type = (DSUnitType)ToInt(GetXMLNodeContent("vlabel_type", ref xml, 0));

			item.graph_color = DSColor.FromObject(GetXMLNodeContent("graph_color", ref xml, 0));

			item.param = GetXMLNodeContent("param", ref xml, 0);
			// channel_data holds the samples as one comma-separated list. Values beyond the
			// channel size are ignored, and a shorter list leaves the remaining samples as SetSize
			// left them. Example: size 3 and text 1,2,3,4 store 1, 2 and 3.
			string channel_data = GetXMLNodeContent("channel_data", ref xml, 0);
			if(channel_data != "" && channel_data.Length > 0)
			{
				string []sv_array = channel_data.Split(',');
				channel_data = "";
				for (int j = 0; j < sv_array.Length; j++)
				{
					if(j >= item.GetSize()) break;
					item[j] = ToDouble(sv_array[j]);
				}
				sv_array = null;
			}

			return item;
		}
		//
		public DSArrayList<DTSignal> GetSignalsByXML(ref string xml_data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			// Each signal element gets a new signal that shares the caller's info objects before
			// parsing; GetSignalByXML reads the date and test of that measurement info, so it has
			// to be set first.
			DSArrayList<DTSignal> signals = new DSArrayList<DTSignal>();
			int k = 0;
			int position = k;
			string xml_node = GetXMLNode("signal", ref xml_data, k);
			// position1 is captured before GetSignalByXML runs, because that call's channel scan
			// overwrites xmlnode_position.
			int position1 = xmlnode_position;
			while(xml_node != null && xml_node.Length > 0)
			{
				DTSignal signal = new DTSignal();
				signal.signalinfo = new DTSignalInfo();
				signal.patientinfo = patientinfo;
				signal.measurementinfo = measurementinfo;

				// GetSignalByXML returns the object it was given, or null for an empty fragment.
				signal = GetSignalByXML(signal, ref xml_node);
				// Signals with no channel slots are skipped.
				if (signal != null && signal.Size > 0)
					signals.Add(signal);
				position = position1 + xml_node.Length;
				xml_node = GetXMLNode("signal", ref xml_data, position);
				position1 = xmlnode_position;
			}
			return signals;
		}

		public DTSignal GetSignalByXML(DTSignal item, ref string xml)
		{
			if (xml == null || xml.Length <= 0)
				return null;
			//
			if (item == null)
			{
				item = new DTSignal();
				item.signalinfo = new DTSignalInfo();
			}
			// As in the channel parser, lookups start at offset 0 of the signal fragment, so the
			// first name, type or size element anywhere in it is used.
			item.name = GetXMLNodeContent("name", ref xml, 0);
			item.type = ToInt(GetXMLNodeContent("type", ref xml, 0));
			// InitChannels sets the number of channel slots; the channel loop below fills no more
			// than that many.
			item.InitChannels(ToInt(GetXMLNodeContent("size", ref xml, 0)));
			item.status = ToInt(GetXMLNodeContent("status", ref xml, 0));
			item.test = (DTTestType)ToInt(GetXMLNodeContent("test", ref xml, 0));
			item.test1 = ToInt(GetXMLNodeContent("test1", ref xml, 0));
			item.test2 = ToInt(GetXMLNodeContent("test2", ref xml, 0));

			string signal_info = null;
			signal_info = GetXMLNodeContent("signal_info", ref xml, 0);
			// signalinfo is replaced only when a non-empty signal_info element exists; otherwise
			// the signal keeps the signalinfo it already had.
			if(signal_info != null && signal_info.IsNotEmpty())
			{
				item.signalinfo = new DTSignalInfo();
				GetSignalInfoByXML(ref item.signalinfo, ref signal_info);

				// A missing date, or a test value of 0 together with test1 and test2, is inherited
				// from the signal's measurement info.
				if(item.signalinfo.date == null) item.signalinfo.date = item.measurementinfo.date;
				if ((int)item.signalinfo.test == 0)
				{ 
					item.signalinfo.test = item.measurementinfo.test;
					item.signalinfo.test1 = item.measurementinfo.test1;
					item.signalinfo.test2 = item.measurementinfo.test2;
				}
			}
			signal_info = "";
			
			// Channel elements are collected from the whole signal fragment and assigned to slots
			// in order; any beyond the slot count are dropped.
			DSArrayList channels = GetChannelsByXML(ref xml);
			for (int i = 0; i < channels.Count; i++)
			{
				if(i >= item.Size)	break;
				item.SetChannel(i, (DTChannel)channels[i]);
			}
			return item;
		}

		public DSArrayList<DTMeasurement> GetMeasurementsByXML(ref string xml_data)
		{
			DSArrayList<DTMeasurement> measurements = new DSArrayList<DTMeasurement>();
			int k = 0;
			int position = k;
			string xml_node = GetXMLNode("measurement", ref xml_data, k);
			// Captured before GetMeasurementByXML runs, because its signal and channel scans
			// overwrite xmlnode_position.
			int position1 = xmlnode_position;
			while(xml_node != null && xml_node.Length > 0)
			{
				DTMeasurement measurement = GetMeasurementByXML(null, ref xml_node);
				// Measurements with zero size are not added.
				if (measurement != null && measurement.Size > 0)
					measurements.Add(measurement);
				position = position1 + xml_node.Length;
				xml_node = GetXMLNode("measurement", ref xml_data, position);
				position1 = xmlnode_position;
			}
			return measurements;
		}

		public DTMeasurement GetMeasurementByXML(DTMeasurement item, ref string xml)
		{
			if (xml == null || xml.Length <= 0)
				return null;
			//
			if (item == null)	item = new DTMeasurement();
			item.name = GetXMLNodeContent("name", ref xml, 0);
			item.type = (byte)ToInt(GetXMLNodeContent("type", ref xml, 0));
			// SetSize fixes the number of signal slots, and the signal loop below stops there.
			item.SetSize(ToInt(GetXMLNodeContent("size", ref xml, 0)));
			item.status = (byte)ToInt(GetXMLNodeContent("status", ref xml, 0));
	
			// patient info
			string content = GetXMLNodeContent("patient_info", ref xml, 0);
			// item.patientinfo is passed by reference, so when it is null GetPatientInfoByXML
			// creates one and stores it directly in the measurement; an empty patient_info element
			// leaves it as it was.
			GetPatientInfoByXML(ref item.patientinfo, ref content);
			content="";

			// measurement_info
			content = GetXMLNodeContent("measurement_info", ref xml, 0);
			GetMeasurementInfoByXML(ref item.measurementinfo, ref content);
			content="";

			// signals
			DSArrayList<DTSignal> signals = GetSignalsByXML(ref xml, item.patientinfo, item.measurementinfo);
			for (int i = 0; i < signals.Count; i++)
			{
				if(i >= item.Size) break;
				DTSignal signal = (DTSignal)signals[i];

				if(signal.patientinfo == null) signal.patientinfo = item.patientinfo;
				// A signal whose measurement info has a test value of zero or less takes the
				// measurement's own info instead.
				if(signal.measurementinfo == null || signal.measurementinfo.test <= 0) signal.measurementinfo = item.measurementinfo;
				item.SetSignal(i, signal);
			}
			return item;
		}

		public int GetPatientInfoByXML(ref DTPatientInfo patientinfo, ref string xml)
		{
			// Returns -1 and changes nothing when the fragment is null or empty, and 1 otherwise;
			// the callers in this class ignore the result.
			if (xml == null || xml.Length <= 0)
				return -1;
			// Because the parameter is ref, a null reference is replaced by a new object that the
			// caller's variable or field then holds.
			if (patientinfo == null)	patientinfo = new DTPatientInfo();
			patientinfo.fname = GetXMLNodeContent("fname", ref xml, 0);
			patientinfo.lname = GetXMLNodeContent("lname", ref xml, 0);
			patientinfo.mname = GetXMLNodeContent("mname", ref xml, 0);

			// Sex and age are cast to byte, so numbers outside 0..255 wrap; for example 300
			// becomes 44.
			patientinfo.sex = (byte)ToInt(GetXMLNodeContent("sex", ref xml, 0));
			patientinfo.profession = GetXMLNodeContent("profession", ref xml, 0);
			patientinfo.patientcomment1 = GetXMLNodeContent("patientcomment1", ref xml, 0);

			patientinfo.department = GetXMLNodeContent("department", ref xml, 0);
			patientinfo.organization = GetXMLNodeContent("organization", ref xml, 0);
			patientinfo.address = GetXMLNodeContent("address", ref xml, 0);
			patientinfo.address1 = GetXMLNodeContent("address1", ref xml, 0);
			patientinfo.city = GetXMLNodeContent("city", ref xml, 0);
			patientinfo.state = GetXMLNodeContent("state", ref xml, 0);
			patientinfo.zipcode = GetXMLNodeContent("zipcode", ref xml, 0);
			patientinfo.country = GetXMLNodeContent("country", ref xml, 0);

			patientinfo.phone = GetXMLNodeContent("phone", ref xml, 0);
			patientinfo.email = GetXMLNodeContent("email", ref xml, 0);
			patientinfo.mrn = GetXMLNodeContent("mrn", ref xml, 0);

			patientinfo.weight = ToDouble(GetXMLNodeContent("weight", ref xml, 0));
			patientinfo.height = ToDouble(GetXMLNodeContent("height", ref xml, 0));

			patientinfo.traininglevel = ToInt(GetXMLNodeContent("traininglevel", ref xml, 0));
			patientinfo.idn = GetXMLNodeContent("idn", ref xml, 0);
			patientinfo.age = (byte)ToInt(GetXMLNodeContent("age", ref xml, 0));
			patientinfo.hr_rest = ToInt(GetXMLNodeContent("hr_rest", ref xml, 0));
			patientinfo.hr_max = ToInt(GetXMLNodeContent("hr_max", ref xml, 0));
			patientinfo.hr_max_ae = ToInt(GetXMLNodeContent("hr_max_ae", ref xml, 0));

			patientinfo.vo2max = ToDouble(GetXMLNodeContent("vo2max", ref xml, 0));
			// The patient's DBID comes from the patientcode element.
			patientinfo.DBID = GetXMLNodeContent("patientcode", ref xml, 0);

			patientinfo.usercode = GetXMLNodeContent("usercode", ref xml, 0);
			patientinfo.userprofile = GetXMLNodeContent("userprofile", ref xml, 0);

			// A birth date is set only when year, month and day are all positive; the DateTime
			// constructor still throws for an impossible date such as month 13, and nothing here
			// catches it.
			if(ToInt(GetXMLNodeContent("birthdate_Year", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("birthdate_Month", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("birthdate_Day", ref xml, 0)) > 0)
				patientinfo.birhtDate = (DSDateTime)new DateTime(ToInt(GetXMLNodeContent("birthdate_Year", ref xml, 0)), ToInt(GetXMLNodeContent("birthdate_Month", ref xml, 0)), ToInt(GetXMLNodeContent("birthdate_Day", ref xml, 0)));
			return 1;
		}

		public int GetMeasurementInfoByXML(ref DTMeasurementInfo measurementinfo, ref string xml)
		{
			if (xml == null || xml.Length <= 0)
				return -1;
			// A null measurement info is replaced through ref with a new object that the caller
			// then holds.
			if (measurementinfo == null) measurementinfo = new DTMeasurementInfo();
			measurementinfo.fileName = GetXMLNodeContent("fileName", ref xml, 0);
			measurementinfo.resultcomment1 = GetXMLNodeContent("resultcomment1", ref xml, 0);
			measurementinfo.resultcomment2 = GetXMLNodeContent("resultcomment2", ref xml, 0);
			measurementinfo.resultcomment3 = GetXMLNodeContent("resultcomment3", ref xml, 0);
			measurementinfo.resultcomment4 = GetXMLNodeContent("resultcomment4", ref xml, 0);
			measurementinfo.resultcomment5 = GetXMLNodeContent("resultcomment5", ref xml, 0);

			measurementinfo.other1 = GetXMLNodeContent("other1", ref xml, 0);
			measurementinfo.other2 = GetXMLNodeContent("other2", ref xml, 0);
			measurementinfo.other3 = GetXMLNodeContent("other3", ref xml, 0);
			measurementinfo.other4 = GetXMLNodeContent("other4", ref xml, 0);

			measurementinfo.devicecode = ToInt(GetXMLNodeContent("devicecode", ref xml, 0));
			measurementinfo.test = (DTTestType)ToInt(GetXMLNodeContent("test", ref xml, 0));
			measurementinfo.test1 = ToInt(GetXMLNodeContent("test1", ref xml, 0));
			measurementinfo.test2 = ToInt(GetXMLNodeContent("test2", ref xml, 0));
			measurementinfo.type = ToInt(GetXMLNodeContent("type", ref xml, 0));
			measurementinfo.symptoms = GetXMLNodeContent("symptoms", ref xml, 0);
			measurementinfo.medicaments = GetXMLNodeContent("medicaments", ref xml, 0);
			measurementinfo.hw = (DTHWType)ToInt(GetXMLNodeContent("hw", ref xml, 0));
			measurementinfo.hw1 = ToInt(GetXMLNodeContent("hw1", ref xml, 0));
			measurementinfo.whenisdone = GetXMLNodeContent("whenisdone", ref xml, 0);
			measurementinfo.patientcondition = GetXMLNodeContent("patientcondition", ref xml, 0);
			measurementinfo.patientcondition1 = GetXMLNodeContent("patientcondition1", ref xml, 0);
			measurementinfo.collectoptions = GetXMLNodeContent("collectoptions", ref xml, 0);
			measurementinfo.collectdata = GetXMLNodeContent("collectdata", ref xml, 0);
			measurementinfo.hwoptions = GetXMLNodeContent("hwoptions", ref xml, 0);
			measurementinfo.hw_name = GetXMLNodeContent("hw_name", ref xml, 0);
			measurementinfo.param = GetXMLNodeContent("param", ref xml, 0);
			measurementinfo.param1 = GetXMLNodeContent("param1", ref xml, 0);
			measurementinfo.hw_sn = GetXMLNodeContent("hw_sn", ref xml, 0);
			measurementinfo.sw_sn = GetXMLNodeContent("sw_sn", ref xml, 0);
			measurementinfo.sessioncode = GetXMLNodeContent("sessioncode", ref xml, 0);
			// The measurement's DBID comes from the measurementcode element.
			measurementinfo.DBID =GetXMLNodeContent("measurementcode", ref xml, 0);
			measurementinfo.doctorcomments = GetXMLNodeContent("doctorcomments", ref xml, 0);	

			measurementinfo.testprocedure = GetXMLNodeContent("testprocedure", ref xml, 0);
			measurementinfo.options = GetXMLNodeContent("options", ref xml, 0);
			measurementinfo.systeminfo = GetXMLNodeContent("systeminfo", ref xml, 0);

			// When year, month and day are all positive, the date is built from these parts plus
			// hour and minute, with seconds set to zero; otherwise it is parsed from a single date
			// element.
			if(ToInt(GetXMLNodeContent("date_Year", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("date_Month", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("date_Day", ref xml, 0)) > 0)
				measurementinfo.date = new DSDateTime(ToInt(GetXMLNodeContent("date_Year", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Month", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Day", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Hour", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Minute", ref xml, 0)), 0, 0);
			else
				measurementinfo.date = DSDateTime.FromString(GetXMLNodeContent("date", ref xml, 0));
			//
			measurementinfo.datetime_mode = ToInt(GetXMLNodeContent("datetime_mode", ref xml, 0), 1);
			// datetime_mode is converted with a default of 1 and duration with a default of -1,
			// instead of 0.
			measurementinfo.duration = ToDouble(GetXMLNodeContent("duration", ref xml, 0), -1);
			//
			return 1;
		}

		public int GetSignalInfoByXML(ref DTSignalInfo signalinfo, ref string xml)
		{
			if (xml == null || xml.Length <= 0)
				return -1;
			// Same contract as the other info readers: -1 without changes for an empty fragment, a
			// new object through ref when null.
			if (signalinfo == null) signalinfo = new DTSignalInfo();
			signalinfo.test = (DTTestType)ToInt(GetXMLNodeContent("test", ref xml, 0));
			signalinfo.test1 = ToInt(GetXMLNodeContent("test1", ref xml, 0));
			signalinfo.test2 = ToInt(GetXMLNodeContent("test2", ref xml, 0));
			signalinfo.type = ToInt(GetXMLNodeContent("type", ref xml, 0));

			// The date follows the same rule as in the measurement info: built from parts when
			// year, month and day are all positive, otherwise parsed from the date element.
			if(ToInt(GetXMLNodeContent("date_Year", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("date_Month", ref xml, 0)) > 0 &&
				ToInt(GetXMLNodeContent("date_Day", ref xml, 0)) > 0)
				signalinfo.date = new DSDateTime(ToInt(GetXMLNodeContent("date_Year", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Month", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Day", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Hour", ref xml, 0)), 
					ToInt(GetXMLNodeContent("date_Minute", ref xml, 0)), 0, 0);
			else
				signalinfo.date = DSDateTime.FromString(GetXMLNodeContent("date", ref xml, 0));
			//
			signalinfo.datetime_mode = ToInt(GetXMLNodeContent("datetime_mode", ref xml, 0), 1);
			signalinfo.duration = ToDouble(GetXMLNodeContent("duration", ref xml, 0), -1);
			// datetime_mode and data_mode1 use 1 as their conversion default and duration uses -1.
			signalinfo.data_mode1 = ToInt(GetXMLNodeContent("data_mode1", ref xml, 0), 1);
			signalinfo.data_chunk_duration = ToDouble(GetXMLNodeContent("data_chunk_duration", ref xml, 0));
			//
			return 1;
		}
		//
		public async Task<DTMeasurement> ReadXML()
		{
			// The whole source is read as one XML document.
			byte []data=await ReadFileData();
			if (data==null || data.Length==0)
				return null;
			return MeasurementFromXML(data);
		}

		/// <summary>
		/// Parsing goes to a new DTQFile; nothing from this instance is used.
		/// </summary>
		public static async Task<DTMeasurement> MeasurementFromQHW(GALRALIX.Lib.Ctrl.IDSContext DSC, byte[] data)
		{
			DTQFile file = new DTQFile();
			return await file.MeasurementFromQHW(DSC, data);
		}

		public async Task<DTMeasurement> ReadQHW(GALRALIX.Lib.Ctrl.IDSContext DSC)
		{
			byte []data=await ReadFileData();
			if (data==null || data.Length==0)
				return null;
			DTMeasurement measurement = null;

			// Any exception from the QHW parser is swallowed and reaches the caller as a null
			// measurement.
			try
			{
				measurement=await DTFileRead.MeasurementFromQHW(DSC, data);
			}
			catch
			{
			}
			return measurement;
		}

		/// <summary>
		/// Asynchronous BMF parsing goes to a new DTQFile.
		/// </summary>
		public static async Task<DTMeasurement> MeasurementFromBMF(byte []data)
		{
			DTQFile file=new DTQFile();
			return await file.MeasurementFromBMF(data);
		}

		/// <summary>
		/// Synchronous BMF parsing goes to a new DTQFile through its MeasurementFromBMF01.
		/// </summary>
		public static DTMeasurement MeasurementFromBMF01(byte []data)
		{
			DTQFile file=new DTQFile();
			return file.MeasurementFromBMF01(data);
		}

		public async Task<DTMeasurement> ReadBMF()
		{
			byte []data=await ReadFileData();
			if (data==null || data.Length==0)
				return null;
			DTMeasurement measurement = null;

			// Parser exceptions are swallowed; a null measurement then skips the file-name step
			// below.
			try
			{
				measurement=await DTFileRead.MeasurementFromBMF(data);
			}
			catch
			{
			}
			// When a name is known, it is written into the measurement info and into each signal's
			// own measurement info, which can be separate objects.
			if (measurement?.measurementinfo!=null && FileName?.IsNotEmpty()==true)
			{
				measurement.measurementinfo.fileName=FileName;
				for (int i=0; i<measurement.Size; i++)
				{
					if (measurement.GetSignal(i)?.measurementinfo!=null)
					{
						measurement.GetSignal(i).measurementinfo.fileName=FileName;
					}
				}
			}
			return measurement;
		}

		/// <summary>
		/// Reads only by path through File.ReadAllBytes and ignores the file object and any stream;
		/// a null or unreadable path is caught and gives null.
		/// </summary>
		public DTMeasurement ReadBMFSync()
		{
			byte []data=null;
			try
			{
				data=System.IO.File.ReadAllBytes(FileName);
			}
			catch
			{
			}
			if (data==null || data.Length==0)
				return null;
			DTMeasurement measurement = null;

			try
			{
				measurement=DTFileRead.MeasurementFromBMF01(data);
			}
			catch
			{
			}
			if (measurement?.measurementinfo!=null && FileName?.IsNotEmpty()==true)
			{
				measurement.measurementinfo.fileName=FileName;
				for (int i=0; i<measurement.Size; i++)
				{
					if (measurement.GetSignal(i)?.measurementinfo!=null)
					{
						measurement.GetSignal(i).measurementinfo.fileName=FileName;
					}
				}
			}
			return measurement;
		}

		/// <summary>
		/// Reads only the first 2048 bytes and copies values from the FileSummary block into the
		/// objects passed in, without parsing the rest of the file. Every path returns -1, so the
		/// result shows only in those objects.
		/// </summary>
		public async Task<int> ReadBMF_Header(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			byte []data=await ReadFileData(2048);
			if (data==null || data.Length==0)
				return -1;

			// A file shorter than 2048 bytes leaves zero bytes at the end of the buffer, which
			// decode as NUL characters after the real text.
			string s = DSConvert.GetUTF8String(data);
			int start1 = s.IndexOf("FileSummary:12:");
			int end1 = s.IndexOf("}&UserInfo:6");
			// Both markers must be found past offset 0; IndexOf returns -1 when a marker is
			// absent, and a marker at offset 0 is rejected too.
			if (start1 <= 0 || end1 <= 0)
				return -1;
			// Keeps the text from the summary marker up to the user-info marker; the next step
			// also drops everything up to and including the first ={ in it.
			s=s.Substring(start1, end1 - start1);
			start1=s.IndexOf("={");
			if (start1 <= 0)
				return -1;
			s=s.Substring(start1+2);
			//
			string s1="|";
			// ~ becomes the separator when it appears after the first character, otherwise |; the
			// text is then split with ^ and that separator into a key-value table.
			if (s.IndexOf("~")>0) s1="~";
			DSHashtable htable=DSHashtable.FromString(s, "^", s1);
			if (measurementinfo != null)
			{
				// Each field is copied only when its key is present, so absent keys leave the
				// existing values alone.
				if(htable["measurement_date"] != null) measurementinfo.date = DSDateTime.FromObject(htable["measurement_date"]);
				// measurement_datetime_mode, checked next, overrides this value when both keys
				// exist.
				if(htable["measurement_date_type"] != null) measurementinfo.datetime_mode=DSConvert.ToInt(htable["measurement_date_type"], 0);
				if(htable["measurement_datetime_mode"] != null) measurementinfo.datetime_mode=DSConvert.ToInt(htable["measurement_datetime_mode"], 0);
				// mtest, checked next, overrides test when both keys exist.
				if(htable["test"] != null) measurementinfo.test = (DTTestType)DSConvert.ToInt(htable["test"], 0);
				if(htable["mtest"] != null) measurementinfo.test = (DTTestType)DSConvert.ToInt(htable["mtest"], 0);
				if(htable["test1"] != null) measurementinfo.test1 = DSConvert.ToInt(htable["test1"], 0);
				if(htable["test2"] != null) measurementinfo.test2 = DSConvert.ToInt(htable["test2"], 0);
				if(htable["comment"] != null) measurementinfo.resultcomment1 = DSConvert.GetString(htable["comment"]);
				if(htable["summary"] != null) measurementinfo.summary = DSConvert.GetString(htable["summary"]);
				if(htable["duration"] != null) measurementinfo.duration=DSConvert.ToDouble(htable["duration"], 0);
				//
				measurementinfo.fileName=FileName;
			}
			if(patientinfo != null)
			{
				if(htable["fname"] != null) patientinfo.fname = DSConvert.GetString(htable["fname"]);
				if(htable["mname"] != null) patientinfo.mname = DSConvert.GetString(htable["mname"]);
				if(htable["lname"] != null) patientinfo.lname = DSConvert.GetString(htable["lname"]);
				if(htable["gender"] != null) patientinfo.sex=(byte)DSConvert.ToInt(htable["gender"], 0);
				if(htable["birthday"] != null) patientinfo.BirthDay = (DSDateTime)DSConvert.GetString(htable["birthday"]);
				if(htable["race"] != null) patientinfo.race = DSConvert.ToInt(htable["race"], 0);
				if(htable["weight"] != null) patientinfo.weight = DSConvert.ToDouble(htable["weight"], 0);
				if(htable["height"] != null) patientinfo.height = DSConvert.ToDouble(htable["height"], 0);
				if(htable["patient_code"] != null) patientinfo.patient_code = DSConvert.GetString(htable["patient_code"]);
				if(htable["idn"] != null) patientinfo.idn = DSConvert.GetString(htable["idn"]);				
				if(htable["mrn"] != null) patientinfo.mrn = DSConvert.GetString(htable["mrn"]);
				if(htable["mrn1"] != null) patientinfo.mrn1 = DSConvert.GetString(htable["mrn1"]);
				if(htable["mrn2"] != null) patientinfo.mrn2 = DSConvert.GetString(htable["mrn2"]);
				if(htable["mrn3"] != null) patientinfo.mrn3 = DSConvert.GetString(htable["mrn3"]);
				if(htable["organization_name"] != null) patientinfo.organization = DSConvert.GetString(htable["organization_name"]);
				if(htable["department_name"] != null) patientinfo.department = DSConvert.GetString(htable["department_name"]);
				if(htable["traininglevel"] != null) patientinfo.traininglevel = DSConvert.ToInt(htable["traininglevel"], 0);
				if(htable["vo2max"] != null) patientinfo.vo2max = DSConvert.ToDouble(htable["vo2max"], 0);
				//
				if (patientinfo.age <= 0 && patientinfo.BirthDay != null)
				{
					// Age is derived only when not already positive and a birth day exists: the
					// day difference divided by 365 and truncated, for example 14610 days give 40.
					// The measurement date is the reference when its year lies in 2001..2040;
					// otherwise the current time is used.
					if (measurementinfo?.date == null || measurementinfo.date.Year<2001 || measurementinfo.date.Year>2040)
						patientinfo.age = (byte)((double)patientinfo.BirthDay.GetTotalDaysDifference(DSDateTime.Now) / 365);
					else
						patientinfo.age = (byte)((double)patientinfo.BirthDay.GetTotalDaysDifference(measurementinfo.date) / 365);
				}
			}
			//
			return -1;
		}
		//
		public static int WAVReadHeader (byte []data, uint offset, ref DTWAVFileHeader wav_header)
		{
			// A null header object is replaced with a new one, which the caller receives through
			// ref.
			if (wav_header == null) wav_header = new DTWAVFileHeader();
			// Reads the canonical 44-byte layout in order: RIFF tag, file size, WAVE tag, fmt tag,
			// format chunk size, the format fields, data tag and data size. The stored chunk size
			// is not used to locate the data chunk, so the data tag is expected 36 bytes after
			// offset. The method returns 44, the bytes consumed, and fewer than 44 bytes from
			// offset makes the indexing or BitConverter throw.
			uint start=offset;
			for (int i=0; i<4; i++)
			{
				// Tag bytes are widened to char one at a time, so the tags can be compared with
				// character literals.
				wav_header.RIFF[i]=(char)data[start];
				start++;
			}
			wav_header.filesize = BitConverter.ToUInt32(data, (int)start);
			start=start+4;

			for (int i=0; i<4; i++)
			{
				wav_header.WAVE[i]=(char)data[start];
				start++;
			}

			for (int i=0; i<4; i++)
			{
				wav_header.fmt[i]=(char)data[start];
				start++;
			}
			wav_header.hedersize = BitConverter.ToUInt32(data, (int)start);
			start=start+4;
			wav_header.formattag = BitConverter.ToUInt16(data, (int)start);
			start=start+2;
			wav_header.nchannels = BitConverter.ToUInt16(data, (int)start);
			start=start+2;
			wav_header.nsamplespersec = BitConverter.ToUInt32(data, (int)start);
			start=start+4;
			wav_header.navgbytespersec= BitConverter.ToUInt32(data, (int)start);
			start=start+4;
			wav_header.nblockalign = BitConverter.ToUInt16(data, (int)start);
			start=start+2;
			wav_header.nbitspersample = BitConverter.ToUInt16(data, (int)start);
			start=start+2;
			for (int i=0; i<4; i++)
			{
				wav_header.data[i]=(char)data[start];
				start++;
			}
			wav_header.datasize = BitConverter.ToUInt32(data, (int)start);
			start=start+4;
			//
			return 44;
		}

		public static int MeasurementFromWAV(byte []data, out DTMeasurement measurement)
		{
			// Returns 44 with a measurement on success, or -100 with measurement left null when
			// the WAVE tag is missing.
			measurement=null;
			int ret=1;
			DTWAVFileHeader wav_header=new DTWAVFileHeader();
			int start=0;
			ret=WAVReadHeader(data, 0, ref wav_header);
			if (ret>0)
			{
				start=start+ret;

				// Every header field is logged at level 1 before validation.
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.RIFF[0] =" + wav_header.RIFF[0].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.RIFF[1] =" + wav_header.RIFF[1].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.RIFF[2] =" + wav_header.RIFF[2].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.RIFF[3] =" + wav_header.RIFF[3].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.filesize =" + wav_header.filesize.ToString());

				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.WAVE[0] =" + wav_header.WAVE[0].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.WAVE[1] =" + wav_header.WAVE[1].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.WAVE[2] =" + wav_header.WAVE[2].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.WAVE[3] =" + wav_header.WAVE[3].ToString());

				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.fmt[0] =" + wav_header.fmt[0].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.fmt[1] =" + wav_header.fmt[1].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.fmt[2] =" + wav_header.fmt[2].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.fmt[3] =" + wav_header.fmt[3].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.hedersize =" + wav_header.hedersize.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.formattag =" + wav_header.formattag.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.nchannels =" + wav_header.nchannels.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.nsamplespersec =" + wav_header.nsamplespersec.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.navgbytespersec =" + wav_header.navgbytespersec.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.nblockalign =" + wav_header.nblockalign.ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.nbitspersample =" + wav_header.nbitspersample.ToString());

				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.data[0] =" + wav_header.data[0].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.data[1] =" + wav_header.data[1].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.data[2] =" + wav_header.data[2].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.data[3] =" + wav_header.data[3].ToString());
				DSLog.Log(1, "MeasurementFromWAV", "", "wav_header.datasize =" + wav_header.datasize.ToString());

				// Only the WAVE tag is tested; the RIFF, fmt and data tags and the format tag are
				// logged but not checked.
				if ('W'==wav_header.WAVE[0] && 'A'==wav_header.WAVE[1] && 'V'==wav_header.WAVE[2] && 'E'==wav_header.WAVE[3])
				{
					// A single signal is built whose patient and measurement info objects are
					// shared with the measurement.
					measurement = new DTMeasurement(1);
					DTSignal s = new DTSignal();
					measurement[0] = s;
					if (s.patientinfo == null) s.patientinfo = new DTPatientInfo();
					if (s.measurementinfo == null) s.measurementinfo = new DTMeasurementInfo();
					if (s.signalinfo == null) s.signalinfo = new DTSignalInfo();
					measurement.patientinfo = s.patientinfo;
					measurement.measurementinfo = s.measurementinfo;
					s.measurementinfo.test = DTTestType.VitalSign;
					s.signalinfo.test = s.measurementinfo.test;
					s.patientinfo.age=0;
					s.patientinfo.sex=0;
					// Bytes per sample come from bits per sample: 8 bits give 1, 16 give 2, 24
					// give 3.
					int b=wav_header.nbitspersample>>3;
					//
					for (int i=0; i<wav_header.nchannels; i++)
					{
						// Samples per channel are the data size divided by the bytes of one frame.
						// Example: 176400 data bytes of 16-bit stereo give 176400 / (2*2) = 44100
						// samples. Below 8 bits per sample b is 0 and this integer division
						// throws.
						int n = (int)((long)wav_header.datasize / (wav_header.nchannels * b));
						DTChannel sitem = new DTChannel();
						s.AddChannel(sitem, false);
						//
						sitem.ch_cattype = DTChCatType.Sound;
						sitem.frequency = wav_header.nsamplespersec;
						sitem.XStart = 0;
						sitem.XStep = 1.0/sitem.frequency;
						sitem.XLabel= "s";
						sitem.VStep = 1;
						sitem.VStart = 0;
						sitem.VLabel = "s";
						sitem.initData(n);
						sitem.bit = (byte)wav_header.nbitspersample;
						sitem.ZStep = 1;
						//
						int f=1; if (sitem.bit>8) f=1; else f=0;
						sitem.data_type = DSConvert.GetDataTypeOld(sitem.bit, f==1);
						//
						int j=0;
						double d=0;
						for (int j1=0; j1<n; j1++)
						{
							// Frames are interleaved, so frame j1 starts j1 * nchannels samples
							// after this channel's first byte, and start moves on by one sample
							// width per channel. Example, 16-bit stereo: channel 1, frame 3 is
							// read at 44 + 2 + 2*(3*2) = 58.
							j=j1*wav_header.nchannels;
							// For 3-byte samples the top byte is cast to sbyte before shifting,
							// which sign-extends the 24-bit value; 4-byte samples are read as
							// Int32 and 8-byte ones as doubles.
							if (f==1)
							{
								//signed
								if (b>4) d=BitConverter.ToDouble(data, start + b * j);
								else
								if (b>3) d=(double)BitConverter.ToInt32(data, start + b * j);
								else
								if (b>2) d=(double)(data[start + b * j] | (data[start + b * j + 1] << 8) | ((sbyte)data[start + b * j + 2] << 16));
								else
								if (b>1) d=(double)BitConverter.ToInt16(data, start + b * j);
								else
								if (b == 1) d=(double)data[start + j];
								else d=0;
							}
							else
							{
								//unsigned
								if (b>4) d=BitConverter.ToDouble(data, start + b * j);
								else
								if (b>2) d=BitConverter.ToUInt32(data, start + b * j);
								else
								if (b>1) d=BitConverter.ToUInt16(data, start + b * j);
								else
								if (b == 1) d=(double)data[start + j];
								else d=0;
							}
							sitem[j1] = d;
						}
						//
						start = start + b;
					}
					//
				}
				else ret=-100;
			}
			//
			return ret;
		}
		public async Task<DTMeasurement> ReadWAV()
		{
			byte []data=await ReadFileData();
			if (data==null || data.Length==0)
				return null;
			DTMeasurement measurement = null;
			// The status code is ignored; a file that is not WAVE comes back as null.
			MeasurementFromWAV(data, out measurement);
			return measurement;
		}
		/// <summary>
		/// Decodes WFDB annotations where format is 1; each entry starts with a 16-bit
		/// little-endian word holding a 6-bit code in its top bits and a 10-bit time increment
		/// below. Returns the count of kept annotations, an event list that stays null unless
		/// do_event_list is set and an event is found, and an RR channel that stays null unless
		/// do_rr is set and an interval is found. Any other format gives (0, null, null).
		/// </summary>
		public static (int, IList<DTEvent>, DTChannel) ReadWFDBAnnotations(byte []data, double frequency, int format, bool do_event_list=false, bool do_rr=false)
		{
			DSArrayList<DTEvent> event_list=null;
			DTChannel chRR=null;
			int n_annotations=0;
			//
			byte []annbuf = new byte[4];
			int lasttime = 0;
			int timepos=0, lastrrtime=0;
			//
			// annotation format = 1
			if (format == 1) 
			{	
				// The loop adds one byte itself; every branch adds the rest of its entry's length,
				// so the next pass lands on the following word.
				for (int i = 0; i <data.Length-1;  i++)
				{
					annbuf[0]=data[i];
					annbuf[1]=data[i + 1];
					ushort x = BitConverter.ToUInt16(annbuf, 0);

					// Example: word 0x0412 gives code 0x0412 >> 10 = 1 and increment 0x0412 &
					// 0x3FF = 18, so that annotation lies 18 samples after the previous one.
					int anntype = (x >> 10) & 0x3F;
					int el = x & 0x3FF;
					int time = el + lasttime;
					// Codes above 49 carry no beat; they are stepped over by their length and do
					// not move lasttime.
					if (anntype > 49) 
					{
						if (anntype == 59)
						{
							// Code 59 is followed by a 4-byte value, so adding 5 here plus the
							// loop's 1 skips the 2-byte word and those 4 bytes.
							i = i + 5;
						}
						else
						if (anntype == 63)
						{
							// Code 63 is followed by el bytes of text padded to an even length.
							// Example: el = 5 skips the word, 5 text bytes and 1 pad byte, 8 bytes
							// in all.
							i = i + el;
							if ((int)(el / 2.0) != (el / 2.0))  i = i + 1;
							i = i + 1;
						}
						else
						{
							// Other codes above 49 take just their own 2-byte word.
							i = i + 1;
						}
					}
					else
					{
						// Codes without a case keep DTAnnotationType.Unknown; the check below
						// drops any entry whose type converts to 0.
						DTAnnotationType annotation_type = DTAnnotationType.Unknown;
						switch (anntype)
						{
							case (int)WFDBAnnotations.NORMAL:	annotation_type = DTAnnotationType.R_peak; break;
							case (int)WFDBAnnotations.LBBB:		annotation_type = DTAnnotationType.ECG_LBBB; break;
							case (int)WFDBAnnotations.RBBB:		annotation_type = DTAnnotationType.ECG_RBBB; break;
							case (int)WFDBAnnotations.PVC:		annotation_type = DTAnnotationType.ECG_VentricularExtrasystoleType2; break;
							case (int)WFDBAnnotations.NPC:		annotation_type = DTAnnotationType.ECG_AVNRT; break;
							case (int)WFDBAnnotations.APC:		annotation_type = DTAnnotationType.ECG_AtrialExtrasystoleType2; break;
							case (int)WFDBAnnotations.SVPB:		annotation_type = DTAnnotationType.ECG_AtrialExtrasystoleType1; break;
							case (int)WFDBAnnotations.VESC:		annotation_type = DTAnnotationType.ECG_VentricularEscape; break;
							case (int)WFDBAnnotations.NESC:		annotation_type = DTAnnotationType.ECG_AVNRT; break;
							case (int)WFDBAnnotations.PACE:		annotation_type = DTAnnotationType.ECG_Pacemaker; break;
							case (int)WFDBAnnotations.UNKNOWN:	annotation_type = DTAnnotationType.ECG_V_peak; break;
							case (int)WFDBAnnotations.ARFCT:	annotation_type = DTAnnotationType.ECG_Artifact; break;
							case (int)WFDBAnnotations.BBB:		annotation_type = DTAnnotationType.ECG_LBBB; break;
							case (int)WFDBAnnotations.AESC:		annotation_type = DTAnnotationType.ECG_AtrialEscape; break;
							case (int)WFDBAnnotations.SVESC:	annotation_type = DTAnnotationType.ECG_AtrialEscape; break;
							default: break;
						}
						if ((int)annotation_type != 0)
						{
							if (do_event_list)
							{
								if (event_list == null) event_list = new DSArrayList<DTEvent>();
								DTEvent evt = new DTEvent();
								evt.Type =1;
								evt.Type1=3;
								evt.Type2=1;
								evt.ChCatType = DTChCatType.ECG;
								evt.AnnotationType=(int)annotation_type;
								// Event times are in seconds, the sample index over the sampling
								// frequency; for example 720 / 360 = 2 s.
								evt.Time=(double)time/frequency;
								event_list.Add(evt);
							}
							// Artifact annotations, and any annotation at time 0, are left out of
							// the RR series.
							if (do_rr && annotation_type != DTAnnotationType.ECG_Artifact && annotation_type != DTAnnotationType.Artifact && time > 0)
							{
								if (chRR == null)
								{ 
									chRR=new DTChannel(); 
									chRR.initData(5000); 
									chRR.ch_cattype=DTChCatType.RR; 
									chRR.DataType=DSDataType.UInt16; 
									chRR.frequency=1; 
									chRR.XStart=0; chRR.XStep=1; 
									chRR.VStart=0; chRR.VStep=1; 
									chRR.XLabel="nb";
									chRR.VLabel="ms";
									chRR.Min=0;
									chRR.Max=5000;
								}
								// The RR channel starts with room for 5000 intervals and is
								// resized as it fills, to 10000, 15000, 50000 and then 250000;
								// once 250000 intervals are stored, further ones are dropped.
								if (timepos==5000) chRR.SetSize(10000);
								if (timepos==10000) chRR.SetSize(15000);
								if (timepos==15000) chRR.SetSize(50000);
								if (timepos==50000) chRR.SetSize(250000);
								if (timepos<250000)
								{
									// Each interval is the sample distance to the previous counted
									// beat, converted to milliseconds and truncated. Example at
									// 360 Hz: beats at samples 100 and 460 give 360/360*1000 =
									// 1000 ms, and the first beat is measured from sample 0,
									// giving 100/360*1000 = 277 ms.
									chRR[timepos] = (double)((int)((time - lastrrtime) / frequency * 1000));
									// Only a positive interval advances timepos, so a zero
									// interval is overwritten by the next one.
									if (chRR[timepos]>0) timepos++;
								}
								lastrrtime=time;
							}
							n_annotations++;
						}
						// lasttime moves on every code up to 49, including codes whose annotation
						// was not kept, because increments are always relative to the previous
						// word.
						lasttime = time;
						i=i+1;
					}
				}
			}
			// The RR channel is cut to the number of intervals actually stored.
			if (chRR != null) chRR.SetSize(timepos);
			return (n_annotations, (IList<DTEvent>)event_list, chRR);
		}

		public static async Task<(int, IList<DTEvent>, DTChannel)> ReadWFDBAnnotations(string fname, double frequency, int format, bool do_event_list=false, bool do_rr=false)
		{
			try
			{
				IDSStorageFile f=await DSStorageUtils.GetFile(fname, DSStorageType.Undefined, true);
				// A missing file gives a count of 0; an exception while loading or decoding gives
				// -1 below.
				if (f==null) return (0, null, null);
				byte []data=await DSStorageHelper.ReadAllBytesAsync(f);
				return ReadWFDBAnnotations(data, frequency, format, do_event_list, do_rr);
			}
			catch
			{
				;
			}
			return (-1, null, null);
		}

		/// <summary>
		/// Decodes raw WFDB sample bytes into one channel per signal, with the caller's scale where
		/// physical value = raw * vStep + vStart. A size of 0 means the sample count is derived
		/// from the data length.
		/// </summary>
		public static IList<DTChannel> MeasurementFromWFDB(byte []data, int data_offset, int format, double frequency, int channels, int size, double vStart, double vStep)
		{
			// Missing data, or a format, rate, scale step or channel count that is not positive,
			// returns null.
			if (data == null ||
				data.Length == 0 ||
				format<=0 ||
				frequency<=0 ||
				vStep<=0 ||
				channels<=0) return null;
			//
			if (size == 0)
			{
				// Without a sample count from the caller, it is derived from the bytes after
				// data_offset and the bytes per frame of the format. Example: format 212 with 2
				// channels packs 3 bytes per frame, so 3000 bytes give 1000 samples; format 311
				// with 3 channels uses 4 bytes per frame, so 4000 bytes give 1000.
				int data_size = data.Length - data_offset;
				// Formats 212 and 121 share the 12-bit packing here and in the decoder below.
				if (format==212 || format==121) 
				{
					size = (int)(data_size / (3 * channels / 2.0));
				}
				else
				if (format==311) 
				{
					size = (int)(data_size / (4 * channels / 3.0));
				}
				else
				if (format==16) 
				{
					size = (int)(data_size / (2 * channels));
				}
				else
				if (format==8) 
				{
					size=data_size / channels;
				}
				else
				if (format==61)
				{
					size = data_size / (2 * channels);
				}
			}
			//
			DSArrayList<DTChannel> chs = new DSArrayList<DTChannel>();
			double l = 0;
			byte []xba = new byte[4];
			double pos = 0;
			//
			try
			{
				// Any exception while decoding, such as data shorter than the sample count needs,
				// makes the whole call return null.
				for (int i=0; i<channels; i++)
				{ 
					// Every channel is created as an ECG channel in mV with the caller's scale,
					// stored as signed 16-bit with -32767 as its invalid value; format 61 switches
					// to unsigned 16-bit with 65534 as the invalid value.
					DTChannel chi = new DTChannel();
					chi.initData(size);
					chi.frequency = frequency;
					chi.XStep = 1.0/(double)chi.frequency;
					chi.XStart = 0;
					chi.VStep = vStep;
					chi.VStart = vStart;
					chi.XLabel = "s";
					chi.VLabel = "mv";
					chi.ch_cattype = DTChCatType.ECG;
					chi.DataType = DSDataType.Int16;
					chi.SetInvalidValue(-32767, 0, 0);
					if (format==61)
					{
						chi.SetInvalidValue(65534, 0, 0);
						chi.DataType = DSDataType.UInt16;
					}
					//
					chs.Add(chi);
				}

				for (int i=0; i<size; i++)
				{
					if (format==212 || format==121) 
					{
						//
						//				Format 212 (Two 12-bit samples per 24 bits)
						//
						//				byte #   7   6   5   4   3   2   1   0
						//				 0	   <-----Sample 1 LSB-----|
						//				 1        <--Lower Nibble Sample 2--|<--Upper Nibble Sample 2->
						//				 2        <--Sample 2 LSB---------->
						pos = 3 * channels / 2.0 * i;
						for (int j1=0; j1<channels; j1++)
						{
							// Channel j1's sample starts 1.5*j1 bytes into the frame. On a whole
							// byte, its low 8 bits are that byte and its high 4 bits the low
							// nibble of the next byte; on a half byte, its low 8 bits are the next
							// byte and its high 4 bits the top nibble of the current one. Example
							// with 2 channels: channel 0 uses byte 3i and the low nibble of 3i+1,
							// channel 1 uses byte 3i+2 and the high nibble of 3i+1.
							double rel_pos = pos + 1.5 * j1;
							if (rel_pos == (int)rel_pos)
							{
								xba[0]=data[data_offset + (int)rel_pos];
								xba[1]=(byte)(data[data_offset + (int)rel_pos + 1] & 0x0F);
							}
							else
							{
								xba[0]=data[data_offset + (int)rel_pos + 1];
								xba[1]=(byte)((data[data_offset + (int)rel_pos] & 0xF0) >> 4);
							}
							//
							l = BitConverter.ToUInt16(xba, 0);
							// Values of 2048 and above are negative in 12-bit two's complement;
							// for example 4095 becomes -1.
							if (l>=2048) l=l-4096;
							//
							((DTChannel)chs[j1])[i] = l;
						}
					}
					else
					if (format==311) 
					{
						//
						//				Format 311 (Three 10-bit samples per 32 bits)
						//
						//				byte #   7   6   5   4   3   2   1   0
						//				 0	   <-----------Sample 1 LSB------------->
						//				 1        <----Two MSBs, Sample 1----><Sample 2 LSB-9
						//				 2        <-Sample 3 LSB-><--4 LSBs, Sample 2--->
						//				 3        <------Six MSBs, Sample 3---->< 2 MSBs
						const int shift = 512;
						// Three 10-bit samples share 4 bytes, so sample positions fall on a whole
						// byte or one third or two thirds past it; comparing the fraction with 0
						// and 0.6 picks which bit fields hold the sample.
						pos = 4 * channels / 3.0 * i;
						for (int j1=0; j1<channels; j1++)
						{
							double rel_pos = pos + 4.0 / 3.0 * j1;

							if (rel_pos - (int)rel_pos == 0)	// 1st
							{
								xba[0]=data[data_offset + (int)rel_pos];
								xba[1]=(byte)(data[data_offset + (int)rel_pos + 1] & 0x03);
							}
							else 
							if (rel_pos - (int)rel_pos <= 0.6)	// 2nd
							{
								// Second sample of a group: its low 8 bits are the top 6 bits of
								// this byte and the low 2 bits of the next, and its high 2 bits
								// come from bits 2-3 of the next byte.
								xba[0]=(byte)((byte)((data[data_offset + (int)rel_pos] & 0xfc) >> 2) | (byte)((data[data_offset + (int)rel_pos + 1] & 0x03) << 6));
								xba[1]=(byte)((data[data_offset + (int)rel_pos + 1] & 0x0c) >> 2);
							}
							else if (rel_pos - (int)rel_pos > 0.6)	// 3rd
							{
								// Third sample of a group: its low 8 bits are the top 4 bits of
								// this byte and the low 4 bits of the next, and its high 2 bits
								// come from bits 4-5 of the next byte.
								xba[0]=(byte)((byte)((data[data_offset + (int)rel_pos] & 0xf0) >> 4) | (byte)((data[data_offset + (int)rel_pos + 1] & 0x0f) << 4));
								xba[1]=(byte)((data[data_offset + (int)rel_pos + 1] & 0x30) >> 4);
							}

							l = BitConverter.ToUInt16(xba, 0);
							// The 10-bit value is read as two's complement and then 512 is added,
							// so raw 1023 becomes -1 and then 511 and raw 0 becomes 512; stored
							// values lie in 0..1023.
							if (l>=shift) l=l-1024;
							l=l+shift;
							//
							((DTChannel)chs[j1])[i] = l;
						}
					}
					else 
					if (format==16) 
					{
						//
						//	2 Bytes, little endian
						//
						pos = 2 * channels * i;
						// Format 16 stores each channel's sample as a signed little-endian 16-bit
						// value, 2 bytes per channel in each frame.
						for(int j1 = 0; j1 < channels; j1++)
						{
							xba[0] = data[data_offset + (int)(pos + 0 + j1 * 2)];
							xba[1] = data[data_offset + (int)(pos + 1 + j1 * 2)];
							xba[2] = 0;
							xba[3] = 0;
							l = BitConverter.ToInt16(xba, 0);
							((DTChannel)chs[j1])[i] = l;
						}
					}
					else 
					if (format==61)
					{
						//
						//	2 Bytes, big endian
						//
						pos = 2 * channels * i;
						for(int j1 = 0; j1 < channels; j1++)
						{
							// Format 61 swaps each byte pair before reading, so big-endian data is
							// taken as an unsigned 16-bit value.
							xba[0] = data[data_offset + (int)(pos + 1 + j1 * 2)];
							xba[1] = data[data_offset + (int)(pos + 0 + j1 * 2)];
							l = BitConverter.ToUInt16(xba, 0);
							((DTChannel)chs[j1])[i] = l;
						}
					}
					else 
					if (format==8) 
					{
						pos = 1.0 * channels * i;
						for(int j1 = 0; j1 < channels; j1++)
						{
							// Format 8 uses one byte per channel in each frame, stored as its
							// unsigned value 0..255.
							l = data[data_offset + (int)(pos + j1)]; 
							((DTChannel)chs[j1])[i] = l;
						}
					}
				}
			}
			catch 
			{
				return null;
			}
			// Min and Max are the extreme raw values converted with the channel's scale,
			// value*VStep + VStart; a channel with no samples converts the starting extremes of
			// double instead.
			for (int i1=0; i1<chs.Count; i1++)
			{
				DTChannel chi=(DTChannel)chs[i1];
				//
				double min=System.Double.MaxValue;
				double max=System.Double.MinValue;
				for (int j=0; j<chi.GetSize(); j++)
				{
					l=chi[j];
					if (l>max) max=l;
					if (l<min) min=l;
				}
				chi.Min = min*chi.VStep + chi.VStart;
				chi.Max = max*chi.VStep + chi.VStart;
			}
			return chs;
		}

		/// <summary>
		/// Parses a WFDB header text and its sample bytes into a one-signal measurement. Returns 1
		/// on success, -1 when the header is unusable and -2 when decoding yields no channels.
		/// </summary>
		public static int MeasurementFromWFDB(string hea, byte []data, out DTMeasurement measurement)
		{
			measurement=null;
			DSDateTime dt=null;
			int format=0;
			double frequency = 0;
			int channels = 0;
			int size = 0;
			double l = 0;
			double xx = 0;

			if (hea==null || hea.Length<=0 || data==null || data.Length==0)
			{
				return -1;
			}
			// Line endings are normalised so CRLF and lone CR headers split into lines the same
			// way.
			hea=hea.Replace("\r\n", "\n").Replace("\r", "\n");
			string []ss=hea.Split('\n');
			if (ss==null || ss.Length<2) return -1;

			// The record line is read by position: token 1 is the channel count, token 2 the
			// frequency and token 3 the sample count. Fewer than 4 tokens, no channels or a
			// frequency below 100 rejects the header.
			string []ss1=ss[0].Split(' ');
			if (ss1==null || ss1.Length<4) return -1;
			channels =DSConvert.ToInt(ss1[1]);
			frequency =DSConvert.ToDouble(ss1[2]);
			size =DSConvert.ToInt(ss1[3]);
			if (channels<=0 || frequency<100) return -1;
			// With 6 or more tokens, the last two are taken as date and time and parsed with the
			// nl-BE culture; a parse failure is ignored and the current time is used later.
			if (ss1.Length>=6)
			{
				System.Globalization.CultureInfo provider=new System.Globalization.CultureInfo("nl-BE");
				try
				{
					dt = (DSDateTime)DateTime.Parse(ss1[ss1.Length - 1] + " " + ss1[ss1.Length - 2], provider);
				}
				catch
				{
				}
			}
			//
			string []ss2=ss[1].Split(' ');
			// Only the first signal line sets format, gain, resolution and zero value, and they
			// apply to all channels.
			if (ss2==null || ss2.Length<2) return -1;
			format=DSConvert.ToInt(ss2[1]);
			// A positive gain becomes a physical step of 1/gain, and anything else gives a step of
			// 0.005. Example: gain 200 gives 0.005 per raw unit.
			if (ss2.Length>=3 && DSConvert.ToDouble(ss2[2])>0) xx=1.0/DSConvert.ToDouble(ss2[2]);
			else xx=0.005;
			//
			int nb=0;
			// Without a positive resolution field, the bit count follows from the format: 8 for
			// format 8, 16 for 16 and 61, 12 for 212 and 121, and 10 for 311.
			if (ss2.Length>=4) nb=DSConvert.ToInt(ss2[3]);
			if (nb<=0)
			{
				if (format==8) nb=8;
				if (format==16 || format==61)  nb=16;
				if (format==212 || format==121)  nb=12;
				// Format 311 (Three 10-bit samples per 32 bits)
				if (format==311) nb=10;
			}
			if (xx == 0)
			{
				if (nb==8) {xx=0.0390625; l=-5;}
				if (nb==10) {xx=0.001953125 * 5; l=-5;}
				if (nb==11) {xx=0.0048828125; l=-5;}
				if (nb==12) {xx=0.00244140625; l=-5;}
				if (nb==16) {xx=0.000152587890625; l=-5;}
			}
			int bv=-1;
			// The fifth token is the zero value; a 0 there is replaced by half the range of the
			// bit count, for example 2048 for 12 bits.
			if (ss2.Length>=5) bv=DSConvert.ToInt(ss2[4]);
			if (ss2.Length>=6) DSConvert.ToInt(ss2[5]);
			if (ss2.Length>=7) DSConvert.ToInt(ss2[6]);
			if (ss2.Length>=8) DSConvert.ToInt(ss2[7]);
			string sinfo=null;
			if (ss2.Length>=9) sinfo=DSConvert.GetString(ss2[8]);
			if (bv==0)
			{
				bv=0;
				if (nb==8) bv = 128/*0x80*/;
				if (nb==10) bv = 512/*0x200*/;
				if (nb==11) bv = 1024/*0x400*/;
				if (nb==12) bv = 2048/*0x800*/;
				if (nb==16) bv = 32768/*0x8000*/;
			}
			// The offset is minus the zero value times the step. Example: format 212, gain 200 and
			// zero field 0 give bv 2048 and l = -2048*0.005 = -10.24. With no zero field bv stays
			// -1, which gives l = +xx; an unlisted bit count keeps -5.
			if (l == 0)
			{
				l=-5;
				if (nb==8) l = -bv * xx;
				if (nb==10) l=-bv * xx;
				if (nb==11) l=-bv * xx;
				if (nb==12) l=-bv * xx;
				if (nb==16) l=-bv * xx;
				if (l==0) l=-5;
			}
			if (format<=0 || xx<=0) return -1;

			// Samples start at offset 0 of the data bytes; a non-zero sample count from the header
			// sets the channel length.
			IList<DTChannel> chs = DTFileRead.MeasurementFromWFDB(data, 0, format, frequency, channels, size, l, xx);
			if (chs==null || chs.Count<=0)
				return -2;

			DTSignal sv = new DTSignal();
			for (int i=0; i<chs.Count; i++)
			{
				DTChannel ch=chs[i];
				sv.AddChannel(ch, false);
				// Signal line i+1 describes channel i; lines that are empty or start with # are
				// skipped, and its ninth token, a single word of the description, sets the channel
				// type when GetChannelType recognises it.
				if (ss.Length>1+i)
				{
					if (ss[1+i]!=null)
					{
						if (ss[1+i]!="" && ss[1+i][0] != '#')
						{
							ss1=ss[1+i].Split(' ');
							bv=-1;
							if (ss1.Length>=5) bv=DSConvert.ToInt(ss1[4]);
							if (ss1.Length>=6) DSConvert.ToInt(ss1[5]);
							if (ss1.Length>=7) DSConvert.ToInt(ss1[6]);
							if (ss1.Length>=8) DSConvert.ToInt(ss1[7]);
							sinfo=null;
							if (ss1.Length>=9) sinfo=DSConvert.GetString(ss1[8]);
							if (sinfo!="" && sinfo!=null)
							{
								(int ch_cattype, int ch_type1) = GetChannelType(sinfo);
								if (ch_cattype!=0)
								{
									ch.ch_cattype=(DTChCatType)ch_cattype;
									ch.ch_type1=ch_type1;
								}
							}
						}
					}
				}
			}
			if (sv.patientinfo == null) sv.patientinfo = new DTPatientInfo();
			if (sv.measurementinfo == null) sv.measurementinfo = new DTMeasurementInfo();
			if (sv.signalinfo == null) sv.signalinfo = new DTSignalInfo();
			// Without a parsed header date, the current time is used.
			if (dt == null) sv.measurementinfo.date=(DSDateTime)DateTime.Now;
			else sv.measurementinfo.date=dt;
			sv.signalinfo.date=sv.measurementinfo.date;
			sv.measurementinfo.test = DTTestType.ECG;
			sv.measurementinfo.test1 = 0;
			sv.measurementinfo.test2 = 0;
			// The test is ECG unless the first channel was recognised as EEG.
			if (chs[0]?.ch_cattype == DTChCatType.EEG) sv.measurementinfo.test=DTTestType.EEG;
			sv.signalinfo.test = sv.measurementinfo.test;
			sv.signalinfo.test1 = sv.measurementinfo.test1;
			sv.signalinfo.test2 = sv.measurementinfo.test2;
			//
			measurement = new DTMeasurement(sv);

			return 1;
		}

		public async Task<DTMeasurement> ReadWFDB()
		{
			// The source given to this reader is the .hea header text; the samples come from the
			// file of the same name with .dat in place of .hea or .HEA.
			byte []data=await ReadFileData();
			if (data == null || data.Length == 0)
				return null;
			//
			string hea_data = DSConvert.GetUTF8String(data);
			byte []file_data = null;
			
			try
			{
				// Any failure to find or read the sample file, including a null FileName, is
				// caught and leads to a null result.
				file_data=await DSStorageHelper.ReadAllBytesAsync(await DSStorageUtils.GetFile(FileName.Replace(".hea", ".dat").Replace(".HEA", ".dat"), DSStorageType.Undefined, true));
			}
			catch
			{

			}
			if (hea_data == null || hea_data.Length <= 0 || file_data == null || file_data.Length == 0)
				return null;
			DTMeasurement measurement = null;
			// The status code is not checked; measurement stays null when parsing fails.
			DTFileRead.MeasurementFromWFDB(hea_data, file_data, out measurement);
			//
			return measurement;
		}
		//
		public string GetXMLNode(string nodeName, ref string content, int k)
		{
			// Besides returning the node, this wrapper and GetXMLNode1 store its position in
			// xmlnode_position, which the node loops above depend on.
			return DSXML.GetXMLNode(nodeName, ref content, k, 0, out xmlnode_position);
		}
		public string GetXMLNode1(string nodeName, ref string content, int k)
		{
			return DSXML.GetXMLNode1(nodeName, ref content, k, 0, out xmlnode_position);
		}
		/// <summary>
		/// Content lookups leave xmlnode_position unchanged, so field reads inside a node loop do
		/// not disturb its position.
		/// </summary>
		public string GetXMLNodeContent(string nodeName, ref string content, int k)
		{
			return DSXML.GetXMLNodeContent(nodeName, ref content, k, 0);
		}
		public string GetXMLParam(string paramName, ref string content, int k)
		{
			return DSXML.GetXMLParam(paramName, ref content, k);
		}
		public string GetXMLNodeParam(string nodeName, string paramName, ref string content, int k)
		{
			return DSXML.GetXMLNodeParam(nodeName, paramName, ref content, k);
		}

		/// <summary>
		/// All numeric XML fields in this class are converted through these two helpers, with 0 as
		/// the default unless another one is passed.
		/// </summary>
		public int ToInt(object o, int default_value = 0)
		{
			return DSConvert.ToInt(o, default_value);
		}
		public double ToDouble(object o, double default_value = 0)
		{
			return DSConvert.ToDouble(o, default_value);
		}
		public string GetString(double d)
		{
			return DSConvert.GetString(d);
		}

		/// <summary>
		/// Works out a channel category and a numeric channel code from a description string; (0,
		/// 0) means nothing was recognised.
		/// </summary>
		public static (int, int) GetChannelType(string s)
		{
			if (s == null) return (0, 0);

			int ch_cattype=0;
			int ch_type1=0;

			// Reference suffixes are removed first and case-sensitively, so FP1-REF is matched as
			// FP1 with code 12 rather than by the REF check.
			s=s.Replace("-LE", "").Replace("-REF", "").Replace("-AVE", "");
			string ss = "";
			// These checks run on the text as given and each match overwrites the category, so the
			// last matching word wins; none of them sets a channel code.
			ss = "Dist"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Distance;
			ss = "Area"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Area;
			ss = "Vol"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Volume;
			ss = "Dur"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Duration;

			ss = "Vel"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Speed;
			ss = "Mass"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Mass;
			ss = "Angle"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Angle;
			ss = "%"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Percentage;

			ss = "Value"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.R;
			ss = "Resp"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Respiration;
			ss = "SaO2"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.SPO2;
			ss = "SpO2"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.SPO2;
			ss = "Light"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Light;
			ss = "Sound"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Sound;
			ss = "Event"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Events;
			ss = "Unknown"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.Unknown;

			// All checks from here on compare against upper case.
			s=s.ToUpper();

			// This sets the category only; the electrode checks below can still assign a channel
			// code.
			ss = "EEG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.EEG;

			//
			if (ch_type1 <= 0) { ss = "FP1-F7"; if (s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=203; } }
			// Each check runs only while no code is set, and electrode pairs are listed before
			// single electrodes, so the first match in list order decides; for example FP1-F7 gets
			// 203 and not the code for FP1.
			if (ch_type1 <= 0) { ss = "FP2-F8"; if (s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=219; } }
			if (ch_type1 <= 0) { ss = "FP1-F3"; if (s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=207; } }
			if (ch_type1 <= 0) { ss = "FP1-FZ"; if (s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=211; } }
			if (ch_type1 <= 0) { ss = "FP2-F4"; if (s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=215; } }

			if (ch_type1 <= 0) { ss = "F7-T3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=204; } }
			if (ch_type1 <= 0) { ss = "T3-T5"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=205; } }
			if (ch_type1 <= 0) { ss = "T5-O1"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=206; } }
			if (ch_type1 <= 0) { ss = "F3-C3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=208; } }
			if (ch_type1 <= 0) { ss = "C3-P3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=209; } }
			if (ch_type1 <= 0) { ss = "P3-O1"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=210; } }
			if (ch_type1 <= 0) { ss = "FZ-CZ"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=212; } }
			if (ch_type1 <= 0) { ss = "CZ-PZ"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=213; } }
			if (ch_type1 <= 0) { ss = "PZ-O1"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=214; } }
			if (ch_type1 <= 0) { ss = "PZ-O2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=243; } }
			if (ch_type1 <= 0) { ss = "F4-C4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=216; } }
			if (ch_type1 <= 0) { ss = "C4-P4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=217; } }
			if (ch_type1 <= 0) { ss = "P4-O2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=218; } }
			if (ch_type1 <= 0) { ss = "F8-T4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=220; } }
			if (ch_type1 <= 0) { ss = "T4-T6"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=221; } }
			if (ch_type1 <= 0) { ss = "T6-O2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=222; } }

			if (ch_type1 <= 0) { ss = "F7-FP1"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=223; } }
			if (ch_type1 <= 0) { ss = "FP1-FP2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=224; } }
			if (ch_type1 <= 0) { ss = "F7-F3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=226; } }
			if (ch_type1 <= 0) { ss = "F3-FZ"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=227; } }
			if (ch_type1 <= 0) { ss = "FZ-F4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=228; } }
			if (ch_type1 <= 0) { ss = "F4-F8"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=229; } }
			if (ch_type1 <= 0) { ss = "M1-T3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=230; } }
			if (ch_type1 <= 0) { ss = "T3-C3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=231; } }
			if (ch_type1 <= 0) { ss = "C3-CZ"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=232; } }
			if (ch_type1 <= 0) { ss = "CZ-C4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=233; } }
			if (ch_type1 <= 0) { ss = "C4-T4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=234; } }
			if (ch_type1 <= 0) { ss = "T4-M2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=235; } }
			if (ch_type1 <= 0) { ss = "T5-P3"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=236; } }
			if (ch_type1 <= 0) { ss = "P3-PZ"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=237; } }
			if (ch_type1 <= 0) { ss = "PZ-P4"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=238; } }
			if (ch_type1 <= 0) { ss = "P4-T6"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=239; } }
			if (ch_type1 <= 0) { ss = "O1-O2"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=241; } }
			if (ch_type1 <= 0) { ss = "O2-T6"; if (s.IndexOf(ss) >= 0 ) { ch_cattype = (int)DTChCatType.EEG; ch_type1=242; } }

			if(ch_type1 <= 0) { ss = "REF"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=65; } }
			// Single electrode names are matched as substrings in list order, so where a longer
			// name comes earlier it wins; for example FCZ gets 21 and not the code of CZ.
			if(ch_type1 <= 0) { ss = "FCZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=21; } }
			if(ch_type1 <= 0) { ss = "CP3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=22; } }
			if(ch_type1 <= 0) { ss = "FC3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=23; } }
			if(ch_type1 <= 0) { ss = "TP7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=24; } }
			if(ch_type1 <= 0) { ss = "FPZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=25; } }
			if(ch_type1 <= 0) { ss = "FT7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=26; } }
			if(ch_type1 <= 0) { ss = "FP2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=27; } }
			if(ch_type1 <= 0) { ss = "FP2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=27; } }
			if(ch_type1 <= 0) { ss = "FP1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=12; } }
			if(ch_type1 <= 0) { ss = "CPZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=37; } }
			if(ch_type1 <= 0) { ss = "CP4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=38; } }
			if(ch_type1 <= 0) { ss = "FC4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=39; } }
			if(ch_type1 <= 0) { ss = "TP8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=40; } }
			if(ch_type1 <= 0) { ss = "FT8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=42; } }
			if(ch_type1 <= 0) { ss = "E1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=10; } }
			if(ch_type1 <= 0) { ss = "E2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=11; } }
			if(ch_type1 <= 0) { ss = "F3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=13; } }
			if(ch_type1 <= 0) { ss = "C3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=14; } }
			if(ch_type1 <= 0) { ss = "P3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=15; } }
			if(ch_type1 <= 0) { ss = "O1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=16; } }
			if(ch_type1 <= 0) { ss = "F7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=17; } }
			if(ch_type1 <= 0) { ss = "T3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=18; } }
			if(ch_type1 <= 0) { ss = "T5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=19; } }
			if(ch_type1 <= 0) { ss = "FZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=20; } }
			if(ch_type1 <= 0) { ss = "F4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=28; } }
			if(ch_type1 <= 0) { ss = "C4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=29; } }
			if(ch_type1 <= 0) { ss = "P4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=30; } }
			// O2 is not tested once the category is SPO2, so SaO2 and SpO2 labels, which contain
			// O2, are not turned into an EEG electrode.
			if(ch_type1 <= 0 && ch_cattype != (int)DTChCatType.SPO2) { ss = "O2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=31; } }
			if(ch_type1 <= 0) { ss = "F8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=32; } }
			if(ch_type1 <= 0) { ss = "T4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=33; } }
			if(ch_type1 <= 0) { ss = "T6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=34; } }
			if(ch_type1 <= 0) { ss = "CZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=35; } }
			if(ch_type1 <= 0) { ss = "PZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=36; } }
			if(ch_type1 <= 0) { ss = "OZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=41; } }
			if(ch_type1 <= 0) { ss = "M1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=63; } }
			if(ch_type1 <= 0) { ss = "M2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=64; } }
			if(ch_type1 <= 0) { ss = "NZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=66; } }

			if(ch_type1 <= 0) { ss = "AF3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=81; } }
			if(ch_type1 <= 0) { ss = "F1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=82; } }
			if(ch_type1 <= 0) { ss = "F5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=83; } }
			if(ch_type1 <= 0) { ss = "FC1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=84; } }
			if(ch_type1 <= 0) { ss = "FC3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=23; } }
			if(ch_type1 <= 0) { ss = "FC5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=85; } }
			if(ch_type1 <= 0) { ss = "FT7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=26; } }
			if(ch_type1 <= 0) { ss = "C1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=86; } }
			if(ch_type1 <= 0) { ss = "C5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=87; } }
			if(ch_type1 <= 0) { ss = "CP1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=88; } }
			if(ch_type1 <= 0) { ss = "CP3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=22; } }
			if(ch_type1 <= 0) { ss = "CP5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=89; } }
			if(ch_type1 <= 0) { ss = "TP7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=24; } }
			if(ch_type1 <= 0) { ss = "P1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=90; } }
			if(ch_type1 <= 0) { ss = "P5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=91; } }
			if(ch_type1 <= 0) { ss = "PO3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=92; } }
			if(ch_type1 <= 0) { ss = "PO5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=93; } }
			if(ch_type1 <= 0) { ss = "PO7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=94; } }
			if(ch_type1 <= 0) { ss = "CB1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=95; } }
			if(ch_type1 <= 0) { ss = "AF7"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=96; } }
			if(ch_type1 <= 0) { ss = "FT9"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=97; } }
			if(ch_type1 <= 0) { ss = "FPZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=25; } }
			if(ch_type1 <= 0) { ss = "AFZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=72; } }
			if(ch_type1 <= 0) { ss = "FCZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=21; } }
			if(ch_type1 <= 0) { ss = "CPZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=37; } }
			if(ch_type1 <= 0) { ss = "POZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=71; } }
			if(ch_type1 <= 0) { ss = "OZ"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=41; } }
			if(ch_type1 <= 0) { ss = "AF4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=101; } }
			if(ch_type1 <= 0) { ss = "F2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=102; } }
			if(ch_type1 <= 0) { ss = "F6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=103; } }
			if(ch_type1 <= 0) { ss = "FC2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=104; } }
			if(ch_type1 <= 0) { ss = "FC4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=39; } }
			if(ch_type1 <= 0) { ss = "FC6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=105; } }
			if(ch_type1 <= 0) { ss = "FT8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=42; } }
			if(ch_type1 <= 0) { ss = "C2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=106; } }
			if(ch_type1 <= 0) { ss = "C6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=107; } }
			if(ch_type1 <= 0) { ss = "CP2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=108; } }
			if(ch_type1 <= 0) { ss = "CP4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=38; } }
			if(ch_type1 <= 0) { ss = "CP6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=109; } }
			if(ch_type1 <= 0) { ss = "TP8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=40; } }
			if(ch_type1 <= 0) { ss = "P2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=110; } }
			if(ch_type1 <= 0) { ss = "P6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=111; } }
			if(ch_type1 <= 0) { ss = "PO6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=112; } }
			if(ch_type1 <= 0) { ss = "PO4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=113; } }
			if(ch_type1 <= 0) { ss = "PO8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=114; } }
			if(ch_type1 <= 0) { ss = "CB2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=115; } }
			if(ch_type1 <= 0) { ss = "AF8"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=116; } }
			if(ch_type1 <= 0) { ss = "FT10"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.EEG; ch_type1=117; } }

			//
			ss = "ECG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.ECG;

			if(ch_type1 <= 0) { ss = "III"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=4; } }
			if(ch_type1 <= 0) { ss = "MLIII"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=4; } }
			if(ch_type1 <= 0) { ss = "II"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=3; } }
			if(ch_type1 <= 0) { ss = "MLII"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=3; } }
			if(ch_type1 <= 0) { ss = "I"; if(s == ss || s.EndsWith(" " + ss)) { ch_cattype = (int)DTChCatType.ECG; ch_type1=2; } }
			if(ch_type1 <= 0) { ss = "MLI"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=2; } }
			if(ch_type1 <= 0) { ss = "aVF"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=5; } }
			if(ch_type1 <= 0) { ss = "aVL"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=6; } }
			if(ch_type1 <= 0) { ss = "aVR"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=7; } }
			if(ch_type1 <= 0) { ss = "AVF"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=5; } }
			if(ch_type1 <= 0) { ss = "AVL"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=6; } }
			if(ch_type1 <= 0) { ss = "AVR"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=7; } }
			if(ch_type1 <= 0) { ss = "V1"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=8; } }
			if(ch_type1 <= 0) { ss = "V2"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=9; } }
			if(ch_type1 <= 0) { ss = "V3"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=10; } }
			if(ch_type1 <= 0) { ss = "V4"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=11; } }
			if(ch_type1 <= 0) { ss = "V5"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=12; } }
			if(ch_type1 <= 0) { ss = "V6"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=13; } }
			if(ch_type1 <= 0) { ss = "RA"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=14; } }
			if(ch_type1 <= 0) { ss = "LA"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=15; } }
			if(ch_type1 <= 0) { ss = "RL"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=16; } }
			if(ch_type1 <= 0) { ss = "LL"; if(s.IndexOf(ss) >= 0) { ch_cattype = (int)DTChCatType.ECG; ch_type1=17; } }

			//
			ss = "EOG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.EOG;
			ss = "ERG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.ERG;
			ss = "EMG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.EMG;
			ss = "MEG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.MEG;
			ss = "MCG"; if (s.IndexOf(ss) >= 0) ch_cattype = (int)DTChCatType.MCG;

			// The EOG, ERG, EMG, MEG and MCG checks just above run whatever matched earlier, so
			// any of these words overrides the category while keeping any channel code already
			// set.
			return (ch_cattype, ch_type1);
		}
	}
}
