/*
 * Adds an application-level handshake on top of the telnet connection for a WiFi host device.
 * After the TCP link is up, Connect calls the overridden CheckConnect. It sends a client hello
 * encoded with DTQHWProtocol.B64EncodePackage, carrying a shared client address and a
 * six-character key. It then decodes the device's framed reply, checks its signature and key, and
 * records the device's encoding type and key. The accessor overrides make every inherited method
 * operate on DTHWWiFiHostDevice.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using System.Collections;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Net.Sockets;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTHWWiFiHostConnect : DTHWTelnetConnect
	{
		public DTHWWiFiHostConnect() : base()
		{
		}


		/// <summary>
		/// Returns 1 on success, -1 when not connected, -4 when the hello cannot be sent, -5 when
		/// no reply frame arrives, -6 when the reply lacks the DTDEVICE signature or carries a
		/// different key, and -7 on any exception.
		/// </summary>
		public override async ValueTask<int>
		CheckConnect(IDTHWDevice d)
		{
			DTHWWiFiHostDevice device = GetWiFiHostDevice(d);
			if (device == null || device.IsConnected() == false)
				return -1;

			try
			{
				string Res;

				// The client address is created once and reused by later connections through the
				// shared static field.
				if ((DTHWMultiQSocketConnect.ClientAddr ?? "") == "")
					DTHWMultiQSocketConnect.ClientAddr = DSConvert.Random(0, 10).ToString() + DSConvert.Random(0, 10).ToString() + DSConvert.Random(0, 10).ToString() + DSConvert.Random(0, 10).ToString();

				// The key is cut or space-padded to exactly six characters; e.g. "ab" becomes "ab"
				// plus four spaces and "abcdefgh" becomes "abcdef".
				string Pass = device.SecurityKey ?? "";
				if (Pass.Length > 6)
					Pass = Pass.Substring(0, 6);
				else if (Pass == "")
					Pass = "      ";
				else if (Pass.Length == 1)
					Pass += "     ";
				else if (Pass.Length == 2)
					Pass += "    ";
				else if (Pass.Length == 3)
					Pass += "   ";
				else if (Pass.Length == 4)
					Pass += "  ";
				else if (Pass.Length == 5)
					Pass += " ";

				DTQHWProtocol proto = new DTQHWProtocol(device.Conn, device.ConnDevice, "", null, DTHWMultiQSocketConnect.ClientAddr, false);

				proto.SecurityKey = Pass?.Trim();

				// The hello frame is DTCLIENT, twelve spaces, the client address, Q140A0, then the
				// padded key.
				string tmpDataOut = "DTCLIENT            " + DTHWMultiQSocketConnect.ClientAddr + "Q140A0" + Pass;
				IList<byte> data = Encoding.ASCII.GetBytes(tmpDataOut);
				data = DTQHWProtocol.B64EncodePackage(data, 2, 2, null);

				if (device.Conn.Send(device.ConnDevice, DTQHWProtocol.GetHWData(data)) <= 0)
				{
					proto.Close();
					return -4;
				}

				(int status, IList<byte> data1) up1 = proto.B64ReceiveFrame(DTQHWProtocol.DEVICE_MAXERROR_DATASIZE, DTQHWProtocol.DEVICE_TIMEOUT_FRAMEDATA);
				if (up1.status <= 0 || up1.data1 == null)
				{
					proto.Close();
					return -5;
				}

				int status1 = 0;
				byte[] out1 = DTQHWProtocol.GetByteArray(DTQHWProtocol.B64DecodePackage(up1.data1, 0, up1.data1.Count, out status1, 2, null));

				// The reply layout by offset is 0-7 signature, 8-19 configuration, 20-23 version,
				// 24-27 record type, 28 encoding letter (A/B/C mapped to 1/2/3) and 30-35 key.
				// Replies shorter than 36 bytes skip these checks and the method returns 1.
				if (out1 != null && out1.Length >= 36)
				{
					if (out1[28] == 'A')
						device.EncodingType = 1;
					if (out1[28] == 'B')
						device.EncodingType = 2;
					if (out1[28] == 'C')
						device.EncodingType = 3;

					string SS = Encoding.ASCII.GetString(out1, 0, 8);
					string ConfigBlock = Encoding.ASCII.GetString(out1, 8, 2) + Encoding.ASCII.GetString(out1, 10, 1) + Encoding.ASCII.GetString(out1, 11, 1) +
						Encoding.ASCII.GetString(out1, 12, 1) + Encoding.ASCII.GetString(out1, 13, 1) + Encoding.ASCII.GetString(out1, 14, 1) +
						Encoding.ASCII.GetString(out1, 15, 1) + Encoding.ASCII.GetString(out1, 16, 1) + Encoding.ASCII.GetString(out1, 17, 1) +
						Encoding.ASCII.GetString(out1, 18, 1) + Encoding.ASCII.GetString(out1, 19, 1);
					string Ver = Encoding.ASCII.GetString(out1, 20, 4);
					string PassM = Encoding.ASCII.GetString(out1, 30, 6);
					string RecType = Encoding.ASCII.GetString(out1, 24, 4);
					// The device's key is stored before the comparison, so it is kept even when
					// the check returns -6.
					device.SecurityKey = PassM?.Trim();
					if (SS != "DTDEVICE" || PassM != Pass)
						return -6;
				}
			}
			catch
			{
				return -7;
			}

			return 1;
		}


		public override DTHWStreamDevice
		GetStreamDevice(IDTHWDevice d)
		{
			return GetWiFiHostDevice(d);
		}

		public override DTHWTelnetDevice
		GetTelnetDevice(IDTHWDevice d)
		{
			return GetWiFiHostDevice(d);
		}

		public virtual DTHWWiFiHostDevice
		GetWiFiHostDevice(IDTHWDevice d)
		{
			if (d == null)
				return null;
			if (d is DTHWWiFiHostDevice)
			{
				return (DTHWWiFiHostDevice)(d);
			}
			if (d.ConnDevice is DTHWWiFiHostDevice)
				return (DTHWWiFiHostDevice)(d.ConnDevice);
			return null;
		}



		/// <summary>
		/// Follows the same reuse-by-code rule as the base factory, but new devices are
		/// DTHWWiFiHostDevice.
		/// </summary>
		public override IDTHWDevice
		CreateDeviceFactory(string code = null, bool close_previous_connection = false)
		{
			if ((code ?? "") != "")
			{
				IDTHWDevice d1 = GetConnectedDevice(code);
				if (d1 != null)
				{
					if (close_previous_connection)
					{
						d1.CloseConnection();
					}

					return d1;
				}
			}

			return new DTHWWiFiHostDevice();
		}
	}


	/// <summary>
	/// Telnet device that also holds the handshake key and the encoding type read from the device's
	/// reply, which is 1 by default.
	/// </summary>
	public class DTHWWiFiHostDevice : DTHWTelnetDevice
	{
		public string SecurityKey;
		public int EncodingType = 1;

		public override void
		CloseConnection()
		{
			base.CloseConnection();
		}


		public override void
		Dispose()
		{
			base.Dispose();
		}
	}
}
