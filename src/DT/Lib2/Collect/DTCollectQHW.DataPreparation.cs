/*
 * Prepares channel data for the QHW collector by passing channel setup to a shared helper, and
 * gives typed access to its devices. SetupChannelData is static, so callers can set up a channel
 * without a collector instance. GetDevice reads an entry of the inherited Devices collection as a
 * DTQHWDevice.
 */
using System;

using System.Collections.Concurrent;
using Accord.Statistics;
using Accord;
using Accord.Math;

using GALRALIX.DT.Lib1.Enum;
using GALRALIX.DT.Lib1.Tools.DTap;

using GALRALIX.DT.Lib1.Tools;
using GALRALIX.DT.Tools;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Tools.DTapS.Messaging;
using GALRALIX.DT.Lib1.Extensions;
using GALRALIX.DT.Tools.Filters;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Proc;
using Math2 = System.Math;
using GALRALIX.DT.Tools.Log;
using GALRALIX.DT.Lib1.WiFi;
using GALRALIX.DT.Lib1.Tools.Paths;
using static GALRALIX.DT.Lib1.DO.Data.DTDOData;

namespace GALRALIX.DT.Lib2.Collect {
	using static Chm;
	using static CT;
	using static DTErr;
	using static DTNChannel;
	using static DTColor;
	using static DTStrings;
	using static DTimeM;
	using static DTString;
	using static DTUIMessages;

	using GALRALIX.DT.Lib1.DO.Collect;
	using GALRALIX.DT.Lib1.DO.Signal;
	using static DTDOCollect;
	using GALRALIX.DT.Lib1.DO.Data;
	using static DTDOData;
	using GALRALIX.DT.Lib1.DO.Date;
	using GALRALIX.DT.Lib1.DO.Device;

	using GALRALIX.DT.Lib1.Collect;

	using GALRALIX.DT.Lib1.WLED;


	//##################################################################################################
	//#region DTCollectQHW


	public partial class DTCollectQHW : DTCollectBase2 {

		//##################################################################################################
		//#region Data preparation

		public static DTChannel SetupChannelData(
			DTChannel chE,
			double data_chunk_size_sec, double buffer_size,
			double invalid_value = -9.9999999E+7, double invalid_min = 0, double invalid_max = 0,
			long size_x = 0, long size_y = 1, long size_z = 1) {
			// Every argument, defaults included, is passed on unchanged, so the defaults declared
			// here are the ones the helper receives.
			return DTQHWChannelTools.SetupChannelData(
				chE,
				data_chunk_size_sec, buffer_size,
				invalid_value, invalid_min, invalid_max,
				size_x, size_y, size_z);
		}


		DTQHWDevice GetDevice(int k) {
			// Devices?[k] gives null when Devices is null, and null casts to a null DTQHWDevice;
			// casting through object lets any element type compile, but a non-null element that is
			// not a DTQHWDevice throws InvalidCastException at run time.
			return (DTQHWDevice)(object)(Devices?[k]);
		}

	}


	//#endregion DTCollectQHW
	//##################################################################################################


}
