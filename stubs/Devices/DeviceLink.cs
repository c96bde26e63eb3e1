// Part of the device stand-ins (stubs/Devices): what a Bluetooth serial device has in common. It
// is bonded to the phone and in range through the Android Bluetooth stand-in, takes the RFCOMM
// link the phone opens (a newer link replaces the older one, as a device serves one socket),
// and sends bytes down it.
using System;
using System.IO;
using Android.Bluetooth;
using Java.Util;

namespace Devices
{
	public abstract class DeviceLink
	{
		Stream link;

		protected DeviceLink(string address, string name)
		{
			Device = new BluetoothDevice(address, name) { BondState = Bond.Bonded };
			Device.RfcommAccept = (uuid, stream) =>
			{
				lock (this) link = stream;
				Accepted(uuid, stream);
			};
		}

		public BluetoothDevice Device { get; }

		/// <summary>True while the phone holds an open link to this device.</summary>
		public bool IsLinked
		{
			get { lock (this) return link != null; }
		}

		/// <summary>Switched on and within reach of the phone.</summary>
		public void Enter()
		{
			lock (BluetoothAdapter.DefaultAdapter.Devices)
				if (!BluetoothAdapter.DefaultAdapter.Devices.Contains(Device)) BluetoothAdapter.DefaultAdapter.Devices.Add(Device);
		}

		/// <summary>Switched off or out of reach.</summary>
		public void Leave()
		{
			lock (BluetoothAdapter.DefaultAdapter.Devices) BluetoothAdapter.DefaultAdapter.Devices.Remove(Device);
			Stream s;
			lock (this) { s = link; link = null; }
			s?.Dispose();
		}

		protected virtual void Accepted(UUID uuid, Stream stream) { }

		/// <summary>Sends bytes to the phone; false when no link is open (or the phone closed it).</summary>
		protected bool Send(byte[] data)
		{
			Stream s;
			lock (this) s = link;
			if (s == null) return false;
			try
			{
				s.Write(data, 0, data.Length);
				return true;
			}
			catch (IOException) { }
			catch (Java.IO.IOException) { }
			lock (this) if (link == s) link = null;
			return false;
		}
	}
}
