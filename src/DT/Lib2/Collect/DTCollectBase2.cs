using System;

using System.Threading.Tasks;

using GALRALIX.DT.Comm;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Product;
using GALRALIX.DT.Lib1.DO.Signal;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1.Plugins;
using GALRALIX.DT.Lib2.Data;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.Config;
using GALRALIX.DT.Lib1.Device;
using GALRALIX.DT.Lib1.DO.Device;
using GALRALIX.DT.Lib1.Plugins.CloudSync;

#if __UNIFIED__ && __IOS__
using DT.iOS.Lib.Ctrl.BLEPeriphereral;
#endif

#if ANDROID
using com.quasatix.bt;
#endif

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTCollectBase2 : DTCollectBase
	{
		public int    StopIfSignalIsNotGood = 1;
		public bool   CorrectIfMissedPckNumber = true;

		public DTCollectBase2( IDSContext c) : base(c)
		{
			DataTransferType = 0;
		}

		public DTCollectBase2(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : 
            base(c,conn1,co)
		{
			DataTransferType = 0;
		}

		public override void Dispose()
		{
			onData        = null;
			onDataShort   = null;
			onDevicesData = null;
			onEvent       = null;
			onDevice      = null;
			onActiveDevice= null;

			base.Dispose();
		}

		public override Task<DTHWCollectDeviceArrayList> DoCollect()
		{
			return Task.FromResult<DTHWCollectDeviceArrayList>(null);
		}

		//---- Device (sensors, ports etc.) manipulation -------------
		public virtual void SetDevice(DTHWCollectDevice s)
		{
			if (s == null)
				return;

			int ind = GetActiveDeviceIndex1();

		    if (Devices == null)
		        Devices = new DTHWCollectDeviceArrayList();

            if (ind < 0 || ind == Devices.Count || Devices.Count == 0)
            {
                Devices.Add(s);
                ActiveDeviceCode = s.Code;
            }
            else
            {

                Devices[ind] = s;
                ActiveDeviceCode = s.Code;
            }
			OnDeviceChanged(EventArgs.Empty);
		}

		[System.ComponentModel.Bindable(false)]
		public DTHWCollectDevice Device
		{
			get
			{
				if (devices == null)
					return null;
				return devices[activeDeviceCode];
			}
		}

		public virtual void SetActiveDevice(string code)
		{
			ActiveDeviceCode = code;
			OnActiveDeviceChanged(EventArgs.Empty);
		}

		public virtual void SetActiveDevice(int index)
		{
			if(Devices != null && Devices.Count > index && Devices[index] != null)
				ActiveDeviceCode = Devices[index].Code;
			else
				ActiveDeviceCode = null;

			OnActiveDeviceChanged(EventArgs.Empty);
		}

		public virtual string GetActiveDeviceCode()
		{
			return activeDeviceCode;
		}

		protected string activeDeviceCode;

		public virtual int GetActiveDeviceIndex()
		{
			return activeDeviceIndex;
		}

		public virtual int GetActiveDeviceIndex1()
		{
			if (Devices == null || Devices.Count == 0)
				return -1;
			activeDeviceIndex = Devices.GetIndex(GetActiveDeviceCode());
			return activeDeviceIndex;
		}

		protected int activeDeviceIndex;

		public override void AddDevice(DTHWCollectDevice s)
		{
			if (Devices == null)
				Devices = new DTHWCollectDeviceArrayList();

			Devices.Add(s);

			if (Devices.Count == 1)
				ActiveDeviceCode = s.Code;
		}

		public virtual void RemoveDevice(int index)
		{
			if (Devices != null)
			{
				Devices.RemoveAt(index);
				activeDeviceIndex = Devices.GetIndex(activeDeviceCode);
			}
			else
				activeDeviceIndex = 0;
		}

		public virtual void RemoveDevice(string code)
		{
			if (Devices != null)
			{
				int ind = Devices.GetIndex(code);
				if (ind >= 0)
					Devices.RemoveAt(ind);
				activeDeviceIndex = Devices.GetIndex(activeDeviceCode);
			}
			else
				activeDeviceIndex = 0;
		}

		public virtual DTHWCollectDevice GetDevice(DTSignal sig)
		{
			if (sig == null || Devices == null)
				return null;

			int ind = Devices.GetIndex(sig);

			if (ind >= 0)
				return Devices[ind];

			return null;
		}

		public virtual DTHWCollectDevice GetDevice(string code)
		{
			if (code == null || code == "" || Devices == null)
				return null;

			int ind = Devices.GetIndex(code);

			if (ind >= 0)
				return Devices[ind]; 

			return null;
		}

		public virtual bool IsActiveDevice(DTHWCollectDevice s)
		{
			if (Devices == null)
				return false;

			if (s == null)
				return false;
			if (s.Code == null || s.Code == "")
				return false;

			if (s.Code == GetActiveDeviceCode())
				return true;

			return false;

		}

		public virtual System.Threading.Tasks.Task<int> SetRecordDataInfo(DTMeasurement measurement)
		{
			return System.Threading.Tasks.Task.FromResult(1);
		}

		public static DTMeasurement ProcessSignal(IDTHWDevice device, DTSignal signal, DTDOCollectOptBase collectOpt)
		{
			if (device == null || signal == null || collectOpt == null)
				return null;

			if (
				signal != null 
				&& signal.Size > 0 
				&& signal[0] != null 
				&& signal.measurementinfo != null 
				&& signal.measurementinfo.duration <= 0
			)
			{
				signal.measurementinfo.duration = signal[0].Size * signal[0].XStep;
				if(device is DTHWCollectDevice)
				{ 
					DTHWCollectDevice hw = (DTHWCollectDevice)device;
					if(hw.Events != null && hw.Events.Count > 0)
						signal.eventList = hw.Events;
				}
			}

			DTMeasurement out_ms = new DTMeasurement(signal, null);

			return out_ms;
		}

		public static int GetChannelLength(DTChannel ch, int start, double timeLength)
		{
			int chSize = 0;
			if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
			{
				double maxx = 0;
				for (int j = start; j < ch.GetSize(0); j++)
				{
					if (maxx >= timeLength * 1000)
						break;
					maxx = maxx + ch[j];
					chSize++;
				}
			}
			else
				chSize = (int)(ch.frequency * timeLength);

			return chSize;
		}

		public static double GetChannelTimeLength(DTChannel ch, int start, double nb)
		{
			double tm_max = 0;
			if (ch == null)
				return 0;

			if (nb <= 0)
				nb = ch.GetSize(0);
			if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
			{
				for (int i = start; i < start + nb; i++)
				{
					if (i >= ch.GetSize(0))
						break;
					tm_max = tm_max + ch[i];
				}
			}
			else
			{
				tm_max = (nb / ch.frequency) * 1000;
			}
			return tm_max;
		}


		#region --> Events processing ------------------------------------

		public event EventHandler DataChanged
		{
			add { onData += value; }
			remove { onData -= value; }
		}

		protected virtual void OnDataChanged(EventArgs e)
		{
			if (onData != null) onData(this, e);
			OnDevicesDataChanged(EventArgs.Empty);
		}

		public event EventHandler DataShortChanged
		{
			add { onDataShort += value; }
			remove { onDataShort -= value; }
		}

		protected virtual void OnDataShortChanged(EventArgs e)
		{
			if (onDataShort != null) onDataShort(this, e);
		}

		public event EventHandler DevicesDataChanged
		{
			add { onDevicesData += value; }
			remove { onDevicesData -= value; }
		}


		protected virtual void OnDevicesDataChanged(EventArgs e)
		{
			if (onDevicesData != null) onDevicesData(this, e);
		}


		public event EventHandler EventChanged
		{
			add { onEvent += value; }
			remove { onEvent -= value; }
		}

		protected virtual void OnEventChanged(EventArgs e)
		{
			if (onEvent != null) onEvent(this, e);
		}

		public event EventHandler DeviceChanged
		{
			add { onDevice += value; }
			remove { onDevice -= value; }
		}

		protected virtual void OnDeviceChanged(EventArgs e)
		{
			if (onDevice != null) onDevice(this, e);
		}

		public event EventHandler ActiveDeviceChanged
		{
			add { onActiveDevice += value; }
			remove { onActiveDevice -= value; }
		}


		protected virtual void OnActiveDeviceChanged(EventArgs e)
		{
			if (onActiveDevice != null) onActiveDevice(this, e);
		}

		#endregion

		private Double dataSize;
		private EventHandler onData;

		private EventHandler onDataShort;

		private EventHandler onDevicesData;

		private EventHandler onEvent;

		private EventHandler onDevice;

		private EventHandler onActiveDevice;

		
		#region --> public properties

		public override DTHWCollectDeviceArrayList Devices
		{
			get
			{
				return base.Devices;
			}
			set
			{
				base.Devices = value;
				if (Devices != null)
					activeDeviceIndex = Devices.GetIndex(activeDeviceCode);
				else
					activeDeviceIndex = 0;
			}
		}

		public Double DataSize
		{
			get { return dataSize; }
			set { dataSize = value; }
		}

		public virtual string ActiveDeviceCode
		{
			get
			{
				return activeDeviceCode;
			}
			set
			{
				activeDeviceCode = value;
				if (Devices != null)
					activeDeviceIndex = Devices.GetIndex(activeDeviceCode);

			}
		}
		#endregion
	}
}
