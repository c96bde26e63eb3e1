using System;

using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Device;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using System.Threading.Tasks;

#if ANDROID
using com.quasatix.bt;
#endif


namespace GALRALIX.DT.Lib2.Collect
{
	public class DTCollectGPS : DTCollectBase2
	{
		public long StartTime;

		public DTCollectGPS(IDSContext c) : base(c)
		{
			DataTransferType   = 0;
		}

		public DTCollectGPS(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
			: base(c,conn1,co)
		{
			DataTransferType   = 0;
		}

		public DTSignal SetSFC(int s, int f, int c, DSDataType data_type, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			DTSignal sig = null;

			if (sig == null)
			{
				sig = new DTSignal();
			}

			if (patientinfo != null)
			{
				sig.patientinfo = patientinfo;
			}

			if (sig.patientinfo == null)
			{
				sig.patientinfo = new DTPatientInfo();
			}

			if (measurementinfo != null)
			{
				sig.measurementinfo = measurementinfo;
			}
			if (sig.measurementinfo == null)
			{
				sig.measurementinfo = new DTMeasurementInfo();
			}
			if (sig.signalinfo == null)
			{
				sig.signalinfo = new DTSignalInfo();
			}

			sig.measurementinfo.hw_sn = "";

			if (collectOpt != null)
			{
				sig.measurementinfo.hw = collectOpt.DeviceType;
				sig.measurementinfo.hw1 = collectOpt.DeviceType1;
			}

			sig.measurementinfo.IsNew = true;

			sig.measurementinfo.test = test;
			sig.measurementinfo.test1 = test1;
			sig.measurementinfo.test2 = test2;

			sig.test = test;
			sig.test1 = test1;
			sig.test2 = test2;


			sig.signalinfo.date = System.DateTime.Now;
			sig.signalinfo.datetime_mode = 1;

			sig.measurementinfo.date = sig.signalinfo.date;
			sig.measurementinfo.datetime_mode = 1;

			if (param != null)
			{
				if ((param["patientcondition"] + "" == "")== false)
					sig.measurementinfo.patientcondition = param["patientcondition"] + "";

				if ((param["patientcondition1"] + "" == "")== false)
					sig.measurementinfo.patientcondition1 = param["patientcondition1"] + "";

				if ((param["whenisdone"] + "" == "")== false)
					sig.measurementinfo.whenisdone = param["whenisdone"] + "";

				if ((param["medicaments"] + "" == "")== false)
					sig.measurementinfo.medicaments = param["medicaments"] + "";

				if ((param["symptoms"] + "" == "") == false)
					sig.measurementinfo.symptoms = param["symptoms"] + "";

				if ((param["collectoptions"] + "" == "") == false)
					sig.measurementinfo.collectoptions = param["collectoptions"] + "";

				if ((param["testprocedure"] + "" == "") == false)
					sig.measurementinfo.testprocedure = param["testprocedure"] + "";
			}

			this.DataSize = 0;
			if (c == 6)
			{
				sig.InitChannels(4);
				sig.GetChannel(0).initDataWithBuffer(f * 300, 0);
				sig.GetChannel(1).initDataWithBuffer(f * 300, 0);
				sig.GetChannel(2).initDataWithBuffer(f * 300, 0);
				sig.GetChannel(3).initDataWithBuffer(f * 300, 0);
			}


			f = 1;



			DTChannel ch = sig.GetChannel(0);
			DTChannel ch1 = sig.GetChannel(1);
			DTChannel ch2 = sig.GetChannel(2);
			DTChannel ch3 = sig.GetChannel(3);

			if (c == 6)
			{

				ch.initDataWithBuffer(f * 300, 0);
				ch.frequency = f;
				ch.XStart = 0;
				ch.VStart = 0;

				ch.ch_cattype = DTChCatType.GPSLocation;
				ch.ch_type1 = 1;

				ch.VStep = 1; ch.XStep = 1; ch.Min = -90; ch.Max = 90;
				ch.XLabel = "s"; ch.VLabel = "Lat"; ch.view_type = 3;
				ch.DataType = DSDataType.Double64;

				ch1.initDataWithBuffer(f * 300, 0);
				ch1.frequency = f;
				ch1.XStart = 0;
				ch1.VStart = 0;

				ch1.ch_cattype = DTChCatType.GPSLocation;
				ch1.ch_type1 = 2;

				ch1.VStep = 1; ch1.XStep = 1; ch1.Min = -180; ch1.Max = 180;
				ch1.XLabel = "s"; ch1.VLabel = "Lon"; ch1.view_type = 3;
				ch1.DataType = DSDataType.Double64;


				ch2.initDataWithBuffer(f * 300, 0);
				ch2.frequency = f;
				ch2.XStart = 0;
				ch2.VStart = 0;

				ch2.ch_cattype = DTChCatType.Speed;
				ch2.ch_type1 = 1;

				ch2.VStep = 1; ch2.XStep = 1; ch2.Min = 0; ch2.Max = 100;
				ch2.XLabel = "s"; ch2.VLabel = "m/s";
				ch2.DataType = DSDataType.Double64;

				sig.GetChannel(3).initDataWithBuffer(f * 300, 0);
				sig.GetChannel(3).frequency = f;
				sig.GetChannel(3).XStart = 0;
				sig.GetChannel(3).VStart = 0;

				sig.GetChannel(3).ch_cattype = DTChCatType.Altitude;
				sig.GetChannel(3).ch_type1 = 1;

				sig.GetChannel(3).VStep = 1; sig.GetChannel(3).XStep = 1; sig.GetChannel(3).Min = 0; sig.GetChannel(3).Max = 10000;
				sig.GetChannel(3).XLabel = "s"; sig.GetChannel(3).VLabel = "m";
				sig.GetChannel(3).DataType = DSDataType.Double64;
			}



			return sig;
		}


		public override async Task<DTHWCollectDeviceArrayList> DoCollect()
		{
			if (!(conn is DTHWGPSConnect) || !(collectOpt is DTDOGPSCollectOptBase))
			{
				Error = 104;
				Error1 = 1;
				processStatus = 4;
				OnFinishChanged(EventArgs.Empty);
				if (Devices != null)
					Devices.DisposeAndClear();
				Devices = null;
				return null;

			}

			int channels = 6;
			int read_res = 0;
			DTPatientInfo patientinfo = null;
			DTMeasurementInfo measurementinfo = null;

			if (collectOpt != null && collectOpt.param != null)
			{
				if (collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo)
					patientinfo = (DTPatientInfo)collectOpt.param["patientinfo"];
				if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo)
					measurementinfo = (DTMeasurementInfo)collectOpt.param["measurementinfo"];
			}

			SetDevice(new DTHWCollectDevice(SetSFC(0, 1, channels, DSDataType.Double64, (collectOpt).test, (collectOpt).test1, (collectOpt).test2, (collectOpt).param, patientinfo, measurementinfo)));

			StartTime    = DSDateTime.NowTicks();

			Status = 0;

			await DSAsyncHelper.SleepAsync(1000); // wait one second that gps device is initialized

			OnStartChanged(EventArgs.Empty);

			DTHWData data = new DTHWData();
			data.size = 8;
			data.data = new byte[data.size];

			int count = 0;
			int rrr = 0;
			int kksize = 0;

			int prevStatus = status;

			while (processStatus == 1 || processStatus == 2)
			{

				if (prevStatus != status && status == 1)
				{
					count = 0;
					SetDevice(new DTHWCollectDevice(SetSFC(0, 1, channels, DSDataType.Double64, (collectOpt).test, (collectOpt).test1, (collectOpt).test2, (collectOpt).param, patientinfo, measurementinfo)));
					StartTime = DSDateTime.NowTicks();
					Status = 1;
					kksize = 0;
					rrr = (int)DataSize - 1;
					prevStatus = Status;
				}

				if (processStatus == 2)
				{
					if (count == 0)
					{
						read_res = ((DTHWGPSConnect)conn).GetData();
					}
					else
					{
						read_res = ((DTHWGPSConnect)conn).GetData();
					}


					if (count < 15 && read_res == -1)
					{
						count++;
						await DSAsyncHelper.SleepAsync(200);
					}
					else
					{
						if (read_res < 0)
						{
							Error = 107;
							Error1 = -read_res;
							processStatus = 4;
							OnFinishChanged(EventArgs.Empty);
							if (Devices != null)
								Devices.DisposeAndClear();
							Devices = null;
							return null;
						}

						count = 0;

						if (Device != null && Device.S != null)
						{
							double seconds = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - StartTime);
							if ((kksize / Device.S.GetChannel(0).frequency) > seconds + 2 || (kksize / Device.S.GetChannel(0).frequency) < seconds - 2)
							{
								kksize = (int)(seconds * Device.S.GetChannel(0).frequency);
							}

							Device.S.GetChannel(0).SetSizeC(kksize + 1);
							Device.S.GetChannel(0)[kksize] = ((DTHWGPSConnect)conn).GetLatitude();
							Device.S.GetChannel(1).SetSizeC(kksize + 1);
							Device.S.GetChannel(1)[kksize] = ((DTHWGPSConnect)conn).GetLongitude();
							Device.S.GetChannel(2).SetSizeC(kksize + 1);
							Device.S.GetChannel(2)[kksize] = ((DTHWGPSConnect)conn).GetSpeed();
							Device.S.GetChannel(3).SetSizeC(kksize + 1);
							Device.S.GetChannel(3)[kksize] = ((DTHWGPSConnect)conn).GetAltitude();

						}
						kksize++;
						DataSize = kksize;

						if (rrr < DataSize)
						{
							int add_BackgroundTaskStatus = 0;
							if (GetAppContext().BackgroundTaskStatus)
								add_BackgroundTaskStatus = 10;

							rrr = (int)(DataSize + add_BackgroundTaskStatus);


							if (processStatus == 1 || processStatus == 2)
							{
								OnDataChanged(EventArgs.Empty);
							}
						}
						await DSAsyncHelper.SleepAsync(1000);
					}
				}
				else
				{
					await DSAsyncHelper.SleepAsync(200);
				}


			}


			if (processStatus == 0 && status == 1)
			{

				if (Devices != null && Devices.Count == 1 && Device != null)
				{
					DTMeasurement dtm = DTCollectBase2.ProcessSignal(Device, Device.S, (collectOpt as DTDOCollectOptBase));


					if (dtm != null)
					{
						Device.Signals = dtm.signals;
					}
					else
					{
						if (Devices != null)
							Devices.DisposeAndClear();
						Devices = null;
					}

				}
				OnFinishChanged(EventArgs.Empty);
				return Devices;
			}
			else
			{
				OnFinishChanged(EventArgs.Empty);
				if (Devices != null)
					Devices.DisposeAndClear();
				Devices = null;

			}

			return null;
		}
	}
}
