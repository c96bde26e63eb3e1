/*
 * Probes hardware devices over a WiFi host connection and reads their identity. The static methods
 * open a DTHWWiFiHostConnect and wrap it in a DTQHWProtocol. They run a communication test to
 * learn the protocol version, then either check the reported family against a requested DTHWType
 * or read the full device info, and close and disconnect before returning. Every path goes through
 * the instance method GetDeviceInfo, which may search for a device ID, reads the state, software,
 * hardware, serial and family strings, maps the family to a DTHWType and builds a features string
 * from a per-family byte block. GetVersionNumber turns a dotted version string into a number that
 * can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GALRALIX;
using GALRALIX.DT;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Interfaces;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.Lib.Utils;

using static GALRALIX.DT.Lib1.DO.Holter.DOHolter;

using static GALRALIX.Lib.Utils.DSLogger;
using static GALRALIX.Lib.Utils.DSConvert;
using static GALRALIX.Lib.Utils.DSBitUtils;
using static GALRALIX.Lib.Utils.DSCreateStreamFromFile;
using static GALRALIX.Lib.Utils.DSFileChecking;
using static GALRALIX.Lib.Utils.DSAlgUtils;

namespace GALRALIX.DT.Lib2.Collect {
	public partial class DTQHWProtocol {
		#region Static

		#region Search WiFi HOST

		/// <summary>
		/// Reports whether a device at ip_address:ip_port answers and, when deviceType is not
		/// Unknown, whether it belongs to the requested family. Returns (1, ip_address, ip_port) on
		/// success and (-1, null, 0) on every failure, including any exception, which is swallowed;
		/// the caller learns only yes or no, not the reason.
		/// </summary>
		private static async Task<(int status, string ip_address, int ip_port)>
			TryWiFiHostConnect(DTHWType deviceType, int deviceType1, string ip_address, int ip_port = 2226, byte dID = 1) {
			try {
				DTHWWiFiHostConnect conn = new DTHWWiFiHostConnect();

				// A non-positive result from Initialize means the connection object cannot be
				// used; nothing has been opened yet, so no cleanup is done on this path.
				if (await conn.Initialize() <= 0)
					return (-1, null, 0);
				//   unable to init conn

				if ((await conn.Connect(ip_address, ip_port, null, null)) == null) {
					await conn.Disconnect();
					return (-1, null, 0);
					//   unable to connect
				}

				// The protocol wrapper exists only for this probe; each failure path below closes
				// it and disconnects before returning, so the host connection is not left open.
				DTQHWProtocol qhwConn = new DTQHWProtocol(conn, "");
				var ttc1 = await qhwConn.cmTestCommunication(dID);
				if (ttc1.status < 0) {
					qhwConn.Close();
					await conn.Disconnect();
					return (-1, null, 0);
					//   not connected
				}
				// Stored before CheckDeviceFamily so that the family query runs with the version
				// this device reported.
				qhwConn.ProtocolVersion = ttc1.protocol_version; // сохраняем версию протокола

				if (deviceType != DTHWType.Unknown) {
					// CheckDeviceFamily returns a negative value only on a family mismatch; 0
					// (device info unreadable) still counts as success here, because only status3
					// < 0 fails.
					int status3 = await CheckDeviceFamily(qhwConn, deviceType, deviceType1, dID);
					if (status3 < 0) {
						qhwConn.Close();
						await conn.Disconnect();
						return (-1, null, 0);
						//   incorrect family                                    
					}
				}
				qhwConn.Close();
				await conn.Disconnect();
				return (1, ip_address, ip_port);
			}
			catch (Exception) {
			}
			return (-1, null, 0);
		}

		#endregion

		#region Search to connection by deviceType and other params

		/// <summary>Checks the device at a WiFi host address and returns its info</summary>
		public static async ValueTask<DTQHWDeviceInfo>
			CheckWiFiHostConnection(DTHWType deviceType, int deviceType1, string ip_address, int ip_port = 2226, byte dID = 0) { // если задан dID>0, то поиск именно этого устройства, если dID==0 то поиск первого подходящего

			// Returns full device info on success, with the status normalized to 1. Failures use
			// -1 (no init, no connection, no reply or an exception) or -4 (family mismatch). With
			// dID 0, the device ID comes from CheckDeviceFamily when it returns a positive ID, or
			// defaults to 1 when no type is requested.
			DTQHWDeviceInfo r = new DTQHWDeviceInfo() {
				status = -1
			};

			DTHWWiFiHostConnect conn = new DTHWWiFiHostConnect();

			// An Initialize failure returns before the try block, so UnInitialize is never called
			// for a connection that did not initialize.
			if (await conn.Initialize() <= 0) {
				r.status = -1;
				return r;
				//   unable to init conn
			}

			try {
				if ((await conn.Connect(ip_address, ip_port, null, null)) == null) {
					await conn.UnInitialize();
					r.status = -1;
					return r;
					//   unable to connect
				}

				DTQHWProtocol qhwConn = new DTQHWProtocol(conn, "");
				var ttc1 = await qhwConn.cmTestCommunication(dID); // определяем версию протокола
				if (ttc1.status < 0) {
					await conn.Disconnect();
					qhwConn.Close();
					await conn.UnInitialize();
					r.status = -1;
					return r;
					//   device not connected
				}
				qhwConn.ProtocolVersion = ttc1.protocol_version; // сохраняем версию протокола

				if (deviceType != DTHWType.Unknown) {
					int status3 = await CheckDeviceFamily(qhwConn, deviceType, deviceType1, dID);
					if (status3 < 0) {
						qhwConn.Close();
						await conn.Disconnect();
						await conn.UnInitialize();
						// -4 marks a wrong device family, separate from communication failures,
						// which use -1.
						r.status = -4;
						return r;
					}
					// Example: dID is 0 and CheckDeviceFamily finds the device at ID 2 and returns
					// 2, so GetDeviceInfo below queries ID 2 directly instead of searching again.
					if ((status3 > 0) && (dID <= 0))
						dID = (byte)status3; // запоминаем dID подключенного устройства, если оно нужно
				}
				else if (dID <= 0)
					dID = 1;
				// GetDeviceInfo runs its own communication test and may return the negative
				// statuses -1 to -5; these pass through unchanged, and only positive ones are
				// flattened to 1 below.
				r = await qhwConn.GetDeviceInfo(dID, deviceType, deviceType1);
				qhwConn.Close();
				await conn.Disconnect();
			}
			catch (Exception) {
				// Disconnect may itself throw on a half-open connection; it is guarded so that
				// UnInitialize still runs.
				try {
					await conn.Disconnect();
				}
				catch (Exception) {
				}
				await conn.UnInitialize();
				r.status = -1;
				return r;
			}

			// UnInitialize runs on both the normal path and the exception path, pairing with the
			// earlier successful Initialize.
			await conn.UnInitialize();
			if (r.status > 0)
				r.status = 1;
			return r;
		}

		public static async ValueTask<int>
			CheckDeviceFamily(DTQHWProtocol qhwConn, DTHWType deviceType, int deviceType1, byte dID) {
			// res stays 0 when device info cannot be read, which callers can tell apart from -1
			// (wrong family) and from a positive device ID (match).
			int res = 0;
			// With dID 0, GetDeviceInfo searches for a device matching deviceType and deviceType1
			// and reports the ID it used in r.dID, which then becomes the returned ID.
			DTQHWDeviceInfo r = await qhwConn.GetDeviceInfo(dID, deviceType, deviceType1);
			if ((dID <= 0) && (r.dID > 0))
				dID = r.dID;

			if (r.status > 0) {
				// The chain tests deviceType first, and a branch fires only on a mismatch for its
				// own type, so a matching family falls through to the final else and returns dID.
				// An empty family cannot be checked and is accepted. Several types accept related
				// families: HW7T accepts anything containing HW7, HW6D and HW6T accept each other,
				// HW10C also accepts HW10D and HW10V, HW10A accepts any HW10 family except HW10C,
				// and HW9A accepts any HW9 family.
				string fam = r.Family;
				string sn = r.SN;
				if ((fam ?? "") == "")
					res = dID;
				else if ((deviceType == DTHWType.HW3) && (fam.IndexOf("HW3") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW7) && (fam.IndexOf("HW7") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW7T) && (fam.IndexOf("HW7") < 0) && (fam.IndexOf("HW7T") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW8) && (fam.IndexOf("HW8") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW4) && (fam.IndexOf("HW4") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW4T) || (deviceType == DTHWType.HW10T)) {
					// HW4T and HW10T share one branch. The family must contain HW4, HW10T or
					// HW10U, and deviceType1 then selects the subtype by serial number: 3 needs
					// 04T or 10T, and 4 needs 04U or 10U. Any other deviceType1 skips the serial
					// test. A null serial also passes, because a lifted comparison of null < 0 is
					// false.
					if ((fam.IndexOf("HW4") < 0) && (fam.IndexOf("HW10T") < 0) && (fam.IndexOf("HW10U") < 0))
						res = -1; //   incorrect family                                
					else if ((deviceType1 == 3) && (sn?.IndexOf("04T") < 0) && (sn?.IndexOf("10T") < 0))
						res = -1; //   incorrect family                                
					else if ((deviceType1 == 4) && (sn?.IndexOf("04U") < 0) && (sn?.IndexOf("10U") < 0))
						res = -1; //   incorrect family                                
					else res = dID;
				}
				else if ((deviceType == DTHWType.HW6D) && (fam.IndexOf("HW6D") < 0) && (fam.IndexOf("HW6T") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW6T) && (fam.IndexOf("HW6D") < 0) && (fam.IndexOf("HW6T") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW6C) && (fam.IndexOf("HW6C") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW6E) && (fam.IndexOf("HW6E") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW10C) && (fam.IndexOf("HW10C") < 0) && (fam.IndexOf("HW10D") < 0) && (fam.IndexOf("HW10V") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW10A) && (((fam.IndexOf("HW10") < 0) && (fam.IndexOf("HW10A") < 0)) || (fam.IndexOf("HW10C") >= 0))) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW9S2) && (((fam.IndexOf("HW9S2") < 0) && (fam.IndexOf("HW9S") < 0)))) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW9E) && (fam.IndexOf("HW9E") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW9S3) && (fam.IndexOf("HW9S3") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW9N) && (fam.IndexOf("HW9N") < 0)) {
					//   incorrect family                                
					res = -1;
				}
				else if ((deviceType == DTHWType.HW9A) && (((fam.IndexOf("HW9A") < 0) && (fam.IndexOf("HW9") < 0)))) {
					//   incorrect family                                
					res = -1;
				}
				else
					res = dID;
				r.status = res;
			}
			r.status = res;
			return res;
		}

		#endregion

		#region GetHWSN

		/// <summary>Возвращает список серийных номеров аппаратуры, готовых к соединению с ПО </summary>
		public static async ValueTask<IList<string>>
			GetHWSN(byte dID = 0) {
			return null;
		}

		#endregion

		#endregion

		public async ValueTask<DTQHWDeviceInfo> GetDeviceInfo(byte dID,
		DTHWType deviceType = DTHWType.Unknown, int deviceType1 = 0) {
			// Fields start as empty strings so a successful result carries no null text. Every
			// failure instead returns a fresh object holding only a status, so nothing read before
			// the failure reaches the caller.
			DTQHWDeviceInfo r = new DTQHWDeviceInfo() {
				status = -1,
				protocolVersion = "",
				verSW = "",
				verHW = "",
				SN = "",
				Family = ""
			};

			// The first test uses the caller's dID, even 0, to confirm the link and read a
			// protocol version before any search.
			var ttc1 = await cmTestCommunication(dID);
			if (ttc1.status < 0) return new DTQHWDeviceInfo() { status = -1 };
			//   not connected                
			r.protocolVersion = ttc1.protocol_version;

			// The version is also stored on this instance, next to the result.
			this.ProtocolVersion = r.protocolVersion;

			// oldID records which ID the first test effectively addressed, counting 0 as 1, so the
			// retest below runs only when the search picked a different device.
			byte oldID = dID;
			if (oldID == 0) oldID = 1;
			// находим dID устройства с нужным подтипом, если он задан, серийным номером, и другими проверками
			if (dID <= 0) {
				// Example: dID is 0 and the search returns status 1 with ID 3, so dID becomes 3.
				// oldID is 1, so the communication test is repeated for device 3 and its protocol
				// version replaces the first one. If the search fails, dID falls back to 1, which
				// equals oldID, and no retest happens.
				var fdid = await cmFindDeviceID1(dID, deviceType, deviceType1);
				if ((fdid.status >= 1) && (fdid.dID > 0))
					dID = fdid.dID;
				else dID = 1;
			}

			r.dID = dID;

			if (oldID != dID) {
				ttc1 = await cmTestCommunication(dID);
				if (ttc1.status < 0) return new DTQHWDeviceInfo() { status = -1 };
				//   not connected                
				r.protocolVersion = ttc1.protocol_version;
				this.ProtocolVersion = r.protocolVersion;
			}

			// Device state is optional: a failed read leaves 0 and does not abort. A state of 10
			// later adds BootMode to the features.
			r.device_state = 0;
			var data_state = await cmGetDeviceState(dID);
			if ((data_state.status > 0) && (data_state.data != null) && (data_state.data.Count > 0)) {
				r.device_state = data_state.data[0];
			}

			// The four info reads below are mandatory, and each failure has its own status (-2
			// software, -3 hardware, -4 serial, -5 family), so callers can tell which step failed.
			var data_info = await cmGetDeviceInfo(dID, 3); //  device SW info
			if ((data_info.status < 0) || (data_info.data == null))
				return new DTQHWDeviceInfo() { status = -2 };
			//   unable to get info                
			r.verSW = DSConvert.GetASCIIString(GetByteArray(data_info.data), 0, data_info.data.Count);

			data_info = await cmGetDeviceInfo(dID, 2); //  device HW info
			if ((data_info.status < 0) || (data_info.data == null))
				return new DTQHWDeviceInfo() { status = -3 };
			//   unable to get info                
			r.verHW = DSConvert.GetASCIIString(GetByteArray(data_info.data), 0, data_info.data.Count);

			data_info = await cmGetDeviceInfo(dID, 1); //  device SN
			if ((data_info.status < 0) || (data_info.data == null))
				return new DTQHWDeviceInfo() { status = -4 };
			// unable to get info
			r.SN = DSConvert.GetASCIIString(GetByteArray(data_info.data), 0, data_info.data.Count);

			data_info = await cmGetDeviceInfo(dID, 0); //  device Family
			if ((data_info.status < 0) || (data_info.data == null))
				return new DTQHWDeviceInfo() { status = -5 };
			//   unable to get info
			r.Family = DSConvert.GetASCIIString(GetByteArray(data_info.data), 0, data_info.data.Count);


			// Order matters because matching is by substring. Longer names such as HW7T, HW9S3 and
			// the HW10 variants come before the shorter prefixes they contain, and HW9A comes last
			// because plain HW9 matches every HW9 family. HW4 and HW10 families are first split by
			// serial number; for example, family HW10C with a serial containing 10T maps to HW10T
			// with deviceType1 3, not to HW10C. If nothing matches, deviceType is left unassigned.
			if (r.Family?.IndexOf("HW3") >= 0)
				r.deviceType = DTHWType.HW3;
			else if (r.Family?.IndexOf("HW7T") >= 0)
				r.deviceType = DTHWType.HW7; //   7T is also 7
			else if (r.Family?.IndexOf("HW7") >= 0)
				r.deviceType = DTHWType.HW7;
			else if (r.Family?.IndexOf("HW8") >= 0)
				r.deviceType = DTHWType.HW8;
			else if ((r.Family?.IndexOf("HW4") >= 0) && (r.SN?.IndexOf("04U") >= 0)) { r.deviceType = DTHWType.HW4T; r.deviceType1 = 4; }
			else if ((r.Family?.IndexOf("HW4") >= 0) && (r.SN?.IndexOf("04T") >= 0)) { r.deviceType = DTHWType.HW4T; r.deviceType1 = 3; }
			else if (r.Family?.IndexOf("HW4U") >= 0) { r.deviceType = DTHWType.HW4T; r.deviceType1 = 4; }
			else if (r.Family?.IndexOf("HW4T") >= 0) { r.deviceType = DTHWType.HW4T; r.deviceType1 = 3; }
			else if (r.Family?.IndexOf("HW4") >= 0)
				r.deviceType = DTHWType.HW4;
			else if ((r.Family?.IndexOf("HW10") >= 0) && (r.SN?.IndexOf("10U") >= 0)) { r.deviceType = DTHWType.HW10T; r.deviceType1 = 4; }
			else if ((r.Family?.IndexOf("HW10") >= 0) && (r.SN?.IndexOf("10T") >= 0)) { r.deviceType = DTHWType.HW10T; r.deviceType1 = 3; }
			else if (r.Family?.IndexOf("HW10U") >= 0) { r.deviceType = DTHWType.HW10T; r.deviceType1 = 4; }
			else if (r.Family?.IndexOf("HW10T") >= 0) { r.deviceType = DTHWType.HW10T; r.deviceType1 = 3; }
			else if (r.Family?.IndexOf("HW6D") >= 0)
				r.deviceType = DTHWType.HW6D;
			else if (r.Family?.IndexOf("HW6T") >= 0)
				r.deviceType = DTHWType.HW6D; //   6T is also 6
			else if (r.Family?.IndexOf("HW6C") >= 0)
				r.deviceType = DTHWType.HW6C;
			else if (r.Family?.IndexOf("HW6E") >= 0)
				r.deviceType = DTHWType.HW6E;
			else if (r.Family?.IndexOf("HW10C") >= 0)
				r.deviceType = DTHWType.HW10C;
			else if (r.Family?.IndexOf("HW10D") >= 0)
				r.deviceType = DTHWType.HW10C; //   10D is 10C
			else if (r.Family?.IndexOf("HW10V") >= 0)
				r.deviceType = DTHWType.HW10C; //   10V is 10C
			else if (r.Family?.IndexOf("HW10A") >= 0)
				r.deviceType = DTHWType.HW10A;
			else if (r.Family?.IndexOf("HW10") >= 0)
				r.deviceType = DTHWType.HW10A; //   HW10 is 10A
			else if (r.Family?.IndexOf("HW9S3") >= 0)
				r.deviceType = DTHWType.HW9S3;
			else if ((r.Family?.IndexOf("HW9S2") >= 0) || (r.Family?.IndexOf("HW9S") >= 0))
				r.deviceType = DTHWType.HW9S2;
			else if (r.Family?.IndexOf("HW9E") >= 0)
				r.deviceType = DTHWType.HW9E;
			else if (r.Family?.IndexOf("HW9N") >= 0)
				r.deviceType = DTHWType.HW9N;
			else if ((r.Family?.IndexOf("HW9A") >= 0) || (r.Family?.IndexOf("HW9") >= 0))
				r.deviceType = DTHWType.HW9A;

			string featStr;
			IList<byte> dt;
			// Each family with a features block sends the same sensor request (128, 0, 10) but
			// reads the bytes by its own layout. Each block assigns r.features, so a later
			// matching block replaces an earlier one. A failed or short read yields an empty or
			// BootMode-only string rather than an error.
			if ((r.Family?.IndexOf("HW10") >= 0) || (r.Family?.IndexOf("HW10A") >= 0) ||
				(r.Family?.IndexOf("HW10C") >= 0) || (r.Family?.IndexOf("HW10D") >= 0) || (r.Family?.IndexOf("HW10V") >= 0)) {
				featStr = "";
				var g = await cmGetSensorValue(dID, 128, 0, 10); // features block
				dt = g.data;
				if ((g.status > 0) && (dt != null) && (dt.Count >= 10)) {
					// For blood pressure, only the highest set level among bytes 10 to 13 is
					// listed. Example: dt[11] = 1 and dt[13] = 1 gives only BP4.
					if ((dt.Count > 13) && (dt[13] == 1)) featStr += "BP4;";
					else if ((dt.Count > 12) && (dt[12] == 1)) featStr += "BP3;";
					else if ((dt.Count > 11) && (dt[11] == 1)) featStr += "BP2;";
					else if ((dt.Count > 10) && (dt[10] == 1)) featStr += "BP1;";
					// Byte 2 holds an ECG count: 1 is reported as ECG12 and other values verbatim,
					// so 5 gives ECG5. Only when byte 2 is zero does byte 1 give plain ECG.
					if ((dt.Count > 2) && (dt[2] > 0)) {
						if (dt[2] == 1) featStr += "ECG12;";
						else featStr += "ECG" + dt[2] + ";";
					}
					else if ((dt.Count > 1) && (dt[1] > 0)) featStr += "ECG;";
					// The same precedence applies here and below: PPG3 over PPG2 over PPG, and for
					// respiration, barometric over temperature over impedance.
					if ((dt.Count > 9) && (dt[9] == 1)) featStr += "PPG3;";
					else if ((dt.Count > 8) && (dt[8] == 1)) featStr += "PPG2;";
					else if ((dt.Count > 7) && (dt[7] == 1)) featStr += "PPG;";
					if ((dt.Count > 5) && (dt[5] == 1))
						featStr += "RespBaro;";
					else if ((dt.Count > 4) && (dt[4] == 1))
						featStr += "RespT;";
					else if ((dt.Count > 3) && (dt[3] == 1))
						featStr += "RespImp;";
					// Bytes 15 and 16 follow the ECG pattern: 1 has a fixed name and larger values
					// append the count, so dt[16] = 4 gives EMG4.
					if ((dt.Count > 14) && (dt[14] > 0))
						featStr += "Doppler;";
					if ((dt.Count > 15) && (dt[15] > 0))
						if (dt[15] == 1) featStr += "EEG;"; else featStr += "EEG" + dt[15] + ";";
					if ((dt.Count > 16) && (dt[16] > 0))
						if (dt[16] == 1) featStr += "EMG;"; else featStr += "EMG" + dt[16] + ";";
					if ((dt.Count > 29) && (dt[29] > 0))
						featStr += "BioImp2;";
					else if ((dt.Count > 28) && (dt[28] > 0))
						featStr += "BioImp;";
					// The remaining bytes are independent flags; any nonzero value lists the
					// feature.
					if ((dt.Count > 0) && (dt[0] > 0)) featStr += "Power;";
					if ((dt.Count > 22) && (dt[22] > 0)) featStr += "Battery;";
					if ((dt.Count > 25) && (dt[25] > 0)) featStr += "WIFI;";
					if ((dt.Count > 26) && (dt[26] > 0)) featStr += "GSM;";
					if ((dt.Count > 27) && (dt[27] > 0)) featStr += "GPS;";
					if ((dt.Count > 31) && (dt[31] > 0)) featStr += "SoundOut;";
					if ((dt.Count > 32) && (dt[32] > 0)) featStr += "TrigerIn;";
				}
				// BootMode is appended even when the features read failed, because it comes from
				// the device state read earlier.
				if (r.device_state == 10) featStr += "BootMode;";
				r.features = featStr;
			}

			// Also matches HW7T families; only BP1 at byte 10 and power at byte 0 are read.
			if (r.Family?.IndexOf("HW7") >= 0) {
				featStr = "";
				var g = await cmGetSensorValue(dID, 128, 0, 10); // features block
				IList<byte> p = g.data;
				if ((g.status > 0) && (p != null) && (p.Count >= 2)) {
					if ((p.Count > 10) && (p[10] == 1)) featStr += "BP1;";
					if ((p.Count > 0) && (p[0] > 0)) featStr += "Power;";
				}
				if (r.device_state == 10) featStr += "BootMode;";
				r.features = featStr;
			}

			// Only HW6T families get a features block; HW6D, HW6C and HW6E families leave features
			// unset.
			if (r.Family?.IndexOf("HW6T") >= 0) {
				featStr = "";
				var g = await cmGetSensorValue(dID, 128, 0, 10);
				IList<byte> p = g.data;
				if ((g.status > 0) && (p != null) && (p.Count >= 2)) {
					if ((p.Count > 1) && (p[1] > 0)) featStr += "ECG;"; /* ECG */
					if ((p.Count > 9) && (p[9] == 1)) featStr += "PPG3;";
					else if ((p.Count > 8) && (p[8] == 1)) featStr += "PPG2;";
					else if ((p.Count > 7) && (p[7] == 1)) featStr += "PPG;";
					if ((p.Count > 3) && (p[3] == 1)) featStr += "RespImp;";
					if ((p.Count > 30) && (p[30] > 0)) featStr += "ECG Plate;";
				}
				if (r.device_state == 10) featStr += "BootMode;";
				r.features = featStr;
			}

			if (r.Family?.IndexOf("HW9N") >= 0) {
				featStr = "";
				var g = await cmGetSensorValue(dID, 128, 0, 10);
				IList<byte> p = g.data;
				if ((g.status > 0) && (p != null) && (p.Count >= 2)) {
					if ((p.Count > 15) && (p[15] > 0))
						if (p[15] == 1) featStr += "EEG21;"; else featStr += "EEG" + p[15] + ";";
					if ((p.Count > 16) && (p[16] > 0))
						if (p[16] == 1) featStr += "EMG;"; else featStr += "EMG" + p[16] + ";";
					if ((p.Count > 2) && (p[2] > 0))
						if (p[2] == 1) featStr += "ECG12;"; else featStr += "ECG" + p[2] + ";";
					else if ((p.Count > 1) && (p[1] > 0))
						featStr += "ECG;"; /* ECG */
					if ((p.Count > 9) && (p[9] == 1)) featStr += "PPG3;";
					else if ((p.Count > 8) && (p[8] == 1)) featStr += "PPG2;";
					else if ((p.Count > 7) && (p[7] == 1)) featStr += "PPG;";
					if ((p.Count > 3) && (p[3] > 0)) featStr += "RespImp;";
					if ((p.Count > 5) && (p[5] > 0)) featStr += "RespBaro;";
					// Either belt byte, 17 or 18, enables the single RespBelts entry.
					if (((p.Count > 17) && (p[17] > 0)) || ((p.Count > 18) && (p[18] > 0))) featStr += "RespBelts;";
					if ((p.Count > 22) && (p[22] > 0)) featStr += "Battery;";
					if ((p.Count > 25) && (p[25] > 0)) featStr += "WIFI;";
					if ((p.Count > 26) && (p[26] > 0)) featStr += "GSM;";
					if ((p.Count > 27) && (p[27] > 0)) featStr += "GPS;";
					if ((p.Count > 31) && (p[31] > 0)) featStr += "SoundOut;";
					if ((p.Count > 32) && (p[32] > 0)) featStr += "TrigerIn;";
				}
				if (r.device_state == 10) featStr += "BootMode;";
				r.features = featStr;
			}

			// HW9E and HW9S3 use a different layout: byte 0 is EEG, and byte 1 is an ECG code
			// where 1, 2 and 3 give ECG1, ECG5 and ECG12. Any other byte 1 value adds no ECG
			// entry.
			if ((r.Family?.IndexOf("HW9E") >= 0) || (r.Family?.IndexOf("HW9S3") >= 0)) {
				featStr = "";
				var g = await cmGetSensorValue(dID, 128, 0, 10);
				IList<byte> p = g.data;
				if ((g.status > 0) && (p != null) && (p.Count >= 2)) {
					if ((p.Count > 0) && (p[0] > 0)) featStr += "EEG;";
					if ((p.Count > 1) && (p[1] == 1)) featStr += "ECG1;";
					if ((p.Count > 1) && (p[1] == 2)) featStr += "ECG5;";
					if ((p.Count > 1) && (p[1] == 3)) featStr += "ECG12;";
					if ((p.Count > 2) && (p[2] > 0)) featStr += "PPG;";
					if ((p.Count > 3) && (p[3] > 0)) featStr += "RespBaro;";
					if ((p.Count > 4) && (p[4] > 0)) featStr += "EMG;";
					if ((p.Count > 5) && (p[5] > 0)) featStr += "RespTemp;";
					if ((p.Count > 8) && (p[8] > 0)) featStr += "Battery;";
					if ((p.Count > 9) && (p[9] > 0)) featStr += "WIFI;";
					if ((p.Count > 10) && (p[10] > 0)) featStr += "Accel;";
					if ((p.Count > 11) && (p[11] > 0)) featStr += "SDCard;";
					if ((p.Count > 13) && (p[13] > 0)) featStr += "GSM;";
					if ((p.Count > 14) && (p[14] > 0)) featStr += "GPS;";
					if ((p.Count > 15) && (p[15] > 0)) featStr += "RespBelts;";
				}
				if (r.device_state == 10) featStr += "BootMode;";
				r.features = featStr;
			}

			// Status 1 is set only after all mandatory reads succeed; the feature reads never
			// change it.
			r.status = 1;
			return r;
		}

		public static long GetVersionNumber(string sV) {
			// Null or empty input returns 0 without parsing.
			if ((sV ?? "") == "") return 0;
			string[] sp = sV.Trim().Split('.');
			long vN = 0;
			if (sp.Length >= 1)
				vN += DSConvert.ToInt(sp[0], 0) * 100 * 100 * 100;
			if (sp.Length >= 2)
				vN += DSConvert.ToInt(sp[1], 0) * 100 * 100;
			if (sp.Length >= 3)
				vN += DSConvert.ToInt(sp[2], 0) * 100;
			if (sp.Length >= 4)
				vN += DSConvert.ToInt(sp[3], 0);
			return vN;
		}
	}
}
