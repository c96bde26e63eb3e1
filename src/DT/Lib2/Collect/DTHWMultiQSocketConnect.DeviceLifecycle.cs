/*
 * Prepares, connects, disconnects and configures the analysis of one device that streams over a
 * socket, for a partial multi-device connection class. ConfigureDevice merges the device's
 * settings into channel and detection choices, rebuilds signal channels on request, and sets up
 * the device's beat-to-beat engine and optional filters. StartDevice drops any old connection,
 * calls ConfigureDevice, and then opens a connection through ConnectionFactory, ConnectionConnect
 * and ConnectionEstablish. StartDevice and DisconnectDevice change connection state only while
 * holding the shared _locker and the device's IsConnectionLocked counter, and they undo both on
 * every exit. GetEventSettings separately loads a patient's alert settings from the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Text;

using System.Timers;


using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;

using GALRALIX.DT.Proc;

namespace GALRALIX.DT.Lib2.Collect
{
	//qhw long frame socket collect connection
	public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
	{
		/// <summary>
		/// Returns the configured signal, or null if the device, its HW record or the options are
		/// missing, no online mode is set, or there is no serial number. The recreate_signals flag
		/// decides whether channels and the signal are rebuilt. The flag also decides whether the
		/// beat-to-beat engine is rebuilt when one already exists.
		/// </summary>
		public async ValueTask<DTSignal> ConfigureDevice(
			DTSignal sig,
			DTHWMultiQSocketDevice device,
			DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo,
			DTDOCollectOptServerQSocket collectOpt,
			bool recreate_signals
			)
		{
			sig = null;

			if (device == null || device.HW == null || collectOpt == null) return null;

			DTTestType tt = collectOpt.test;
			int tt1 = collectOpt.test1;
			int tt2 = collectOpt.test2;

			// For vital-sign and remote-session tests, a test type stored on the device hardware
			// replaces the requested one, and a zero sub-type becomes 1. For example, HW.test1 = 0
			// gives tt1 = 1.
			if (tt == DTTestType.VitalSign || tt == DTTestType.RemoteSessionTest)
			{
				//force the type of test if available in the device 
				if (device.HW.test > 0)
				{
					tt = DTUtilsStatic.GetTestType(device.HW.test, device.HW.test1);
					tt1 = (int)device.HW.test1;
					if (tt1 == 0) tt1 = 1;
					tt2 = (int)device.HW.test2;
					if (tt2 == 0) tt2 = 1;
				}
			}

			device.TempAlertList = null;
			// Only the first three online modes are checked here, so a device with only
			// online_mode3 set is rejected.
			if (device.HW.online_mode <= 0 && device.HW.online_mode1 <= 0 && device.HW.online_mode2 <= 0) return null;
			if (device.HW.hw_sn == null || device.HW.hw_sn == "") return null;

			DSDataType data_type = DSDataType.UInt16;
			// t is the primary channel code passed to SetSFC and tested against mode lists below.
			// Online mode 16 is folded into 1.
			int t = device.HW.online_mode;

			//2.5.2
			if (device.HW.online_mode == 1 || device.HW.online_mode == 16) { t = 1; }

			//service debug mode 2.3.8
			if (DTUtilsStatic.IsServiceMode() > 0)
			{
				device.DebugMode = 1; //import all data (old version did not work between 1-14 days)
			}
			// Sets a default ECG primary type for these channel codes. Any setting read below can
			// still replace it.
			if (t == 20 || t == 24 || t == 27) { device.ecg_primary_type = 3; }

			//3.1.4 new ch settings
			int pr1 = DSConvert.ToInt((GetDeviceSetting(device, "ChannelPrimaryECG")?.ToString() ?? "").Replace("1_", ""), 0);
			if (pr1 > 0) device.ecg_primary_type = pr1;

			// Same pattern with the "10_" prefix. For example, "10_18" becomes respiration type
			// 18.
			if (DSConvert.ToInt((GetDeviceSetting(device, "ChannelPrimaryRespiration")?.ToString() ?? "").Replace("10_", ""), 0) > 0)
			{
				device.respiration_primary_type = DSConvert.ToInt((GetDeviceSetting(device, "ChannelPrimaryRespiration")?.ToString() ?? "").Replace("10_", ""), 0);
			}

			if (DSConvert.ToInt(GetDeviceSetting(device, "QRS_Detection_Mode"), 0) > 0)
			{
				device.qrs_detection_mode = DSConvert.ToInt(GetDeviceSetting(device, "QRS_Detection_Mode"), 0);
			}
			if (DSConvert.ToInt(GetDeviceSetting(device, "PPGType"), 0) > 0)
			{
				device.ppg_type = DSConvert.ToInt(GetDeviceSetting(device, "PPGType"), 0);
			}
			if (DSConvert.ToInt(GetDeviceSetting(device, "EEGType"), 0) > 0)
			{
				device.eeg_type = DSConvert.ToInt(GetDeviceSetting(device, "EEGType"), 0);
			}

			//The old way of configuration using the h.settings field:
			if ((device.HW.patient_settings ?? "") != "")
			{
				DSHashtable pr = DSHashtable.FromString(device.HW.patient_settings, "&", "=");
				if (pr == null) pr = new DSHashtable();
                if (DSConvert.ToDouble(pr["temp_coef_m"], 0) != 0 || DSConvert.ToDouble(pr["temp_coef_a"], 0) != 0)
                {
                    device.temperature_correction_multiplicative = DSConvert.ToDouble(pr["temp_coef_m"], 0);
                    device.temperature_correction_additive = DSConvert.ToDouble(pr["temp_coef_a"], 0);
                }
				if (DSConvert.ToDouble(pr["bp_sys_coef_m"], 0) != 0 || DSConvert.ToDouble(pr["bp_sys_coef_a"], 0) != 0)
				{
					device.bp_sys_correction_multiplicative = DSConvert.ToDouble(pr["bp_sys_coef_m"], 0);
					device.bp_sys_correction_additive = DSConvert.ToDouble(pr["bp_sys_coef_a"], 0);
				}
				if (DSConvert.ToDouble(pr["bp_dia_coef_m"], 0) != 0 || DSConvert.ToDouble(pr["bp_dia_coef_a"], 0) != 0)
				{
					device.bp_dia_correction_multiplicative = DSConvert.ToDouble(pr["bp_dia_coef_m"], 0);
					device.bp_dia_correction_additive = DSConvert.ToDouble(pr["bp_dia_coef_a"], 0);
				}
            }

            //New: settings
            if ( (device.HW.settings ?? "") != "")
			{
				DSHashtable set_local = DSHashtable.FromString(device.HW.settings, "&", "=");
				if (set_local == null) set_local = new DSHashtable();

				// The fallback arguments such as 2, 18 or 5 are never reached, because the guard
				// already proved the value parses to more than 0.
				if (DSConvert.ToInt(set_local["ecg_primary"],0) > 0)
					device.ecg_primary_type = DSConvert.ToInt(set_local["ecg_primary"], 2);
				if (DSConvert.ToInt(set_local["respiration_primary"], 0) > 0)
					device.respiration_primary_type = DSConvert.ToInt(set_local["respiration_primary"], 18);

				if (DSConvert.ToInt(set_local["ppg_type"], 0) > 0)
					device.ppg_type = DSConvert.ToInt(set_local["ppg_type"], 0);
				if (DSConvert.ToInt(set_local["eeg_type"], 0) > 0)
					device.eeg_type = DSConvert.ToInt(set_local["eeg_type"], 0);

				if (DSConvert.ToInt(set_local["qrs_detection_mode"], 0) > 0)
					device.qrs_detection_mode = DSConvert.ToInt(set_local["qrs_detection_mode"], 5);
			}

			//New: patient_settings
			if ((device.HW.patient_settings ?? "") != "")
			{
				DSHashtable set_local_2 = DSHashtable.FromString(device.HW.patient_settings, "&", "=");
				if (set_local_2 == null) set_local_2 = new DSHashtable();

				if (DSConvert.ToInt(set_local_2["ecg_primary"], 0) > 0)
					device.ecg_primary_type = DSConvert.ToInt(set_local_2["ecg_primary"], 2);

				if (DSConvert.ToInt(set_local_2["ppg_type"], 0) > 0)
					device.ppg_type = DSConvert.ToInt(set_local_2["ppg_type"], 0);

				if (DSConvert.ToInt(set_local_2["qrs_detection_mode"], 0) > 0)
					device.qrs_detection_mode = DSConvert.ToInt(set_local_2["qrs_detection_mode"], 5);
			}

			//New: analysis_settings
			if ((device.HW.patient_obj != null && device.HW.patient_obj.analysis_settings != null && device.HW.patient_obj.analysis_settings != "") )
			{
                DSHashtable set_local_2 = DSHashtable.FromString(device.HW.patient_obj.analysis_settings, "&", "=");
                if (set_local_2 == null) set_local_2 = new DSHashtable();

				if (DSConvert.ToInt(set_local_2["ecg_primary"], 0) > 0)
					device.ecg_primary_type = DSConvert.ToInt(set_local_2["ecg_primary"], 2);

				if (DSConvert.ToInt(set_local_2["ppg_type"], 0) > 0)
					device.ppg_type = DSConvert.ToInt(set_local_2["ppg_type"], 0);

				if (DSConvert.ToInt(set_local_2["qrs_detection_mode"], 0) > 0)
					device.qrs_detection_mode = DSConvert.ToInt(set_local_2["qrs_detection_mode"], 5);
			}

			// Latitude and longitude are always overwritten here and become 0 when the
			// configuration lacks them. A positive cg0_Resp_SensorType gets the last word on the
			// respiration type.
			if ((device.HW.configuration ?? "") != "")
			{
				DSHashtable pr = DSHashtable.FromString(device.HW.configuration, "&", "=");
				if (pr == null) pr = new DSHashtable();

				device.default_latitude = DSConvert.ToDouble(pr["latitude"], 0);
				device.default_longitude = DSConvert.ToDouble(pr["longitude"], 0);

				if (DSConvert.ToInt(pr["cg0_Resp_SensorType"], 0) > 0) device.respiration_primary_type = DSConvert.ToInt(pr["cg0_Resp_SensorType"], 0);
            }

			// All four data types stay UInt16. The t1 to t3 codes are taken directly from the
			// secondary online modes.
			DSDataType data_type1 = DSDataType.UInt16; int t1 = device.HW.online_mode1; //+v2.4.8

			DSDataType data_type2 = DSDataType.UInt16; int t2 = device.HW.online_mode2; //++v2.4.8
			DSDataType data_type3 = DSDataType.UInt16; int t3 = device.HW.online_mode3;

			// StartDevice opens a socket only when ConnectionStatus is Connected, so these
			// AutoPlay values enable that path.
			if (AutoPlay == 1 || AutoPlay == 3) { device.ConnectionStatus = DTHWConnectionStatus.Connected; }

            //v2.1.2 - Get fresh patient info here, needed for club/league changes
			if (device.HW.patient_obj != null)
            {
				// Reloads the patient so the device holds current data. patientinfo is then
				// replaced by a copy of that record and flows into SetSFC and the beat engine.
				if (device.HW.patient_obj.ID > 0)
                {
					DTDBPatient pt = await dataAccess.GetPatient(1, 1, device.HW.patient_obj.ID);
					if (pt != null)
					{
						if (pt.ID > 0)
						{
							device.HW.patient_obj = pt;

							if (patientinfo == null) { patientinfo = new DTPatientInfo(); }
							patientinfo = device.HW.patient_obj.DoCopyTo(patientinfo);
						}
					}
                }
            }

			//PrimaryFrequency is the base frequency calculated from refresh_rate of each device
			//allways calculate default refresh rate
			device.PrimaryFrequency = Math.Round(1 / device.HW.refresh_rate, 5);

			//default
			device.IsHWClient = collectOpt.IsHWClient;

			//patch for version 1.1
			if (device.HW.record_mode == 3 || device.HW.record_mode == 4)
			{
				if (AutoPlay != 3) device.IsHWClient = false;
			}

			//re create signals channels info, signal buffers. Should be done at the first time only
			if (recreate_signals)
			{
                // Frequencies come from each refresh rate in the same way, for example 0.01 gives
                // 100. c to c3 are the channel codes computed above.
                DTQHWChSettings ch_set = new DTQHWChSettings
				{
					f = Math.Round(1 / device.HW.refresh_rate, 5),
					f1 = Math.Round(1 / device.HW.refresh_rate1, 5),
					f2 = Math.Round(1 / device.HW.refresh_rate2, 5),
					f3 = Math.Round(1 / device.HW.refresh_rate3, 5),
					c = t,
					c1 = t1,
					c2 = t2,
					c3 = t3,
					data_type = data_type,
					data_type1 = data_type1,
					data_type2 = data_type2,
					data_type3 = data_type3,
					c_bp = 0
				};

				// The old channel table is cleared before SetSFC refills it. channel_list then
				// mirrors the new signal's channels, or is null when SetSFC fails.
				if (device.channels_info != null && device.channels_info.channel != null) device.channels_info.channel.Clear();
				DTSignal s = SetSFC(DSC, sig, device, collectOpt, ch_set, tt, tt1, tt2, param, patientinfo, measurementinfo);
				if (device.channels_info != null) device.channels_info.channel_list = s == null ? null : s.Channels;

				if (s == null) { return null; }

				sig = s;

				if (sig == null) return null;

                // Server-side saving is switched on for record mode 2, for modes 3 and 4 without
                // AutoPlay 3, or for any non-client device.
                if (device.HW.record_mode == 2 || ((device.HW.record_mode == 3 || device.HW.record_mode == 4) && AutoPlay != 3) || (!device.IsHWClient))
				{
					//new - allow signal saving and processing from the server side. Patch for hwremote
					//use to allow saving signal
					sig.hwremote_level = 255;
				}

				// Both patient and measurement info must exist on the built signal. Otherwise
				// configuration fails with null.
				if (sig.patientinfo == null || sig.measurementinfo == null) { return null; }

				// The engine set up below receives the signal's own patient object, so both share
				// one instance.
				patientinfo = sig.patientinfo; //sync patients info in signal and then in QHW processing

				device.DataDeviceLast2 = 0; //patch qhw3.3!
			}

			// Event calculation needs both the collect option and the device setting. It is reset
			// to false on every call first.
			device.chEventsCalc = false;
			if (collectOpt.chEventsCalc > 0)
			{
				if (IsDeviceSetting(device, "chEventsCalc")) device.chEventsCalc = true;
			}

			// Because sig is cleared at entry, it is non-null here only when signals were rebuilt.
			// The collect options string is then stored on the measurement.
			if (param != null && sig != null)
			{
				if ((param["collectoptions"] ?? "").ToString() != "")
				{
					sig.measurementinfo.collectoptions = (param["collectoptions"] ?? "").ToString();
				}
			}

			// Only these test types use a beat-to-beat engine. Other types leave any existing
			// engine untouched.
			if (tt == DTTestType.VitalSign || tt == DTTestType.PhysicalActivity || tt == DTTestType.ECG || 
				tt == DTTestType.RemoteSessionTest || tt == DTTestType.Sleep)
			{
				//allways create new beat to beat engine on the first (recreate_signals call)
				if (recreate_signals || device.BeatToBeatEngine == null)
				{
					// An existing engine is reused and reconfigured. A new one is created only
					// when none exists, for example after a full DisconnectDevice.
					if (device.BeatToBeatEngine == null) { device.BeatToBeatEngine = new DTHRContinuesEngine(this.DSC); }

					device.BeatToBeatEngine.PatienInfo = patientinfo;

					device.BeatToBeatEngine.channels_info = device.channels_info;

					//temp always
					{
						device.BeatToBeatEngine.expire_time_bp = 20;
						device.BeatToBeatEngine.expire_time_spo2 = 8;
						device.BeatToBeatEngine.expire_time_temperature = 8;
						device.BeatToBeatEngine.expire_time_respiration = 15;
					}

					// Only blood-pressure corrections reach the engine. The temperature
					// corrections stay on the device.
					device.BeatToBeatEngine.bp_sys_correction_multiplicative = device.bp_sys_correction_multiplicative;
					device.BeatToBeatEngine.bp_sys_correction_additive = device.bp_sys_correction_additive;

					device.BeatToBeatEngine.bp_dia_correction_multiplicative = device.bp_dia_correction_multiplicative;
					device.BeatToBeatEngine.bp_dia_correction_additive = device.bp_dia_correction_additive;

					//Parameters
					//patient settings

					if (device.ppg_type == 1) { device.BeatToBeatEngine.PL_Sensor_Type = 1; } //if patient setting is ok
					else if (device.HW.configuration != null)
					{
						if (device.HW.configuration.IndexOf("cg0_PLSensorType=1&") > 0 | 
							device.HW.configuration.IndexOf("cg0_PLSensorType=6") > 0 | 
							device.HW.configuration.IndexOf("cg0_PLSensorType=11") > 0)
						{
							device.ppg_type = 1;
							device.BeatToBeatEngine.PL_Sensor_Type = 1; //basically device config is overriden by setting patient and device setting
						}
					}
					//2.4.9 - added configuration eeg_type (not settings)
					if (device.eeg_type <= 0)
					{
						if (device.HW.configuration != null)
						{
							if (device.HW.configuration.IndexOf("cg0_EEGSensorType=2&") > 0)
							{
								device.eeg_type = 2;
							}
						}
					}

					//QRS Detection Mode
					device.BeatToBeatEngine.Enable_Event = false;

					// The default detection mode follows the test type. For example, Sleep gives
					// 3, but a qrs_detection_mode of 5 from settings replaces it with 5.
					if (tt == DTTestType.PhysicalActivity)
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = 2;
					}
					else if (tt == DTTestType.Sleep)
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = 3;
					}
					else if (tt == DTTestType.ECG)
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = 4;
					}
					else if (tt == DTTestType.VitalSign || tt == DTTestType.RemoteSessionTest)
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = 5;
					}
					else
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = 1;
					}

					//advanced setting to control - mode
					if (device.qrs_detection_mode > 0)
					{
						device.BeatToBeatEngine.QRS_Detection_Mode = device.qrs_detection_mode;
					}

					//Define Algorithm Modules Settings. Turn algoithm modules on/off
					{
						//it performs default metrcis - bpm, hrv, RR only
						if (GetAppContext().CheckPermission("OPT_EWS") >= 1 && collectOpt.chEWS > 0)
						{
							if (IsDeviceSetting(device, "chEWS")) device.BeatToBeatEngine.Enable_EWS = true;
						}

						//PatchpI4.1 - enable respiration using new qhw channels
						if (collectOpt.chResp > 0)
						{
							if (IsDeviceSetting(device, "chResp"))
							{
								// These channel codes carry respiration directly, so only the rate
								// calculation is enabled. Other devices derive respiration from
								// ECG bits.
								if (t == 25 || t == 26 || t == 27 || t == 28 || t == 29 || t == 30 || t == 114 || t == 115 || t == 116 || t == 117 || t == 96 || t1 == 96 || t2 == 96 || t3 == 96)
								{
									device.BeatToBeatEngine.Enable_RespirationRate = true;
								}
								else
								{
									device.BeatToBeatEngine.Enable_ECG_Bits = true;
									device.BeatToBeatEngine.Enable_Respiration = true;
								}
							}
						}

						// Each module below is gated twice, once by the collect option and once by
						// the per-device setting. Blood pressure is enabled only when chBP is
						// exactly 19, not merely positive.
						if (collectOpt.chHRCalc > 0) { if (IsDeviceSetting(device, "chHRCalc")) { device.BeatToBeatEngine.Enable_ECG_Bits = true; device.BeatToBeatEngine.Enable_RR = true; } }
						if (collectOpt.chBP == 19) { if (IsDeviceSetting(device, "chBP")) { device.BeatToBeatEngine.Enable_ECG_Bits = true; device.BeatToBeatEngine.Enable_PL_Bits = true; device.BeatToBeatEngine.Enable_BloodPressure = true; } }
						if (collectOpt.chECGEvents > 0) { if (IsDeviceSetting(device, "chECGEvents")) { device.BeatToBeatEngine.Enable_ECG_Bits = true; device.BeatToBeatEngine.Enable_RR = true; device.BeatToBeatEngine.Enable_ECGEvents = true; } }
						if (collectOpt.chEEG > 0) { if (IsDeviceSetting(device, "chEEG")) { device.BeatToBeatEngine.Enable_EEGEvents = true; } }

						if (collectOpt.chSleep > 0) { if (IsDeviceSetting(device, "chSleep")) { device.BeatToBeatEngine.Enable_SleepEvents = true; device.BeatToBeatEngine.Enable_SleepStages = true; } }

						if (collectOpt.chHRV > 0) { if (IsDeviceSetting(device, "chHRV")) { device.BeatToBeatEngine.Enable_ECG_Bits = true; device.BeatToBeatEngine.Enable_RR = true; device.BeatToBeatEngine.Enable_HRV = true; } }

						//use signal based QRS detection here also
						//2.5.6 - allow QRS detection
						if (collectOpt.chQRS > 0) { if (IsDeviceSetting(device, "chQRS")) { device.BeatToBeatEngine.Enable_ECG_Bits = true; device.BeatToBeatEngine.Enable_ECG_QRS = true; } }
						//2.5.0 filter_set
						if (collectOpt.chCoSv > 0) { if (IsDeviceSetting(device, "chCoSv"))
						{

								// CoSv is enabled only when the device already has a
								// respiration_impedance channel. That channel's frequency drives
								// the filter design.
								if ((device != null && device.channels_info != null && device.channels_info.channel != null && device.channels_info.channel["respiration_impedance"] != null) )
								{
									device.BeatToBeatEngine.Enable_CoSv = true;
									//Sampling frequency
									double f = DSConvert.ToDouble(device.channels_info.channel["respiration_impedance"].frequency, 0);

									if (device.filters == null) device.filters = new DSHashtable<IDTQFilter>();
															
									DTQFilterIIR flt = null;
									// Requests filter definition 2 at the channel's sampling
									// frequency, with order 1, index 0 and no inversion.
									var coef = DTFilterIIRDefinitions.GetFilterIIRDefinitions
										(2, //2 - cosv filter

										f, //sampling frequency
										1, //default order 
										0, //default index

										0 //default invert
										);

									// A filter is built only when the first coefficient pair
									// exists. Its history buffers are sized to the coefficient
									// lengths, and a second stage is added only when both
									// second-stage arrays are present.
									if (coef.Item1 != null && coef.Item2 != null)
									{
										flt = new DTQFilterIIR();
										flt.FilterType = 1;
										flt.FilterType1 = 2;
										flt.invalid_value = 0;

										flt.CoefA = coef.Item1;
										flt.CoefB = coef.Item2;
										flt.BufX = new double[flt.CoefA.Length];
										flt.BufY = new double[flt.CoefB.Length];

										if (coef.Item3 != null && coef.Item4 != null)
										{
											flt.CoefA2 = coef.Item3;
											flt.CoefB2 = coef.Item4;
											flt.BufX2 = new double[flt.CoefA2.Length];
											flt.BufY2 = new double[flt.CoefB2.Length];
										}
									}

									// The filter is stored under the channel name plus ":lpf" and
									// replaces any earlier filter with that key.
									if (flt != null) device.filters["respiration_impedance:lpf"] = flt;
								}
							}
						}
					}

					// Init runs after every flag and parameter is set, so changes made after it
					// are not part of this setup.
					device.BeatToBeatEngine.Init();
				}
			}

			// Returns null whenever recreate_signals is false, since sig was reset at entry.
			// StartDevice treats null as failure only when it asked for recreation.
			return sig;
		}

		/// <summary>
		/// Returns the signal from ConfigureDevice when setup and any connection attempt succeed.
		/// It returns null on an early check failure, a failed configuration during recreation, or
		/// a failed connect or handshake.
		/// </summary>
		public async ValueTask<DTSignal> StartDevice(
			DTSignal sig, //may pass sig data or get signal configured as signal source
			DTHWMultiQSocketDevice device, //result device
			DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo,
			DTDOCollectOptServerQSocket collectOpt,
			bool reconnect, //if socket previously connected then disconnect and create new connection
			bool recreate_signals) //recreate signals - channels and signals in the sig; do not recreate signal_data
		{
			if (device == null || device.HW == null || collectOpt == null) return null;
			
			device.TempAlertList = null;
			if (device.HW.online_mode <= 0 && device.HW.online_mode1 <= 0 && device.HW.online_mode2 <= 0) return null;
			if (device.HW.hw_sn == null || device.HW.hw_sn == "") return null;

			// DisconnectDevice takes _locker itself, so it is called before this method waits on
			// the lock. A full disconnect, which also drops the beat engine, happens only when
			// signals are rebuilt.
			if (reconnect)
			{
				int q = 0;
				if (device.Conn != null) q = 1;

				if (recreate_signals)
					await DisconnectDevice(device, true);
				else
					await DisconnectDevice(device, false);

				//because of reconfiguration of device
				if (q == 1)
					await DSAsyncHelper.SleepAsync(1 * 1000);
			}

			// Configuration runs outside the lock. It may await a database call for the patient.
			sig = await ConfigureDevice(sig, device, param, patientinfo, measurementinfo, collectOpt, recreate_signals);

			if (recreate_signals == true)
			{
				if (sig == null) { return null; }
			}

			// Two guards serialise connection work: the shared _locker, and the device counter
			// that waits in 100 ms steps. Every return or throw below must decrement the counter
			// and release the lock.
			await _locker.WaitAsync();

			//v2.2.9
			while (device.IsConnectionLocked > 0) await DSAsyncHelper.SleepAsync(100);
			device.IsConnectionLocked++;

			try
			{
				// The connection object is created and initialised lazily, so it can survive calls
				// that do not reconnect.
				if (device.Conn == null)
				{
					device.Conn = ConnectionFactory();
					await device.Conn.Initialize();
				}

				{
					// Devices not marked Connected skip socket work and fall through to the
					// success path.
					if (device.ConnectionStatus == DTHWConnectionStatus.Connected)
					{
						device.LastReConnect = DSDateTime.Now; //For communication test

						var dev = device?.ConnDevice;
						if(device.Conn != null)
                        {
							// A fresh connect is forced when reconnect was requested, the device
							// is not connected, or a telnet connection reports its socket as
							// closed. In every case, reconnect is set to true so that the
							// handshake runs.
							if (reconnect == true || device.Conn.IsConnected(dev) == false || ((device.Conn as DTHWTelnetConnect) != null && ((DTHWTelnetConnect)device.Conn).IsSocketConnected(dev) == false))
							{
								dev = null;
								reconnect = true;
								try
								{
									if (await this.ConnectionConnect(device,device.Conn) == null)
									{
										device.qhwSocket = null;
										device.IsConnectionLocked--;
										_locker.Release();
										return null;
									}
									else
									{
										// After a short pause, a protocol object is created over
										// the new connection, using the device's serial, protocol
										// version and trimmed security key.
										DSAsyncHelper.Sleep(200);
										device.qhwSocket = new DTQHWProtocol(device.Conn, device.ConnDevice, device.hwProtocolVersion, device.HW.hw_sn, ClientAddr); //create cross plat socket instance
										device.qhwSocket.SecurityKey = device.HW.secure_key?.Trim();
									}
								}
								catch { device.qhwSocket = null; //OK, CONNECTION BROKEN(2-SOCKET FAIL); 
									device.IsConnectionLocked--;
									_locker.Release();
									return null; }
							}
							else
							{
								device.qhwSocket = new DTQHWProtocol(device.Conn, device.ConnDevice, device.hwProtocolVersion, device.HW.hw_sn, ClientAddr);
								device.qhwSocket.SecurityKey = device.HW.secure_key?.Trim();
							}
							
						}

						//Get version and other connection server data, check connected
						dev = device?.ConnDevice;
						// Connectivity is checked again after the connect attempt. A dead link
						// clears the protocol object and fails.
						if (device.Conn == null || device.Conn.IsConnected(dev) == false || ((device.Conn as DTHWTelnetConnect) != null && ((DTHWTelnetConnect)device.Conn).IsSocketConnected(dev) == false))
						{
							device.qhwSocket = null;
							device.IsConnectionLocked--;
							_locker.Release();
							return null;
						}
						else //reconnect = false
						{
							//support protocol version 103 - read handshake/server messages
							if (reconnect == true)
							{
								//Allow to send messages from the hardware side also (preconfigured)
								if (await ConnectionEstablish(device, device.Conn) <= 0) //v2.3.1 added HW device
								{
									device.qhwSocket = null;
									device.IsConnectionLocked--;
									_locker.Release();

									return null; //give access violation error
								}
							}
						}

					}
				}
			}
			catch
			{
				device.IsConnectionLocked--;
				_locker.Release();
				throw;
			}

			device.IsConnectionLocked--;
			_locker.Release();

			//allows to load settings and others
			device.ConnectFailures = 0;

			if (onConnectChange != null) onConnectChange(device, EventArgs.Empty);

			return sig;

		}

        //Connection type specific connect (Since this client uses both android and MonoTouch we need to use the 
        //appropriate Connection Factory)
        public virtual DTHWConnect ConnectionFactory()
        {
			return new DTHWTelnetConnect();
        }

        //iOS Connection connect calls both the HWIPConnect and the QHW Client
        public virtual async ValueTask<DTHWConnect> ConnectionConnect(DTHWMultiQSocketDevice device, DTHWConnect conn)
        {
			if (conn as DTHWTelnetConnect != null)
			{
				if ((device.HW.socket_server_ip ?? "") == "")
				{
					device.HW.socket_server_ip = GetAppContext().GetPropString("REGKEY", "", "QHW_SOCKETSERVER_IP", "203.0.113.10");
				}
				if (device.HW.socket_server_port <= 0)
				{
					device.HW.socket_server_port = DSConvert.ToInt(GetAppContext().GetPropString("REGKEY", "", "QHW_SOCKETSERVER_PORT", "2225"), 0);
				}

				await device.Conn.DisconnectAllDevices();
				device.ConnDevice = null;
				var r = await ((DTHWTelnetConnect)conn).Connect(device.HW.socket_server_ip, device.HW.socket_server_port);
				if (r == null) return null;

				device.ConnDevice = r;
			} else
            {
				await conn.Connect();
				device.ConnDevice = conn.GetDefaultDevice();
			}

			return conn;
		}

        /// <summary>
        /// Returns 1 on success or for non-telnet connections, and -4 on a send failure, a receive
        /// failure or an exception. Each failure disconnects and clears the protocol object.
        /// </summary>
        public virtual async ValueTask<int> ConnectionEstablish(DTHWMultiQSocketDevice device, DTHWConnect conn)
        {
			if (!(conn is DTHWTelnetConnect)) return 1;

			try
			{
				//if HW client don't create device, (don't set device id - this will cause error 
				//	- device shows always opened) on server side
				//else ask for the server to create device because it is running an HW telnet
				//ok - only part where the server create_device is specified
				string keys = (device.HW.secure_key ?? "").Trim();
				// The key field is always six characters: longer keys are cut, and shorter ones
				// are padded with spaces. For example, "ab12" becomes "ab12" followed by two
				// spaces.
				if (keys.Length > 6) { keys = keys.Substring(0, 6); }
				else if (keys == "") { keys = "      "; }
				else if (keys.Length == 1) { keys = keys + "     "; }
				else if (keys.Length == 2) { keys = keys + "    "; }
				else if (keys.Length == 3) { keys = keys + "   "; }
				else if (keys.Length == 4) { keys = keys + "  "; }
				else if (keys.Length == 5) { keys = keys + " "; }

				//check for socket device server
				IList<byte> package = System.Text.Encoding.ASCII.GetBytes("DTCLIENT" + device.HW.hw_sn + ClientAddr + "Q140A0" + keys);
				package = DTQHWProtocol.B64EncodePackage(package, 2, 2, null);
				// A send result of zero or less counts as failure.
				if (device.Conn.Send(device.ConnDevice, DTQHWProtocol.GetHWData(package)) <= 0)
				{
					//failed to connect,
					await device.Conn.Disconnect();

					device.qhwSocket = null;
					return -4; //communication error during server requests looking device
				}
				else
				{
					//Get Connect Confirm Frame
					var res = device.qhwSocket.B64ReceiveFrame(DTQHWProtocol.DEVICE_MAXERROR_DATASIZE, DTQHWProtocol.DEVICE_TIMEOUT_FRAMEDATA);
					if (res.Item1 <= 0 || res.Item2 == null)
					{
						//fail fast connection
						await device.Conn.Disconnect();

						device.qhwSocket = null;
						return -4; //communication error during server requests looking device
					}
                    else
                    {
						int len = 0;
						var dataString = DTQHWProtocol.GetByteArray(DTQHWProtocol.B64DecodePackage(res.Item2, 0, res.Item2.Count, out len, 2, null));

						// Replies shorter than 14 bytes set nothing but still succeed. Replies of
						// 19 bytes or more read the encoding byte at offset 18 and the 4-character
						// version at 14. Replies of 14 to 18 bytes use offsets 12 and 8.
						if(dataString != null && dataString.Length >= 14)
                        {
							if (dataString.Length >= 19)
							{
								// A byte value of 65, 66 or 67 selects encoding type 1, 2 or 3.
								// Any other value leaves the type unchanged.
								if (dataString[18] == 65) { device.qhwSocket.EncodingType = 1; }
								if (dataString[18] == 66) { device.qhwSocket.EncodingType = 2; }
								if (dataString[18] == 67) { device.qhwSocket.EncodingType = 3; }

								var cmd = Encoding.ASCII.GetString(dataString, 14, 4);
								// The version is stored on both the protocol object and the
								// device, and later protocol objects for this device are created
								// with it.
								device.qhwSocket.ProtocolVersion = cmd;
								device.hwProtocolVersion = cmd;

							} else
							{
								if (dataString[12] == 65) { device.qhwSocket.EncodingType = 1; }
								if (dataString[12] == 66) { device.qhwSocket.EncodingType = 2; }
								if (dataString[12] == 67) { device.qhwSocket.EncodingType = 3; }

								var cmd = Encoding.ASCII.GetString(dataString, 8, 4);
								device.qhwSocket.ProtocolVersion = cmd;
								device.hwProtocolVersion = cmd;
							}
						}

						
                    }
				}
			}
			catch
			{
				
				//fail fast connection
				await device.Conn.Disconnect();

				device.qhwSocket = null;
				return -4; //communication error during server requests looking device
			}
			

			return 1;
		}

		/// <summary>
		/// Waits on the same two guards as StartDevice. It closes and uninitialises any connection,
		/// clears the protocol object, and disposes the beat engine only on a full disconnect. It
		/// always returns 0 unless an exception is rethrown.
		/// </summary>
		public async ValueTask<int> DisconnectDevice(DTHWMultiQSocketDevice device, bool fullDisconnect = true)
		{
			await _locker.WaitAsync();

			//2.1.9
			while (device.IsConnectionLocked > 0) await DSAsyncHelper.SleepAsync(100);
			device.IsConnectionLocked++;

			try
			{
				if (device.Conn != null)
				{
					//USE or ONLY DISCONNECT THE COMMAND CHANNEL
					await device.Conn.Disconnect();
					await device.Conn.UnInitialize();
					device.Conn = null;
					device.ConnDevice = null;
				}
			}
			catch
			{
				device.IsConnectionLocked--;
				_locker.Release();
				throw;
			}

			device.qhwSocket = null;
			
			if (device.BeatToBeatEngine != null & fullDisconnect)
			{
				device.BeatToBeatEngine.Dispose();
				device.BeatToBeatEngine = null;
			}

			device.IsConnectionLocked--;
			_locker.Release();

			// The disconnect event is raised after the guards are released, even when no
			// connection existed.
			if (onDisconnectChange != null) onDisconnectChange(device, EventArgs.Empty);
			return 0;
		}


		/// <summary>
		/// Returns null for a non-positive patient or when no setting has a positive ID. Otherwise
		/// it returns the matching settings in the order the query gave them.
		/// </summary>
		public async ValueTask<DSArrayList<DTDBAlertSetting>> GetEventSettings(DTHWMultiQSocketDevice device, long patient)
		{
			DSArrayList<DTDBAlertSetting> res = null;

			if (patient <= 0) return null;

			// Queries alert settings for this patient only. The other filter arguments are fixed.
			DSArrayList<DTDBAlertSetting> av = await dataAccess.GetAlertSettings(0, 4, 0, 1, 0, 0, patient, 0, 0, 0, 0, 0);
			int count = 0;
			if (av != null)
			{
				if (av.Count > 0)
				{
					//load specified by pat, disp, org. The last is more important
					for (int i = 0; i < av.Count; i++)
					{
						// Entries that are not alert settings, or that have no positive ID, are
						// skipped.
						DTDBAlertSetting a = av[i] as DTDBAlertSetting;
						if (a != null)
						{
							if (a.ID > 0)
							{
								count += 1;
								if (res == null) { res = new DSArrayList<DTDBAlertSetting>(); }
								res.Add(a);
							}
						}
					}
				}
			}

			return res;
		}
	}
}
