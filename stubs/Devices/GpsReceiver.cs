// Stand-in for the phone's GPS receiver: reports the positions it is given, one a second, as
// fixes of the "gps" provider through the LocationManager of the Android stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Locations;

namespace Devices
{
	public sealed class GpsReceiver
	{
		CancellationTokenSource playing;

		public int IntervalMs { get; set; } = 1000;

		/// <summary>Reports each position (latitude, longitude in degrees, altitude in m, speed in
		/// m/s) after IntervalMs; ends when they run out or on Stop.</summary>
		public Task Play(IEnumerable<(double lat, double lon, double alt, float speed)> positions)
		{
			Stop();
			var cts = new CancellationTokenSource();
			lock (this) playing = cts;
			return Task.Run(async () =>
			{
				foreach (var p in positions)
				{
					try { await Task.Delay(IntervalMs, cts.Token); }
					catch (TaskCanceledException) { return; }
					LocationManager.ReportLocation(new Location(LocationManager.GpsProvider)
					{
						Latitude = p.lat,
						Longitude = p.lon,
						Altitude = p.alt,
						Speed = p.speed,
						Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					});
				}
			});
		}

		public void Stop()
		{
			lock (this) { playing?.Cancel(); playing = null; }
		}
	}
}
