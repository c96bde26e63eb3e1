// Stand-in for a Bluetooth LE heart-rate belt (a chest strap offering the GATT Heart Rate
// service 0x180D). It is found by the LE scan of the Android Bluetooth stand-in and notifies
// Heart Rate Measurement values (0x2A37) once a beat, at the pace of the RR intervals it is
// given: flags (RR present, sensor contact), the heart rate as one byte, and the RR interval in
// 1/1024 s, as the GATT characteristic carries it. Body Sensor Location (0x2A38) can be read.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;

namespace Devices
{
	public sealed class HeartRateBelt
	{
		public static readonly UUID HeartRateService = UUID.FromString("0000180d-0000-1000-8000-00805f9b34fb");
		public static readonly UUID HeartRateMeasurement = UUID.FromString("00002a37-0000-1000-8000-00805f9b34fb");
		public static readonly UUID BodySensorLocation = UUID.FromString("00002a38-0000-1000-8000-00805f9b34fb");
		public static readonly UUID ClientCharacteristicConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

		readonly BluetoothGattCharacteristic measurement;
		CancellationTokenSource playing;

		/// <param name="location">Body Sensor Location value (1 = chest).</param>
		public HeartRateBelt(string address, string name, byte location = 1)
		{
			Device = new BluetoothDevice(address, name);
			var service = new BluetoothGattService(HeartRateService, GattServiceType.Primary);
			measurement = new BluetoothGattCharacteristic(HeartRateMeasurement, GattProperty.Notify, GattPermission.Read);
			measurement.AddDescriptor(new BluetoothGattDescriptor(ClientCharacteristicConfig, GattDescriptorPermission.Read | GattDescriptorPermission.Write));
			service.AddCharacteristic(measurement);
			var loc = new BluetoothGattCharacteristic(BodySensorLocation, GattProperty.Read, GattPermission.Read);
			loc.SetValue(new[] { location });
			service.AddCharacteristic(loc);
			Device.GattServices.Add(service);
		}

		public BluetoothDevice Device { get; }

		/// <summary>Switched on and within reach of the phone.</summary>
		public void Enter()
		{
			lock (BluetoothAdapter.DefaultAdapter.Devices)
				if (!BluetoothAdapter.DefaultAdapter.Devices.Contains(Device)) BluetoothAdapter.DefaultAdapter.Devices.Add(Device);
		}

		/// <summary>Switched off or out of reach.</summary>
		public void Leave()
		{
			Stop();
			lock (BluetoothAdapter.DefaultAdapter.Devices) BluetoothAdapter.DefaultAdapter.Devices.Remove(Device);
		}

		/// <summary>The Heart Rate Measurement value of one beat: flags 0x16 (8-bit rate, contact
		/// detected, RR present), the rate in beats per minute, the RR interval in 1/1024 s.</summary>
		public static byte[] Measurement(double rrMs)
		{
			int hr = (int)Math.Min(255, Math.Round(60000.0 / rrMs));
			int rr = (int)Math.Round(rrMs * 1024.0 / 1000.0);
			return new byte[] { 0x16, (byte)hr, (byte)(rr & 0xFF), (byte)(rr >> 8) };
		}

		/// <summary>Beats once for each RR interval given (in ms): waits the interval, then
		/// notifies it. Ends when the values run out or on Stop; the belt then stays silent.</summary>
		public Task Play(IEnumerable<double> rrMs)
		{
			Stop();
			var cts = new CancellationTokenSource();
			lock (this) playing = cts;
			return Task.Run(async () =>
			{
				foreach (var rr in rrMs)
				{
					try { await Task.Delay(TimeSpan.FromMilliseconds(rr), cts.Token); }
					catch (TaskCanceledException) { return; }
					Device.SendNotification(measurement, Measurement(rr));
				}
			});
		}

		/// <summary>Stops beating (the belt stays connected, but sends nothing more).</summary>
		public void Stop()
		{
			lock (this) { playing?.Cancel(); playing = null; }
		}
	}
}
