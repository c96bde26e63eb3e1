/*
 * Converts a fixed-size binary channel record to and from its byte form and converts test types to
 * and from the numeric codes used with it. DTDSFChannelInfo writes its fields at fixed offsets
 * with ToByteArray and reads them back in the same order with FromByteArray, so the two methods
 * must change together. DTDSF holds either an IDSStorageFile or an already open Stream, and opens
 * and closes the stream for it. Its two static methods map test enum members to integer codes and
 * back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.IO.BMF
{
	/// <summary>
	/// One channel's header record. Serialized it takes exactly Size() bytes: a 47-byte leading
	/// block (Size0) that is always read, then extended fields that are read only when the record
	/// is long enough and channel_info_type is non-zero.
	/// </summary>
	public class DTDSFChannelInfo : Object
	{
		public UInt32 size;
		public UInt32 frequency;
		public Byte bit;
		public UInt32 type;
		public Byte is_signed;
		/// <summary>
		/// Defaults to 1, so a newly built record is written with its extended fields flagged as
		/// present. A value of 0 read back makes FromByteArray stop after the leading block.
		/// </summary>
		public Byte channel_info_type = 1;
		public Double XStep;
		public Double YStep;
		/// <summary>
		/// The Z/T steps and the four sizes default to 1 so that a record read without its extended
		/// block still describes a single step along each of those axes.
		/// </summary>
		public Double ZStep = 1;
		public Double TStep = 1;
		public Double XStart;
		public Double YStart;
		public Double ZStart;
		public Double TStart;
		public Double frequency1;
		public UInt32 XSize = 1;
		public UInt32 YSize = 1;
		public UInt32 ZSize = 1;
		public UInt32 TSize = 1;
		public UInt32 type1;
		public UInt32 type2;
		public Double Min;
		public Double Max;
		public String XLabel;
		public String YLabel;
		public String ZLabel;
		public String TLabel;
		public String name;
		public UInt32 mode;
		public UInt32 view_type;
		public UInt32 view_type1;
		public Byte pos;
		public Byte reserved1;
		public Byte reserved2;
		public Byte reserved3;
		public UInt32 reserved4;
		public UInt32 reserved5;
		public UInt32 reserved6;
		public Byte sensor_type;
		public Byte sensor_type1;
		public Byte source_type;
		public Byte amplification;
		/// <summary>
		/// FromByteArray also turns a stored 0 into this value, so 0 cannot be kept here across a
		/// write and read.
		/// </summary>
		public Double invalid_value = -99999999;
		public Double filters_high_pass;
		public Double filters_low_pass;
		public Double filters_notch;
		public String param;
		public String other;
		public String other1;


		/// <summary>
		/// Builds the whole Size() byte record, moving the write offset n forward by each field's
		/// width. Numbers use BitConverter and so follow the host byte order, which is
		/// little-endian on common platforms. Strings go into fixed slots of 64 or 256 bytes.
		/// </summary>
		public Byte[] ToByteArray()
		{
			Int32 n = 0;
			Byte[] d;
			Int32 i;

			// The new array starts zero-filled. Any slot bytes a string does not use therefore
			// stay 0, and FromByteArray treats the first 0 as the end of the string.
			Byte[] v = new Byte[Size()];

			n = 0;
			Array.Copy(BitConverter.GetBytes(size), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(frequency), 0, v, n, 4);
			n += 4;
			v[n] = (Byte)bit;
			n++;
			Array.Copy(BitConverter.GetBytes(type), 0, v, n, 4);
			n += 4;
			v[n] = (Byte)is_signed;
			n++;
			v[n] = (Byte)channel_info_type;
			n++;
			// The order is XStep, YStep, XStart, YStart, which is not the order the fields are
			// declared in. FromByteArray reads in this same order.
			Array.Copy(BitConverter.GetBytes(XStep), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(YStep), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(XStart), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(YStart), 0, v, n, 8);
			n += 8;

			// Offset 47 is reached here, so everything from this point on is the extended block.
			Array.Copy(BitConverter.GetBytes(ZStep), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(ZStart), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(TStep), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(TStart), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(frequency1), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(XSize), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(YSize), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(ZSize), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(TSize), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(type1), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(type2), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(Min), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(Max), 0, v, n, 8);
			n += 8;

			// Each label is UTF-8 encoded and copied into a 64-byte slot, with a null string
			// written as empty. Longer encodings are cut at 64 bytes. A string of exactly 64 bytes
			// fills its slot with no 0 terminator, and the reader then takes all 64 bytes.
			i = 64;
			d = DSConvert.StringToUTF8ByteArray(XLabel ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(YLabel ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(ZLabel ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(TLabel ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(name ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			Array.Copy(BitConverter.GetBytes(mode), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(view_type), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(view_type1), 0, v, n, 4);
			n += 4;
			v[n] = (Byte)pos;
			n++;
			v[n] = reserved1;
			n++;
			v[n] = reserved2;
			n++;
			v[n] = reserved3;
			n++;
			Array.Copy(BitConverter.GetBytes(reserved4), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(reserved5), 0, v, n, 4);
			n += 4;
			Array.Copy(BitConverter.GetBytes(reserved6), 0, v, n, 4);
			n += 4;

			v[n] = (Byte)sensor_type;
			n++;
			v[n] = (Byte)sensor_type1;
			n++;
			v[n] = (Byte)source_type;
			n++;
			v[n] = (Byte)amplification;
			n++;
			Array.Copy(BitConverter.GetBytes(invalid_value), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(filters_high_pass), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(filters_low_pass), 0, v, n, 8);
			n += 8;
			Array.Copy(BitConverter.GetBytes(filters_notch), 0, v, n, 8);
			n += 8;

			// The three free-text fields start at offset 511 and use 256-byte slots, giving 511 +
			// 3·256 = 1279, the value of Size().
			i = 256;
			d = DSConvert.StringToUTF8ByteArray(param ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(other ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			d = DSConvert.StringToUTF8ByteArray(other1 ?? "");
			for (Int32 k = 0; k < i; k++) {if (k >= d.Length) break;
				v[k + n] = d[k];
			}
			n += i;

			return v;
		}

		/// <summary>
		/// Reads a record that starts at index st of b, using the same offsets and widths as
		/// ToByteArray. Fields that are not reached keep their current values, which on a new
		/// object are the field initializers.
		/// </summary>
		public void FromByteArray(Byte[] b, int st)
		{
			Int32 n = 0;
			Int32 i = 0;

			size = BitConverter.ToUInt32(b, n + st);
			n += 4;
			frequency = BitConverter.ToUInt32(b, n + st);
			n += 4;
			bit = b[n + st];
			n++;
			type = BitConverter.ToUInt32(b, n + st);
			n += 4;
			is_signed = b[n + st];
			n++;
			channel_info_type = b[n + st];
			n++;
			XStep = BitConverter.ToDouble(b, n + st);
			n += 8;
			YStep = BitConverter.ToDouble(b, n + st);
			n += 8;
			XStart = BitConverter.ToDouble(b, n + st);
			n += 8;
			YStart = BitConverter.ToDouble(b, n + st);
			n += 8;

			// This check uses the whole array length rather than the bytes remaining after st.
			// When it returns early, only the leading 47 bytes have been read.
			if (b.Length < Size() || channel_info_type == 0) return;

			ZStep = BitConverter.ToDouble(b, n + st);
			n += 8;
			ZStart = BitConverter.ToDouble(b, n + st);
			n += 8;
			TStep = BitConverter.ToDouble(b, n + st);
			n += 8;
			TStart = BitConverter.ToDouble(b, n + st);
			n += 8;
			frequency1 = BitConverter.ToDouble(b, n + st);
			n += 8;
			XSize = BitConverter.ToUInt32(b, n + st);
			n += 4;
			YSize = BitConverter.ToUInt32(b, n + st);
			n += 4;
			ZSize = BitConverter.ToUInt32(b, n + st);
			n += 4;
			TSize = BitConverter.ToUInt32(b, n + st);
			n += 4;
			type1 = BitConverter.ToUInt32(b, n + st);
			n += 4;
			type2 = BitConverter.ToUInt32(b, n + st);
			n += 4;
			Min = BitConverter.ToDouble(b, n + st);
			n += 8;
			Max = BitConverter.ToDouble(b, n + st);
			n += 8;

			i = 64;
			// Finds the string length. On the first 0 byte, i is set to k, which ends the loop.
			// For example, the bytes 'E','C','G',0 give i = 3, and a slot with no 0 keeps i = 64.
			// The offset then still moves forward by the full slot width.
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			XLabel = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 64;

			i = 64;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			YLabel = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 64;

			i = 64;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			ZLabel = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 64;

			i = 64;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			TLabel = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 64;

			i = 64;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			name = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 64;

			mode = BitConverter.ToUInt32(b, n + st);
			n += 4;
			view_type = BitConverter.ToUInt32(b, n + st);
			n += 4;
			view_type1 = BitConverter.ToUInt32(b, n + st);
			n += 4;
			pos = b[n + st];
			n++;
			reserved1 = b[n + st];
			n++;
			reserved2 = b[n + st];
			n++;
			reserved3 = b[n + st];
			n++;
			reserved4 = BitConverter.ToUInt32(b, n + st);
			n += 4;
			reserved5 = BitConverter.ToUInt32(b, n + st);
			n += 4;
			reserved6 = BitConverter.ToUInt32(b, n + st);
			n += 4;

			sensor_type = b[n + st];
			n++;
			sensor_type1 = b[n + st];
			n++;
			source_type = b[n + st];
			n++;
			amplification = b[n + st];
			n++;
			invalid_value = BitConverter.ToDouble(b, n + st);
			n += 8;
			// A stored 0 is read as the default marker -99999999.
			if (invalid_value == 0) invalid_value = -99999999;

			filters_high_pass = BitConverter.ToDouble(b, n + st);
			n += 8;
			filters_low_pass = BitConverter.ToDouble(b, n + st);
			n += 8;
			filters_notch = BitConverter.ToDouble(b, n + st);
			n += 8;

			i = 256;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			param = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 256;

			i = 256;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			other = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 256;

			i = 256;
			for (Int32 k = 0; k < i; k++) if (b[k + n + st] == 0) i = k;
			other1 = DSConvert.UTF8ByteArrayToString(b, n + st, i);
			n += 256;
		}

		/// <summary>
		/// 47 for the leading block, 80 for the Z/T steps and starts, frequency1, Min and Max, 24
		/// for the four sizes and type1/type2, 320 for five 64-byte labels, 32 for the mode, view,
		/// pos and reserved fields, 4 for the sensor bytes, 32 for four doubles and 768 for three
		/// 256-byte strings.
		/// </summary>
		public static int Size() { return 1279; }
		/// <summary>
		/// The length of the leading block that FromByteArray always reads: three UInt32s, three
		/// bytes and four doubles, 12 + 3 + 32 = 47.
		/// </summary>
		public static int Size0() { return 47; }
	}

	/// <summary>
	/// Holds a storage file and the stream opened on it, or a stream supplied directly. The stream
	/// is closed by CloseStream, by OpenStream before it reopens, and by the finalizer.
	/// </summary>
	public class DTDSF : object
	{
		public UInt32 offset;
		protected IDSStorageFile file;
		protected EventHandler onFile;
		protected EventHandler onFileStream;
		protected Stream fileStream;


		public DTDSF() { }

		public DTDSF(IDSStorageFile f) { File = f; }

		public DTDSF(Stream fs) { FileStream = fs; }

		/// <summary>
		/// The finalizer closes any stream still held, so a stream that was handed in is disposed
		/// when this object is collected.
		/// </summary>
		~DTDSF() { CloseStream(); }


		public event EventHandler FileChanged { add { onFile += value; } remove { onFile -= value; } }

		protected virtual void OnFileNameChanged(EventArgs e) { if (onFile != null) onFile(this, e); }

		[Bindable(false)]
		public IDSStorageFile File { get { return file; } set { file = value; } }


		public event EventHandler FileStreamChanged { add { onFileStream += value; } remove { onFileStream -= value; } }

		protected virtual void OnFileStreamChanged(EventArgs e) { if (onFileStream != null) onFileStream(this, e); }

		[Bindable(false)]
		public Stream FileStream
		{
			get { return fileStream; }
			set
			{
				// Setting a stream drops the file reference. A later OpenStream call then finds no
				// file, closes this stream and returns null.
				fileStream = value; file = null;
				OnFileStreamChanged(EventArgs.Empty);
			}
		}


		/// <summary>
		/// Always closes the current stream first. It returns null if there is no file, or if
		/// opening throws, in which case the error is logged.
		/// </summary>
		public virtual async Task<Stream> OpenStream()
		{
			CloseStream();

			if (file == null) return null;

			try
			{
				// Opened for reading and writing, while other openers are allowed only read
				// sharing.
				fileStream = await file.OpenFile(FileAccess.ReadWrite, DSFileShare.Read);
			}
			catch (Exception e)
			{
				DSLog.Log(DSLogLevel.Error, "DTDSF", "OpenStream()", e);
				fileStream = null;
			}
			return fileStream;
		}


		/// <summary>
		/// Errors from Close are ignored. Dispose still runs afterwards and the field is cleared,
		/// so calling this a second time does nothing.
		/// </summary>
		public virtual void CloseStream()
		{
			if (fileStream != null)
			{
				try
				{
					fileStream.Close();
				}
				catch (Exception) { }

				fileStream.Dispose();
				fileStream = null;
			}
		}

		/// <summary>
		/// Maps a test type to its stored integer code. The listed codes skip 13, 19–30 and 33, and
		/// QLifestyleQuestionnaire maps to 55 even though it is listed after 64. GetTest maps each
		/// listed code back to the same member.
		/// </summary>
		public static Int32 GetDSFTest(GALRALIX.DT.Lib1.DO.DTTestType test, Int32 test1 = 0)
		{
			// A member that is not listed keeps its own underlying enum value as its code.
			Int32 m = (Int32)test;

			if (test == GALRALIX.DT.Lib1.DO.DTTestType.HRVStressTest) m = 1;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.VitalityTest) m = 2;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.HRVHealthRisk) m = 3;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.HRVBiofeedback) m = 4;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroFeedback) m = 5;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.ANS) m = 6;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.PWV) m = 7;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Valsalva) m = 8;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.DeepBreathing) m = 9;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Standing) m = 10;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.PhysicalActivity) m = 11;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.HRVCustomTest) m = 12;

			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.VitalSign) m = 14;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.TrainingAssessment) m = 15;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.AnaerobicAlactic) m = 16;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.AnaerobicLactic) m = 17;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Aerobic) m = 18;

			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Metabolic) m = 31;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Questionnaire) m = 32;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.CoronaryRespiratoryResponse) m = 34;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.ExerciseReserve) m = 35;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Spirometer) m = 36;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroMuscular) m = 37;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.BodyReaction) m = 38;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.VO2Max) m = 39;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.BodyComposition) m = 40;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroReaction) m = 41;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.ECG) m = 42;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.ArterialVascular) m = 43;

			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QEyeTest) m = 51;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QEarTest) m = 52;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QBloodPressure) m = 53;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QLungTest) m = 54;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QBodyComposition) m = 56;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QBoneDensityTest) m = 57;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QUrineTest) m = 58;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QBloodTest) m = 59;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QECGQuestionnaire) m = 63;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QGeneralQuestionnaire) m = 64;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.QLifestyleQuestionnaire) m = 55;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.DopplerVascular) m = 60;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.BioImpedance) m = 61;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.RemoteSessionTest) m = 62;

			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.EEG) m = 65;
			else if (test == GALRALIX.DT.Lib1.DO.DTTestType.Sleep) m = 66;

			return m;
		}

		/// <summary>
		/// The inverse of GetDSFTest. For example, 55 gives QLifestyleQuestionnaire and 66 gives
		/// Sleep.
		/// </summary>
		public static GALRALIX.DT.Lib1.DO.DTTestType GetTest(Int32 dsf_test, Int32 dsf_test1 = 0)
		{
			// A code that is not listed is cast straight to the enum, so the result can be a value
			// that names no member.
			GALRALIX.DT.Lib1.DO.DTTestType t = (GALRALIX.DT.Lib1.DO.DTTestType)dsf_test;

			if (dsf_test == 1) t = GALRALIX.DT.Lib1.DO.DTTestType.HRVStressTest;
			else if (dsf_test == 2) t = GALRALIX.DT.Lib1.DO.DTTestType.VitalityTest;
			else if (dsf_test == 3) t = GALRALIX.DT.Lib1.DO.DTTestType.HRVHealthRisk;
			else if (dsf_test == 4) t = GALRALIX.DT.Lib1.DO.DTTestType.HRVBiofeedback;
			else if (dsf_test == 5) t = GALRALIX.DT.Lib1.DO.DTTestType.NeuroFeedback;
			else if (dsf_test == 6) t = GALRALIX.DT.Lib1.DO.DTTestType.ANS;
			else if (dsf_test == 7) t = GALRALIX.DT.Lib1.DO.DTTestType.PWV;
			else if (dsf_test == 8) t = GALRALIX.DT.Lib1.DO.DTTestType.Valsalva;
			else if (dsf_test == 9) t = GALRALIX.DT.Lib1.DO.DTTestType.DeepBreathing;
			else if (dsf_test == 10) t = GALRALIX.DT.Lib1.DO.DTTestType.Standing;
			else if (dsf_test == 11) t = GALRALIX.DT.Lib1.DO.DTTestType.PhysicalActivity;
			else if (dsf_test == 12) t = GALRALIX.DT.Lib1.DO.DTTestType.HRVCustomTest;
			else if (dsf_test == 32) t = GALRALIX.DT.Lib1.DO.DTTestType.Questionnaire;

			else if (dsf_test == 14) t = GALRALIX.DT.Lib1.DO.DTTestType.VitalSign;
			else if (dsf_test == 15) t = GALRALIX.DT.Lib1.DO.DTTestType.TrainingAssessment;
			else if (dsf_test == 16) t = GALRALIX.DT.Lib1.DO.DTTestType.AnaerobicAlactic;
			else if (dsf_test == 17) t = GALRALIX.DT.Lib1.DO.DTTestType.AnaerobicLactic;
			else if (dsf_test == 18) t = GALRALIX.DT.Lib1.DO.DTTestType.Aerobic;
			else if (dsf_test == 31) t = GALRALIX.DT.Lib1.DO.DTTestType.Metabolic;

			else if (dsf_test == 34) t = GALRALIX.DT.Lib1.DO.DTTestType.CoronaryRespiratoryResponse;
			else if (dsf_test == 35) t = GALRALIX.DT.Lib1.DO.DTTestType.ExerciseReserve;
			else if (dsf_test == 36) t = GALRALIX.DT.Lib1.DO.DTTestType.Spirometer;
			else if (dsf_test == 37) t = GALRALIX.DT.Lib1.DO.DTTestType.NeuroMuscular;
			else if (dsf_test == 38) t = GALRALIX.DT.Lib1.DO.DTTestType.BodyReaction;
			else if (dsf_test == 39) t = GALRALIX.DT.Lib1.DO.DTTestType.VO2Max;
			else if (dsf_test == 40) t = GALRALIX.DT.Lib1.DO.DTTestType.BodyComposition;
			else if (dsf_test == 41) t = GALRALIX.DT.Lib1.DO.DTTestType.NeuroReaction;
			else if (dsf_test == 42) t = GALRALIX.DT.Lib1.DO.DTTestType.ECG;
			else if (dsf_test == 43) t = GALRALIX.DT.Lib1.DO.DTTestType.ArterialVascular;

			else if (dsf_test == 51) t = GALRALIX.DT.Lib1.DO.DTTestType.QEyeTest;
			else if (dsf_test == 52) t = GALRALIX.DT.Lib1.DO.DTTestType.QEarTest;
			else if (dsf_test == 53) t = GALRALIX.DT.Lib1.DO.DTTestType.QBloodPressure;
			else if (dsf_test == 54) t = GALRALIX.DT.Lib1.DO.DTTestType.QLungTest;
			else if (dsf_test == 56) t = GALRALIX.DT.Lib1.DO.DTTestType.QBodyComposition;
			else if (dsf_test == 57) t = GALRALIX.DT.Lib1.DO.DTTestType.QBoneDensityTest;
			else if (dsf_test == 58) t = GALRALIX.DT.Lib1.DO.DTTestType.QUrineTest;
			else if (dsf_test == 59) t = GALRALIX.DT.Lib1.DO.DTTestType.QBloodTest;
			else if (dsf_test == 63) t = GALRALIX.DT.Lib1.DO.DTTestType.QECGQuestionnaire;
			else if (dsf_test == 64) t = GALRALIX.DT.Lib1.DO.DTTestType.QGeneralQuestionnaire;
			else if (dsf_test == 55) t = GALRALIX.DT.Lib1.DO.DTTestType.QLifestyleQuestionnaire;
			else if (dsf_test == 60) t = GALRALIX.DT.Lib1.DO.DTTestType.DopplerVascular;
			else if (dsf_test == 61) t = GALRALIX.DT.Lib1.DO.DTTestType.BioImpedance;
			else if (dsf_test == 62) t = GALRALIX.DT.Lib1.DO.DTTestType.RemoteSessionTest;

			else if (dsf_test == 65) t = GALRALIX.DT.Lib1.DO.DTTestType.EEG;
			else if (dsf_test == 66) t = GALRALIX.DT.Lib1.DO.DTTestType.Sleep;

			return t;
		}
	}
}
