/*
 * Parses a binary signal file whose data begins with the four bytes "DSF " into patient,
 * measurement, signal and channel objects. Every read goes through the shared fileStream field,
 * and every position is taken relative to the offset field. OpenStream must run first: it fills
 * fileStream from a local file or, for names starting with "http", from an in-memory copy of the
 * fetched bytes. Read then walks a fixed chain: main header, a type-1 or type-2 secondary header,
 * tables of uint32 start positions, the other-info record, and finally each channel's descriptor
 * and samples. ReadFirstOtherInfo stops after the other-info record. Each step returns 1 or a
 * small negative code, and callers subtract a per-stage hundred so the final code names both stage
 * and cause.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.IO.BMF
{
	/// <summary>
	/// Every Read method seeks to an absolute position before reading, so no method depends on
	/// where an earlier one left the stream. Later steps still need counts and start positions
	/// taken from headers that earlier steps fill, which fixes the order Read and
	/// ReadFirstOtherInfo follow.
	/// </summary>
	public class DTDSFRead:DTDSF
	{
		public DTDSFRead()
			: base()
		{
		}
		public DTDSFRead(IDSStorageFile f)
			: base(f)
		{
		}
		public DTDSFRead(System.IO.Stream fs)
			: base(fs)
		{
		}
		/// <summary>
		/// Calls CloseStream before anything else and stores the new stream in fileStream for all
		/// later reads. Returns null when File is null, when the fetch yields no bytes, or when
		/// opening throws; in the last case the exception is logged and fileStream is cleared.
		/// </summary>
		public override async System.Threading.Tasks.Task<System.IO.Stream> OpenStream()
		{
			CloseStream();
			if (this.File == null)
			{
				return null;
			}
			try
			{
				// A name beginning with "http" (IndexOf returning 0) takes the remote branch. A
				// null name, or one with "http" later in it, takes the local-file branch, because
				// the null-conditional comparison with 0 is then false.
				if (File.Name?.IndexOf("http") == 0)
				{
					byte[] b = await DSStorageHelper.ReadAllBytesAsync(File);
					if (b == null)
					{
						return null;
					}
					// The whole download is held in a MemoryStream, so the absolute Seek calls
					// used by every reader work exactly as they do on a file.
					fileStream = new System.IO.MemoryStream(b);
				}
				else
				{
					// Local files are opened read-only and must already exist, because
					// FileMode.Open does not create them.
					fileStream = await File.OpenFile(System.IO.FileAccess.Read, PCLStorage.FileMode.Open);
				}
			}
			catch (System.Exception e)
			{
				DSLog.Log(DSLogLevel.Error, "DTDSFRead", "OpenStream()", e);
				fileStream = null;
			}
			// The caller receives the same object the Read methods use, or null after any failure
			// above.
			return fileStream;
		}
		/// <summary>
		/// True when a block of the given byte count, starting at start past offset, ends inside
		/// the stream; a negative count is rejected. Example: Length 1000, offset 0, start 900 and
		/// 4 channels (16 bytes) gives 16 &lt;= 100, true; with 30 channels (120 bytes) it is
		/// false. Requires an open fileStream.
		/// </summary>
		private bool FitsInStream(long start, long bytes)
		{
			return bytes >= 0 && bytes <= fileStream.Length - this.offset - start;
		}
		/// <summary>
		/// Reads the main header at offset itself. Returns -2 when fewer than Size() bytes arrive,
		/// -3 when the four name bytes are not 'D', 'S', 'F', ' ', and 1 otherwise. The header is
		/// filled from the buffer before the length check, so after -2 it holds the partial bytes
		/// followed by zeros.
		/// </summary>
		public int ReadHeader(DTDSFHeader dsfHeader)
		{
			fileStream.Seek(this.offset, System.IO.SeekOrigin.Begin);
			byte[] data = new byte[DTDSFHeader.Size()];
			// Stream.Read may deliver fewer bytes than requested, so the returned count, not the
			// buffer length, decides success below.
			int i = fileStream.Read(data, 0, DTDSFHeader.Size());
			dsfHeader.FromByteArray(data, 0);

			if (i != DTDSFHeader.Size())
			{
				return -2;
			}

			if (dsfHeader.name0 != 'D'
			    || dsfHeader.name1 != 'S'
			    || dsfHeader.name2 != 'F'
			    || dsfHeader.name3 != ' ')
			{
				return -3;
			}

			return 1;

		}
		/// <summary>
		/// Header1 and Header2 both start directly after the main header; the main header's type
		/// field decides which of the two layouts applies at that position. Returns -2 on a short
		/// read and 1 otherwise.
		/// </summary>
		public int ReadHeader1(DTDSFHeader1 dsfHeader1)
		{
			fileStream.Seek(this.offset + DTDSFHeader.Size(), System.IO.SeekOrigin.Begin);
			byte[] data = new byte[DTDSFHeader1.Size()];
			int i = fileStream.Read(data, 0, DTDSFHeader1.Size());
			dsfHeader1.FromByteArray(data, 0);

			if (i != DTDSFHeader1.Size())
			{
				return -2;
			}

			return 1;

		}
		/// <summary>
		/// Reads the same position as ReadHeader1 but decodes it with the type-2 layout, which
		/// carries the signal count and the position of the signal start table.
		/// </summary>
		public int ReadHeader2(DTDSFHeader2 dsfHeader2)
		{
			fileStream.Seek(this.offset + DTDSFHeader.Size(), System.IO.SeekOrigin.Begin);
			byte[] data = new byte[DTDSFHeader2.Size()];
			int i = fileStream.Read(data, 0, DTDSFHeader2.Size());
			dsfHeader2.FromByteArray(data, 0);

			if (i != DTDSFHeader2.Size())
			{
				return -2;
			}

			return 1;

		}
		/// <summary>
		/// In type-1 files the single signal header sits at a fixed place, right after the main
		/// header and Header1.
		/// </summary>
		public int ReadSignalHeader1(DTDSFSignalHeader1 dsfSignalHeader1)
		{
			fileStream.Seek(this.offset + DTDSFHeader.Size() + DTDSFHeader1.Size(), System.IO.SeekOrigin.Begin);
			byte[] data = new byte[DTDSFSignalHeader1.Size()];
			int i = fileStream.Read(data, 0, DTDSFSignalHeader1.Size());
			dsfSignalHeader1.FromByteArray(data, 0);

			if (i != DTDSFSignalHeader1.Size())
			{
				return -2;
			}

			return 1;

		}
		/// <summary>
		/// pos is relative to offset. Read takes it from the signal start table; ReadFirstOtherInfo
		/// passes the combined size of the two leading headers.
		/// </summary>
		public int ReadSignalHeader2(DTDSFSignalHeader2 dsfSignalHeader2, int pos)
		{
			fileStream.Seek(this.offset + pos, System.IO.SeekOrigin.Begin);
			byte[] data = new byte[DTDSFSignalHeader2.Size()];
			int i = fileStream.Read(data, 0, DTDSFSignalHeader2.Size());
			dsfSignalHeader2.FromByteArray(data, 0);

			if (i != DTDSFSignalHeader2.Size())
			{
				return -2;
			}

			return 1;

		}
		/// <summary>
		/// Fills channelstarts with uint32 values in BitConverter's platform byte order. The number
		/// of entries read is the array length, not the header's channel count, so callers size the
		/// array from that count. With zero channels nothing is read and the array is left
		/// untouched. Returns -4 when the table runs past the end of the stream. Example: 3
		/// channels read 12 bytes, and bytes 4..7 become channelstarts[1].
		/// </summary>
		public int ReadChannelStarts(uint[] channelstarts, DTDSFSignalHeader1 dsfSignalHeader1)
		{
			if (dsfSignalHeader1.channels > 0)
			{
				// channels_start is relative to offset, like every position stored in these
				// headers.
				fileStream.Seek(this.offset + dsfSignalHeader1.channels_start, System.IO.SeekOrigin.Begin);
				byte[] data = new byte[channelstarts.Length * 4];
				int i = fileStream.Read(data, 0, data.Length);
				if (i != data.Length)
				{
					return -4;
				}
				for (int k = 0; k < channelstarts.Length; k++)
				{
					channelstarts[k] = BitConverter.ToUInt32(data, k * 4);
				}
			}
			return 1;
		}
		/// <summary>
		/// Same procedure as ReadChannelStarts, applied to the type-2 table of signal header
		/// positions at signals_start.
		/// </summary>
		public int ReadSignalStarts(uint[] signalstarts, DTDSFHeader2 dsfHeader2)
		{
			if (dsfHeader2.signals > 0)
			{
				fileStream.Seek(this.offset + dsfHeader2.signals_start, System.IO.SeekOrigin.Begin);
				byte[] data = new byte[signalstarts.Length * 4];
				int i = fileStream.Read(data, 0, data.Length);
				if (i != data.Length)
				{
					return -4;
				}
				for (int k = 0; k < signalstarts.Length; k++)
				{
					signalstarts[k] = BitConverter.ToUInt32(data, k * 4);
				}
			}
			return 1;
		}

		/// <summary>
		/// Fills patientinfo and measurementinfo only when other_info equals 1; otherwise only
		/// mtest changes, and the method returns 1. version0 values 0 and 1 use short ASCII fields
		/// and single-byte numbers, and any other value uses a longer UTF-8 layout with 32- and
		/// 64-bit numbers. mtest carries a second test code stored only by the longer layout and
		/// stays Unknown otherwise. Returns -4 as soon as a fixed-width field is cut short.
		/// </summary>
		public int ReadOtherInfo(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, DTDSFSignalHeader1 dsfSignalHeader1,out DTTestType mtest)
		{
			mtest = DTTestType.Unknown;
			if (dsfSignalHeader1.other_info == 1)
			{
				fileStream.Seek(this.offset + dsfSignalHeader1.other_info_start, System.IO.SeekOrigin.Begin);

				int i;
				// 10240 bytes covers the widest field read below (8192 bytes) plus the zero byte
				// written just after each field.
				byte[] data = new byte[10240];

				string s1 = "";
				string s2 = "";

				// The name is taken from the lowercase file member and is null when that member is
				// null.
				measurementinfo.fileName = file?.FullPath;
				// Fields that a given layout may not contain are reset first, so values from an
				// earlier read do not survive. The date defaults to 1 January 2010 in local mode,
				// and duration defaults to -1.
				patientinfo.fname = "";
				patientinfo.address = "";
				patientinfo.profession = "";
				patientinfo.department = "";
				patientinfo.organization = "";
				measurementinfo.other1 = "";
				measurementinfo.other2 = "";
				measurementinfo.resultcomment3 = "";
				measurementinfo.resultcomment4 = "";
				measurementinfo.resultcomment5 = "";
				measurementinfo.date = (DSDateTime)new DateTime(2010, 1, 1, 0, 0, 0, 0);
				measurementinfo.datetime_mode = DSDateTimeMode.Local;
				measurementinfo.duration = -1.0;

				// other3 receives the patient's mrn as it stood before this call, because mrn is
				// cleared only afterwards. Version 1 and the longer layout overwrite other3 again,
				// so this value survives only when version0 is 0.
				measurementinfo.other3 = patientinfo.mrn;
				measurementinfo.other4 = s2;
				measurementinfo.medicaments = "";
				measurementinfo.symptoms = "";

				patientinfo.mrn = "";
				patientinfo.idn = "";
				patientinfo.weight = 0;
				patientinfo.height = 0;
				patientinfo.traininglevel = 0;


				// test1 defaults to 1 and test2 to 0; the version 0 and 1 layouts never store
				// test2, so it keeps 0 there.
				measurementinfo.test1 = 1;
				measurementinfo.test2 = 0;

				// year, month and day hold the patient's birth date; every layout branch sets
				// them, and they are validated after the branches.
				int year = 0, month = 0, day = 0;
				if (dsfSignalHeader1.version0 == 0 || dsfSignalHeader1.version0 == 1)
				{
					// The leading 4-byte value is read only to move the stream to the first text
					// field.
					i = fileStream.Read(data, 0, 4);
					if (i != 4)
					{
						return -4;
					}
					uint p1 = BitConverter.ToUInt32(data, 0);
					i = fileStream.Read(data, 0, 50);
					if (i != 50)
					{
						return -4;
					}
					// Each text field has a fixed width. The byte after it is set to 0, and i ends
					// at the first zero byte, so the string stops at its terminator or fills the
					// whole width. Example: a 50-byte field holding "ABC" followed by zeros gives
					// i = 3 and the string "ABC".
					data[50] = 0;
					i = 50;

					// Once i is set to k, the condition k < i fails on the next pass, so the loop
					// stops at the first zero byte rather than the last one.
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					patientinfo.lname = DSConvert.GetASCIIString(data, 0, i);

					i = fileStream.Read(data, 0, 100);
					if (i != 100)
					{
						return -4;
					}
					data[100] = 0;
					i = 100;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					patientinfo.patientcomment1 = DSConvert.GetASCIIString(data, 0, i);

					i = fileStream.Read(data, 0, 100);
					if (i != 100)
					{
						return -4;
					}
					data[100] = 0;
					i = 100;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					measurementinfo.resultcomment1 = DSConvert.GetASCIIString(data, 0, i);

					i = fileStream.Read(data, 0, 100);
					if (i != 100)
					{
						return -4;
					}
					data[100] = 0;
					i = 100;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					measurementinfo.resultcomment2 = DSConvert.GetASCIIString(data, 0, i);



					i = fileStream.Read(data, 0, 16);
					if (i != 16)
					{
						return -4;
					}
					data[16] = 0;
					i = 16;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					patientinfo.mrn = DSConvert.GetASCIIString(data, 0, i);

					i = fileStream.Read(data, 0, 16);
					if (i != 16)
					{
						return -4;
					}
					data[16] = 0;
					i = 16;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					patientinfo.idn = DSConvert.GetASCIIString(data, 0, i);

					i = fileStream.Read(data, 0, 22);
					if (i != 22)
					{
						return -4;
					}
					data[22] = 0;
					i = 22;
					for (int k = 0; k < i; k++)
					{
						if (data[k] == 0)
						{
							i = k;
						}
					}
					// This 22-byte field goes only into the local s2; other4 was copied from s2
					// before s2 was filled.
					s2 = DSConvert.GetASCIIString(data, 0, i);



					// The birth date is stored as one byte each, with the year as an offset from
					// 1900, so 85 gives 1985. ReadByte returns -1 at end of stream, which yields
					// year 1899 or a month or day of -1; the checks after the branches replace
					// such values.
					year = fileStream.ReadByte() + 1900;
					month = fileStream.ReadByte();
					day = fileStream.ReadByte();

					// Casting ReadByte to byte turns an end-of-stream -1 into 255; these
					// single-byte values are not range-checked here.
					measurementinfo.test1 = (byte)fileStream.ReadByte();
					patientinfo.weight = (byte)fileStream.ReadByte();
					patientinfo.height = (byte)fileStream.ReadByte();
					patientinfo.age = (byte)fileStream.ReadByte();
					patientinfo.sex = (byte)fileStream.ReadByte();



					// The stored test code is mapped through GetTest, and the stored training
					// level is shifted up by 2, so a stored 0 becomes 2.
					measurementinfo.test = GetTest(fileStream.ReadByte(), 0);
					patientinfo.traininglevel = fileStream.ReadByte() + 2;
					measurementinfo.hw =(DTHWType)fileStream.ReadByte();
					measurementinfo.hw1 = (byte)fileStream.ReadByte();
					// Two bytes are read only to keep the stream aligned with what follows; no
					// field receives them.
					fileStream.ReadByte();
					fileStream.ReadByte();


					// version0 is 0 or 1 inside this branch, so this block runs only for version
					// 1. That version appends type, status, more text fields and the measurement
					// date.
					if (dsfSignalHeader1.version0 != 0)
					{
						measurementinfo.type = (byte)fileStream.ReadByte();
						measurementinfo.status = (byte)fileStream.ReadByte();


						i = fileStream.Read(data, 0, 50);
						if (i != 50)
						{
							return -4;
						}
						data[50] = 0;
						i = 50;

						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						patientinfo.fname = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 255);
						if (i != 255)
						{
							return -4;
						}
						data[255] = 0;
						i = 255;

						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						patientinfo.address = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 100);
						if (i != 100)
						{
							return -4;
						}
						data[100] = 0;
						i = 100;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						patientinfo.profession = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 100);
						if (i != 100)
						{
							return -4;
						}
						data[100] = 0;
						i = 100;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						patientinfo.organization = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 100);
						if (i != 100)
						{
							return -4;
						}
						data[100] = 0;
						i = 100;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						patientinfo.department = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 255);
						if (i != 255)
						{
							return -4;
						}
						data[255] = 0;
						i = 255;

						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.other1 = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 255);
						if (i != 255)
						{
							return -4;
						}
						data[255] = 0;
						i = 255;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.other2 = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 255);
						if (i != 255)
						{
							return -4;
						}
						data[255] = 0;
						i = 255;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.other3 = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 255);
						if (i != 255)
						{
							return -4;
						}
						data[255] = 0;
						i = 255;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.other4 = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 512);
						if (i != 512)
						{
							return -4;
						}
						data[512] = 0;
						i = 512;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.resultcomment3 = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 256);
						if (i != 256)
						{
							return -4;
						}
						data[256] = 0;
						i = 256;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.medicaments = DSConvert.GetASCIIString(data, 0, i);

						i = fileStream.Read(data, 0, 256);
						if (i != 256)
						{
							return -4;
						}
						data[256] = 0;
						i = 256;
						for (int k = 0; k < i; k++)
						{
							if (data[k] == 0)
							{
								i = k;
							}
						}
						measurementinfo.symptoms = DSConvert.GetASCIIString(data, 0, i);

						//read date

						int day1 = fileStream.ReadByte();
						// Measurement date bytes are clamped rather than rejected: day to 1..30,
						// month to 1..12, year (offset from 1900) to 1900..2030, hour to 0..23,
						// minute to 0..59. Example: bytes 15, 6, 120, 9, 30 give 15 June 2020
						// 09:30; a day byte of 31 becomes 30, and an end-of-stream -1 becomes 1.
						if (day1 < 1)
						{
							day1 = 1;
						}
						if (day1 > 30)
						{
							day1 = 30;
						}

						int month1 = fileStream.ReadByte();
						if (month1 < 1)
						{
							month1 = 1;
						}
						if (month1 > 12)
						{
							month1 = 12;
						}

						int year1 = fileStream.ReadByte() + 1900;
						if (year1 < 1900)
						{
							year1 = 1900;
						}
						if (year1 > 2030)
						{
							year1 = 2030;
						}

						int hour1 = fileStream.ReadByte();
						if (hour1 < 0)
						{
							hour1 = 0;
						}
						if (hour1 > 23)
						{
							hour1 = 23;
						}

						int minute1 = fileStream.ReadByte();
						if (minute1 < 0)
						{
							minute1 = 0;
						}
						if (minute1 > 59)
						{
							minute1 = 59;
						}

						// Seconds are always 0, and this value replaces the 2010 default set
						// above.
						measurementinfo.date = (DSDateTime)new DateTime(year1, month1, day1, hour1, minute1, 0);

						s1 = patientinfo.mrn;
					}
				}
				else
				{

					// Any version0 other than 0 or 1 uses this layout: UTF-8 text in fixed widths,
					// plus 32-bit and 64-bit numbers. m keeps a running total of the bytes
					// consumed, starting with the 4-byte lead value.
					Int32 count = 0;
					Int32 m = 0;
					Int32 m1 = 0;

					count = 4;
					i = fileStream.Read(data, 0, count);
					if (i != count)
					{
						return -4;
					}
					uint p1 = BitConverter.ToUInt32(data, 0);
					m = m + (Int32)count;
					{
						count = 1;
						// One byte is skipped before the first name field without being assigned.
						fileStream.ReadByte();
						m = m + (Int32)count;

						// Fourteen 64-byte text fields follow: names, address parts, contact data,
						// profession, organization, department, mrn and idn.
						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						// UTF-8 never places a zero byte inside a multi-byte sequence, so cutting
						// at the first zero byte cannot split a character.
						patientinfo.fname = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.lname = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.mname = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.city = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.state = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.country = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.zipcode = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.email = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.phone = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.profession = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.organization = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.department = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.mrn = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 64;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.idn = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						// Two 128-byte address lines follow the 64-byte block.
						count = 128;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.address = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 128;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.address1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						// Ten 256-byte text fields follow, holding symptoms, medicaments, comments
						// and the other1 to other4 fields.
						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.symptoms = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.medicaments = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.patientcomment1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.resultcomment1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.resultcomment2 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.resultcomment3 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.other1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.other2 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.other3 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 256;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.other4 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						// Six 32-byte identifier fields follow: patient DBID, session code, user
						// code, measurement DBID and the two serial numbers.
						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.DBID = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.sessioncode = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						patientinfo.usercode = System.Text.Encoding.UTF8.GetString(data, 0, m1);

						m = m + (Int32)count;


						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.DBID = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;


						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.hw_sn = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						count = 32;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						data[count] = 0;
						m1 = count;
						for (int k = 0; k < m1; k++)
						{
							if (data[k] == 0)
							{
								m1 = k;
							}
						}
						measurementinfo.sw_sn = System.Text.Encoding.UTF8.GetString(data, 0, m1);
						m = m + (Int32)count;

						// Weight and height are 8-byte doubles in this layout, unlike the single
						// bytes of versions 0 and 1.
						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						patientinfo.weight = BitConverter.ToDouble(data, 0);
						m = m + (Int32)count;

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						patientinfo.height = BitConverter.ToDouble(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						// Each 4-byte unsigned value is narrowed by a cast; for type and status
						// only the low byte survives, so 0x00000102 becomes 2.
						measurementinfo.type = (byte)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						measurementinfo.status = (byte)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						// The record stores two test codes. The first goes into
						// measurementinfo.test; the second, also passed through GetTest, is
						// returned through mtest so callers can let it override the first.
						measurementinfo.test = (DTTestType)GetTest((int)BitConverter.ToUInt32(data, 0),0);
						m = m + (Int32)count;

						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						measurementinfo.test1 = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						measurementinfo.test2 = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;


						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						mtest = (DTTestType)GetTest((int)BitConverter.ToUInt32(data, 0),0);
						m = m + (Int32)count;

						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						measurementinfo.hw = (DTHWType)(int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						measurementinfo.hw1 = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						// The stored training level is shifted up by 2 here as well, matching the
						// short layout.
						patientinfo.traininglevel = (int)BitConverter.ToUInt32(data, 0) + 2;
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						patientinfo.hr_rest = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						patientinfo.hr_max = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						patientinfo.hr_max_ae = (int)BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						// Three 4-byte values go into locals only, moving the stream on to the sex
						// and age bytes.
						uint x10 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint x20 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 4;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint x30 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;




						// Sex and age remain single bytes in this layout, cast the same way as in
						// the short layout.
						count = 1;
						patientinfo.sex = (byte)fileStream.ReadByte();
						m = m + (Int32)count;
						count = 1;
						patientinfo.age = (byte)fileStream.ReadByte();
						m = m + (Int32)count;






						// The birth date uses the same byte encoding as the short layout, with the
						// year stored as an offset from 1900.
						year = fileStream.ReadByte() + 1900;
						m++;
						month = fileStream.ReadByte();
						m++;
						day = fileStream.ReadByte();
						m++;



						//read date

						int day1 = fileStream.ReadByte();
						// The measurement date uses the same clamping as version 1, for example
						// day to 1..30 and year to 1900..2030.
						if (day1 < 1)
						{
							day1 = 1;
						}
						if (day1 > 30)
						{
							day1 = 30;
						}
						m++;
						int month1 = fileStream.ReadByte();
						if (month1 < 1)
						{
							month1 = 1;
						}
						if (month1 > 12)
						{
							month1 = 12;
						}
						m++;
						int year1 = fileStream.ReadByte() + 1900;
						if (year1 < 1900)
						{
							year1 = 1900;
						}
						if (year1 > 2030)
						{
							year1 = 2030;
						}
						m++;
						int hour = fileStream.ReadByte();
						if (hour < 0)
						{
							hour = 0;
						}
						if (hour > 23)
						{
							hour = 23;
						}
						m++;

						int minute = fileStream.ReadByte();
						if (minute < 0)
						{
							minute = 0;
						}
						if (minute > 59)
						{
							minute = 59;
						}
						m++;
						measurementinfo.date = (DSDateTime)new DateTime(year1, month1, day1, hour, minute, 0);

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						// vo2max is the last value decoded as a full 8-byte double.
						patientinfo.vo2max = BitConverter.ToDouble(data, 0);
						m = m + (Int32)count;


						// Each of these eight 8-byte slots is read whole, but only its first four
						// bytes are decoded, and only into locals.
						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g2 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g3 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g4 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g5 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;


						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g6 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g7 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;

						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g8 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;
						count = 8;
						i = fileStream.Read(data, 0, count);
						if (i != count)
						{
							return -4;
						}
						uint g9 = BitConverter.ToUInt32(data, 0);
						m = m + (Int32)count;

						// Exceptions raised while reading this trailing block are caught and
						// dropped. The fields already filled are kept, and execution continues to
						// the birth-date checks; a short read inside the block still returns -4.
						try
						{
							count = 32;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							patientinfo.userprofile = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							// From here on, each text field is preceded by a 4-byte value read
							// into a local. The text widths run from 64 to 8192 bytes, all within
							// the 10240-byte buffer.
							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double p6 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 2048;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.param = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double p7 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 2048;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.param1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double p8 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 1024;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.whenisdone = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double p9 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 1024;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.patientcondition = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q0 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 1024;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.patientcondition1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q1 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 1024;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.collectoptions = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q2 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 4096;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.collectdata = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q3 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 1024;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.systeminfo = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q4 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 8192;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.doctorcomments = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;
							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q5 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;
							count = 4096;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.options = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;
							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q6 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;

							count = 8192;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							measurementinfo.testprocedure = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q7 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;

							count = 64;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							patientinfo.physician = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;

							count = 4;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							double q8 = BitConverter.ToUInt32(data, 0);
							m = m + (Int32)count;

							count = 64;
							i = fileStream.Read(data, 0, count);
							if (i != count)
							{
								return -4;
							}
							data[count] = 0;
							m1 = count;
							for (int k = 0; k < m1; k++)
							{
								if (data[k] == 0)
								{
									m1 = k;
								}
							}
							patientinfo.physician1 = System.Text.Encoding.UTF8.GetString(data, 0, m1);
							m = m + (Int32)count;
						}
						catch
						{
						}
					}
				}
				// A birth date outside 1911..2012, or with month or day out of range, falls back
				// to 1 January of (current year minus age). Example: age 40 read in 2024 gives 1
				// January 1984, and age 0 gives 1 January of the current year.
				if (year <= 1910 || year > 2012 || month <= 0 || month > 12 || day <= 0 || day > 31)
				{
					month = 1;
					day = 1;
					year = DateTime.Now.Year - patientinfo.age;
				}
				patientinfo.birhtDate = (DSDateTime)new DateTime(year, month, day);

				// When no age was stored, it is estimated from day counts of 365 per year and 30
				// per month. The estimate runs to the measurement date if that year lies within
				// 2001..2040, otherwise to today. Example: measured 15 June 2015, born 10 March
				// 1980: (2015·365+6·30+15) − (1980·365+3·30+10) = 12870 days, and 12870 / 365 =
				// 35.
				if (patientinfo.age <= 0)
				{
					if ((measurementinfo.date == null) || (measurementinfo.date.Year < 2001) || (measurementinfo.date.Year > 2040))
					{
						patientinfo.age = (byte)(((DateTime.Now.Year * 365) + (DateTime.Now.Month * 30) + DateTime.Now.Day - ((year * 365) + (month * 30) + day)) / 365);
					}
					else 
					patientinfo.age = (byte)((measurementinfo.date.Year * 365 + measurementinfo.date.Month * 30 + measurementinfo.date.Day - ((year * 365) + (month * 30) + day)) / 365);
				}
			}
			return 1;
		}
		/// <summary>
		/// Reads channel y's descriptor and samples into ch and handles only signal headers of type
		/// 1, returning -7 for any other type. It returns -8 for a start position of 0, -4 for a
		/// short descriptor, and -5 when the data size is negative, exceeds the remaining stream,
		/// or the bit width is under 8. A short sample read gives -6; success returns 1.
		/// </summary>
		public int ReadChannel(int y, DTChannel ch, uint[] channelstarts, DTDSFSignalHeader1 dsfSignalHeader1)
		{
			if (dsfSignalHeader1.type == 1)
			{
				// channelstarts holds unsigned values, so this test rejects only a start of 0.
				if (channelstarts[y] <= 0)
				{
					return -8;
				}

				fileStream.Seek(this.offset + channelstarts[y], System.IO.SeekOrigin.Begin);
				DTDSFChannelInfo channelinfo = new DTDSFChannelInfo();
				int size = 0;

				// The short descriptor is read first. Its channel_info_type decides whether the
				// record stays in the short form (0) or uses the longer one, which is then read
				// again from the same start.
				byte[] data = new byte[DTDSFChannelInfo.Size0()];
				if (fileStream.Read(data, 0, DTDSFChannelInfo.Size0()) != DTDSFChannelInfo.Size0())
				{
					return -4;
				}
				channelinfo.FromByteArray(data, 0);
				if (channelinfo.channel_info_type == 0)
				{
					// size is the number of sample bytes after the descriptor: the record's total
					// size minus the descriptor length.
					size = (int)(channelinfo.size - DTDSFChannelInfo.Size0());
					channelinfo.frequency1 = (double)channelinfo.frequency;
					// A short-form record with a frequency of 1 or less derives the frequency from
					// the sample spacing instead, so XStep 0.004 gives 250.
					if((channelinfo.frequency <= 1)&&(channelinfo.XStep!=0))
					{
					channelinfo.frequency1 = 1/channelinfo.XStep;
					}
				}
				else
				{
					// The position is reset because the short read has already advanced the stream
					// past the descriptor's start.
					fileStream.Seek(this.offset + channelstarts[y], System.IO.SeekOrigin.Begin);
					data = new byte[DTDSFChannelInfo.Size()];
					if (fileStream.Read(data, 0, DTDSFChannelInfo.Size()) != DTDSFChannelInfo.Size())
					{
						return -4;
					}
					channelinfo.FromByteArray(data, 0);
					size = (int)(channelinfo.size - DTDSFChannelInfo.Size());
				}

				// The declared sample data must fit in the bytes left after the descriptor,
				// because the sample loops read straight on from the current position.
				if (size < 0 || size > fileStream.Length - fileStream.Position)
				{
					return -5;
				}


				// The channel is reset to neutral scales and empty labels before the record's
				// values are copied over them.
				ch.XStep = 1;
				ch.XStart = 0;
				ch.YStep = 1;
				ch.YStart = 0;
				ch.VStep = 1;
				ch.VStart = 0;

				ch.XLabel = "";
				ch.YLabel = "";
				ch.VLabel = "";
				ch.Min = 0;
				ch.Max = 0;

				ch.ch_cattype = (DTChCatType)channelinfo.type;
				ch.ch_type1 = (int)channelinfo.type1;
				ch.ch_type2 = (int)channelinfo.type2;
				ch.ch_type1 =DTDefinitions.CheckChType1(ch.ch_cattype, ch.ch_type1);

				ch.mode = (int)channelinfo.mode;
				// mode, view_type and view_type1 are raised to at least 1, so a zero or negative
				// value in the file selects 1.
				if (ch.mode <= 0)
				{
					ch.mode = 1;
				}
				ch.view_type = (int)channelinfo.view_type;
				if (ch.view_type <= 0)
				{
					ch.view_type = 1;
				}
				ch.view_type1 = (int)channelinfo.view_type1;
				if (ch.view_type1 <= 0)
				{
					ch.view_type1 = 1;
				}

				ch.bit = (byte)channelinfo.bit;
				byte x220 = (byte)channelinfo.is_signed;
				// The sample format is chosen from the bit width and the is_signed flag, where 1
				// means signed.
				ch.data_type = DSConvert.GetDataTypeOld(ch.bit, x220 == 1);
				ch.XStart = channelinfo.XStart;
				ch.YStart = channelinfo.YStart;
				// The V (value) axis copies the Y start, step and label; the category defaults
				// applied later in Read adjust V, not Y.
				ch.VStart = channelinfo.YStart;
				ch.ZStart = channelinfo.ZStart;
				ch.TStart = channelinfo.TStart;
				ch.XStep = channelinfo.XStep;
				ch.YStep = channelinfo.YStep;
				ch.VStep = channelinfo.YStep;
				ch.ZStep = channelinfo.ZStep;
				ch.TStep = channelinfo.TStep;


				// Null labels become empty strings, which the category defaults in Read test for.
				ch.XLabel = channelinfo.XLabel == null ? "" : channelinfo.XLabel;
				ch.YLabel = channelinfo.YLabel == null ? "" : channelinfo.YLabel;
				ch.VLabel = channelinfo.YLabel == null ? "" : channelinfo.YLabel;
				ch.ZLabel = channelinfo.ZLabel == null ? "" : channelinfo.ZLabel;
				ch.TLabel = channelinfo.TLabel == null ? "" : channelinfo.TLabel;

				ch.pos = (int)channelinfo.pos;

				ch.Min = (double)channelinfo.Min;
				ch.Max = (double)channelinfo.Max;

				ch.frequency = channelinfo.frequency1;

				// Sizes of 0 are raised to 1 both in the record and on the channel, so the sample
				// count below never divides by zero and each dimension holds at least one cell.
				if (channelinfo.YSize <= 0)
					channelinfo.YSize = 1;
				if (channelinfo.ZSize <= 0)
					channelinfo.ZSize = 1;
				if (channelinfo.TSize <= 0)
					channelinfo.TSize = 1;

				ch.SetSizeY(channelinfo.YSize);
				if(ch.YSize<=0)
					ch.SetSizeY(1);
				ch.SetSizeZ(channelinfo.ZSize);
				if (ch.ZSize <= 0)
					ch.SetSizeZ(1);

				ch.SetSizeT(channelinfo.TSize);
				if (ch.TSize <= 0)
					ch.SetSizeT(1);

				ch.SetInvalidValue(channelinfo.invalid_value, 0, 0);


				ch.filters_high_pass = (double)channelinfo.filters_high_pass;
				ch.filters_low_pass = (double)channelinfo.filters_low_pass;
				ch.filters_notch = (double)channelinfo.filters_notch;

				ch.sensor_type = (int)channelinfo.sensor_type;
				ch.sensor_type1 = (int)channelinfo.sensor_type1;

				ch.source_type = (int)channelinfo.source_type;
				ch.amplification = channelinfo.amplification;

				// Bytes per sample come from the bit width: 16 bits give 2 and 32 give 4, while
				// widths under 8 give 0 and are rejected.
				int s = ch.bit >> 3;

				if (s <= 0)
				{
					return -5;
				}
				// This is the number of time steps. Example: 20000 data bytes of 16-bit samples
				// with YSize 4 and ZSize and TSize of 1 give 20000 / 2 / 4 = 2500 steps of 4
				// samples each.
				int count = (int)(size / s / channelinfo.YSize / channelinfo.ZSize / channelinfo.TSize);
				double data1;


				// Standard and spectrogram modes store one sample per time step. A mode matched by
				// none of the branches leaves the channel without sample data and still returns 1.
				if ((ch.mode == (int)DTChannelModes.Standard) || (ch.mode == (int)DTChannelModes.Spectogram))
				{
					if (ch.data == null) ch.data = new DTChannelData();
					ch.data = DTChannel.GetChannelData(ch.data, (int)ch.mode, ch.data_type, ch.data_type1, ch.data_type2);
					// For more than 60000 steps, initDataWithOffset receives the excess and the
					// full count, so 75000 steps pass 15000 and 75000. The loop below still reads
					// and assigns every step.
					if (count > 60000)
					{
						ch.initDataWithOffset(count - 60000, count);
					}
					else
					{
						ch.initData(count);
					}

					int count1 = s;
					byte[] data1000 = new byte[count1];
					for (int t = 0; t < count; t++)
					{
						if (fileStream.Read(data1000, 0, count1) != count1)
						{
							return -6;
						}
						int zz5 = 0;
						// Each step reads exactly s bytes and decodes them from offset 0 according
						// to data_type.
						data1 = DSConvert.GetData(ch.data_type, data1000, s * zz5);

						ch[t] = data1;
					}


				}
				else if ((ch.mode == (int)DTChannelModes.Matrix) || (ch.mode == (int)DTChannelModes.Video))
				{
					// Matrix and video modes read one row of YSize samples per time step. Sample
					// y1 is decoded from byte offset s·y1 and stored at [t, y1, 0, 0].
					if (ch.data == null) ch.data = new DTChannelData2D();
					ch.data = DTChannel.GetChannelData(ch.data, (int)ch.mode, ch.data_type, ch.data_type1, ch.data_type2);

					ch.SetSizeY(channelinfo.YSize);
					if (count > 60000)
					{
						ch.initDataWithOffset(count - 60000, count);
					}
					else
					{
						ch.initData(count);
					}

					int count1 = (int)(s * channelinfo.YSize);
					// With no time steps the row buffer is empty, and the loop does not run.
					byte[] data1000 = new byte[count > 0 ? count1 : 0];
					for (int t = 0; t < count; t++)
					{
						if (fileStream.Read(data1000, 0, count1) != count1)
						{
							return -6;
						}
						for (int y1 = 0; y1 < channelinfo.YSize; y1++)
						{
							int zz6 = y1;
							data1 = DSConvert.GetData(ch.data_type, data1000, s * zz6);
							ch[t, y1, 0, 0] = data1;

						}
					}

				}
				else if (ch.mode == (int)DTChannelModes.Field)
				{
					// Field mode reads a YSize by ZSize block per step in row-major order, so
					// sample (y1, z1) sits at index y1·ZSize + z1. With ZSize 3, (1, 2) is index 5
					// at byte offset 5·s.
					if (ch.data == null) ch.data = new DTChannelData3D();
					ch.data = DTChannel.GetChannelData(ch.data, (int)ch.mode, ch.data_type, ch.data_type1, ch.data_type2);
					ch.SetSizeY(channelinfo.YSize);
					ch.SetSizeZ(channelinfo.ZSize);
					if (count > 60000)
					{
						ch.initDataWithOffset(count - 60000, count);
					}
					else
					{
						ch.initData(count);
					}

					int count1 = (int)(s * channelinfo.YSize * channelinfo.ZSize);
					byte[] data1000 = new byte[count > 0 ? count1 : 0];
					for (int t = 0; t < count; t++)
					{
						if (fileStream.Read(data1000, 0, count1) != count1)
						{
							return -6;
						}
						for (int y1 = 0; y1 < channelinfo.YSize; y1++)
						{
							for (int z1 = 0; z1 < channelinfo.ZSize; z1++)
							{
								int zz7 = (int)(y1 * channelinfo.ZSize + z1);
								data1 = DSConvert.GetData(ch.data_type, data1000, s * zz7);
								ch[t, y1, z1, 0] = data1;

							}
						}
					}
				}


				return 1;

			}
			return -7;

		}

		/// <summary>
		/// Reads only the headers and the first other-info record, filling patient and measurement
		/// details without touching channel data. Failures are shifted by 100 per stage, so a bad
		/// signature (-3) becomes -103 and a short other-info field (-4) becomes -404. A main
		/// header type other than 1 or 2 returns 1 with nothing filled.
		/// </summary>
		public int ReadFirstOtherInfo(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			DTDSFHeader dsfHeader = new DTDSFHeader();
			int k = ReadHeader(dsfHeader);
			if (k < 0)
			{
				return k - 100;
			}

			// The main header's type selects the secondary layout: 1 holds a single signal, and 2
			// holds a table of several.
			if (dsfHeader.type == 1)
			{
				DTDSFHeader1 dsfHeader1 = new DTDSFHeader1();
				k = ReadHeader1(dsfHeader1);
				if (k < 0)
				{
					return k - 200;
				}
				DTDSFSignalHeader1 dsfSignalHeader1 = new DTDSFSignalHeader1();
				k = ReadSignalHeader1(dsfSignalHeader1);
				if (k < 0)
				{
					return k - 300;
				}
				DTTestType mtest;

				k = this.ReadOtherInfo(patientinfo, measurementinfo, dsfSignalHeader1,out  mtest);
				if (k < 0)
				{
					return k - 400;
				}
			}
			else if (dsfHeader.type == 2)
			{
				DTDSFHeader2 dsfHeader2 = new DTDSFHeader2();
				k = ReadHeader2(dsfHeader2);
				if (k < 0)
				{
					return k - 200;
				}
				DTDSFSignalHeader2 dsfSignalHeader2 = new DTDSFSignalHeader2();
				// The first type-2 signal header is assumed to follow the two leading headers
				// directly; the signal start table is not consulted here.
				k = ReadSignalHeader2(dsfSignalHeader2, DTDSFHeader2.Size() + DTDSFHeader.Size());
				if (k < 0)
				{
					return k - 300;
				}

				DTTestType mtest;
				k = this.ReadOtherInfo(patientinfo, measurementinfo,  dsfSignalHeader2.header,out mtest);
				if (k < 0)
				{
					return k - 400;
				}

				// When the record carries no second test code, the test is guessed from the signal
				// count: 2 signals give HRVHealthRisk, 3 to 5 give ANS, and more than 5 give
				// Unknown. With a single signal the value read from the record stays.
				if ((int)mtest > 0)
				{
					measurementinfo.test = mtest;
				}
				else if (dsfHeader2.signals > 1)
				{
					if (dsfHeader2.signals > 1)
					{
						measurementinfo.test = (DTTestType)DTTestType.HRVHealthRisk;
					}
					if (dsfHeader2.signals > 2)
					{
						measurementinfo.test = (DTTestType)DTTestType.ANS;
					}
					if (dsfHeader2.signals > 5)
					{
						measurementinfo.test = (DTTestType)DTTestType.Unknown;
					}
				}

			}
			return 1;
		}
		/// <summary>
		/// Builds a complete DTMeasurement from the open stream. Type 1 files become a single
		/// signal, and type 2 files get one signal per entry in the signal start table. Errors
		/// carry a stage offset, so a ReadChannel -5 becomes -605 for type 1 and -705 for type 2.
		/// -404, -304 and -504 mean a start table runs past the end of the stream. An unknown
		/// header type returns 1 and leaves measurement unchanged.
		/// </summary>
		public int Read(ref DTMeasurement measurement)
		{
			DTDSFHeader dsfHeader = new DTDSFHeader();
			int k = ReadHeader(dsfHeader);
			if (k < 0)
			{
				return k - 100;
			}

			if (dsfHeader.type == 1)
			{

				DTDSFHeader1 dsfHeader1 = new DTDSFHeader1();
				k = ReadHeader1(dsfHeader1);
				if (k < 0)
				{
					return k - 200;
				}
				// The caller's reference is replaced here, so after any later failure the caller
				// holds this partly filled object.
				measurement = new DTMeasurement(1);
				DTSignal signal = measurement[0];



				DTDSFSignalHeader1 dsfSignalHeader1 = new DTDSFSignalHeader1();
				k = ReadSignalHeader1(dsfSignalHeader1);
				if (k < 0)
				{
					return k - 300;
				}

				signal.type = 1;
				signal.status = 1;

				// The channel start table must lie inside the stream before an array is sized from
				// the header's count, which keeps that size bounded by the stream length.
				if (dsfSignalHeader1.channels > 0 && !FitsInStream(dsfSignalHeader1.channels_start, (long)dsfSignalHeader1.channels * 4))
				{
					return -404;
				}
				uint[] channelstarts = new uint[dsfSignalHeader1.channels];
				k = this.ReadChannelStarts(channelstarts, dsfSignalHeader1);
				if (k < 0)
				{
					return k - 400;
				}
				// Missing info objects are created before ReadOtherInfo writes into them.
				if (signal.patientinfo == null)
				{
					signal.patientinfo = new DTPatientInfo();
				}
				if (signal.measurementinfo == null)
				{
					signal.measurementinfo = new DTMeasurementInfo();
				}
				if (signal.signalinfo == null)
				{
					signal.signalinfo = new DTSignalInfo();
				}
				// The measurement shares the signal's info objects, so one ReadOtherInfo call
				// fills both.
				measurement.patientinfo = signal.patientinfo;
				measurement.measurementinfo = signal.measurementinfo;

				DTTestType mtest;
				k = this.ReadOtherInfo(signal.patientinfo, signal.measurementinfo,dsfSignalHeader1,out mtest);
				// Test codes and date are copied to the signal before k is checked, so they
				// reflect whatever ReadOtherInfo managed to fill.
				signal.test = signal.measurementinfo.test;
				signal.test1 = signal.measurementinfo.test1;
				signal.test2 = signal.measurementinfo.test2;
				signal.signalinfo.date = signal.measurementinfo.date;

				if (k < 0)
				{
					return k - 500;
				}

				// Channels still missing after InitChannels are created here and start at the
				// signal's date and date-time mode.
				signal.InitChannels((int)dsfSignalHeader1.channels);
				for (int y = 0; y < signal.Size; y++)
				{
					DTChannel ch = signal.GetChannel(y);
					if (ch == null)
					{
						ch = new DTChannel();
						ch.StartDate = signal.signalinfo.date;
						ch.datetime_mode = signal.signalinfo.datetime_mode;
						signal.SetChannel(y, ch);
					}
					k = ReadChannel(y, ch, channelstarts, dsfSignalHeader1);
					if (k < 0)
					{
						return k - 600;
					}
					// Defaults fill only values the file left at 0 or empty, chosen by channel
					// category and sample type. For 16-bit unsigned ECG, VStart defaults to -5 and
					// VStep to 0.01, with labels "s" and "mv" and Min/Max of ±5, or ±0.5 when
					// VStep is exactly 0.001. XStep becomes the sample period, so 250 Hz gives
					// 0.004.
					if ((ch.ch_cattype == DTChCatType.ECG) && (ch.data_type == DSDataType.UInt16))
					{
						if (ch.XStep == 0)
						{
							ch.XStep = 1 / ch.frequency;
						}
						if (ch.XStart == 0)
						{
							ch.XStart = 0;
						}
						if ((ch.VStart == 0) && (ch.VStart == 0))
						{
							ch.VStart = -5;
						}

						if (ch.VStep == 0)
						{
							ch.VStep = 0.01;
						}
						if (ch.XLabel == "")
						{
							ch.XLabel = "s";
						}
						if (ch.VLabel == "")
						{
							ch.VLabel = "mv";
						}
						if ((ch.Min == 0) && (ch.Max == 0))
						{
							if (ch.VStep == 0.001)
							{
								ch.Min = -0.5;
								ch.Max = 0.5;
								ch.VStart = -0.5;
							}
							else
							{
								ch.Min = -5;
								ch.Max = 5;
							}
						}
					}
					else if ((ch.ch_cattype == DTChCatType.PL) && (ch.data_type == DSDataType.UInt16))
					{
						// 16-bit unsigned PL channels default to VStep 1 and a range of 0..1024,
						// with a Max of 0 raised to 1024 even when Min was set.
						if (ch.XStep == 0)
						{
							ch.XStep = 1 / ch.frequency;
						}
						if (ch.XStart == 0)
						{
							ch.XStart = 0;
						}
						if ((ch.VStart == 0) && (ch.VStart == 0))
						{
							ch.VStart = 0;
						}

						if (ch.VStep == 0)
						{
							ch.VStep = 1;
						}
						if (ch.XLabel == "")
						{
							ch.XLabel = "s";
						}
						if ((ch.Min == 0) && (ch.Max == 0))
						{
							ch.Min = 0;

						}
						if (ch.Max == 0)
						{
							ch.Max = 1024;

						}


					}
					else if (ch.ch_cattype == DTChCatType.ECG)
					{
						// Other ECG sample types default to VStep 0.04. VStart becomes -5 only
						// when VStart and VStep were both 0, which is tested before VStep gets its
						// default, and ±0.5 is used when VStep is exactly 0.004.
						if (ch.XStep == 0)
						{
							ch.XStep = 1 / ch.frequency;
						}
						if (ch.XStart == 0)
						{
							ch.XStart = 0;
						}
						if ((ch.VStart == 0) && (ch.VStep == 0))
						{
							ch.VStart = -5;
						}

						if (ch.VStep == 0)
						{
							ch.VStep = 0.04;
						}
						if (ch.XLabel == "")
						{
							ch.XLabel = "s";
						}
						if (ch.VLabel == "")
						{
							ch.VLabel = "mv";
						}
						if ((ch.Min == 0) && (ch.Max == 0))
						{
							if (ch.VStep == 0.004)
							{
								ch.Min = -0.5f;
								ch.Max = 0.5f;
								ch.VStart = -0.5f;
							}
							else
							{
								ch.Min = -5;
								ch.Max = 5;
							}
						}
					}
					else if (ch.ch_cattype == DTChCatType.PL)
					{
						// Other PL sample types default to VStep 4, with the same 0..1024 range as
						// the 16-bit case.
						if (ch.XStep == 0)
						{
							ch.XStep = 1 / ch.frequency;
						}
						if (ch.XStart == 0)
						{
							ch.XStart = 0;
						}
						if ((ch.VStart == 0) && (ch.VStart == 0))
						{
							ch.VStart = 0;
						}

						if (ch.VStep == 0)
						{
							ch.VStep = 4;
						}
						if (ch.XLabel == "")
						{
							ch.XLabel = "s";
						}
						if ((ch.Min == 0) && (ch.Max == 0))
						{
							ch.Min = 0;

						}
						if (ch.Max == 0)
						{
							ch.Max = 1024;

						}


					}

					else if ((ch.ch_cattype == DTChCatType.RR) || (ch.ch_cattype == DTChCatType.RR1))
					{
						// RR and RR1 channels use an X step of 1 labelled "nb" and values labelled
						// "ms", with a default range of 0..5000.
						if (ch.XStep == 0)
						{
							ch.XStep = 1;
						}
						if (ch.XStart == 0)
						{
							ch.XStart = 0;
						}
						if ((ch.VStart == 0) && (ch.VStart == 0))
						{
							ch.VStart = 0;
						}

						if (ch.VStep == 0)
						{
							ch.VStep = 1;
						}
						if (ch.XLabel == "")
						{
							ch.XLabel = "nb";
						}
						if (ch.VLabel == "")
						{
							ch.VLabel = "ms";
						}
						if ((ch.Min == 0) && (ch.Max == 0))
						{
							ch.Min = 0;

						}
						if (ch.Max == 0)
						{
							ch.Max = 5000;

						}


					}

					// Scans every sample of the time dimension for its raw minimum and maximum.
					// For modes 1 and 4 these replace Min and Max after scaling by VStep and
					// offsetting by VStart, so the defaults above persist only in other modes.
					// Example: raw 200..800 with VStep 0.01 and VStart -5 gives -3..3. With no
					// samples, e1 and e2 keep their start values 99999999 and -99999999.
					double e1 = 99999999;
					double e2 = -99999999;
					for (int t = 0; t < ch.GetSize(0); t++)
					{
						double e = ch[t];
						if (e > e2)
						{
							e2 = e;
						}
						if (e < e1)
						{
							e1 = e;
						}
					}
					if ((ch.mode == 1) || (ch.mode == 4))
					{
						ch.Min = ((e1 * ch.VStep) + ch.VStart);
						ch.Max = ((e2 * ch.VStep) + ch.VStart);
					}
				}

			}
			else if (dsfHeader.type == 2)
			{
				DTDSFHeader2 dsfHeader2 = new DTDSFHeader2();
				k = ReadHeader2(dsfHeader2);
				if (k < 0)
				{
					return k - 200;
				}
				// The signal start table is bounds-checked before the measurement and the array
				// are sized from the signal count.
				if (dsfHeader2.signals > 0 && !FitsInStream(dsfHeader2.signals_start, (long)dsfHeader2.signals * 4))
				{
					return -304;
				}
				measurement = new DTMeasurement(dsfHeader2.signals);
				uint[] signalstarts = new uint[dsfHeader2.signals];
				k = this.ReadSignalStarts(signalstarts, dsfHeader2);
				if (k < 0)
				{
					return k - 300;
				}

				for (int x = 0; x < measurement.GetSize(); x++)
				{
					DTSignal sig = new DTSignal();
					measurement[x]= sig;
					DTDSFSignalHeader2 dsfSignalHeader2 = new DTDSFSignalHeader2();
					// Each signal header sits at its table entry, relative to offset.
					k = ReadSignalHeader2(dsfSignalHeader2, (int)signalstarts[x]);
					if (k < 0)
					{
						return k - 400;
					}

					// The signal type comes from the header's signal_type instead of the fixed 1
					// used for type-1 files.
					sig.type = (byte)dsfSignalHeader2.signal_type;
					sig.status = 1;

					if (dsfSignalHeader2.header.channels > 0 && !FitsInStream(dsfSignalHeader2.header.channels_start, (long)dsfSignalHeader2.header.channels * 4))
					{
						return -504;
					}
					uint[] channelstarts = new uint[dsfSignalHeader2.header.channels];
					k = this.ReadChannelStarts(channelstarts, dsfSignalHeader2.header);
					if (k < 0)
					{
						return k - 500;
					}

					if (sig.patientinfo == null)
					{
						sig.patientinfo = new DTPatientInfo();
					}
					if (sig.measurementinfo == null)
					{
						sig.measurementinfo = new DTMeasurementInfo();
					}
					if (sig.signalinfo == null)
					{
						sig.signalinfo = new DTSignalInfo();
					}

					DTTestType mtest;
					// Every signal reads its own other-info record into its own info objects.
					k = this.ReadOtherInfo(sig.patientinfo, sig.measurementinfo,dsfSignalHeader2.header,out mtest);
					sig.test = sig.measurementinfo.test;
					sig.test1 = sig.measurementinfo.test1;
					sig.test2 = sig.measurementinfo.test2;
					sig.signalinfo.date = sig.measurementinfo.date;

					// A nonzero second test code overrides measurementinfo.test, but sig.test was
					// copied earlier and keeps the first code.
					if ((int)mtest > 0)
					{
						sig.measurementinfo.test = mtest;
					}

					// The first signal's patient and measurement info become the measurement's.
					// Every later signal has its measurementinfo replaced by that shared object
					// after its test codes and date were copied, while it keeps its own
					// patientinfo.
					if (x == 0 || measurement.patientinfo == null)
					{
						measurement.patientinfo = sig.patientinfo;
					}
					if (x == 0 || measurement.measurementinfo == null)
					{
						measurement.measurementinfo = sig.measurementinfo;
					}
					else
					{
						sig.measurementinfo = measurement.measurementinfo;
					}

				
					// k is checked only after the info objects are linked, so a failing record
					// still leaves this signal attached to the shared measurement info.
					if (k < 0)
					{
						return k - 600;
					}

					sig.InitChannels((int)dsfSignalHeader2.header.channels);
					for (int y = 0; y < sig.Size; y++)
					{
						DTChannel ch = sig.GetChannel(y);
						if (ch == null)
						{
							ch = new DTChannel();
							ch.StartDate = sig.signalinfo.date;
							ch.datetime_mode = sig.signalinfo.datetime_mode;
							sig.SetChannel(y, ch);
						}

						k = ReadChannel(y, ch, channelstarts, dsfSignalHeader2.header);
						if (k < 0)
						{
							return k - 700;
						}
						// These are the same category defaults as in the type-1 path, plus
						// Breathing. Min and Max here come only from the record and these
						// defaults, since no sample scan follows in this path.
						if((ch.ch_cattype==DTChCatType.ECG)&&(ch.data_type==DSDataType.UInt16))
						{
							if(ch.XStep==0)
							{
								ch.XStep = 1/ch.frequency;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0)&&(ch.VStart == 0))
							{
								ch.VStart = -5;
							}
							
							if (ch.VStep == 0)
							{
								ch.VStep = 0.01;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "s";
							}
							if (ch.VLabel == "")
							{
								ch.VLabel = "mv";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								if (ch.VStep == 0.001)
								{
									ch.Min = -0.5;
									ch.Max = 0.5;
									ch.VStart=-0.5;
								}
								else
								{
								ch.Min = -5;
								ch.Max = 5;
								}
							}
						}
						else if ((ch.ch_cattype == DTChCatType.PL)&&(ch.data_type==DSDataType.UInt16))
						{
							if (ch.XStep == 0)
							{
								ch.XStep = 1 / ch.frequency;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0) && (ch.VStart == 0))
							{
								ch.VStart = 0;
							}

							if (ch.VStep == 0)
							{
								ch.VStep = 1;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "s";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								ch.Min = 0;

							}
							if (ch.Max == 0)
							{
								ch.Max = 1024;

							}

						}
						else if (ch.ch_cattype == DTChCatType.ECG)
						{
							if (ch.XStep == 0)
							{
								ch.XStep = 1 / ch.frequency;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0) && (ch.VStep == 0))
							{
								ch.VStart = -5;
							}

							if (ch.VStep == 0)
							{
								ch.VStep = 0.04;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "s";
							}
							if (ch.VLabel == "")
							{
								ch.VLabel = "mv";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								if (ch.VStep == 0.004)
								{
									ch.Min = -0.5;
									ch.Max = 0.5;
									ch.VStart = -0.5;
								}
								else
								{
								ch.Min = -5;
								ch.Max = 5;
								}
							}
						}
						else if (ch.ch_cattype == DTChCatType.PL)
						{
							if (ch.XStep == 0)
							{
								ch.XStep = 1 / ch.frequency;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0) && (ch.VStart == 0))
							{
								ch.VStart = 0;
							}

							if (ch.VStep == 0)
							{
								ch.VStep = 4;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "s";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								ch.Min = 0;

							}
							if (ch.Max == 0)
							{
								ch.Max = 1024;

							}


						}
						else if (ch.ch_cattype == DTChCatType.Breathing)
						{
							// Breathing channels default to VStep 4 and a range of 0..1024, the
							// same as non-16-bit PL channels.
							if (ch.XStep == 0)
							{
								ch.XStep = 1 / ch.frequency;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0) && (ch.VStart == 0))
							{
								ch.VStart = 0;
							}

							if (ch.VStep == 0)
							{
								ch.VStep = 4;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "s";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								ch.Min = 0;

							}
							if (ch.Max == 0)
							{
								ch.Max = 1024;

							}


						}
						else if ((ch.ch_cattype == DTChCatType.RR) || (ch.ch_cattype == DTChCatType.RR1))
						{
							if (ch.XStep == 0)
							{
								ch.XStep = 1;
							}
							if (ch.XStart == 0)
							{
								ch.XStart = 0;
							}
							if ((ch.VStart == 0) && (ch.VStart == 0))
							{
								ch.VStart = 0;
							}

							if (ch.VStep == 0)
							{
								ch.VStep = 1;
							}
							if (ch.XLabel == "")
							{
								ch.XLabel = "nb";
							}
							if (ch.VLabel == "")
							{
								ch.VLabel = "ms";
							}
							if ((ch.Min == 0) && (ch.Max == 0))
							{
								ch.Min = 0;

							}
							if (ch.Max == 0)
							{
								ch.Max = 5000;

							}


						}




					}
				}
			}
			return 1;
		}
	}
}
