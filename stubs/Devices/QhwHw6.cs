// Stand-in for a QHW acquisition unit of the HW6 family over Bluetooth serial (paired as
// "DANTEST..."). It answers, over the RFCOMM link, the frames the QHW protocol sends, in the
// plain framing 55 AA | payload length (UInt16, low byte first) | dID | frame type | command |
// payload | checksum (sum of all bytes before it, mod 256), with the layouts of protocol 1.4 and
// later: test communication (0) with its version text, device state (32), device info (33:
// family, serial number, hardware and software versions), collect start/stop (1), set and get
// collect properties (3, 4) and polled data take (2), sensor values it is given (5); other
// settings are acknowledged. After collect start it takes the samples it is given for a channel
// group type at the rate the phone set for that group, and hands them out in packages laid out
// as that group type is set up: status bytes, then one value per channel a record.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Java.Util;

namespace Devices
{
	/// <summary>How a channel group type is packed: channels a record, package type reported to
	/// the phone, status bytes before the records, bytes a value (low byte first).</summary>
	public sealed class QhwGroupLayout
	{
		public int Channels = 1;
		public byte PackageType;
		public int StatusBytes;
		public int ValueBytes = 2;
	}

	public sealed class QhwHw6 : DeviceLink
	{
		/// <summary>Rates of the protocol's frequency codes, in Hz.</summary>
		static readonly Dictionary<int, double> Rates = new Dictionary<int, double>
		{
			{ 1, 0.25 }, { 2, 0.5 }, { 3, 1 }, { 4, 10 }, { 5, 25 }, { 6, 50 }, { 7, 100 }, { 8, 200 }, { 9, 400 }, { 10, 800 },
			{ 11, 250 }, { 12, 500 }, { 13, 1000 }, { 14, 2000 }, { 15, 4000 }, { 16, 180 }, { 17, 300 }, { 18, 360 }, { 19, 600 },
			{ 20, 720 }, { 21, 30 }, { 22, 60 }, { 23, 120 }, { 25, 0.1 }, { 26, 0.05 }, { 27, 0.125 },
		};

		sealed class Group
		{
			public byte[] Properties = new byte[14];
			public uint PackageId;
		}

		sealed class Samples
		{
			public List<int[]> Records = new List<int[]>();
			public int Taken;
			public Stopwatch Clock;
		}

		readonly Dictionary<int, Group> groups = new Dictionary<int, Group>();
		readonly Dictionary<int, Samples> samples = new Dictionary<int, Samples>();

		public QhwHw6(string address, string name = "DANTEST") : base(address, name) { }

		public string Version { get; set; } = "Q140A0";
		public string Family { get; set; } = "HW6C";
		public string SerialNumber { get; set; } = "";
		public string HardwareVersion { get; set; } = "";
		public string SoftwareVersion { get; set; } = "";

		/// <summary>The channel group types the unit offers, by type.</summary>
		public Dictionary<int, QhwGroupLayout> Layouts { get; } = new Dictionary<int, QhwGroupLayout>();

		/// <summary>Sensor values answered to get sensor value, by sensor id.</summary>
		public Dictionary<int, byte[]> Sensors { get; } = new Dictionary<int, byte[]>();

		public bool Collecting { get; private set; }

		/// <summary>The samples of a channel group type, a record (one value a channel) each; they
		/// are taken at the group's rate once collecting.</summary>
		public void Play(int groupType, IEnumerable<int[]> records)
		{
			lock (this)
			{
				var s = new Samples();
				s.Records.AddRange(records);
				if (Collecting) s.Clock = Stopwatch.StartNew();
				samples[groupType] = s;
			}
		}

		/// <summary>No more samples (the unit still answers, with empty packages).</summary>
		public void Stop()
		{
			lock (this) samples.Clear();
		}

		protected override void Accepted(UUID uuid, Stream stream)
		{
			new Thread(() => Serve(stream)) { IsBackground = true, Name = "QHW " + Device.Address }.Start();
		}

		static bool ReadExactly(Stream s, byte[] b)
		{
			int n = 0;
			while (n < b.Length)
			{
				int r;
				try { r = s.Read(b, n, b.Length - n); }
				catch (Exception) { return false; }
				if (r <= 0) return false;
				n += r;
			}
			return true;
		}

