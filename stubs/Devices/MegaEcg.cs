// Stand-in for the Mega ECG recorder over Bluetooth serial (paired as "WBA_ECG..."). Once the
// phone opens the RFCOMM link it streams 8-byte frames at its sampling rate (1000 frames/s), one
// frame per sample it is given: four 12-bit values, low byte first, with the 0x5 marker in the
// high nibble of the second byte and 0 in the high nibbles of bytes 3, 5 and 7. The first value
// is the ECG lead; the other three carry the further values given with it, else 0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Devices
{
	public sealed class MegaEcg : DeviceLink
	{
		CancellationTokenSource playing;

		public MegaEcg(string address, string name = "WBA_ECG") : base(address, name) { }

		/// <summary>Frames per second.</summary>
		public int Rate { get; set; } = 1000;

		public static byte[] Frame(params int[] values)
		{
			var f = new byte[8];
			for (int i = 0; i < 4; i++)
			{
				int v = i < values.Length ? values[i] & 0x0FFF : 0;
				f[2 * i] = (byte)(v & 0xFF);
				f[2 * i + 1] = (byte)(v >> 8);
			}
			f[1] |= 0x50;
			return f;
		}

		/// <summary>Streams one frame per sample (ECG values 0..4095) at Rate, from when the phone
		/// has a link open; ends when the samples run out or on Stop.</summary>
		public Task Play(IEnumerable<int> samples)
		{
			var frames = new List<int[]>();
			foreach (var s in samples) frames.Add(new[] { s });
			return Play(frames);
		}

		/// <summary>Streams one frame per entry (up to four values each).</summary>
		public Task Play(IList<int[]> frames)
		{
			Stop();
			var cts = new CancellationTokenSource();
			lock (this) playing = cts;
			return Task.Run(async () =>
			{
				while (!IsLinked && !cts.IsCancellationRequested) await Task.Delay(10);
				var clock = Stopwatch.StartNew();
				int n = 0;
				while (n < frames.Count && !cts.IsCancellationRequested)
				{
					int due = Math.Min(frames.Count, (int)(clock.Elapsed.TotalSeconds * Rate) + 1);
					for (; n < due; n++) Send(Frame(frames[n]));
					try { await Task.Delay(5, cts.Token); } catch (TaskCanceledException) { }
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
