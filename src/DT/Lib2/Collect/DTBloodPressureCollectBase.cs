/*
 * Builds blood-pressure signal containers for a data collector. BPDoMeasure sets the doMeasuer
 * flag from a measurement type. SetSFC creates a DTSignal and attaches the given patient and
 * measurement info, or empty ones. It stamps the device types, test codes and current time, copies
 * non-empty text parameters, and then sets up one to three mmHg channels depending on the
 * requested channel count.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
	/// <summary>
	/// DTBloodPressureCollectBase
	/// </summary>
	public class DTBloodPressureCollectBase : DTCollectBase2
	{

		public bool autoMeasure;
		/// <summary>
		/// Set by BPDoMeasure; it is false only after a call with measurement type 2.
		/// </summary>
		public bool doMeasuer;

		/// <summary>
		/// DTBloodPressureCollectBase(IDSContext c)
		/// </summary>
		public DTBloodPressureCollectBase(IDSContext c) : base(c)
		{
		}

		/// <summary>
		/// DTBloodPressureCollectBase(IDSContext c,DTHWConnect conn1,DTDOCollectOptBase co)
		/// </summary>
		public DTBloodPressureCollectBase(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co)
		{
		}

		/// <summary>
		/// BPDoMeasure(int measurement_type)
		/// </summary>
		public virtual void BPDoMeasure(int measurement_type = 1)
		{
			// Only type 2 clears the flag; every other value, including the default 1 or 0, sets
			// it.
			if (measurement_type == 2)
			{
				doMeasuer = false;
			}
			else
			{
				doMeasuer = true;
			}
		}

		/// <summary>
		/// Sets the Signal
		/// </summary>
		public virtual DTSignal SetSFC(int status, double frequency, int channels, DSDataType data_type, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			DTSignal local_sfc = null;
			if (local_sfc == null)
			{
				local_sfc = new DTSignal();
			}

			// A supplied patientinfo is attached; when null, an empty DTPatientInfo is created so
			// the later code always has an object to work with.
			if (patientinfo != null)
			{
				local_sfc.patientinfo = patientinfo;
			}
			if (local_sfc.patientinfo == null)
			{
				local_sfc.patientinfo = new DTPatientInfo();
			}

			if (measurementinfo != null)
			{
				local_sfc.measurementinfo = measurementinfo;
			}
			if (local_sfc.measurementinfo == null)
			{
				local_sfc.measurementinfo = new DTMeasurementInfo();
			}

			if (local_sfc.signalinfo == null)
			{
				local_sfc.signalinfo = new DTSignalInfo();
			}

			// Any serial number carried in the supplied measurementinfo is replaced with an empty
			// string on every call.
			local_sfc.measurementinfo.hw_sn = "";

			// Without collect options, hw and hw1 keep whatever the supplied or new
			// measurementinfo already held.
			if (this.collectOpt != null)
			{
				local_sfc.measurementinfo.hw = collectOpt.DeviceType;
				local_sfc.measurementinfo.hw1 = collectOpt.DeviceType1;
			}
			local_sfc.measurementinfo.IsNew = true;
			local_sfc.measurementinfo.test = test;
			local_sfc.measurementinfo.test1 = test1;
			local_sfc.measurementinfo.test2 = test2;

			local_sfc.test = test;
			local_sfc.test1 = test1;
			local_sfc.test2 = test2;

			// The signal and measurement share one timestamp, read once from the local clock, and
			// both use datetime_mode 1.
			local_sfc.signalinfo.date = (DSDateTime)DateTime.Now;
			local_sfc.signalinfo.datetime_mode = 1;
			local_sfc.measurementinfo.date = local_sfc.signalinfo.date;
			local_sfc.measurementinfo.datetime_mode = 1;

			if (param != null)
			{
				// Each key is copied only when its ToString value is non-empty, so missing, null
				// or empty entries leave the existing field untouched.
				if ((param["patientcondition"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? ""; }
				if ((param["patientcondition1"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? ""; }
				if ((param["whenisdone"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.whenisdone = param["whenisdone"]?.ToString() ?? ""; }
				if ((param["medicaments"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? ""; }
				if ((param["symptoms"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? ""; }
				if ((param["collectoptions"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? ""; }
				if ((param["hwoptions"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.hwoptions = param["hwoptions"]?.ToString() ?? ""; }
				if ((param["testprocedure"]?.ToString() ?? "") != "") { local_sfc.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? ""; }
			}

			this.DataSize = 0;

			// Counts 3 and 4 both allocate three channels, 2 allocates two, and any other count,
			// including 0 or negative, allocates one. Each buffer is sized frequency*300, so 100
			// Hz gives 30000 entries, which is 300 seconds at an XStep of 1/frequency.
			if (channels == 3 || channels == 4)
			{
				local_sfc.InitChannels(3);
				local_sfc.GetChannel(0).initDataWithBuffer(frequency * 300,0);
				local_sfc.GetChannel(1).initDataWithBuffer(frequency * 300, 0);
				local_sfc.GetChannel(2).initDataWithBuffer(frequency * 300, 0);
			}
			else if (channels == 2)
			{
				local_sfc.InitChannels(2);
				local_sfc.GetChannel(0).initDataWithBuffer(frequency * 300, 0);
				local_sfc.GetChannel(1).initDataWithBuffer(frequency * 300, 0);
			}
			else
			{
				local_sfc.InitChannels(1);
				local_sfc.GetChannel(0).initDataWithBuffer(frequency * 300, 0);
			}

			// All three channel slots are fetched here, but ch1 and ch2 are only configured below
			// when the channel count asked for them.
			DTChannel ch0 = local_sfc.GetChannel(0);
			DTChannel ch1 = local_sfc.GetChannel(1);
			DTChannel ch2 = local_sfc.GetChannel(2);

			ch0.frequency = frequency;
			ch0.XStart = 0;
			ch0.VStart = 0;

			ch0.ch_cattype = DTChCatType.BloodPressure;
			ch0.ch_type1 = 2;
			ch0.VStep = 1;
			ch0.Min = 0;
			ch0.Max = 200;
			ch0.XLabel = "s";
			ch0.VLabel = "mmHg";

			if (channels == 2 || channels == 3 || channels == 4)
			{
				ch0.ch_cattype = DTChCatType.BloodPressure;
				ch0.ch_type1 = 2;
				ch0.XLabel = "s";
				ch0.VLabel = "mmHg";
				ch0.VStep = 1;
				ch0.Min = 0;
				ch0.Max = 200;
				ch0.VStart = 0;
			}

			ch0.DataType = data_type;
			// XStep is seconds per sample, so 250 Hz gives 0.004 s; a frequency of 0 makes this
			// double division positive infinity.
			ch0.XStep = (1.0 / ch0.frequency);

			if (channels == 2 || channels == 3 || channels == 4)
			{
				// The second channel copies ch0's frequency, data type and scale and differs only
				// in ch_type1 being 3.
				ch1.frequency = ch0.frequency;
				ch1.XStart = 0;
				ch1.ch_cattype = DTChCatType.BloodPressure;
				ch1.ch_type1 = 3;
				ch1.VStep = 1;
				ch1.Min = 0;
				ch1.Max = 200;
				ch1.VStart = 0;
				ch1.DataType = data_type;
				ch1.XStep = (1.0 / ch0.frequency);
				ch1.XLabel = "s";
				ch1.VLabel = "mmHg";
			}

			// The third channel gets ch_type1 2 for a count of 3 and 6 for a count of 4; for any
			// other count, ch2 is left as allocated.
			if (channels == 3)
			{
				ch2.frequency = ch0.frequency;
				ch2.XStart = 0;
				ch2.ch_cattype = DTChCatType.BloodPressure;
				ch2.ch_type1 = 2;
				ch2.VStep = 1;
				ch2.Min = 0;
				ch2.Max = 200;
				ch2.VStart = 0;
				ch2.DataType = data_type;
				ch2.XStep = (1.0 / ch0.frequency);
				ch2.XLabel = "s";
				ch2.VLabel = "mmHg";
			}
			else if (channels == 4)
			{
				ch2.frequency = ch0.frequency;
				ch2.XStart = 0;
				ch2.ch_cattype = DTChCatType.BloodPressure;
				ch2.ch_type1 = 6;
				ch2.VStep = 1;
				ch2.Min = 0;
				ch2.Max = 200;
				ch2.VStart = 0;
				ch2.DataType = data_type;
				ch2.XStep = (1.0 / ch0.frequency);
				ch2.XLabel = "s";
				local_sfc.GetChannel(2).VLabel = "mmHg";
			}

			return local_sfc;

		}

		/// <summary>
		/// DoCollect()
		/// </summary>
		public override async Task<DTHWCollectDeviceArrayList> DoCollect()
		{

			return null;
		}


	}

}