		void Serve(Stream s)
		{
			var one = new byte[1];
			while (true)
			{
				// Frame start 55 AA.
				if (!ReadExactly(s, one)) return;
				if (one[0] != 0x55) continue;
				if (!ReadExactly(s, one)) return;
				if (one[0] != 0xAA) continue;
				var head = new byte[5];
				if (!ReadExactly(s, head)) return;
				int len = head[0] | (head[1] << 8);
				byte dID = head[2], frameType = head[3], cmd = head[4];
				var rest = new byte[(dID == 0x81 ? 16 : 0) + len + 1];
				if (!ReadExactly(s, rest)) return;
				int sum = 0x55 + 0xAA;
				foreach (var b in head) sum += b;
				for (int i = 0; i < rest.Length - 1; i++) sum += rest[i];
				if ((byte)sum != rest[rest.Length - 1]) continue;
				var payload = new byte[len];
				Array.Copy(rest, dID == 0x81 ? 16 : 0, payload, 0, len);
				if (cmd == 10) continue; // keep-alive: not answered
				List<byte[]> more = null;
				byte[] reply;
				byte replyCmd = cmd;
				if (cmd == 2)
					lock (this) reply = DataTake(payload, out more);
				else
					reply = Answer(cmd, payload, out replyCmd);
				Send(Frame(dID, ReplyType(frameType), replyCmd, reply));
				if (more != null)
					foreach (var r in more) Send(Frame(dID, ReplyType(frameType), cmd, r));
			}
		}

		static byte ReplyType(byte t)
		{
			switch (t)
			{
				case 0x80: return 0x01;
				case 0x03: return 0xC1;
				case 0xC0: return 0x04;
				case 0x83: return 0xC4;
				case 0xC3: return 0x84;
				default: return 0x81;
			}
		}

		public static byte[] Frame(byte dID, byte frameType, byte cmd, byte[] payload)
		{
			var f = new byte[8 + payload.Length];
			f[0] = 0x55;
			f[1] = 0xAA;
			f[2] = (byte)payload.Length;
			f[3] = (byte)(payload.Length >> 8);
			f[4] = dID;
			f[5] = frameType;
			f[6] = cmd;
			Array.Copy(payload, 0, f, 7, payload.Length);
			int sum = 0;
			for (int i = 0; i < f.Length - 1; i++) sum += f[i];
			f[f.Length - 1] = (byte)sum;
			return f;
		}

		byte[] Answer(byte cmd, byte[] p, out byte replyCmd)
		{
			replyCmd = cmd;
			lock (this)
			{
				switch (cmd)
				{
					case 0: // test communication
						return Encoding.ASCII.GetBytes(Version);
					case 1: // collect: 0/1 start, 2/3 stop
						if (p.Length > 0 && p[0] <= 1) StartCollect();
						else Collecting = false;
						return new byte[0];
					case 3: // set collect properties: group | mode << 4, level, block
						if (p.Length >= 16 && p[1] == 0) Array.Copy(p, 2, GetGroup(p[0] & 0x0F).Properties, 0, 14);
						return new byte[0];
					case 4: // get collect properties
						return Properties(p);
					case 5: // get sensor value: id, format
						if (p.Length >= 2 && Sensors.TryGetValue(p[0] | (p[1] << 8), out var v))
							return Concat(new byte[] { p[0], p[1], 0 }, v);
						replyCmd = 0x80;
						return new byte[] { 2 };
					case 32: // device state
						return new byte[] { p.Length > 0 ? p[0] : (byte)0, p.Length > 1 ? p[1] : (byte)0, (byte)(Collecting ? 1 : 0) };
					case 33: // device info
						{
							int id = p.Length > 0 ? p[0] : 0;
							string text = id == 0 ? Family : id == 1 ? SerialNumber : id == 2 ? HardwareVersion : id == 3 ? SoftwareVersion : null;
							if (text == null)
							{
								replyCmd = 0x80;
								return new byte[] { 2 };
							}
							return Concat(new byte[] { p.Length > 0 ? p[0] : (byte)0, p.Length > 1 ? p[1] : (byte)0 }, Encoding.ASCII.GetBytes(text));
						}
					default: // settings the unit takes as they come
						return new byte[0];
				}
			}
		}

