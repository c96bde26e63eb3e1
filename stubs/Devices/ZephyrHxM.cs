// Stand-in for the Zephyr HxM heart-rate strap over Bluetooth serial (paired as "HXM...").
// Once the phone opens the RFCOMM link it sends a general data packet after each beat, at the
// pace of the RR intervals it is given: STX 0x02, message id 0x26, length 55, 55 bytes of data,
// CRC-8 of the data, ETX 0x03. In the data, byte 9 is the heart rate, byte 10 the beat counter,
// bytes 11..40 the times (ms, 16 bits, low byte first) of the last 15 beats, newest first, and
// bytes 47..48, 49..50 and 51 the GSR (x16), temperature (x256) and activity values given.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Devices
{
	public sealed class ZephyrHxM : DeviceLink
	{
		readonly ushort[] beatTimes = new ushort[15];
		byte beatCounter;
		uint clock;
		CancellationTokenSource playing;

		public ZephyrHxM(string address, string name = "HXM") : base(address, name) { }

		public int Gsr { get; set; }
		public int Temperature { get; set; }
		public byte Activity { get; set; }

		/// <summary>The packet sent after a beat that came rrMs after the one before.</summary>
		public byte[] Beat(int rrMs)
		{
			clock += (uint)rrMs;
			Array.Copy(beatTimes, 0, beatTimes, 1, beatTimes.Length - 1);
			beatTimes[0] = (ushort)clock;
			beatCounter++;

			var p = new byte[3 + 55 + 2];
			p[0] = 0x02;
			p[1] = 0x26;
			p[2] = 55;
			var d = new byte[55];
			d[9] = (byte)Math.Min(255, 60000 / Math.Max(1, rrMs));
			d[10] = beatCounter;
			for (int i = 0; i < 15; i++)
			{
				d[11 + 2 * i] = (byte)beatTimes[i];
				d[12 + 2 * i] = (byte)(beatTimes[i] >> 8);
			}
			Put16(d, 47, Gsr * 16);
			Put16(d, 49, Temperature * 256);
			d[51] = Activity;
			Array.Copy(d, 0, p, 3, 55);
			p[58] = Crc8(d);
			p[59] = 0x03;
			return p;
		}

		static void Put16(byte[] d, int at, int v)
		{
			d[at] = (byte)v;
			d[at + 1] = (byte)(v >> 8);
		}

		/// <summary>CRC-8, polynomial 0x8C (reflected), initial value 0.</summary>
		static byte Crc8(byte[] d)
		{
			int crc = 0;
			foreach (var b in d)
			{
				crc ^= b;
				for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1;
			}
			return (byte)crc;
		}

		/// <summary>Beats once for each RR interval given (ms), from when the phone has a link open;
		/// ends when the values run out or on Stop.</summary>
		public Task Play(IEnumerable<int> rrMs)
		{
			Stop();
			var cts = new CancellationTokenSource();
			lock (this) playing = cts;
			return Task.Run(async () =>
			{
				while (!IsLinked && !cts.IsCancellationRequested) await Task.Delay(10);
				foreach (var rr in rrMs)
				{
					try { await Task.Delay(rr, cts.Token); }
					catch (TaskCanceledException) { return; }
					Send(Beat(rr));
				}
			});
		}

		/// <summary>Stops sending (the link stays open).</summary>
		public void Stop()
		{
			lock (this) { playing?.Cancel(); playing = null; }
		}
	}
}
