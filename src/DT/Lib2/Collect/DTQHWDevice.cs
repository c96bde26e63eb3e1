/*
 * Holds the per-device state of a QHW hardware device during collection: its identity and
 * connection index, protocol connection, collect options, filter lists, error count, channel
 * indices, channel groups and device information strings. Clear first runs the base reset, then
 * drops the connection, options and filter lists and zeroes the counters. It leaves deviceID, the
 * channel index fields, the channel groups and the information strings as they were.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.Enum;
using GALRALIX.DT.Lib1.WiFi;
using static GALRALIX.DT.Tools.DTErr;

using GALRALIX.DT.Lib1.DO.Data;
using static GALRALIX.DT.Lib1.DO.Data.DTDOData;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Tools;
using static GALRALIX.DT.Tools.DTDateTimeTools;
using GALRALIX.DT.Lib1.Tools;
using Math2 = System.Math;
using GALRALIX.DT.Lib1.Collect;
using GALRALIX.DT.Proc;

namespace GALRALIX.DT.Lib2.Collect {
	using static Chm;
	using static GALRALIX.DT.Lib1.DO.Signal.DTChannel;
	using static GALRALIX.DT.Lib1.WiFi.DTWifiSettings;
	using static DTColor;
	using static DTDateTimeTools;
	using static DTNChannel;
	using static DTStrings;
	using static DTString;
	using static DTUIMessages;
	using static Base.DTUtils;
	using static DTimeM;


	//##################################################################################################
	//#region DTQHWDevice


	public class DTQHWDevice : DTHWCollectDevice {

		public byte deviceID;
		public int deviceConnIndex;
		public DTQHWProtocol QHWConn;
		public DTDOCollectOptQHW CollectOpt;
		public int PowerFilter;

		/// <summary>
		/// Array of filter lists, null until assigned and again after Clear, so code reading it
		/// must allow for null.
		/// </summary>
		public IList<IDTQFilter>[] qfilters;   // atomic filters array
		public IList<IDTQMFilter> mfilters;   // atomic filters array
		public int nb_errors;

		public long kksize;

		public DTHWType DeviceType;
		public int DeviceType1;

		public string ModuleAvailability;
		public int chBeatToBeatEngine = 0;
		public int chEWS;
		public int chCoSv;
		public int chHRV;
		public int chQRS;
		public int chEEG;
		public int chECGEvents;
		public int chHRCalc;
		public int chRespRate;
		public int chRespCalc;
		public int chBPCalc;

		public double nb_cg = 1.0;
		/// <summary>
		/// All four groups are created with the device, so they are non-null after construction,
		/// and Clear does not replace them.
		/// </summary>
		public DTQHWChannelGroup cg = new DTQHWChannelGroup();
		public DTQHWChannelGroup cg1 = new DTQHWChannelGroup();
		public DTQHWChannelGroup cg2 = new DTQHWChannelGroup();
		public DTQHWChannelGroup cg3 = new DTQHWChannelGroup();


		// Device_Info
		public string hwSN = "";    // device SN
		public string hwSW = "";
		public string hwHW = "";
		public string hwFamily = "";
		public string hwProtocolVersion = "";

		public DTQHWTransmitter qhwTransmitter;


		public DTQHWDevice() : base() { }


		public override void Clear() {
			base.Clear();
			deviceConnIndex = 0;
			nb_errors = 0;
			kksize = 0;
			// Setting these fields to null only drops the references; nothing here closes or
			// disposes the connection.
			QHWConn = null;
			CollectOpt = null;
			qfilters = null;
			mfilters = null;
		}

	}


	//#endregion DTQHWDevice
	//##################################################################################################


}