		static byte[] Concat(byte[] a, byte[] b)
		{
			var r = new byte[a.Length + b.Length];
			Array.Copy(a, r, a.Length);
			Array.Copy(b, 0, r, a.Length, b.Length);
			return r;
		}

		Group GetGroup(int id)
		{
			if (!groups.TryGetValue(id, out var g)) groups[id] = g = new Group();
			return g;
		}

		void StartCollect()
		{
			if (Collecting) return;
			Collecting = true;
			foreach (var g in groups.Values) g.PackageId = 0;
			foreach (var s in samples.Values) if (s.Clock == null) s.Clock = Stopwatch.StartNew();
		}

		static int GroupType(Group g) { return g.Properties[0] | (g.Properties[1] << 8); }

		QhwGroupLayout Layout(Group g)
		{
			Layouts.TryGetValue(GroupType(g), out var l);
			return l;
		}

		int RecordsPerPackage(Group g)
		{
			var l = Layout(g);
			int size = g.Properties[12] | (g.Properties[13] << 8);
			if (l == null || l.Channels <= 0) return 0;
			return Math.Max(0, (size - l.StatusBytes) / (l.Channels * l.ValueBytes));
		}

		byte[] Properties(byte[] p)
		{
			var g = GetGroup(p.Length > 0 ? p[0] & 0x0F : 0);
			var block = (byte[])g.Properties.Clone();
			int rpp = RecordsPerPackage(g);
			block[8] = Layout(g)?.PackageType ?? 0;
			block[9] = (byte)rpp;
			block[10] = (byte)(rpp >> 8);
			return Concat(new byte[] { p.Length > 0 ? p[0] : (byte)0, p.Length > 1 ? p[1] : (byte)0 }, block);
		}

		/// <summary>Records of the group's samples measured by now and not yet handed out.</summary>
		int Ready(Group g, Samples s)
		{
			if (s == null || s.Clock == null) return 0;
			Rates.TryGetValue(g.Properties[2], out double rate);
			int measured = (int)Math.Min(s.Records.Count, s.Clock.Elapsed.TotalSeconds * rate);
			return measured - s.Taken;
		}

		/// <summary>Data take (group, packages, size): a reply of package id (UInt32), more-data
		/// flag and a spare byte, then one package (status bytes and records) when a whole one has
		/// been measured, else nothing; asked for more than one package, it streams up to that many
		/// replies while whole packages are ready (the rest in more).</summary>
		byte[] DataTake(byte[] p, out List<byte[]> more)
		{
			more = null;
			var g = GetGroup(p.Length > 0 ? p[0] & 0x0F : 0);
			var first = Package(g);
			var last = first;
			for (int n = p.Length > 1 ? p[1] : 0; last != null && n > 1 && last[4] == 1; n--)
				(more ??= new List<byte[]>()).Add(last = Package(g));
			return first ?? new byte[6];
		}

		byte[] Package(Group g)
		{
			var l = Layout(g);
			samples.TryGetValue(GroupType(g), out var s);
			int rpp = RecordsPerPackage(g);
			if (!Collecting || l == null || rpp <= 0 || Ready(g, s) < rpp) return null;
			var r = new byte[6 + l.StatusBytes + rpp * l.Channels * l.ValueBytes];
			g.PackageId++;
			r[0] = (byte)g.PackageId;
			r[1] = (byte)(g.PackageId >> 8);
			r[2] = (byte)(g.PackageId >> 16);
			r[3] = (byte)(g.PackageId >> 24);
			int at = 6 + l.StatusBytes;
			for (int k = 0; k < rpp; k++)
			{
				var rec = s.Records[s.Taken++];
				for (int c = 0; c < l.Channels; c++)
				{
					int v = c < rec.Length ? rec[c] : 0;
					for (int b = 0; b < l.ValueBytes; b++) r[at++] = (byte)(v >> (8 * b));
				}
			}
			r[4] = (byte)(Ready(g, s) >= rpp ? 1 : 0);
			return r;
		}
	}
}
