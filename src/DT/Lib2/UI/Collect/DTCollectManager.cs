/*
 * Runs one measurement session from start to end. DoCollect calls a fixed chain of steps: init
 * (permission, account, licence and quota checks that switch test flags off), setup (restoring an
 * unsaved temporary session, Bluetooth check), option dialogs, a quota recheck, opening the
 * hardware links, real-time collection or after-collection transfer, saving, and finish (usage
 * counters, statistics, log, cleanup). The steps share state through public fields: the option
 * sets collectOpt and collectOpt1..3, the links conn0..conn3 with their B partners, the collectors
 * collect..collect3, the measurements list and the error fields shown by ShowErrorMsg. A step
 * returns a positive value to let the chain go on. A step that fails usually calls CloseCollect
 * itself, and also CloseConnections once links are open, before it returns zero or less. One
 * shared instance is kept in a static field and handed out by G.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Save;
using GALRALIX.DT.Lib2.UI.Collect.Options;
using GALRALIX.DT.Lib2.UI.Base;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Lib2.DB.Offline;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Utils.Registration;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base.LD;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Collect
{

	/// <summary>
	/// Helpers called here without a qualifier but not declared in this class (GetText,
	/// CheckPermission, GetPropBool, GetAppSettingInt, GetAppContext, UICo, DSC) come from the base
	/// type hierarchy. Subclasses can replace any virtual step of the chain, so each step must
	/// leave the shared fields in the state the next step reads.
	/// </summary>
	public class DTCollectManager : DTObjectBase
	{
		public DTCollectManager(IDSUIContext c)
			: base(c)
		{
			// Field initializers run before the constructor body, so saveMode is 1 here. It is
			// raised to 2 when the REGKEY property COLLECT_AUTO_SAVE reads as true, and that
			// property defaults to "Y". The value later reaches GetDTSave as sMode, where only 3
			// picks the plain DTSave class. Every other value is simply copied onto the save
			// object's SaveMode.
			if (saveMode == 1 && GetPropBool("REGKEY", "", "COLLECT_AUTO_SAVE", "Y")) saveMode = 2;
		}

		/// <summary>
		/// Chains to the main constructor with a null UI context. The COLLECT_AUTO_SAVE lookup
		/// still runs in that case.
		/// </summary>
		public DTCollectManager()
			: this(null)
		{
		}

		/// <summary>
		/// Holds the test and option flags keyed by strings such as "TEST_ECG" or "OPT_BPManual".
		/// It stays null until the first SetSetting call, which is why DoCollectInit checks for a
		/// null table before it reads a key.
		/// </summary>
		private DSHashtable settings;

		/// <summary>
		/// Each failing step fills errorString/error (and may fill errorString1/error1) before it
		/// returns. DoCollect then passes all four to ShowErrorMsg, which shows "[error/error1]
		/// errorString" under the errorString1 title.
		/// </summary>
		public string errorString = "";
		public int error = 0;
		public string errorString1 = "";
		public int error1 = 0;

		/// <summary>
		/// The selected test and its two sub-selectors. DoCollect seeds them from its arguments,
		/// SetCollectOptions may replace them from the dialog, and SetCollectOptions1 copies them
		/// back from collectOpt. The later checks, the counters and the statistics all read these
		/// fields.
		/// </summary>
		public DTTestType test = DTTestType.Unknown;
		public int test1 = 0;
		public int test2 = 0;
		/// <summary>
		/// Inside DoCollect a parameter with the same name hides this field. The field itself is
		/// assigned only in SetCollectOptions, from collectOpt.
		/// </summary>
		public int DataTransferType = 0;//0-realtime,1-storage,2 no transfer, 3-sync transfer
		/// <summary>
		/// Caller-supplied parameters. In this class they are only stored by DoCollect and handed
		/// to SaveCollectLog at the end of the session.
		/// </summary>
		public DSHashtable param = null;

		/// <summary>
		/// Filled by DoCollectRealTimeFinish or DoCollectTransferFinish from the collector's
		/// devices, and consumed by DoCollectSave and DoCollectFinish. It is null whenever a step
		/// fails or no signals were produced.
		/// </summary>
		public DSArrayListMeasurement measurements = null;

		/// <summary>
		/// The one measurement picked for the caller once DoCollectSave has run. On the
		/// multi-measurement path it is null when the chooser dialog is cancelled.
		/// </summary>
		public DTMeasurement measurement = null;
		/// <summary>
		/// Backing store for the shared instance returned by G. Dispose clears it, so the next G
		/// call builds a fresh manager.
		/// </summary>
		protected static DTCollectManager dtCollect = null;

		/// <summary>
		/// Static flag that G sets to 0 only while it constructs the shared instance, restoring the
		/// old value afterwards.
		/// </summary>
		public static long proccessStatus = 1;

		/// <summary>
		/// Save mode passed to GetDTSave. It is 1 by default, 2 with COLLECT_AUTO_SAVE, and can be
		/// changed through SaveMode.
		/// </summary>
		private int saveMode = 1;

		/// <summary>
		/// Result of the online connect call. A value of -1 is treated throughout as an offline
		/// fallback that still lets collection proceed with registration-based limits. Other values
		/// of zero or below abort DoCollectInit.
		/// </summary>
		public int onlineMode = 0;

		/// <summary>
		/// One collector per device slot. collect pairs with collectOpt and conn0/conn0B; collect1,
		/// collect2 and collect3 pair with collectOpt1..3 and conn1..3 with their B partners.
		/// </summary>
		public DTCollectBase collect = null;
		public DTCollectBase collect1 = null;
		public DTCollectBase collect2 = null;
		public DTCollectBase collect3 = null;

		public DTPatientInfo patientinfo = null;
		public DTMeasurementInfo measurementinfo = null;

		/// <summary>
		/// conn0 is the primary device link. conn0B is a second link to the same device, opened
		/// through ConnectionType2, or the same object as conn0 for single-link HW10T units.
		/// collectOptHW1 and collectOptHW2 keep the primary and secondary option sets read from the
		/// session, so the code can tell which physical device collectOpt currently refers to after
		/// a swap.
		/// </summary>
		public DTHWConnect conn0 = null;
		public DTHWConnect conn0B = null;
		public DTDOCollectOptBase collectOpt = null;
		public DTDOCollectOptBase collectOptHW1 = null;
		public DTDOCollectOptBase collectOptHW2 = null;

		/// <summary>
		/// Slot 1 holds an auxiliary device attached by CreateConnections: a blood pressure unit,
		/// GPS, exercise bike, photic stimulator, Doppler device, or the second device of a
		/// two-device bioimpedance test.
		/// </summary>
		public DTHWConnect conn1 = null;
		public DTHWConnect conn1B = null;
		public DTDOCollectOptBase collectOpt1 = null;

		/// <summary>
		/// Slot 2 holds the camera or a separate blood pressure unit for the vascular and exercise
		/// tests.
		/// </summary>
		public DTHWConnect conn2 = null;
		public DTHWConnect conn2B = null;
		public DTDOCollectOptBase collectOpt2 = null;

		/// <summary>
		/// Slot 3 is opened, closed and turned into a collector in the same way as the other slots
		/// whenever conn3 and collectOpt3 are both set.
		/// </summary>
		public DTHWConnect conn3 = null;
		public DTHWConnect conn3B = null;
		public DTDOCollectOptBase collectOpt3 = null;

		/// <summary>
		/// Drops references without disconnecting or disposing anything; link teardown lives in
		/// CloseConnections and collector disposal in CloseCollect. Clearing the static dtCollect
		/// here makes the next G call create a new manager.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			collect = null;
			collect1 = null;
			collect2 = null;
			collect3 = null;

			conn0 = null;
			conn0B = null;
			conn1 = null;
			conn1B = null;
			conn2 = null;
			conn2B = null;
			conn3 = null;
			conn3B = null;

			patientinfo = null;
			measurementinfo = null;

			measurements = null;
			measurement = null;

			dtCollect = null;

			base.Dispose(disposing);
		}

		//---------------------------------------------------------------------------
		public static DTCollectManager G(IDSUIContext c)
		{
			if (dtCollect == null)
			{
				// proccessStatus is forced to 0 for the duration of construction and then restored
				// to whatever it held before, even if that was not 1.
				long old_proccessStatus = proccessStatus;
				proccessStatus = 0;
				dtCollect = new DTCollectManager(c);
				proccessStatus = old_proccessStatus;
			}
			else
			{
				if (c != null) dtCollect.SetDSContext(c);
			}
			return dtCollect;
		}

		//---------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollect(DTTestType atest = DTTestType.Unknown, Int32 atest1 = 0, Int32 atest2 = 0, DSHashtable aparam = null, Int32 DataTransferType = -1)
		{
			this.test = atest;
			this.test1 = atest1;
			this.test2 = atest2;
			this.param = aparam;

			// The primary option set must already be stored in the session under "DTDOCollectOpt".
			// Without it the session ends at once with -1 and no message.
			collectOpt = (DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOpt");
			if (collectOpt == null) return -1;

			//-----------------------------------------------------
			// Test Collect
			//-----------------------------------------------------
			if (DataTransferType >= 0) collectOpt.DataTransferType = DataTransferType;
			// The parameter is overwritten with the effective value so that the secondary option
			// set, when present, gets the same transfer type as the primary.
			DataTransferType = collectOpt.DataTransferType;
			collectOptHW1 = collectOpt;
			collectOptHW2 = (DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOptSecondary");
			if (collectOptHW2 != null && DataTransferType >= 0)
				collectOptHW2.DataTransferType = DataTransferType;

			// The progress bar wraps each slow step: it is switched on before the step and off
			// right after it, before the result is looked at, so it never stays on after a
			// failure.
			await SetProgressBar1(true, true);
			int res = await DoCollectInit();
			await SetProgressBar1(true, false);
			if (res <= 0)
			{
				await ShowErrorMsg(errorString, errorString1, error, error1);
				return res;
			}

			// -100 is the "restored session already handled" result, which needs no error dialog.
			res = await DoCollectSetUp();
			if (res <= 0)
			{
				if (res != -100) await ShowErrorMsg(errorString, errorString1, error, error1);
				return res;
			}

			// Both option steps run their own dialogs, and a cancel there ends the session with no
			// error message.
			res = await SetCollectOptions();
			if (res <= 0) return res;
			res = await SetCollectOptions1();
			if (res <= 0) return res;
			await SetProgressBar1(true, true);
			res = await CheckCollectOptions();
			await SetProgressBar1(true, false);
			if (res <= 0)
			{
				await ShowErrorMsg(errorString, errorString1, error, error1);
				return res;
			}

			await SetProgressBar1(true, true);
			res = await CreateConnections();
			await SetProgressBar1(true, false);
			if (res <= 0)
			{
				await ShowErrorMsg(errorString, errorString1, error, error1);
				return res;
			}

			// Only the real-time and after-collection transfer types have a collection branch. Any
			// other type falls straight through to DoCollectSave with measurements still null;
			// that call then closes everything and returns -1, which is reported below.
			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_REAL_TIME)
			{
				res = await SetUpPatientProfile();
				if (res <= 0) return res;
				res = await DoCollectRealTimeInit();
				if (res <= 0)
				{
					await ShowErrorMsg(errorString, errorString1, error, error1);
					return res;
				}
				res = await DoCollectRealTime();
				if (res <= 0)
				{
					await ShowErrorMsg(errorString, errorString1, error, error1);
					return res;
				}
			}
			else if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_AFTER_COLLECTION)
			{
				// The transfer branch has no patient profile step; the patient data then comes
				// from whatever the device transfer returns.
				res = await DoCollectTransferInit();
				if (res <= 0)
				{
					await ShowErrorMsg(errorString, errorString1, error, error1);
					return res;
				}
				res = await DoCollectTransfer();
				if (res <= 0)
				{
					await ShowErrorMsg(errorString, errorString1, error, error1);
					return res;
				}
			}


			// A failed save is reported as statistic 7. Example: with res -2, test value 3 and
			// both sub-selectors 0, stemp starts
			// "error=-2&collect_test=3&collect_test1=0&collect_test2=0" before the collector and
			// hardware parts are appended.
			res = await DoCollectSave();
			if (res <= 0)
			{
				if (res <= 0)
				{
					// stemp1 carries only the URL-encoded serial number outside the param value,
					// while all of stemp is URL-encoded as the single param value.
					string stemp1 = "";
					string stemp = "error=" + res.ToString() + "&collect_test=" + ((Int32)test).ToString()
						+ "&collect_test1=" + test1.ToString()
						+ "&collect_test2=" + test2.ToString()
						;
					if (collect != null)
					{
						// The collector's error pair is appended as "Error_Error1", for example
						// "&error=101_1".
						stemp += "&error=" + collect.Error.ToString() + "_" + collect.Error1.ToString();
					}
					if (collectOpt != null)
					{
						stemp += "&collect_hw=" + ((Int32)collectOpt.DeviceType).ToString()
							+ "&collect_hw1=" + collectOpt.DeviceType1.ToString()
							;
					}
					// Firmware, hardware and serial fields exist only on the QHW option type, so
					// they are added only when collectOpt is one.
					if (collectOpt != null && collectOpt is DTDOCollectOptQHW)
					{
						stemp += "&collect_hw_sw=" + ((DTDOCollectOptQHW)collectOpt).hwSW;
						stemp += "&collect_hw_hw=" + ((DTDOCollectOptQHW)collectOpt).hwHW;
						stemp += "&collect_hw_sn=" + ((DTDOCollectOptQHW)collectOpt).hwSN;
						stemp1 += "&collect_hw_sn=" + DSConvert.UrlEncode(((DTDOCollectOptQHW)collectOpt).hwSN ?? "");
					}

					await DTOnline.G(DSC).SendAppStat(7, stemp1 + "&param=" + DSConvert.UrlEncode(stemp));
				}
				return res;
			}

			// The finish step closes the links, updates counters and statistics, and releases the
			// session state. Its failure returns without a message.
			res = await DoCollectFinish();
			if (res <= 0) return res;

			return 1;
		}

		//---------------------------------------------------------------------------
		public async Task ShowErrorMsg(string s, string s1, int error, int error1)
		{
			if (s1 == "") s1 = GetText("Error Message");
			if (s == "") s = GetText("Error");
			await ShowMsg("[" + error.ToString() + "/" + error1.ToString() + "] " + s, s1);
		}

		//---------------------------------------------------------------------------
		public async Task ShowMsg(string msg, string title = null)
		{
			await DSMessageBox.Show(UICo, msg, title, DSDialogBoxButtons.OK);

		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectInit()
		{
			// This early exit returns before any state is reset or CloseCollect is called.
			if (DTProc.Check() == false) return -1;

			onlineMode = 0;

			// Leftovers from an earlier run are cleared so that the null checks in later steps,
			// such as the slot tests in DoCollectRealTimeInit, start from a clean state.
			collect = null;
			collect1 = null;
			collect2 = null;
			collect3 = null;

			conn0 = null;
			conn0B = null;
			conn1 = null;
			conn1B = null;
			conn2 = null;
			conn2B = null;
			conn3 = null;
			conn3B = null;

			measurements = null;

			// collectOpt and collectOptHW1 refer to the same object right after DoCollect, so the
			// first two blocks normally clear the same param and TestProcedure twice; the
			// secondary set is cleared separately.
			if (collectOpt != null)
			{
				collectOpt.param = null;
				collectOpt.TestProcedure = null;
			}

			if (collectOptHW1 != null)
			{
				collectOptHW1.param = null;
				collectOptHW1.TestProcedure = null;
			}

			if (collectOptHW2 != null)
			{
				collectOptHW2.param = null;
				collectOptHW2.TestProcedure = null;
			}

			// Missing OPT_COLLECT permission ends the session without an error message, because
			// errorString is left as it was.
			if (collectOpt == null || CheckPermission(DTPermissions.OPT_COLLECT, 0) == 0)
			{
				await CloseCollect();
				return -1;
			}

			if (GetAppSettingInt("Cloud") > 0)
			{
				// In cloud builds the online connection is attempted first. -1 (offline) is
				// accepted and later switches the checks below to the registration-based branch;
				// any other non-positive result aborts.
				onlineMode = await DTOnline.G(DSC).OnlineConnect1(true, UICo);

				if ((onlineMode <= 0) && (onlineMode != -1))
				{
					await CloseCollect();
					return -1;
				}
			}

			//OPT_DurationFixed
			if (Settings == null || Settings["OPT_DurationFixed"] == null)
			{
				// Defaults are written only when the key is absent, so a value the caller put into
				// Settings beforehand wins. PRODUCT_TYPE 1, 4, 20 or 21 makes the duration
				// adjustable; every other product type fixes it.
				if (GetAppSettingInt("PRODUCT_TYPE") == 1 || GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 20 || GetAppSettingInt("PRODUCT_TYPE") == 21)
					SetSetting("OPT_DurationFixed", false);
				else SetSetting("OPT_DurationFixed", true);
			}

			//OPT_ShowQuestionnaire
			if (Settings == null || Settings["OPT_ShowQuestionnaire"] == null)
			{
				// Shows the questionnaire by default only when the TEST_QUESTIONNAIRE data value
				// is exactly 1.
				if (GetDTPropDataInt("TEST_QUESTIONNAIRE") == 1)
					SetSetting("OPT_ShowQuestionnaire", true);
				else SetSetting("OPT_ShowQuestionnaire", false);
			}

			//OPT_BPManual
			if (Settings == null || Settings["OPT_BPManual"] == null)
			{
				// For product type 1, manual blood pressure entry is the default unless the device
				// has a BP channel (chBP > 0) whose type is one of the four listed constants.
				// Every other product type defaults to no manual entry.
				if (GetAppSettingInt("PRODUCT_TYPE") == 1)
				{
					if (collectOpt.chBP <= 0 || (collectOpt.chBPType != DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_DARNITSA && collectOpt.chBPType != DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_ANDUA767BT && collectOpt.chBPType != DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_COMPUTER && collectOpt.chBPType != DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_INTERNAL))
						SetSetting("OPT_BPManual", true);
					else SetSetting("OPT_BPManual", false);
				}
				else SetSetting("OPT_BPManual", false);
			}

			//TEST_ECG
			if (Settings == null || Settings["TEST_ECG"] == null)
			{
				// Product type 2 starts with ECG off; all others start with it on. Permission or
				// quota checks below can still turn it off.
				if (GetAppSettingInt("PRODUCT_TYPE") == 2)
					SetSetting("TEST_ECG", false);
				else SetSetting("TEST_ECG", true);
			}

			//OPT_ShowChannels
			if (Settings == null || Settings["OPT_ShowChannels"] == null)
			{
				SetSetting("OPT_ShowChannels", true);
			}

			//OPT_SDCardTransfer
			if (Settings == null || Settings["OPT_SDCardTransfer"] == null)
			{
				SetSetting("OPT_SDCardTransfer", true);
			}

			// Account-based gating runs when connected to the cloud. The else branch uses the
			// local registration data and is taken both for non-cloud builds and for the offline
			// fallback (-1).
			if (GetAppSettingInt("Cloud") > 0 && onlineMode != -1)
			{
				var dbUser = await GetAppContext().GetOnlineDataAccess().GetUserAsync(false);
				// The session stops with no error text when there is no user record, when the
				// record's table value is 60 or 61, or when G_38_Add is not granted.
				if (dbUser == null || dbUser.table == 60 || dbUser.table == 61 || CheckPermission(DTUG.G_38_Add, 0) <= 0)
				{
					await CloseCollect();
					return -1;
				}

				// Subscription checks apply only to subscription accounts with measurement
				// subscriptions that are not distributor accounts.
				bool checkAccountSubscription = false; if (CheckPermission(DTUG.G_80_SubscriptionAccount, 0) > 0 && (CheckPermission(DTUG.G_360_Subscription_Measurements, 0) > 0) && !(CheckPermission(DTUG.UA_Admin_5_Distributor, 0) > 0))
					checkAccountSubscription = true;

				if (checkAccountSubscription && CheckPermission(DTUG.GA_67_SubscriptionAccount_NotExpired, 0) > 0)
				{
					if (dbUser.exdate != null)
					{
						// When the day difference between exdate and now is above -14, a warning
						// with the support contact text is shown. Collection then continues
						// normally.
						double d = dbUser.exdate.GetTotalDaysDifference(DSDateTime.Now);
						if (d > -14)
						{
							var smsg = GetText("Your account license will expire in next 14 days.");
							var supportContacts = DTUtils.G(DSC).GetSupportContacts();
							smsg += " " + supportContacts.Item4;

							await DSMessageBox.Show(UICo, smsg, GetText("Message"), DSDialogBoxButtons.OK);
						}
					}
				}
				else if (checkAccountSubscription)
				{
					// A subscription account without the not-expired permission is blocked with
					// error 1, so DoCollect shows "[1/0] ..." and returns -1.
					errorString = GetText("Your account license has been expired.");
					error = 1;

					await CloseCollect();
					return -error;
				}

				// Without unlimited budget or free measurements, a balance below 10 blocks
				// collection. For example, a balance of 9.5 fails and a balance of 10 passes.
				if (CheckPermission(DTUG.G_39_UnlimitedBudget, 0) <= 0 && CheckPermission(DTUG.G_63_Free_Measurements, 0) <= 0 && (dbUser.budget_balance < 10))
				{
					errorString = GetText("Your account balance is running low. Please add more funds.");
					error = 1;
					await CloseCollect();
					return -error;
				}

				//check permissions
				if (CheckPermission(DTPermissions.TEST_HRVStressTest, 0) == 0)
				{
					SetSetting("TEST_HRVStressTest", false);
				}
				if (CheckPermission(DTPermissions.TEST_VitalityTest, 0) == 0)
				{
					SetSetting("TEST_VitalityTest", false);
				}
				if (CheckPermission(DTPermissions.TEST_HRVBiofeedback, 0) == 0)
				{
					SetSetting("TEST_HRVBiofeedback", false);
				}

				if (CheckPermission(DTPermissions.TEST_NeuroFeedbacks, 0) == 0)
				{
					SetSetting("TEST_NeuroFeedbacks", false);
				}

				if (CheckPermission(DTPermissions.TEST_PWV, 0) == 0)
				{
					SetSetting("TEST_PWV", false);
				}
				if (CheckPermission(DTPermissions.TEST_ANS, 0) == 0)
				{
					SetSetting("TEST_ANS", false);
				}

				if (CheckPermission(DTPermissions.TEST_PhysicalActivity, 0) == 0)
				{
					SetSetting("TEST_PhysicalActivity", false);
				}

				// Health risk combines the stress and vitality tests, so it is cleared when either
				// of them is off. This check must stay after the two permission checks above it.
				if (IsSetting("TEST_HRVStressTest") == false || IsSetting("TEST_VitalityTest") == false)
				{
					SetSetting("TEST_HRVHealthRisk", false);
				}
				if (CheckPermission(DTPermissions.TEST_HRVCustomTest, 0) == 0)
				{
					SetSetting("TEST_HRVCustomTest", false);
				}
				if (CheckPermission(DTPermissions.TEST_VitalSign, 0) == 0)
				{
					SetSetting("TEST_VitalSign", false);
				}
				if (CheckPermission(DTPermissions.TEST_TrainingAssessment, 0) == 0)
				{
					SetSetting("TEST_TrainingAssessment", false);
				}
				if (CheckPermission(DTPermissions.TEST_ExerciseReserve, 0) == 0)
				{
					SetSetting("TEST_ExerciseReserve", false);
				}

				if (CheckPermission(DTPermissions.TEST_ArterialVascular, 0) == 0)
				{
					SetSetting("TEST_ArterialVascular", false);
				}
				// Doppler needs its permission, an HW10A or HW10C device, and a non-zero Doppler
				// channel count on the primary options.
				if (CheckPermission(DTPermissions.TEST_DOPPLER, 0) == 0
					|| (collectOpt.DeviceType != DTHWType.HW10A && collectOpt.DeviceType != DTHWType.HW10C) || collectOpt.chDoppler == 0)
				{
					SetSetting("TEST_DOPPLER", false);
				}

				// Bioimpedance is switched off only when all three related permissions
				// (BioImpedance, Sudomotor, QSART) are missing; any one of them keeps it
				// available.
				if (CheckPermission(DTPermissions.TEST_BioImpedance, 0) == 0 && CheckPermission(DTPermissions.TEST_Sudomotor, 0) == 0 && CheckPermission(DTPermissions.TEST_QSART, 0) == 0)
				{
					SetSetting("TEST_BioImpedance", false);
				}

				if (CheckPermission(DTPermissions.TEST_RemoteSessionTest, 0) == 0)
				{
					SetSetting("TEST_RemoteSessionTest", false);
				}

				if (CheckPermission(DTPermissions.TEST_EEG, 0) == 0)
				{
					SetSetting("TEST_EEG", false);
				}
				if (CheckPermission(DTPermissions.TEST_SLEEP, 0) == 0)
				{
					SetSetting("TEST_SLEEP", false);
				}

				if (CheckPermission(DTPermissions.TEST_NeuroMuscular, 0) == 0)
				{
					SetSetting("TEST_NeuroMuscular", false);
				}
				if (CheckPermission(DTPermissions.TEST_CoronaryRespiratoryResponse, 0) == 0)
				{
					SetSetting("TEST_CoronaryRespiratoryResponse", false);
				}
				if (CheckPermission(DTPermissions.TEST_Spirometer, 0) == 0)
				{
					SetSetting("TEST_Spirometer", false);
				}
				if (CheckPermission(DTPermissions.TEST_BodyReaction, 0) == 0)
				{
					SetSetting("TEST_BodyReaction", false);
				}
				if (CheckPermission(DTPermissions.TEST_VO2MAX, 0) == 0)
				{
					SetSetting("TEST_VO2MAX", false);
				}
				if (CheckPermission(DTPermissions.TEST_BodyComposition, 0) == 0)
				{
					SetSetting("TEST_BodyComposition", false);
				}
				if (CheckPermission(DTPermissions.TEST_NeuroReaction, 0) == 0)
				{
					SetSetting("TEST_NeuroReaction", false);
				}
				if (CheckPermission(DTPermissions.TEST_ECG, 0) == 0)
				{
					SetSetting("TEST_ECG", false);
				}

				if (CheckPermission(DTPermissions.TEST_METABOLIC, 0) == 0)
				{
					SetSetting("TEST_METABOLIC", false);
				}

				// The questionnaire permission controls the OPT_ShowQuestionnaire option flag
				// rather than a test flag.
				if (CheckPermission(DTPermissions.TEST_QUESTIONNAIRE, 0) == 0)
				{
					SetSetting("OPT_ShowQuestionnaire", false);
				}
			}
			else
			{
				var regData = DTRegUtils.G(DSC).GetRegData();
				// Registration data must exist and the app must report itself registered,
				// otherwise the session ends with error 1 and the "not registered" text.
				if (regData == null || await GetAppContext().IsRegistered() <= 0)
				{
					errorString = GetText("Software has not been registered.");
					error = 1;
					await CloseCollect();
					return -error;
				}

				// nbC holds the used-test counters. When the global limit MaxNbOfTest is zero or
				// below, or already reached (for example max 50 and used 50), every listed test
				// and option flag is switched off at once.
				var nbC = DTRegUtils.G(DSC).GetNBC();
				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest)
				{
					SetSetting("TEST_HRVStressTest", false);
					SetSetting("TEST_VitalityTest", false);
					SetSetting("TEST_TrainingAssessment", false);
					SetSetting("TEST_PWV", false);
					SetSetting("TEST_ANS", false);
					SetSetting("TEST_HRVHealthRisk", false);
					SetSetting("TEST_PhysicalActivity", false);
					SetSetting("TEST_ExerciseReserve", false);
					SetSetting("TEST_ArterialVascular", false);
					SetSetting("TEST_DOPPLER", false);
					SetSetting("TEST_BioImpedance", false);
					SetSetting("TEST_RemoteSessionTest", false);
					SetSetting("TEST_EEG", false);
					SetSetting("TEST_SLEEP", false);

					SetSetting("TEST_NeuroMuscular", false);
					SetSetting("TEST_CoronaryRespiratoryResponse", false);

					SetSetting("TEST_Spirometer", false);
					SetSetting("TEST_BodyReaction", false);
					SetSetting("TEST_VO2MAX", false);
					SetSetting("TEST_BodyComposition", false);

					SetSetting("TEST_NeuroReaction", false);
					SetSetting("TEST_ECG", false);

					SetSetting("TEST_METABOLIC", false);

					SetSetting("OPT_ShowQuestionnaire", false);
					SetSetting("OPT_BPManual", false);
					SetSetting("TEST_HRVCustomTest", false);
				}

				// Each per-type rule switches a flag off when that type's limit is zero or below,
				// when the used count has reached it, or when the permission is missing. For
				// example, limit 20 with 20 used turns it off, and 19 used leaves it on. Several
				// tests share a counter: PWV, ArterialVascular, DOPPLER and
				// CoronaryRespiratoryResponse use the vascular one; EEG, NeuroFeedbacks and
				// NeuroReaction use the neuro one.
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST) || CheckPermission(DTPermissions.TEST_HRVStressTest, 0) == 0)
				{
					SetSetting("TEST_HRVStressTest", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALITYTEST) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALITYTEST) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALITYTEST) || CheckPermission(DTPermissions.TEST_VitalityTest, 0) == 0)
				{
					SetSetting("TEST_VitalityTest", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) || CheckPermission(DTPermissions.TEST_HRVBiofeedback, 0) == 0)
				{
					SetSetting("TEST_HRVBiofeedback", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) || CheckPermission(DTPermissions.TEST_NeuroFeedbacks, 0) == 0)
				{
					SetSetting("TEST_NeuroFeedbacks", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) || CheckPermission(DTPermissions.TEST_PWV, 0) == 0)
				{
					SetSetting("TEST_PWV", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_ANS) || CheckPermission(DTPermissions.TEST_ANS, 0) == 0)
				{
					SetSetting("TEST_ANS", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY) || CheckPermission(DTPermissions.TEST_PhysicalActivity, 0) == 0)
				{
					SetSetting("TEST_PhysicalActivity", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) || CheckPermission(DTPermissions.TEST_VitalSign, 0) == 0)
				{
					SetSetting("TEST_VitalSign", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST) || CheckPermission(DTPermissions.TEST_HRVCustomTest, 0) == 0)
				{
					SetSetting("TEST_HRVCustomTest", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) || CheckPermission(DTPermissions.TEST_TrainingAssessment, 0) == 0)
				{
					SetSetting("TEST_TrainingAssessment", false);
				}
				// ExerciseReserve, like TrainingAssessment and NeuroMuscular below, is limited by
				// the training-assessment counter.
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) || CheckPermission(DTPermissions.TEST_ExerciseReserve, 0) == 0)
				{
					SetSetting("TEST_ExerciseReserve", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) || CheckPermission(DTPermissions.TEST_ArterialVascular, 0) == 0)
				{
					SetSetting("TEST_ArterialVascular", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) || CheckPermission(DTPermissions.TEST_DOPPLER, 0) == 0
					|| (collectOpt.DeviceType != DTHWType.HW10A && collectOpt.DeviceType != DTHWType.HW10C) || collectOpt.chDoppler == 0)
				{
					SetSetting("TEST_DOPPLER", false);
				}

				// Because && binds tighter than ||, this reads as (bioimpedance quota exhausted
				// and ANS quota exhausted) or (all three related permissions missing). A remaining
				// ANS quota therefore keeps bioimpedance available.
				if (((regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE)) && (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_ANS))) || CheckPermission(DTPermissions.TEST_BioImpedance, 0) == 0 && CheckPermission(DTPermissions.TEST_Sudomotor, 0) == 0 && CheckPermission(DTPermissions.TEST_QSART, 0) == 0)
				{
					SetSetting("TEST_BioImpedance", false);
				}

				// RemoteSessionTest is limited by the vital-sign counter, the same one VitalSign
				// uses.
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) || CheckPermission(DTPermissions.TEST_RemoteSessionTest, 0) == 0)
				{
					SetSetting("TEST_RemoteSessionTest", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) || CheckPermission(DTPermissions.TEST_EEG, 0) == 0)
				{
					SetSetting("TEST_EEG", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) || CheckPermission(DTPermissions.TEST_NeuroReaction, 0) == 0)
				{
					SetSetting("TEST_NeuroReaction", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_SLEEP) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_SLEEP) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_SLEEP) || CheckPermission(DTPermissions.TEST_SLEEP, 0) == 0)
				{
					SetSetting("TEST_SLEEP", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ECG) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ECG) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_ECG) || CheckPermission(DTPermissions.TEST_ECG, 0) == 0)
				{
					SetSetting("TEST_ECG", false);
				}

				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) || CheckPermission(DTPermissions.TEST_NeuroMuscular, 0) == 0)
				{
					SetSetting("TEST_NeuroMuscular", false);
				}
				if (regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= 0 || regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR) <= nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) || CheckPermission(DTPermissions.TEST_CoronaryRespiratoryResponse, 0) == 0)
				{
					SetSetting("TEST_CoronaryRespiratoryResponse", false);
				}
				// Spirometer, BodyReaction, VO2MAX, BodyComposition and METABOLIC have no counter
				// of their own and follow only the global limit and their permission.
				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest || CheckPermission(DTPermissions.TEST_Spirometer, 0) == 0)
				{
					SetSetting("TEST_Spirometer", false);
				}
				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest || CheckPermission(DTPermissions.TEST_BodyReaction, 0) == 0)
				{
					SetSetting("TEST_BodyReaction", false);
				}
				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest || CheckPermission(DTPermissions.TEST_VO2MAX, 0) == 0)
				{
					SetSetting("TEST_VO2MAX", false);
				}
				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest || CheckPermission(DTPermissions.TEST_BodyComposition, 0) == 0)
				{
					SetSetting("TEST_BodyComposition", false);
				}

				if (regData.MaxNbOfTest <= 0 || regData.MaxNbOfTest <= nbC.NbOfTest || CheckPermission(DTPermissions.TEST_METABOLIC, 0) == 0)
				{
					SetSetting("TEST_METABOLIC", false);
				}
				if (CheckPermission(DTPermissions.TEST_QUESTIONNAIRE, 0) == 0)
				{
					SetSetting("OPT_ShowQuestionnaire", false);
				}

				// The health risk flag is recomputed here for the registration branch, after the
				// stress and vitality flags may have been cleared by their quota rules.
				if (IsSetting("TEST_HRVStressTest") == false || IsSetting("TEST_VitalityTest") == false)
				{
					SetSetting("TEST_HRVHealthRisk", false);
				}
			}
			// A test chosen by the caller whose flag ended up off is refused. Unknown, and tests
			// missing from this list, always pass this gate. Refusal resets test to Unknown and
			// shows the re-register text with error 1.
			if ((test == DTTestType.HRVStressTest && IsSetting("TEST_HRVStressTest") == false) ||
				(test == DTTestType.VitalityTest && IsSetting("TEST_VitalityTest") == false) ||
				(test == DTTestType.HRVHealthRisk && IsSetting("TEST_HRVHealthRisk") == false) ||
				(test == DTTestType.PWV && IsSetting("TEST_PWV") == false) ||
				(test == DTTestType.ANS && IsSetting("TEST_ANS") == false) ||
				(test == DTTestType.PhysicalActivity && IsSetting("TEST_PhysicalActivity") == false) ||
				(test == DTTestType.HRVBiofeedback && IsSetting("TEST_HRVBiofeedback") == false) ||
				(test == DTTestType.NeuroFeedback && IsSetting("TEST_NeuroFeedbacks") == false) ||
				(test == DTTestType.HRVCustomTest && IsSetting("TEST_HRVCustomTest") == false) ||
				(test == DTTestType.VitalSign && IsSetting("TEST_VitalSign") == false) ||
				(test == DTTestType.TrainingAssessment && IsSetting("TEST_TrainingAssessment") == false) ||
				(test == DTTestType.ECG && IsSetting("TEST_ECG") == false) ||
				(test == DTTestType.ArterialVascular && IsSetting("TEST_ArterialVascular") == false) ||
				(test == DTTestType.DopplerVascular && IsSetting("TEST_DOPPLER") == false) ||
				(test == DTTestType.BioImpedance && IsSetting("TEST_BioImpedance") == false) ||
				(test == DTTestType.RemoteSessionTest && IsSetting("TEST_RemoteSessionTest") == false) ||
				(test == DTTestType.EEG && IsSetting("TEST_EEG") == false) ||
				(test == DTTestType.NeuroReaction && IsSetting("TEST_NeuroReaction") == false) ||
				(test == DTTestType.Sleep && IsSetting("TEST_SLEEP") == false) ||
				(test == DTTestType.ExerciseReserve && IsSetting("TEST_ExerciseReserve") == false)
			)
			{
				test = DTTestType.Unknown;
				errorString = GetText("The maximum number of measurement has been reached. Please reregister the application again.");
				error = 1;

				await CloseCollect();
				return -error;
			}

			// saveType 3 matches neither the online (2) nor the offline (1) case in GetDTSave. The
			// save class is then chosen from the cloud setting and onlineMode.
			collectOpt.saveType = 3;

			if (collectOpt.param != null)
			{
				collectOpt.param["measurementinfo"] = null;
				collectOpt.param["patientinfo"] = null;
				collectOpt.param["collectoptions"] = null;
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectSetUp()
		{
			string[] tempFiles = null;
			DTMeasurement measurement0 = null;

			// Before anything else, background task access is requested, any background collection
			// still running is stopped, and location access is requested.
			await DTCollectBackgroundTask.RequestBackgroundTaskAccessAsync(UICo);
			await DTCollectBackgroundTask.StopIfAny(UICo);
			await DTHWGPSConnect.EnableLocationRequest(UICo);

			// Only the first leftover temporary signal file is considered; any further files are
			// left untouched here.
			tempFiles = await DTCollectBroker.SignalsDataTempGetList();
			if (tempFiles != null && tempFiles.Length > 0)
			{
				var dialogResult0 = await DSMessageBox.Show(UICo, GetText("A previous measurement session has not been saved. Do you want to restore?") + " " + tempFiles[0],
						GetText("Warning"), DSDialogBoxButtons.YesNo);
				// Accepting the restore loads the file and, if it holds at least one non-null
				// signal, saves it through the normal single-measurement save path. The temporary
				// file is then deleted in either case and the session ends with -100, so DoCollect
				// stops without an error dialog.
				if (dialogResult0 == DSDialogBoxResult.OK || dialogResult0 == DSDialogBoxResult.Yes)
				{
					measurement0 = await DTCollectBroker.SignalsDataTempGet(tempFiles[0]);
					if (measurement0 != null && measurement0.signals != null && measurement0.signals.Count > 0 && measurement0.signals[0] != null)
					{
						measurements = new DSArrayListMeasurement();
						measurements.Add(measurement0);
						await DoCollectSave();
					}
					await DTCollectBroker.SignalsDataTempDelete(tempFiles[0]);
					await CloseCollect();
					return -100;
				}
				else if (tempFiles != null && tempFiles.Length > 0)
				{
					// Declining deletes the leftover file and the new session continues.
					await DTCollectBroker.SignalsDataTempDelete(tempFiles[0]);
				}
			}

			if (collectOpt.ConnectionType == DTHWConnectionType.BluetoothRF || collectOpt.ConnectionType == DTHWConnectionType.BluetoothLE)
			{
				// For Bluetooth classic or LE links, a negative result of the radio enable request
				// stops the session with the "radio is off" error.
				var b = await DTHWBluetoothLEConnect.EnableBluetoothRequest(UICo);
				if (b < 0)
				{
					errorString = GetText("Bluetooth radio is off. Please turn it on to continue.");
					error = 1;
					await CloseCollect();
					return -1;
				}
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> SetCollectOptions()
		{
			// The test-selection dialog appears only in real-time mode when no test was
			// preselected (its integer value is zero or below). Otherwise the preselected test is
			// copied into the options in the else branch.
			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_REAL_TIME && (Int32)test <= 0)
			{
				DTFrCoTestType collectOptFrame = new DTFrCoTestType();
				collectOptFrame.Settings = Settings;

				collectOptFrame.PatientInfo = patientinfo;
				collectOptFrame.MeasurementInfo = measurementinfo;

				// The device-specific narrowing of the dialog's flags must run before SetOptions
				// so that the dialog opens with the reduced choices and the device's default test.
				await ConfigCollectOptOtherFrame(collectOpt, collectOptHW2, collectOptFrame);

				await collectOptFrame.SetOptions(collectOpt);

				// Any result other than OK ends the session with -1 and no error message.
				if (await ShowDialogModalAsync(collectOptFrame, GetText("Data Input"), new DSSize(500, 540), false, false) != DSDialogBoxResult.OK)
				{
					await CloseCollect();
					return -1;
				}

				// GetOptions may return a different object than the one passed in, so every check
				// below works on the returned options.
				collectOpt = await collectOptFrame.GetOptions();

				// join collectOptHW2 into collectOpt
				if (collectOpt.test == DTTestType.BioImpedance && collectOpt.DeviceType != DTHWType.HW4 && collectOpt.DeviceType != DTHWType.HW4T && collectOpt.DeviceType != DTHWType.HW10T)
				{
					if (collectOptHW2 != null && collectOpt.DeviceType != collectOptHW2.DeviceType)
					{
						if (collectOptHW2.DeviceType == DTHWType.HW4 || collectOptHW2.DeviceType == DTHWType.HW4T || collectOptHW2.DeviceType == DTHWType.HW10T)
						{
							DTDOCollectOptBase collectOpt0 = collectOpt;
							collectOpt = collectOptHW2;
							collectOpt.test = collectOpt0.test;
							collectOpt.test1 = collectOpt0.test1;
							collectOpt.test2 = collectOpt0.test2;
							collectOpt.duration = collectOpt0.duration;
							collectOpt.questionnaire = collectOpt0.questionnaire;
							collectOpt.bp_manual = collectOpt0.bp_manual;
							collectOpt.saveType = collectOpt0.saveType;
							collectOpt.param = collectOpt0.param;
							collectOpt.DataTransferType = collectOpt0.DataTransferType;
						}
					}
				}
				// Neuro tests need an HW9N, so a secondary HW9N takes over when the primary is not
				// one.
				if (collectOpt.test == DTTestType.NeuroReaction || collectOpt.test == DTTestType.NeuroFeedback || collectOpt.test == DTTestType.EEG)
				{
					if (collectOpt.DeviceType != DTHWType.HW9N)
					{
						if (collectOptHW2 != null && collectOpt.DeviceType != collectOptHW2.DeviceType)
						{
							if (collectOptHW2.DeviceType == DTHWType.HW9N)
							{
								DTDOCollectOptBase collectOpt0 = collectOpt;
								collectOpt = collectOptHW2;
								collectOpt.test = collectOpt0.test;
								collectOpt.test1 = collectOpt0.test1;
								collectOpt.test2 = collectOpt0.test2;
								collectOpt.duration = collectOpt0.duration;
								collectOpt.questionnaire = collectOpt0.questionnaire;
								collectOpt.bp_manual = collectOpt0.bp_manual;
								collectOpt.saveType = collectOpt0.saveType;
								collectOpt.param = collectOpt0.param;
								collectOpt.DataTransferType = collectOpt0.DataTransferType;
							}
						}
					}
				}

				// HRV, ANS, PWV, ECG and vascular tests need an HW6C, HW6D, HW6T, HW10A or HW10C;
				// a secondary of those kinds takes over otherwise.
				if (collectOpt.test == DTTestType.ANS || collectOpt.test == DTTestType.PWV || collectOpt.test == DTTestType.HRVStressTest || collectOpt.test == DTTestType.VitalityTest || collectOpt.test == DTTestType.HRVHealthRisk
					 || collectOpt.test == DTTestType.HRVBiofeedback || collectOpt.test == DTTestType.ECG || collectOpt.test == DTTestType.ArterialVascular)
				{
					if (collectOpt.DeviceType != DTHWType.HW6C && collectOpt.DeviceType != DTHWType.HW6D && collectOpt.DeviceType != DTHWType.HW6T && collectOpt.DeviceType != DTHWType.HW10A && collectOpt.DeviceType != DTHWType.HW10C)
					{
						if (collectOptHW2 != null && collectOpt.DeviceType != collectOptHW2.DeviceType)
						{
							if (collectOptHW2.DeviceType == DTHWType.HW6C || collectOptHW2.DeviceType == DTHWType.HW6D || collectOptHW2.DeviceType == DTHWType.HW6T || collectOptHW2.DeviceType == DTHWType.HW10A || collectOptHW2.DeviceType == DTHWType.HW10C)
							{
								DTDOCollectOptBase collectOpt0 = collectOpt;
								collectOpt = collectOptHW2;
								collectOpt.test = collectOpt0.test;
								collectOpt.test1 = collectOpt0.test1;
								collectOpt.test2 = collectOpt0.test2;
								collectOpt.duration = collectOpt0.duration;
								collectOpt.questionnaire = collectOpt0.questionnaire;
								collectOpt.bp_manual = collectOpt0.bp_manual;
								collectOpt.saveType = collectOpt0.saveType;
								collectOpt.param = collectOpt0.param;
								collectOpt.DataTransferType = collectOpt0.DataTransferType;
							}
						}
					}
				}


				// ECG is checked again with a narrower rule. Example: primary HW6C, secondary
				// HW10A and test ECG pass the block above unchanged, but here HW6C is not HW6E or
				// HW10A, so the HW10A secondary becomes collectOpt.
				if (collectOpt.test == DTTestType.ECG)
				{
					if (collectOpt.DeviceType != DTHWType.HW6E && collectOpt.DeviceType != DTHWType.HW10A)
					{
						if (collectOptHW2 != null && collectOpt.DeviceType != collectOptHW2.DeviceType)
						{
							if (collectOptHW2.DeviceType == DTHWType.HW6E || collectOptHW2.DeviceType == DTHWType.HW10A)
							{
								DTDOCollectOptBase collectOpt0 = collectOpt;
								collectOpt = collectOptHW2;
								collectOpt.test = collectOpt0.test;
								collectOpt.test1 = collectOpt0.test1;
								collectOpt.test2 = collectOpt0.test2;
								collectOpt.duration = collectOpt0.duration;
								collectOpt.questionnaire = collectOpt0.questionnaire;
								collectOpt.bp_manual = collectOpt0.bp_manual;
								collectOpt.saveType = collectOpt0.saveType;
								collectOpt.param = collectOpt0.param;
								collectOpt.DataTransferType = collectOpt0.DataTransferType;
							}
						}
					}
				}

				// Per-device channel fix-ups: HW8 is set to 2 channels, HW3 to 32, and HW6T gets
				// BP channel 1 with a fixed BP type. In the HW4T/HW10T condition && binds first,
				// so HW4T always gets 2 bioimpedance channels, while HW10T gets them only when
				// DeviceType1 is neither 2 nor 4.
				if (collectOpt.DeviceType == DTHWType.HW8)
				{
					((DTDOCollectOptHW8)collectOpt).channels = 2;
				}
				else if (collectOpt.DeviceType == DTHWType.HW3)
				{
					((DTDOCollectOptHW3)collectOpt).channels = 32;
				}
				else if (collectOpt.DeviceType == DTHWType.HW4T || collectOpt.DeviceType == DTHWType.HW10T && collectOpt.DeviceType1 != 2 && collectOpt.DeviceType1 != 4)
				{
					collectOpt.chBioImpedance = 2;
				}
				else if (collectOpt.DeviceType == DTHWType.HW6T)
				{
					collectOpt.chBP = 1;
					collectOpt.chBPType = DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_DARNITSA;
				}

				// Patient and measurement data from the dialog are kept only when it produced
				// them, so earlier values survive a dialog that left them null.
				if (collectOptFrame.PatientInfo != null)
					patientinfo = collectOptFrame.PatientInfo;
				if (collectOptFrame.MeasurementInfo != null)
					measurementinfo = collectOptFrame.MeasurementInfo;

				collectOptFrame.Dispose();

				// These tests do not use the sub-selectors, so test1 and test2 are reset to 0
				// before they are copied back.
				if (collectOpt.test == DTTestType.HRVBiofeedback ||
					collectOpt.test == DTTestType.HRVCustomTest ||
					collectOpt.test == DTTestType.TrainingAssessment ||
					collectOpt.test == DTTestType.ExerciseReserve ||
					collectOpt.test == DTTestType.ECG ||
					collectOpt.test == DTTestType.ArterialVascular ||
					collectOpt.test == DTTestType.DopplerVascular ||
					collectOpt.test == DTTestType.NeuroReaction ||
					collectOpt.test == DTTestType.NeuroFeedback)
				{
					collectOpt.test1 = 0;
					collectOpt.test2 = 0;
				}

				// Bioimpedance keeps its sub-selector only for value 14, the two-device mode that
				// CreateConnections sets up.
				if (collectOpt.test == DTTestType.BioImpedance && collectOpt.test1 != 14)
				{
					collectOpt.test1 = 0;
					collectOpt.test2 = 0;
				}

				test = (DTTestType)collectOpt.test;
				test1 = collectOpt.test1;
				test2 = collectOpt.test2;
			}
			else
			{
				collectOpt.test = test;
				collectOpt.test1 = test1;
				collectOpt.test2 = test2;
			}
			// Here the field, not the DoCollect parameter, receives the final transfer type.
			DataTransferType = collectOpt.DataTransferType;

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> SetCollectOptions1()
		{
			// Runs the per-test option dialog when one applies. A null result means the user
			// cancelled or the custom test was incomplete, which ends the session with -1 and no
			// message.
			collectOpt = await SetCollectTest1Options(collectOpt, 1);
			if (collectOpt == null)
			{
				await CloseCollect();
				return -1;
			}

			test = (DTTestType)collectOpt.test;
			test1 = collectOpt.test1;
			test2 = collectOpt.test2;

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> CheckCollectOptions()
		{
			// Logs the session start and sends statistic 5 with the test and hardware values, both
			// URL-encoded as one param value. The log entry pairs with the "End" entry written by
			// DoCollectFinish.
			int iLogType = 1;
			string sLogOwner = "DTCollectManager";
			string sLogText = "Start";
			string sLogParam = "&param=" + DSConvert.UrlEncode("collect_test="
				+ ((Int32)test).ToString() + "&collect_test1=" + test1.ToString() + "&collect_test2=" + test2.ToString()
				+ "&collect_hw=" + ((Int32)collectOpt.DeviceType).ToString()
				+ "&collect_hw1=" + collectOpt.DeviceType1.ToString()
			);

			DSLog.Log(iLogType, sLogOwner, sLogText, sLogParam);

			var resX = await DTOnline.G(DSC).SendAppStat(5,
				"&param=" + DSConvert.UrlEncode("collect_test="
				+ ((Int32)test).ToString() + "&collect_test1=" + test1.ToString() + "&collect_test2=" + test2.ToString()
				+ "&collect_hw=" + ((Int32)collectOpt.DeviceType).ToString()
				+ "&collect_hw1=" + collectOpt.DeviceType1.ToString()
			));
			if (CheckPermission(DTPermissions.OPT_CHECK_IF_CLIENTCODE_ACTIVE, 0) > 0)
			{
				// With OPT_CHECK_IF_CLIENTCODE_ACTIVE granted, the statistics reply doubles as a
				// connectivity check: a null reply or one shorter than 2 characters stops the
				// session.
				if (resX == null || resX == "" || resX.Length < 2)
				{
					await ShowMsg(GetText("Internet Connection Error"), null);
					await CloseCollect();
					return -1;
				}
			}


			DTRegNBTests nbC = new DTRegNBTests();
			// Registration limits are checked again only outside cloud online mode or in the
			// offline fallback. In cloud online mode nbC stays a fresh, unused object.
			if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N").CompareTo("Y") != 0 || onlineMode == -1)
			{
				nbC = DTRegUtils.G(DSC).GetNBC();

				DTRegData regData = DTRegUtils.G(DSC).GetRegData();

				// These checks use a strictly greater comparison, so a count equal to its limit
				// passes here even though DoCollectInit's at-or-above rule would already have
				// switched that flag off. For example, an ANS limit of 20 fails here only from 21
				// used. A missing registration record always fails.
				if (regData == null ||
					((
					(test == DTTestType.HRVStressTest || test == DTTestType.VitalityTest || test == DTTestType.HRVHealthRisk ||
					 test == DTTestType.ANS || test == DTTestType.TrainingAssessment || test == DTTestType.ECG) && nbC.NbOfTest > regData.MaxNbOfTest)

					|| ((test == DTTestType.HRVStressTest || test == DTTestType.HRVHealthRisk) && nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST))
					|| ((test == DTTestType.VitalityTest || test == DTTestType.HRVHealthRisk) && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALITYTEST) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALITYTEST))
					|| (test == DTTestType.ANS && nbC.Nb(DTRegUtils.REG_TEST_TYPE_ANS) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS))

					|| (test == DTTestType.HRVBiofeedback && nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST))
					|| (test == DTTestType.NeuroFeedback && nbC.Nb(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK))

					|| (test == DTTestType.EEG && nbC.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO))

					|| (test == DTTestType.ECG && nbC.Nb(DTRegUtils.REG_TEST_TYPE_ECG) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_ECG))

					|| (test == DTTestType.NeuroReaction && nbC.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO))

					|| (test == DTTestType.PhysicalActivity && nbC.Nb(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY))
					|| (test == DTTestType.HRVCustomTest && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN))
					|| (test == DTTestType.RemoteSessionTest && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN))
					|| (test == DTTestType.Sleep && nbC.Nb(DTRegUtils.REG_TEST_TYPE_SLEEP) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_SLEEP))
					|| (test == DTTestType.VitalSign && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN))
					|| (test == DTTestType.TrainingAssessment && nbC.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT))
					|| (test == DTTestType.ExerciseReserve && nbC.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT))
					|| (test == DTTestType.BioImpedance && nbC.Nb(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE))
					|| (test == DTTestType.PWV && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR))
					|| ((test == DTTestType.ArterialVascular || test == DTTestType.DopplerVascular) && nbC.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) > regData.GetMaxNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR))

					))
				{
					errorString = GetText("The maximum number of measurement has been reached. Please reregister the application again.");
					error = 1;

					await CloseCollect();
					return -error;
				}
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> CreateConnections()
		{
			// Opens the primary links, then in real-time mode attaches optional or required
			// auxiliary devices for the selected test and adjusts channels and options. It returns
			// 1, -1 when the primary link fails, or -2 when a required auxiliary link (Doppler, or
			// the second bioimpedance device) fails.
			Int32 res = 0;

			// Index 0 uses the primary ConnectionType. On success GetConnection has also written
			// the serial number, protocol version and features into collectOpt for QHW devices.
			conn0 = await GetConnection(collectOpt, 0);
			if (conn0 == null)
			{
				error = -res;
				errorString = GetText("The software cannot connect to the hardware. Please check connection settings.");
			}

			Int32 deviceConnIndex2 = -1;

			if (conn0 == null)
			{
				await CloseCollect();
				return -1;
			}

			// HW10T units other than DeviceType1 2 or 4 use one link for both parts. The second
			// serial is derived by the literal replacements "04T"→"04U" and "10T"→"10U"; for
			// example "SN10T7" becomes "SN10U7". Other devices open a second link with index 1,
			// which returns null when ConnectionType2 is NA.
			if (collectOpt is DTDOCollectOptHW10T && (collectOpt.DeviceType1 != 2 && collectOpt.DeviceType1 != 4))
			{
				conn0B = conn0;
				((DTDOCollectOptQHW)collectOpt).hwSN2 = ((DTDOCollectOptQHW)collectOpt).hwSN?.Replace("04T","04U").Replace("10T","10U");
			}
			else conn0B = await GetConnection(collectOpt, 1, deviceConnIndex2);

			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_REAL_TIME)
			{
				if (test == DTTestType.ANS)
				{

					// The prepare time option is "2" when COLLECT_AB_PREPARE_TIME_CUSTOM is set;
					// otherwise it is "1" when COLLECT_AB_PREPARE_TIME_SHORT is set, which
					// defaults to "Y". With both off it is not set at all.
					if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_CUSTOM", "N")))
					{
						collectOpt.SetCollectOption("prepare_time_type", "2");
					}
					else if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_SHORT", "Y")))
					{
						collectOpt.SetCollectOption("prepare_time_type", "1");
					}

					if (CheckPermission(DTPermissions.TEST_BLOOD_PRESSURE, 0) > 0)
					{
						var collectOptBP = (DTDOBloodPressureCollectOptBase)GetAppContext().GetSessionAttribute("DTDOBloodPressureCollectOpt");
						// A device with a built-in BP channel (HW10, HW6T or HW7T options with
						// chBP > 0) is used directly. Otherwise a separate BP unit from the
						// session goes into slot 1, outside multi-device mode.
						if ((collectOpt is DTDOCollectOptHW10 || collectOpt is DTDOCollectOptHW6T || collectOpt is DTDOCollectOptHW7T) && collectOpt.chBP > 0)
						{
							// The BP type starts at one constant; HW10 units with DeviceType1
							// other than 2 use the other. UpdateDeviceTypeCh may then rewrite it,
							// and an INTERNAL result is mapped to COMPUTER.
							collectOpt.chBP = 1;
							collectOpt.chBPType = DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_DARNITSA;
							if (collectOpt is DTDOCollectOptHW10 && collectOpt.DeviceType1 != 2)
							{
								collectOpt.chBPType = DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_ANDUA767BT;
							}
							if (collectOpt is DTDOCollectOptHW10)
							{
								((DTDOCollectOptHW10)collectOpt).UpdateDeviceTypeCh();
								if (collectOpt.chBPType == DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_INTERNAL)
									collectOpt.chBPType = DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_COMPUTER;
							}

							int res1 = 0;
							IList<byte> data = null;
							DTQHWProtocol conn = null;
							// HW6T reads its BP sensor over the second link when it exists; all
							// other cases use the primary link. The temporary protocol object is
							// closed right after the single sensor query.
							if (collectOpt is DTDOCollectOptHW6T && conn0B != null)
								conn = new DTQHWProtocol(conn0B, conn0B?.GetDefaultDevice(), ((DTDOCollectOptQHW)collectOpt).hwProtocolVersion);
							else
								conn = new DTQHWProtocol(conn0, conn0?.GetDefaultDevice(), ((DTDOCollectOptQHW)collectOpt).hwProtocolVersion);

							byte sensorIndex = 1;
							(res1, data, _, _, _) = conn.csGetSensorValue(sensorIndex, 128, 100, 5);
							res = res1;

							conn.Close();

							// The warning is skipped for one specific CLIENT_CODE when the query
							// returned no data at all. Otherwise it appears when the data is
							// missing, empty or its first byte is zero or below. Either way the
							// session continues; the warning does not abort it.
							if (!(GetDTPropDataStr("CLIENT_CODE") == "5233666695") || (data != null && data.Count >= 1))
							{
								if (data == null || data.Count < 1 || data[0] <= 0)
								{
									string smsg = GetText("The software cannot connect to the Blood Pressure device.") + " " + GetText("Please check if AC adapter is plugged in to the device and to the power outlet.");
									string sTitle = GetText("Data Input Error Message");

									await ShowMsg((-res) + ": " + smsg, sTitle);
								}
							}

							// The BP type is handed to the collector as the "blood_pressure"
							// collect option.
							collectOpt.SetCollectOption("blood_pressure", collectOpt.chBPType.ToString());

							// A missing duration becomes 240 for the custom prepare time, 180 for
							// the short one (the default) and 240 otherwise, and 30 is always
							// added. Example: short mode gives 180 + 30 = 210; a preset 300
							// becomes 330.
							if (collectOpt.duration <= 0)
							{
								if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_CUSTOM", "N")))
								{
									collectOpt.duration = 240;
								}
								else if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_SHORT", "Y")))
								{
									collectOpt.duration = 180;
								}
								else collectOpt.duration = 240;
							}
							collectOpt.duration += 30;
						}
						else if (collectOptBP != null && collectOpt.IsMultiDeviceMode != DTTypes.YES)
						{
							collectOpt1 = collectOptBP;
							collectOpt1.test = collectOpt.test;
							collectOpt1.test1 = collectOpt.test1;
							collectOpt1.test2 = collectOpt.test2;
							collectOpt1.param = collectOpt.param;
							conn1 = await GetConnection(collectOpt1, 0);
							if (conn1 == null)
							{
								string smsg = GetText("The software cannot connect to the Blood Pressure device.") + " " + GetText("Please check connection settings.");
								string sTitle = GetText("Data Input Error Message");

								await ShowMsg((-res) + ": " + smsg, sTitle);
							}

							if (conn1 != null)
							{
								collectOpt.SetCollectOption("blood_pressure", "1");
								if (collectOpt.duration <= 0)
								{
									if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_CUSTOM", "N")))
									{
										collectOpt.duration = 240;
									}
									else if (DSConvert.ToBool(GetPropString("REGKEY", "", "COLLECT_AB_PREPARE_TIME_SHORT", "Y")))
									{
										collectOpt.duration = 180;
									}
									else collectOpt.duration = 240;
								}
								collectOpt.duration += 30;
								collectOpt1.duration = collectOpt.duration;
								collectOpt1.param = collectOpt.param;
							}
						}
					}
				}

				if (test == DTTestType.PhysicalActivity && collectOpt.IsMultiDeviceMode != DTTypes.YES)
				{
					// Physical activity runs with duration -1. The GPS device from the session is
					// optional: a failed link only shows a message and leaves the "gps" option
					// unset.
					collectOpt.duration = -1;

					var collectOptGPS = (DTDOGPSCollectOptBase)GetAppContext().GetSessionAttribute("DTDOGPSCollectOpt");
					if (collectOptGPS != null)
					{
						collectOpt1 = collectOptGPS;
						collectOpt1.test = collectOpt.test;
						collectOpt1.test1 = collectOpt.test1;
						collectOpt1.test2 = collectOpt.test2;
						collectOpt1.param = collectOpt.param;
						conn1 = await GetConnection(collectOpt1, 0);
						if (conn1 == null)
						{
							string smsg = GetText("The application cannot connect to the GPS.");
							string sTitle = GetText("Error Message");

							await ShowMsg((-res) + ": " + smsg, sTitle);
						}
						if (conn1 != null)
						{
							collectOpt.SetCollectOption("gps", "1");
							collectOpt1.param = collectOpt.param;
						}
					}

				}

				if (test == DTTestType.ExerciseReserve && collectOpt.IsMultiDeviceMode != DTTypes.YES && CheckPermission(DTPermissions.TEST_ExerciseReserve, 0) > 0)
				{
					// The exercise bike is optional in the same way; the "exercise_bike" option is
					// set only when slot 1 holds a link.
					var collectOptBike = (DTDOBikeCollectOptBase)GetAppContext().GetSessionAttribute("DTDOBikeCollectOpt");
					if (collectOptBike != null)
					{
						collectOpt1 = collectOptBike;
						collectOpt1.test = collectOpt.test;
						collectOpt1.test1 = collectOpt.test1;
						collectOpt1.test2 = collectOpt.test2;
						collectOpt1.param = collectOpt.param;
						conn1 = await GetConnection(collectOpt1, 0);
						if (conn1 == null)
						{
							string smsg = GetText("The software cannot connect to the Exercise Bike.") + " " + GetText("Please check connection settings.");
							string sTitle = GetText("Data Input Error Message");

							await ShowMsg((-res) + ": " + smsg, sTitle);
						}
					}
					if (conn1 != null)
					{
						collectOpt.SetCollectOption("exercise_bike", "1");
						collectOpt1.param = collectOpt.param;
					}
				}

				if (test == DTTestType.EEG || test == DTTestType.NeuroReaction || test == DTTestType.NeuroFeedback)
				{
					if (collectOpt.IsMultiDeviceMode != DTTypes.YES)
					{
						if (CheckPermission(DTPermissions.TEST_EEG, 0) > 0)
						{
							// The headphone notice is considered only when SoundOutMode is 0 or
							// below. When ModuleAvailability is null, the lifted comparison with 0
							// is false, so the whole block is skipped. Inside, the device must
							// lack SoundOut, offer TrigerIn, and have an evoked (auditory)
							// response requested in param; a product code of 16 or one specific
							// customer code also skips it.
							if (test == DTTestType.NeuroReaction && GetPropInt("REGKEY", "", "COLLECT_Neuro_SoundOutMode", 0) <= 0)
							{
								if (collectOpt.ModuleAvailability?.IndexOf("SoundOut") < 0)
								{
									if (collectOpt.ModuleAvailability?.IndexOf("TrigerIn") >= 0)
									{
										if (ToInt(collectOpt.param?["EvokedResponse"], 0) > 0 || ToInt(collectOpt.param?["EvokedResponseAuditory"], 0) > 0)
										{
											if (GetAppSettingInt("PRODUCT_CODE") != 16 && GetPropString("VAL", "", "CUSTOMER_CODE", null) != "5233666789")
											{
												string s1 = GetText("If you are using headphones, please connect them to the audio port of the EEG device.") + " (" + GetText("preferred") + ")" + "\n\n" + GetText("You can also use the speakers on your laptop as a secondary option.");

												string sTitle = GetText("Evoked Response") + " " + GetText("Test") + " (" + GetText("Auditory") + ")";
												await ShowMsg(s1, sTitle);

												// After the notice the device is queried again over
												// the primary link, and its feature string replaces
												// ModuleAvailability.
												var qhwConn = new DTQHWProtocol(conn0, conn0?.GetDefaultDevice(), ((DTDOCollectOptQHW)collectOpt).hwProtocolVersion);
												DTQHWProtocol.DTQHWDeviceInfo qhwInfo = await qhwConn.GetDeviceInfo(0);
												qhwConn.Close();

												collectOpt.ModuleAvailability = qhwInfo.features;
											}
										}
									}
								}
							}
							// SoundOutMode 1 from the property wins. Mode 2 is used when the
							// device reports SoundOut or the property asks for 2. In every other
							// case no SoundOutMode option is written.
							if (GetPropInt("REGKEY", "", "COLLECT_Neuro_SoundOutMode", 0) == 1)
							{
								collectOpt.SetCollectOption("SoundOutMode", "1");
							}
							else if (collectOpt.ModuleAvailability?.IndexOf("SoundOut") >= 0 || GetPropInt("REGKEY", "", "COLLECT_Neuro_SoundOutMode", 0) == 2)
							{
								collectOpt.SetCollectOption("SoundOutMode", "2");
							}
						}
					}
				}
				if (test == DTTestType.EEG || test == DTTestType.NeuroReaction)
				{
					if (collectOpt.IsMultiDeviceMode != DTTypes.YES)
					{
						if (CheckPermission(DTPermissions.TEST_EEG, 0) > 0)
						{
							// An optional photic stimulator for EEG and NeuroReaction goes into
							// slot 1. The "photic" option is set only when its link opens.
							var collectOptPhotic = (DTDOPhoticCollectOptBase)GetAppContext().GetSessionAttribute("DTDOPhoticCollectOpt");
							if (collectOptPhotic != null)
							{
								collectOpt1 = collectOptPhotic;
								collectOpt1.test = collectOpt.test;
								collectOpt1.test1 = collectOpt.test1;
								collectOpt1.test2 = collectOpt.test2;
								collectOpt1.param = collectOpt.param;
								conn1 = await GetConnection(collectOpt1, 0);
								if (conn1 == null)
								{
									string smsg = GetText("The software cannot connect to the") + " " + GetText("Photic Stimulator") + ". " + GetText("Please check connection settings.");
									string sTitle = GetText("Data Input Error Message");

									await ShowMsg((-res) + ": " + smsg, sTitle);
								}
							}
							if (conn1 != null)
							{
								collectOpt.SetCollectOption("photic", "1");
								collectOpt1.param = collectOpt.param;
							}
						}
					}
				}
				if (test == DTTestType.EEG || test == DTTestType.NeuroReaction)
				{
					if (collectOpt.IsMultiDeviceMode != DTTypes.YES)
					{
						if (CheckPermission(DTPermissions.TEST_EEG, 0) > 0)
						{
							// An optional camera for the same tests goes into slot 2. The "camera"
							// option is set only when conn2 is non-null.
							var collectOptCamera = (DTDOCameraCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCameraCollectOpt");
							if (collectOptCamera != null)
							{
								collectOpt2 = collectOptCamera;
								collectOpt2.test = collectOpt.test;
								collectOpt2.test1 = collectOpt.test1;
								collectOpt2.test2 = collectOpt.test2;
								collectOpt2.param = collectOpt.param;
								conn2 = await GetConnection(collectOpt2, 0);
								if (conn2 == null)
								{
									string smsg = GetText("The software cannot connect to the") + " " + GetText("Camera") + ". " + GetText("Please check connection settings.");
									string sTitle = GetText("Data Input Error Message");

									await ShowMsg((-res) + ": " + smsg, sTitle);
								}
							}
							if (conn2 != null)
							{
								collectOpt.SetCollectOption("camera", "1");
								collectOpt2.param = collectOpt.param;
							}
						}
					}
				}

				// The vascular and exercise tests use a built-in BP channel on HW10 or HW6T when
				// one exists. Otherwise a separate BP unit from the session goes into slot 2
				// rather than slot 1, because slot 1 may hold the bike or Doppler device.
				if (test == DTTestType.ExerciseReserve || test == DTTestType.ArterialVascular || test == DTTestType.DopplerVascular)
				{
					if ((CheckPermission(DTPermissions.TEST_BLOOD_PRESSURE, 0) > 0))
					{
						var collectOptBP = (DTDOBloodPressureCollectOptBase)GetAppContext().GetSessionAttribute("DTDOBloodPressureCollectOpt");
						if ((collectOpt is DTDOCollectOptHW10 || collectOpt is DTDOCollectOptHW6T) && collectOpt.chBP > 0)
						{
							IList<byte> data = null;
							DTQHWProtocol conn = null;
							if (collectOpt is DTDOCollectOptHW6T && conn0B != null)
								conn = new DTQHWProtocol(conn0B, conn0B?.GetDefaultDevice(), ((DTDOCollectOptQHW)collectOpt).hwProtocolVersion);
							else
								conn = new DTQHWProtocol(conn0, conn0?.GetDefaultDevice(), ((DTDOCollectOptQHW)collectOpt).hwProtocolVersion);

							byte sensorIndex = 1;
							(res, data, _, _, _) = conn.csGetSensorValue(sensorIndex, 128, 0, 5);
							conn.Close();

							if (data == null || data.Count < 1 || data[0] <= 0)
							{
								string smsg = GetText("The software cannot connect to the Blood Pressure device.") + " " + GetText("Please check if AC adapter is plugged in to the device and to the power outlet.");
								string sTitle = GetText("Data Input Error Message");

								await ShowMsg((-res) + ": " + smsg, sTitle);
							}

							if (collectOpt is DTDOCollectOptHW10)
							{
								((DTDOCollectOptHW10)collectOpt).UpdateDeviceTypeCh();

								// Arterial vascular with sub-selector 4 forces the BP type
								// constant regardless of what UpdateDeviceTypeCh chose.
								if (test == DTTestType.ArterialVascular && test1 == 4)
								{
									collectOpt.chBPType = DTDOCollectOptHW10.TEST_HW10_CHANNEL_BP_DARNITSA;
								}
							}

							collectOpt.SetCollectOption("blood_pressure", collectOpt.chBPType.ToString());
						}
						else if (collectOptBP != null && collectOpt.IsMultiDeviceMode != DTTypes.YES)
						{
							collectOpt2 = collectOptBP;
							collectOpt2.test = collectOpt.test;
							collectOpt2.test1 = collectOpt.test1;
							collectOpt2.test2 = collectOpt.test2;
							collectOpt2.param = collectOpt.param;
							conn2 = await GetConnection(collectOpt2, 0);
							if (conn2 == null)
							{
								string smsg = GetText("The software cannot connect to the Blood Pressure device.") + " " + GetText("Please check connection settings.");
								string sTitle = GetText("Data Input Error Message");

								await ShowMsg((-res) + ": " + smsg, sTitle);
							}
							if (conn2 != null)
							{
								collectOpt.SetCollectOption("blood_pressure", "1");
								collectOpt2.param = collectOpt.param;
							}
						}
					}
				}

				if (test == DTTestType.DopplerVascular && collectOpt.IsMultiDeviceMode != DTTypes.YES)
				{
					// Doppler applies to non-HW10 devices and to HW10 with exactly 8 channels.
					// When the Doppler option set exists but its link fails, the test cannot run,
					// so every link is closed and -2 is returned.
					if (CheckPermission(DTPermissions.TEST_DOPPLER, 0) > 0)
					{
						if (collectOpt is DTDOCollectOptHW10 == false || ((DTDOCollectOptHW10)collectOpt).channels == 8)
						{
							var collectOptDoppler = (DTDODopplerCollectOptBase)GetAppContext().GetSessionAttribute("DTDODopplerCollectOpt");
							if (collectOptDoppler != null)
							{
								collectOpt1 = collectOptDoppler;
								collectOpt1.test = collectOpt.test;
								collectOpt1.test1 = collectOpt.test1;
								collectOpt1.test2 = collectOpt.test2;
								collectOpt1.param = collectOpt.param;
								conn1 = await GetConnection(collectOpt1, 0);
								if (conn1 == null)
								{
									string smsg = GetText("The software cannot connect to the Doppler device.") + " " + GetText("Please check connection settings.");
									string sTitle = GetText("Data Input Error Message");

									await ShowMsg((-res) + ": " + smsg, sTitle);
								}
								if (conn1 != null)
								{
									collectOpt.SetCollectOption("doppler", "1");
									collectOpt1.param = collectOpt.param;
								}
								else
								{
									if (test == DTTestType.DopplerVascular)
									{
										await CloseConnections();
										await CloseCollect();
										return -2;
									}
								}
							}
						}
					}
				}
				// On HW10 or HW6T with a BP channel, tests outside this list get chBP 3 and BP
				// type 0, matching the existing note that BP goes into the ECG file.
				if (collectOpt is DTDOCollectOptHW10 || collectOpt is DTDOCollectOptHW6T)
				{
					if (collectOpt.chBP > 0)
					{
						if (test != DTTestType.ANS && test != DTTestType.ArterialVascular &&
							test != DTTestType.ExerciseReserve && test != DTTestType.DopplerVascular && 
							test != DTTestType.HRVCustomTest && test != DTTestType.TrainingAssessment
							)
						{
							collectOpt.chBP = 3; // Included in ECG file
							collectOpt.chBPType = 0;
						}
					}
				}
				if (test == DTTestType.BioImpedance)
				{
					if (collectOpt is DTDOCollectOptHW4 || collectOpt is DTDOCollectOptHW4T || collectOpt is DTDOCollectOptHW10T)
					{
						// The electrode and current checkboxes of the bioimpedance options become
						// collect options. The cast to the HW4 option type also covers HW4T and
						// HW10T options here.
						if (((DTDOCollectOptHW4)collectOpt).cbBioimpedanceElectrodes)
						{
							collectOpt.SetCollectOption("ElectrodeType", "2");
							collectOpt.SetCollectOption("BioimpedanceElectrodes", "2");
						}
						if (((DTDOCollectOptHW4)collectOpt).cbForehead)
						{
							collectOpt.SetCollectOption("ForeheadElectrodes", "1");
						}
						if (((DTDOCollectOptHW4)collectOpt).cbLowCurrent)
						{
							collectOpt.SetCollectOption("LowCurrent", "1");
						}

						// A failed calibration check only shows a warning; the session still
						// continues.
						if (!await DTCollectQHW4CalibrationData.CheckCalibrationData(((DTDOCollectOptHW4)collectOpt).hwSN))
						{
							string smsg = GetText("Invalid Calibration Data.");
							string sTitle = GetText("Data Input Error Message");
							await ShowMsg((-res) + ": " + smsg, sTitle);
						}

						// The second unit's calibration is checked only when a second serial is
						// known, for HW4T or for HW10T other than DeviceType1 2 or 4.
						if ((collectOpt is DTDOCollectOptHW4T || (collectOpt is DTDOCollectOptHW10T && collectOpt.DeviceType1 != 2 && collectOpt.DeviceType1 != 4)) && (((DTDOCollectOptHW4T)collectOpt).hwSN2 ?? "") != "")
						{
							if (!await DTCollectQHW4CalibrationData.CheckCalibrationData(((DTDOCollectOptHW4T)collectOpt).hwSN2))
							{
								string smsg = GetText("Invalid Calibration Data 2.") ?? "";
								string sTitle = GetText("Data Input Error Message") ?? "";
								await ShowMsg((-res) + ": " + smsg, sTitle);
							}
						}
					}
				}

				if (test == DTTestType.BioImpedance)
				{
					if (collectOpt is DTDOCollectOptHW4 || collectOpt is DTDOCollectOptHW4T)
					{

						// Sub-selector 14 pairs the bioimpedance device with the other configured
						// device. The auxiliary is whichever of collectOptHW2/collectOptHW1 is not
						// collectOpt; if both equal collectOpt it is null and nothing is attached.
						if (test1 == 14)
						{
							DTDOCollectOptBase collectOptHW2Aux = collectOptHW2;
							if (collectOpt == collectOptHW2Aux)
								collectOptHW2Aux = collectOptHW1;
							if (collectOpt == collectOptHW2Aux)
								collectOptHW2Aux = null;

							if (collectOptHW2Aux != null)
							{

								collectOpt1 = collectOptHW2Aux;
								collectOpt1.test = collectOpt.test;
								collectOpt1.test1 = collectOpt.test1;
								collectOpt1.test2 = collectOpt.test2;
								collectOpt1.param = collectOpt.param;
								conn1 = await GetConnection(collectOpt1, 0);
								if (conn1 == null)
								{
									string smsg = GetText("The software cannot connect to the hardware. Please check connection settings.");
									string sTitle = GetText("Data Input Error Message");

									await ShowMsg((-res) + ": " + smsg, sTitle);
								}

								// In this mode the second device is required, so a failed link
								// closes everything and returns -2.
								if (conn1 == null)
								{
									await CloseConnections();
									await CloseCollect();
									return -2;
								}

								collectOpt.SetCollectOption("bioimpedance", "1");
								collectOpt.SetCollectOption("hrv", "1");

								// The auxiliary device runs with the same param hashtable,
								// duration, questionnaire, BP, save and transfer settings as the
								// primary.
								collectOpt1.param = collectOpt.param;
								collectOpt1.duration = collectOpt.duration;
								collectOpt1.questionnaire = collectOpt.questionnaire;
								collectOpt1.bp_manual = collectOpt.bp_manual;
								collectOpt1.saveType = collectOpt.saveType;
								collectOpt1.DataTransferType = collectOpt.DataTransferType;

								if (collectOpt1 is DTDOCollectOptHW6D)
								{
									// An HW6D auxiliary takes its channel count from
									// HW6_CHANNEL_DEFAULT when that is positive. Otherwise one
									// specific CLIENT_CODE sets 2 channels, and any other client
									// code leaves the count unchanged.
									if (GetPropInt("REGKEY", "", "HW6_CHANNEL_DEFAULT", 0) > 0)
									{
										((DTDOCollectOptHW6D)collectOpt1).channels = (int)GetPropInt("REGKEY", "", "HW6_CHANNEL_DEFAULT", 0);
									}
									else if (GetDTPropDataStr("CLIENT_CODE") == "2456766437")
									{
										((DTDOCollectOptHW6D)collectOpt1).channels = 2;
									}
								}

								// When the primary is HW4 or HW4T, the slots are swapped so the
								// other device becomes collectOpt/conn0 and the HW4 unit moves to
								// slot 1, together with both B links. Example: collectOpt HW4T and
								// collectOpt1 HW6T become collectOpt HW6T and collectOpt1 HW4T.
								if (collectOpt.DeviceType == DTHWType.HW4 || collectOpt.DeviceType == DTHWType.HW4T)
								{
									DTDOCollectOptBase temp = collectOpt;
									collectOpt = collectOpt1;
									collectOpt1 = temp;

									DTHWConnect temp1 = conn0;
									conn0 = conn1;
									conn1 = temp1;

									temp1 = conn0B;
									conn0B = conn1B;
									conn1B = temp1;
								}

								// With an HW6T now primary, BP goes into the ECG file and its
								// second link is closed and dropped; exceptions during that close
								// are ignored.
								if (collectOpt.DeviceType == DTHWType.HW6T)
								{
									collectOpt.chBP = 3; // Included in ECG file
									collectOpt.chBPType = 0;

									if (conn0B != null)
									{
										try
										{
											await conn0B.Disconnect();
											await conn0B.UnInitialize();
										}
										catch (Exception e)
										{
										}

										conn0B = null;
									}
								}
								// With an HW4T auxiliary, chBioImpedance is set to 1 on the
								// primary options and the auxiliary's second link is closed and
								// dropped.
								if (collectOpt1.DeviceType == DTHWType.HW4T)
								{
									collectOpt.chBioImpedance = 1;

									if (conn1B != null)
									{
										try
										{
											await conn1B.Disconnect();
											await conn1B.UnInitialize();
										}
										catch (Exception e)
										{
										}
										conn1B = null;
									}
								}
							}
						}
					}
				}

				// Socket-server sleep sessions set chSleep to 1 for the setport command. Vital
				// sign, physical activity and remote sessions set it to 0, except in service mode.
				if (test == DTTestType.Sleep && collectOpt is DTDOCollectOptServerQSocket)
				{
					((DTDOCollectOptServerQSocket)collectOpt).chSleep = 1; // needed for setport command
				}
				else if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity || test == DTTestType.RemoteSessionTest)
				{
					if (collectOpt is DTDOCollectOptServerQSocket)
					{
						if(DTUtilsStatic.IsServiceMode() <= 0)
							((DTDOCollectOptServerQSocket)collectOpt).chSleep = 0; // needed for setport command
					}
				}
			}
			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> CloseConnections()
		{
			if (conn0 != null)
			{
				try
				{
					await conn0.Disconnect();
					await conn0.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn0 = null;
			}
			if (conn1 != null)
			{
				try
				{
					await conn1.Disconnect();
					await conn1.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn1 = null;
			}
			if (conn2 != null)
			{
				try
				{
					await conn2.Disconnect();
					await conn2.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn2 = null;
			}
			if (conn3 != null)
			{
				try
				{
					await conn3.Disconnect();
					await conn3.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn3 = null;
			}
			if (conn0B != null)
			{
				try
				{
					await conn0B.Disconnect();
					await conn0B.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn0B = null;
			}
			if (conn1B != null)
			{
				try
				{
					await conn1B.Disconnect();
					await conn1B.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn1B = null;
			}
			if (conn2B != null)
			{
				try
				{
					await conn2B.Disconnect();
					await conn2B.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn2B = null;
			}
			if (conn3B != null)
			{
				try
				{
					await conn3B.Disconnect();
					await conn3B.UnInitialize();
				}
				catch (Exception e)
				{
				}
				conn3B = null;
			}

			await DTCollectBackgroundTask.StopIfAny(UICo);

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> CloseCollect()
		{
			// Releases the session state. TestProcedure and param are detached from the main
			// collector's options before the collectors are disposed. Link references are only
			// dropped, not disconnected here, so steps that opened links call CloseConnections
			// first.
			measurements = null;
			measurement = null;

			patientinfo = null;
			measurementinfo = null;

			if (collect != null && collect.CollectOptions != null && collect.CollectOptions.TestProcedure != null)
				collect.CollectOptions.TestProcedure = null;
			if (collect != null && collect.CollectOptions != null && collect.CollectOptions.param != null)
				collect.CollectOptions.param = null;

			if (collect != null) collect.Dispose();
			collect = null;
			if (collect1 != null) collect1.Dispose();
			collect1 = null;
			if (collect2 != null) collect2.Dispose();
			collect2 = null;
			if (collect3 != null) collect3.Dispose();
			collect3 = null;

			conn0 = null;
			conn0B = null;
			conn1 = null;
			conn1B = null;
			conn2 = null;
			conn2B = null;
			conn3 = null;
			conn3B = null;

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> SetUpPatientProfile()
		{
			// The collectors take the patient of the new signals from param; the secondary
			// devices share this param.
			if (collectOpt.param == null) collectOpt.param = new DSHashtable();
			// patientinfo is null when no selection dialog ran or the dialog returned none; the
			// key is then stored with a null value.
			collectOpt.param["patientinfo"] = patientinfo;
			return 1;

		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectRealTimeInit()
		{
			// Builds one collector per filled slot through GetCollectOnlineObj. Slots 0 and 1 also
			// need non-null CollectOptions; slots 2 and 3 only need a collector. Any failure
			// closes links and state and returns -1.
			if (collectOpt?.DataTransferType == DTTypes.DATA_TRANSFER_REAL_TIME)
			{
				collect = await GetCollectOnlineObj(collectOpt, conn0, conn0B);
				if (collect == null || collect.CollectOptions == null)
				{
					await CloseConnections();
					await CloseCollect();
					return -1;
				}

				if (conn1 != null && collectOpt1 != null)
				{
					collect1 = await GetCollectOnlineObj(collectOpt1, conn1, conn1B);
					if (collect1 == null || collect1.CollectOptions == null)
					{
						await CloseConnections();
						await CloseCollect();
						return -1;
					}
				}
				if (conn2 != null && collectOpt2 != null)
				{
					collect2 = await GetCollectOnlineObj(collectOpt2, conn2, conn2B);
					if (collect2 == null)
					{
						await CloseConnections();
						await CloseCollect();
						return -1;
					}
				}

				if (conn3 != null && collectOpt3 != null)
				{
					collect3 = await GetCollectOnlineObj(collectOpt3, conn3, conn3B);
					if (collect3 == null)
					{
						await CloseConnections();
						await CloseCollect();
						return -1;
					}
				}

				// Clearing DBID and the measurement object marks the measurement info as new,
				// which is one of the conditions DoCollectSave uses to save directly.
				if (measurementinfo != null)
				{
					measurementinfo.DBID = "";
					measurementinfo.measurement_obj = null;
				}

				if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N").CompareTo("Y") != 0 || onlineMode == -1)
				{
					//only the following tests are consumed
					if (test == DTTestType.HRVBiofeedback || test == DTTestType.NeuroFeedback
							|| test == DTTestType.PhysicalActivity || test == DTTestType.HRVCustomTest
							|| test == DTTestType.VitalSign || test == DTTestType.RemoteSessionTest
							|| test == DTTestType.EEG || test == DTTestType.Sleep
						)
					{
						// Example: an EEG session with the neuro counter at 4 stores 5 through
						// SetNBC before collection starts. NeuroFeedback raises the biofeedback
						// counter, and RemoteSessionTest raises the vital-sign one.
						DTRegNBTests nbCTemp1 = DTRegUtils.G(DSC).GetNBC();
						if (test == DTTestType.HRVBiofeedback)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) + 1);
						}
						if (test == DTTestType.NeuroFeedback)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_HRV_BIOFEEDBACK) + 1);
						}
						if (test == DTTestType.EEG)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) + 1);
						}
						if (test == DTTestType.HRVCustomTest)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_HRV_CUSTOM_TEST) + 1);
						}
						if (test == DTTestType.VitalSign)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) + 1);
						}
						if (test == DTTestType.RemoteSessionTest)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALSIGN, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VITALSIGN) + 1);
						}
						if (test == DTTestType.Sleep)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_SLEEP, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_SLEEP) + 1);
						}
						if (test == DTTestType.ECG)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_ECG, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_ECG) + 1);
						}
						if (test == DTTestType.PhysicalActivity)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_PHYSICAL_ACTIVITY) + 1);
						}
						DTRegUtils.G(DSC).SetNBC(nbCTemp1);
					}
				}
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectRealTime()
		{
			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_REAL_TIME)
			{
				// Background execution stays enabled only while the collection frame is open and
				// is switched off again whether or not the frame threw.
				GetAppContext().BackgroundTaskEnable = true;

				try
				{
					string sTestName = GetDTUtils().GetTestName(collect.CollectOptions.test, collect.CollectOptions.test1);

					DTFrCollectFrameBase collectFrame;
					if (collect.CollectOptions.IsMultiDeviceMode == DTTypes.YES)
						collectFrame = new DTFrCollectFrame();
					else collectFrame = new DTFrCollectFrame();

					// The casts to DTCollectBase2 hold because GetCollectOnlineObj creates only
					// DTCollectBase2 collectors; empty slots stay null.
					collectFrame.Collect = (DTCollectBase2)collect;
					collectFrame.Collect1 = (DTCollectBase2)collect1;
					collectFrame.Collect2 = (DTCollectBase2)collect2;
					collectFrame.Collect3 = (DTCollectBase2)collect3;
					await collectFrame.ShowModalAsync(UICo, sTestName, null, true, true);

					collectFrame.Dispose();
				}
				catch (Exception error)
				{
					// A crash inside the frame is reported and turned into collector error 400
					// with status 4, so the finish step reports a failure instead of saving
					// partial data.
					DTUtilsStatic.SendExceptionError2("DTCollectManager.doCollect()", "", error, 1);
					collect.Error = 400;
					collect.SError = GetText("Internal Application Error") + " 1";
					collect.processStatus = 4;
				}

				GetAppContext().BackgroundTaskEnable = false;

				// A failed finish closes links and state here. DoCollect still shows the message
				// from the error fields that the finish step filled.
				int res = await DoCollectRealTimeFinish();
				if (res <= 0)
				{
					await CloseConnections();
					await CloseCollect();
					return res;
				}
			}


			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectRealTimeFinish()
		{
			if (collect == null)
				return -1;

			measurements = null;

			// Only the first failing collector is reported, main first, then slots 1..3 in order.
			// The main collector also counts as failed at status 4 with no error code;
			// GetCollectOnlineError then reports error 101/1 and returns -101.
			if (collect.Error > 0 || collect.ProcessStatus == 4)
			{
				int res = await GetCollectOnlineError(collect);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect1 != null && collect1.Error > 0)
			{
				int res = await GetCollectOnlineError(collect1);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect2 != null && collect2.Error > 0)
			{
				int res = await GetCollectOnlineError(collect2);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect3 != null && collect3.Error > 0)
			{
				int res = await GetCollectOnlineError(collect3);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect.ProcessStatus == 0)
			{
				// Convert the signals for each connection to measurement
				measurements = DTCollectBroker.GetSignalsFromDevices(collect.Devices, 2);

			}
			else measurements = null;

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectTransferInit()
		{
			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_AFTER_COLLECTION)
			{
				// Only SD card devices get a transfer object, so any other device fails here with
				// -1 after cleanup.
				collect = await GetCollectTransfetObj(collectOpt, conn0);
				if (collect == null)
				{
					await CloseConnections();
					await CloseCollect();
					return -1;
				}
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectTransfer()
		{
			if (collectOpt.DataTransferType == DTTypes.DATA_TRANSFER_AFTER_COLLECTION)
			{
				// Runs the transfer dialog on the main collector and then converts the results.
				// Failure closes links and state and returns the finish step's code.
				DTFrTransfer foCollectTransfer = new DTFrTransfer();
				foCollectTransfer.Collect = (DTTransferBase)collect;
				await foCollectTransfer.ShowModalAsync(UICo, null, null, true, false);
				foCollectTransfer.Dispose();

				int res = await DoCollectTransferFinish();
				if (res <= 0)
				{
					await CloseConnections();
					await CloseCollect();
					return res;
				}
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectTransferFinish()
		{
			measurements = null;

			// Same first-failure order as the real-time finish, but errors are mapped by
			// GetCollectTransferError, no statistic is sent, and the processing status is not
			// checked before the signals are converted in mode 1.
			if (collect.Error > 0)
			{
				int res = GetCollectTransferError(collect);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect1 != null && collect1.Error > 0)
			{
				int res = GetCollectTransferError(collect1);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect2 != null && collect2.Error > 0)
			{
				int res = GetCollectTransferError(collect2);
				if (res <= 0)
				{
					return res;
				}
			}
			else if (collect3 != null && collect3.Error > 0)
			{
				int res = GetCollectTransferError(collect3);
				if (res <= 0)
				{
					return res;
				}
			}
			else
			{
				// convert the signals for each connection to measurements
				measurements = DTCollectBroker.GetSignalsFromDevices(collect.Devices, 1);
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> DoCollectSave()
		{
			// An empty or null list closes everything and returns -1. Otherwise the session
			// context is cleared first, and then the measurement is either saved directly or
			// handed to the caller through the measurement field.
			if (measurements != null && measurements.Count > 0)
			{
				{
					MivoNexSessionContext c = GetAppSessionContext();
					if (c != null)
					{
						c.Clear();
					}
				}

				if (measurements.Count == 1 && measurements[0] != null)
				{
					if ((measurements[0].signals?.Count ?? 0) > 0)
					{
						// && binds tighter than ||, so this reads as (first signal present and no
						// file name and DBID empty or "0") or patient age 0. Example: age 0 is
						// saved directly even when a file name exists. A null patientinfo is not
						// guarded against in the age test.
						if (measurements[0].signals?[0] != null && ((measurements[0].measurementinfo.fileName ?? "") == "" && ((measurements[0].measurementinfo.DBID ?? "") == "" || (measurements[0].measurementinfo.DBID ?? "") == "0")) || measurements[0].patientinfo.age == 0 )
						{
							if (GetAppSettingInt("Cloud") > 0)
							{
								// In cloud builds, subscription accounts with measurement or
								// reporting subscriptions that are not expired, and accounts with
								// free reporting, mark the measurement for diagnosis reporting
								// before it is saved.
								if ((CheckPermission(DTUG.G_80_SubscriptionAccount, 0) > 0
											&&
									((CheckPermission(DTUG.G_360_Subscription_Measurements, 0) > 0)
										|| (CheckPermission(DTUG.G_361_Subscription_MeasurementReporting, 0) > 0)
										)
									&& CheckPermission(DTUG.GA_67_SubscriptionAccount_NotExpired, 0) > 0
									)
									|| CheckPermission(DTUG.G_363_Free_MeasurementReporting, 0) > 0
							)
									measurements[0].measurementinfo.reporting_type = (int)DTReportingType.ShowDiagnosis;
							}

							// onlineMode 0 is passed, so in cloud builds GetDTSave reconnects to
							// choose between online and offline saving.
							DTSave dtSave = await GetDTSave(collect, 0, saveMode);
							int res = -1;
							// This block requires Count == 1, so the loop runs once. res stays -1
							// when no save object exists, which is reported as -2.
							for (int i = 0; i < measurements.Count; i++)
							{

								// doPatientInfo is passed to Save as true unless both the last and
								// first names are non-empty.
								bool doPatientInfo = true;
								if (measurements != null && measurements.Count > i && measurements[i] != null)
								{
									if (measurements[i].patientinfo != null)
									{
										if ((measurements[i].patientinfo.lname ?? "") != "")
										{
											if ((measurements[i].patientinfo.fname ?? "") != "")
											{
												doPatientInfo = false;
											}
										}
									}
								}

								if (dtSave != null)
								{
									await SetProgressBar1(true, true);
									res = await dtSave.Save(measurements[i], collect, doPatientInfo);
									await SetProgressBar1(true, false);
								}
							}
							if (res <= 0)
							{
								await CloseConnections();
								await CloseCollect();
								return -2;
							}

							{
								// After a successful save, the temporary signal file keyed by the
								// measurement info is deleted, so DoCollectSetUp will not offer to
								// restore it.
								measurement = measurements[0];
								if (measurement != null && measurement.GetSize() > 0 && measurement.measurementinfo != null)
								{
									string skey = DTCollectBroker.GetSignalsDataTempKey(measurement.measurementinfo);
									await DTCollectBroker.SignalsDataTempDelete(skey);
								}
							}

							// For SD card transfers from a DTTransferQHW, the records on the
							// device are erased only after the save succeeded.
							if (collectOpt?.DataTransferType == DTTypes.DATA_TRANSFER_AFTER_COLLECTION && collect != null && collect is DTTransferQHW)
							{
								await ((DTTransferQHW)collect).EraceAllRecords();
							}

							return 1;
						}
					}
				}

				// Several measurements go to a chooser dialog; cancelling leaves measurement null
				// but still returns 1. A single measurement that did not meet the direct-save
				// condition is only handed over. Neither path calls Save in this method.
				if (measurements.Count > 1)
				{
					DTFrCollectedFiles foCollectedFiles = new DTFrCollectedFiles();
					await foCollectedFiles.SetCollect(collect);
					await foCollectedFiles.SetMeasurements(measurements);
					DSDialogBoxResult res = await foCollectedFiles.ShowModalAsync(UICo, null, null, true, false);
					if (res != DSDialogBoxResult.OK)
					{
						measurement = null;
					}
					else
					{
						measurement = (DTMeasurement)foCollectedFiles.CurrentMeasurement;
					}
					foCollectedFiles.Dispose();
				}
				else
				{
					measurement = measurements[0];
				}
			}
			else
			{
				await CloseConnections();
				await CloseCollect();

				return -1;
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<int> DoCollectFinish()
		{
			string s;
			// Links are closed before anything else, and the online connection is retried so the
			// counter branch below uses a fresh onlineMode.
			await CloseConnections();

			onlineMode = 0;
			if (GetAppSettingInt("Cloud") > 0)
			{
				onlineMode = await DTOnline.G(DSC).OnlineConnect1(true, UICo);
			}

			// Send Stats
			if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N").CompareTo("Y") != 0 || onlineMode == -1)
			{
				// Counters for tests that were not already consumed in DoCollectRealTimeInit are
				// raised only after a finished session. Example: HRVHealthRisk adds 1 to the
				// "tests" total and 1 to both the stress and vitality counters.
				if ((test == DTTestType.HRVStressTest ||
					test == DTTestType.VitalityTest ||
					test == DTTestType.HRVHealthRisk ||
					test == DTTestType.ANS ||
					test == DTTestType.PWV ||
					test == DTTestType.TrainingAssessment ||
					test == DTTestType.ExerciseReserve ||
					test == DTTestType.ArterialVascular ||
					test == DTTestType.ECG ||
					test == DTTestType.DopplerVascular ||

					test == DTTestType.BioImpedance ||
					test == DTTestType.NeuroReaction)
				)
				{
					DTRegNBTests nbCTemp1 = DTRegUtils.G(DSC).GetNBC();
					if (nbCTemp1 != null)
					{
						if (test == DTTestType.HRVStressTest ||
							test == DTTestType.VitalityTest ||
							test == DTTestType.HRVHealthRisk ||
							test == DTTestType.ANS ||
							test == DTTestType.PhysicalActivity ||
							test == DTTestType.PWV ||
							test == DTTestType.TrainingAssessment ||
							test == DTTestType.ExerciseReserve ||
							test == DTTestType.ECG ||
							test == DTTestType.ArterialVascular ||
							test == DTTestType.DopplerVascular ||
							test == DTTestType.BioImpedance ||
							test == DTTestType.NeuroReaction)
						{
							nbCTemp1.SetNbOfTest("tests", nbCTemp1.NbOfTest + 1);
						}
						if (test == DTTestType.HRVStressTest || test == DTTestType.HRVHealthRisk)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_HRV_STRESSTEST) + 1);
						}
						if (test == DTTestType.VitalityTest || test == DTTestType.HRVHealthRisk)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VITALITYTEST, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VITALITYTEST) + 1);
						}
						if (test == DTTestType.ANS)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_ANS, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_ANS) + 1);
						}
						if (test == DTTestType.BioImpedance)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_BIOIMPEDANCE) + 1);
						}
						if (test == DTTestType.PWV)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) + 1);
						}
						if (test == DTTestType.TrainingAssessment)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) + 1);
						}
						if (test == DTTestType.ExerciseReserve)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_TRAINING_ASSESSMENT) + 1);
						}
						if (test == DTTestType.ECG)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_ECG, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_ECG) + 1);
						}
						if (test == DTTestType.ArterialVascular)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) + 1);
						}
						if (test == DTTestType.DopplerVascular)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_VASCULAR, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_VASCULAR) + 1);
						}
						if (test == DTTestType.NeuroReaction || test == DTTestType.EEG)
						{
							nbCTemp1.SetNbOfTest(DTRegUtils.REG_TEST_TYPE_NEURO, nbCTemp1.Nb(DTRegUtils.REG_TEST_TYPE_NEURO) + 1);
						}
						DTRegUtils.G(DSC).SetNBC(nbCTemp1);
					}
				}
			}

			s = "";
			// Patient name, sex and age are appended to stemp as plain text; the whole string is
			// URL-encoded once when sent and logged.
			string stemp = "collect_test=" + ((Int32)test).ToString() + "&collect_test1=" + test1.ToString() + "&collect_test2=" + test2.ToString();
			if (collectOpt != null)
			{
				stemp += "&collect_hw=" + ((Int32)collectOpt.DeviceType).ToString()
					+ "&collect_hw1=" + collectOpt.DeviceType1.ToString()
					;
			}

			if (measurements != null && measurements.Count > 0)
			{
				if (measurements?[0] != null)
				{
					if (measurements?[0]?.signals != null)
					{
						if ((measurements?[0]?.signals?.Count ?? 0) > 0)
						{
							if (measurements?[0]?.signals?[0] != null)
							{
								if (measurements?[0]?.patientinfo != null)
								{
									stemp += "&fname=" + measurements[0].patientinfo.fname;
									stemp += "&lname=" + measurements[0].patientinfo.lname;
									stemp += "&sex=" + measurements[0].patientinfo.sex;
									stemp += "&age=" + measurements[0].patientinfo.age;
								}
							}
						}
					}
				}
			}

			if (collectOpt != null && collectOpt is DTDOCollectOptQHW)
			{
				stemp += "&collect_hw_sw=" + ((DTDOCollectOptQHW)collectOpt).hwSW;
				stemp += "&collect_hw_hw=" + ((DTDOCollectOptQHW)collectOpt).hwHW;
				stemp += "&collect_hw_sn=" + ((DTDOCollectOptQHW)collectOpt).hwSN;
				s += "&collect_hw_sn=" + DSConvert.UrlEncode(((DTDOCollectOptQHW)collectOpt).hwSN ?? "");
				// A non-empty serial is remembered in REGKEY, as HW_SN2 when collectOpt is the
				// secondary option object (as after a swap) and as HW_SN otherwise.
				if ((((DTDOCollectOptQHW)collectOpt).hwSN ?? "") != "" )
				{
					if (collectOpt == collectOptHW2)
					{
						GetAppContext().SetPropString("REGKEY", "", "HW_SN2", ((DTDOCollectOptQHW)collectOpt).hwSN);
					}
					else
					{
						GetAppContext().SetPropString("REGKEY", "", "HW_SN", ((DTDOCollectOptQHW)collectOpt).hwSN);
					}

				}
			}

			DSLog.Log(1, "DTCollectManager", "End", s + "&param=" + DSConvert.UrlEncode(stemp));
			// The end-of-session report uses statistic code 7, the same code DoCollect uses for a
			// failed save.
			await DTOnline.G(DSC).SendAppStat(7, s + "&param=" + DSConvert.UrlEncode(stemp));

			await SaveCollectLog(test, test1, test2, param, measurements);

			// The shared session state is released last, after the log entry has read test, param
			// and measurements.
			await CloseCollect();

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<int> SaveCollectLog(DTTestType test, int test1, int test2, DSHashtable param, DSArrayListMeasurement measurements)
		{
			// Builds one text line such as "Collect;  Test Type:<name>; Test:3; Test1:0; Test2:0;
			// Date:<now>;" and adds the patient name, birth date, gender and file name when the
			// first measurement has a first signal and patient data. Sex 1 is written as M, 2 as
			// F, anything else as blank.
			try
			{
				string s = "Collect;  Test Type:";
				s += GetDTUtils().GetTestName(test, test1);
				s += "; Test:" + ((Int32)test).ToString() + "; Test1:" + test1.ToString() + "; Test2:" + test2.ToString();


				s += "; Date:" + DateTime.Now.ToString() + ";";
				if (measurements != null)
				{
					if (measurements.Count > 0)
					{
						if (measurements[0] != null)
						{
							if (measurements[0].signals != null)
							{
								if (measurements[0].signals != null)
								{
									if (measurements[0].signals.Count > 0)
									{
										if (measurements[0].signals[0] != null)
										{
											if (measurements[0].patientinfo != null)
											{
												s += " Patient Name:" + measurements[0].patientinfo.fname + " " + measurements[0].patientinfo.lname + ";";
												if (measurements[0].patientinfo.birhtDate != null)
													s += " DOB:" + measurements[0].patientinfo.birhtDate.ToString() + ";";
												s += " Gender:";
												if (measurements[0].patientinfo.sex == 1)
												{
													s += "M";
												}
												else if (measurements[0].patientinfo.sex == 2)
												{
													s += "F";
												}
												else s += "";

												s += "; File:" + measurements[0].measurementinfo.fileName + ";";
											}
										}
									}
								}
							}
						}
					}
				}

				s += "\n";
				// The line, ending in a newline, goes to DTCollectLog.txt through SaveToLog. Any
				// exception while building or writing it makes the method return -1 without
				// rethrowing.
				return await GetDTUtils().SaveToLog("DTCollectLog.txt", s, 1);
			}//end try
			catch (Exception)
			{
			}
			return -1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DTSave> GetDTSave(DTCollectBase collect, int onlineMode, int sMode)
		{
			// Forwards to the static overload with this manager's UI context.
			return await GetDTSave(UICo, collect, onlineMode, sMode);
		}

		//-------------------------------------------------------------------------
		public static async Task<DTSave> GetDTSave(IDSUIContext UIC, DTCollectBase collect, int onlineMode, int sMode)
		{
			// The save class is chosen in this order: sMode 3 gives DTSave, saveType 2 gives
			// DTSaveOnline, saveType 1 gives DTSaveOffline, a cloud build decides by onlineMode,
			// and anything else gives DTSaveOffline. Example: a null collect, sMode 2, cloud on
			// and a reconnect result of -1 give DTSaveOffline with SaveMode 2.
			DTSave dtSave = null;

			if (sMode == 3)
			{
				dtSave = new DTSave(UIC);
			}
			else if (collect?.CollectOptions != null && collect.CollectOptions.saveType == 2)
			{
				dtSave = new DTSaveOnline(UIC);
			}
			else if (collect?.CollectOptions != null && collect.CollectOptions.saveType == 1)
			{
				dtSave = new DTSaveOffline(UIC);
			}
			else if (MivoNexContext.G(UIC).GetAppSettingInt("Cloud") > 0)
			{
				// Only an unknown mode (0) triggers a reconnect; a mode the caller already has is
				// used as given.
				if (onlineMode == 0)
					onlineMode = await DTOnline.G(UIC).OnlineConnect1(true, UIC);

				if (onlineMode == -1)
				{
					dtSave = new DTSaveOffline(UIC);
				}
				else
				{
					dtSave = new DTSaveOnline(UIC);
				}
			}
			else
			{
				dtSave = new DTSaveOffline(UIC);
			}

			dtSave.SaveMode = sMode;

			return dtSave;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DTHWConnect> GetConnection(DTDOCollectOptBase collectOpt, int deviceConnIndex = 0, int skip_conn_index = -1)
		{
			// Opens one hardware link for the options. Index 1 selects ConnectionType2, maps HW6T
			// to HW7T and gives HW4T DeviceType1 4. It returns null for NA or unsupported type and
			// device combinations, and on any failure; a partly opened link is disconnected before
			// null is returned.
			DTHWConnect conn = null;
			int res = 0;
			DTHWConnectionType collectConnType = collectOpt.ConnectionType;
			DTHWType device_type = collectOpt.DeviceType;
			int device_type1 = collectOpt.DeviceType1;

			if (deviceConnIndex == 1)
			{
				collectConnType = collectOpt.ConnectionType2;
				if (device_type == DTHWType.HW6T)
					device_type = DTHWType.HW7T;
				if (device_type == DTHWType.HW4T)
					device_type1 = 4;
			}

			if (collectConnType == DTHWConnectionType.NA)
				return null;

			try
			{
				// USB link types are routed through the Bluetooth RF branch.
				if (collectConnType == DTHWConnectionType.USB_FTDI || collectConnType == DTHWConnectionType.USB_MANUFACTURER)
				{
					collectConnType = DTHWConnectionType.BluetoothRF;
				}

				if (collectConnType == DTHWConnectionType.ComPort)
				{
					// A failed Initialize only sets res to -1; the port settings are still worked
					// out, but Connect is skipped below.
					conn = new DTHWCOMConnect();

					res = 0;
					try
					{
						res = await ((DTHWCOMConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
					}

					// Defaults are port 1 at 9600 baud, 8 data bits, no parity and 1 stop bit. QHW
					// options override port, baud and line control (index 1 uses commPort2).
					// Specific device option classes then override port and baud, and both BP
					// units use 2 stop bits.
					int commPort = 1;
					int baudRate = 9600;
					int parity = 0;
					int bit = 8;
					int stopBits = 1;
					int commPortDtrRts = 0;
					int commPortHandshake = 0;
					if (collectOpt is DTDOCollectOptQHW)
					{
						commPort = ((DTDOCollectOptQHW)collectOpt).commPort;
						baudRate = ((DTDOCollectOptQHW)collectOpt).baudRate;
						commPortDtrRts = ((DTDOCollectOptQHW)collectOpt).commPortDtrRts;
						commPortHandshake = ((DTDOCollectOptQHW)collectOpt).commPortHandshake;
					}
					if (deviceConnIndex == 1 && collectOpt is DTDOCollectOptQHW)
					{
						commPort = ((DTDOCollectOptQHW)collectOpt).commPort2;
					}

					if (device_type == DTHWType.MegaECG)
					{
						commPort = ((DTDOCollectOptHWMegaECG)collectOpt).commPort;
						baudRate = ((DTDOCollectOptHWMegaECG)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Zephyr)
					{
						commPort = ((DTDOCollectOptHWZephyr)collectOpt).commPort;
						baudRate = ((DTDOCollectOptHWZephyr)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Bike_Monark)
					{
						commPort = ((DTDOBikeCollectOptMonark)collectOpt).commPort;
						baudRate = ((DTDOBikeCollectOptMonark)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Bike_LodeBike)
					{
						commPort = ((DTDOBikeCollectOptLode)collectOpt).commPort;
						baudRate = ((DTDOBikeCollectOptLode)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Bike_LodeTreadmill)
					{
						commPort = ((DTDOBikeCollectOptLodeTreadmill)collectOpt).commPort;
						baudRate = ((DTDOBikeCollectOptLodeTreadmill)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Bike_Daum)
					{
						commPort = ((DTDOBikeCollectOptDaum)collectOpt).commPort;
						baudRate = ((DTDOBikeCollectOptDaum)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.Photic_PH22A || device_type == DTHWType.Photic_LifeLines)
					{
						commPort = ((DTDOPhoticCollectOptBase)collectOpt).commPort;
						baudRate = ((DTDOPhoticCollectOptBase)collectOpt).baudRate;
					}
					else if (device_type == DTHWType.BP_AND)
					{
						commPort = ((DTDOBloodPressureCollectOptANDUA767)collectOpt).commPort;
						baudRate = ((DTDOBloodPressureCollectOptANDUA767)collectOpt).baudRate;
						stopBits = 2;
					}
					else if (device_type == DTHWType.BP_Yahorng)
					{
						commPort = ((DTDOBloodPressureCollectOptYahorng)collectOpt).commPort;
						baudRate = ((DTDOBloodPressureCollectOptYahorng)collectOpt).baudRate;
						stopBits = 2;
					}

					// A QHW device without a configured port is auto-detected; a detection result
					// of zero or below leaves commPort unchanged.
					if (commPort <= 0 && collectOpt is DTDOCollectOptQHW)
					{
						int comPort2 = await DTQHWProtocol.AutoComDetect(device_type, device_type1);
						if (comPort2 > 0)
							commPort = comPort2;
					}

					if (res > 0)
					{
						IDTHWDevice connDevice = await ((DTHWCOMConnect)conn).Connect(commPort, baudRate,
							parity, bit, stopBits, commPortDtrRts, commPortHandshake);
						if (connDevice == null) res = -1;

						byte index = 0;
						// For QHW devices other than HW6A, the device info is read right after
						// connecting. Index 0 stores the serial, protocol version and features on
						// the options, index 1 stores only the second serial, and the device id
						// becomes the device's Code1.
						if (res > 0 && collectOpt is DTDOCollectOptQHW && device_type != DTHWType.HW6A)
						{
							var qhwConn = new DTQHWProtocol(conn, connDevice, "");
							DTQHWProtocol.DTQHWDeviceInfo qhwInfo = await qhwConn.GetDeviceInfo(index, device_type, device_type1);
							qhwInfo.comPort = commPort;

							connDevice.Code1 = qhwInfo.dID + "";

							if (deviceConnIndex == 0)
							{
								((DTDOCollectOptQHW)collectOpt).hwSN = qhwInfo.SN;
								((DTDOCollectOptQHW)collectOpt).hwProtocolVersion = qhwInfo.protocolVersion;
								collectOpt.ModuleAvailability = qhwInfo.features;
							}
							else if (deviceConnIndex == 1)
							{
								((DTDOCollectOptQHW)collectOpt).hwSN2 = qhwInfo.SN;
							}

							// When IsNewDeviceFirmware reports true, the device is released and a
							// firmware update over the same COM port is started. null is returned,
							// so the caller sees a failed connection.
							if (DTQHWProtocol.IsNewDeviceFirmware(qhwInfo, 2))
							{
								qhwConn.Close();
								await conn.DisconnectDevice(connDevice);
								res = -1;
								conn = null;

								await UpdateDeviceFirmware(qhwInfo, DTHWConnectionType.ComPort, 0, commPort);
								return null;
							}

							qhwConn.Close();
						}
					}

				}
				else if (collectConnType == DTHWConnectionType.WiFiHost)
				{
					conn = new DTHWWiFiHostConnect();

					res = 0;
					try
					{
						res = await ((DTHWWiFiHostConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
					}

					// The Wi-Fi address and port come only from QHW options; other option types
					// pass null and 0 to Connect.
					string ip_address = null;
					int ip_port = 0;
					if (collectOpt is DTDOCollectOptQHW)
					{
						ip_address = ((DTDOCollectOptQHW)collectOpt).wifi_ip_address;
						ip_port = ((DTDOCollectOptQHW)collectOpt).wifi_ip_port;
					}
					if (res > 0)
					{
						IDTHWDevice connDevice = await ((DTHWWiFiHostConnect)conn).Connect(ip_address, ip_port);
						if (connDevice == null) res = -1;

						byte index = 0;
						if (res > 0 && collectOpt is DTDOCollectOptQHW)
						{
							var qhwConn = new DTQHWProtocol(conn, connDevice, "");
							DTQHWProtocol.DTQHWDeviceInfo qhwInfo = await qhwConn.GetDeviceInfo(index, device_type, device_type1);
							qhwInfo.ip_address = ip_address;
							qhwInfo.ip_port = ip_port;

							connDevice.Code1 = qhwInfo.dID + "";

							if (deviceConnIndex == 0)
							{
								((DTDOCollectOptQHW)collectOpt).hwSN = qhwInfo.SN;
								((DTDOCollectOptQHW)collectOpt).hwProtocolVersion = qhwInfo.protocolVersion;
								collectOpt.ModuleAvailability = qhwInfo.features;
							}
							else if (deviceConnIndex == 1)
							{
								((DTDOCollectOptQHW)collectOpt).hwSN2 = qhwInfo.SN;
							}

							DTQHWProtocol.IsNewDeviceFirmware(qhwInfo, 2);

							qhwConn.Close();
						}
					}
				}
				else if (collectConnType == DTHWConnectionType.BluetoothRF)
				{
					// Bluetooth RF is accepted only for the MegaECG, Zephyr, HW6E, HW6C and HW6D
					// device types.
					if (device_type != DTHWType.MegaECG && device_type != DTHWType.Zephyr
						&& device_type != DTHWType.HW6E && device_type != DTHWType.HW6C && device_type != DTHWType.HW6D
					)
					{
						res = -1;
						return null;
					}

					try
					{
						conn = new DTHWBluetoothRFConnect();

						res = 0;
						try
						{
							res = await ((DTHWBluetoothRFConnect)conn).Initialize();
						}
						catch
						{
							res = -1;
						}

						// The device name is taken from the QHW options and overridden by the
						// MegaECG or Zephyr option classes when collectOpt is one of them.
						string devName = "";
						if (collectOpt is DTDOCollectOptQHW)
						{
							devName = ((DTDOCollectOptQHW)collectOpt).bluetoothDevName;
						}

						if (collectOpt is DTDOCollectOptHWMegaECG)
						{
							devName = ((DTDOCollectOptHWMegaECG)collectOpt).bluetoothDevName;
						}

						if (collectOpt is DTDOCollectOptHWZephyr)
						{
							devName = ((DTDOCollectOptHWZephyr)collectOpt).bluetoothDevName;
						}

						if (res > 0)
						{
							IDTHWDevice device = await ((DTHWBluetoothRFConnect)conn).Connect(devName);
							if (device == null) res = -1;
						}
					}
					catch
					{
						res = -1;
					}

				}
				else if (collectConnType == DTHWConnectionType.File)
				{
					res = -1;
					return null;
				}
				else if (collectConnType == DTHWConnectionType.DBServer)
				{
					// Database-server links need the ServerDB device type. An exception in
					// Initialize or Connect returns null at once, and a Connect result of zero or
					// below is cleaned up by the check after the branches.
					if (device_type != DTHWType.ServerDB)
					{
						res = -1;
						return null;
					}
					conn = new DTHWMultiDBConnect();
					res = 0;
					try
					{
						res = await ((DTHWMultiDBConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
						return null;
					}
					if (res >= 0)
					{
						try
						{
							res = await ((DTHWMultiDBConnect)conn).Connect(GetAppContext().GetOnlineDataAccess());
						}
						catch
						{
							res = -1;
							return null;
						}
					}

					((DTHWMultiDBConnect)conn).AutoPlay = 1;
					if (collectOpt.IsMultiDeviceMode == DTTypes.YES)
					{
						if (GetPropBool("REGKEY", "", "HWRemoteAutoPlay", "Y"))
						{
							((DTHWMultiDBConnect)conn).AutoPlay = 1;
						}
						else ((DTHWMultiDBConnect)conn).AutoPlay = 0;

						((DTHWMultiDBConnect)conn).AutoPlay = 2;
					}
				}
				else if (collectConnType == DTHWConnectionType.QSocketServer)
				{
					// Socket-server links follow the same pattern and need the ServerQSocket
					// device type.
					if (device_type != DTHWType.ServerQSocket)
					{
						res = -1;
						return null;
					}

					conn = new DTHWMultiQSocketConnect();
					res = 0;
					try
					{
						res = await ((DTHWMultiQSocketConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
						return null;
					}
					if (res >= 0)
					{
						try
						{
							res = await ((DTHWMultiQSocketConnect)conn).Connect(GetAppContext().GetOnlineDataAccess());
						}
						catch
						{
							res = -1;
							return null;
						}
					}

					((DTHWMultiQSocketConnect)conn).AutoPlay = 1;
					if (collectOpt.IsMultiDeviceMode == DTTypes.YES)
					{
						if (GetPropBool("REGKEY", "", "HWRemoteAutoPlay", "Y"))
						{
							((DTHWMultiQSocketConnect)conn).AutoPlay = 1;
						}
						else ((DTHWMultiQSocketConnect)conn).AutoPlay = 0;

						if (GetPropBool("REGKEY", "", "HWRemoteAutoRecord", "N"))
						{
							((DTHWMultiQSocketConnect)conn).AutoPlay = 3;
						}

					}
					((DTHWMultiQSocketConnect)conn).AutoPlay = 2;
				}
				else if (collectConnType == DTHWConnectionType.BluetoothLE)
				{
					// Bluetooth LE links need the BluetoothLEBelt device type; the service UUID
					// and device name come from the belt options, and the Connect result becomes
					// res.
					if (device_type != DTHWType.BluetoothLEBelt)
					{
						res = -1;
						return null;
					}

					res = 0;
					conn = new DTHWBluetoothLEConnect();
					try
					{
						res = await ((DTHWBluetoothLEConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
					}

					string servUUID = "";
					if (collectOpt is DTDOCollectOptHWBluetoothLEBelt)
					{
						servUUID = ((DTDOCollectOptHWBluetoothLEBelt)collectOpt).sServiceUUID;
					}

					string devName = "";
					if (collectOpt is DTDOCollectOptHWBluetoothLEBelt)
					{
						devName =((DTDOCollectOptHWBluetoothLEBelt)collectOpt).sDeviceName;
					}

					try
					{
						if (res > 0)
						{
							res = await ((DTHWBluetoothLEConnect)conn).Connect(UICo, servUUID, devName);

						}
					}
					catch (Exception e123)
					{
						res = -1;
					}
				}
				else if (collectConnType == DTHWConnectionType.Camera)
				{
					if (device_type != DTHWType.Camera_Generic || collectOpt is DTDOCameraCollectOptBase == false)
					{
						res = -1;
						return null;
					}

					res = -1;

					return null;
				}
				else if (collectConnType == DTHWConnectionType.GPS)
				{
					if (device_type != DTHWType.GPS)
					{
						res = -1;
						return null;
					}

					// The GPS link needs the GPS device type and runs Initialize, Connect and Open
					// in turn, each only when the previous step returned a positive value.
					res = 0;
					conn = new DTHWGPSConnect();
					try
					{
						res = await ((DTHWGPSConnect)conn).Initialize();
					}
					catch
					{
						res = -1;
					}

					if (res > 0)
					{
						res = await ((DTHWGPSConnect)conn).Connect();
					}
					if (res > 0)
					{
						res = await ((DTHWGPSConnect)conn).Open(UICo);
					}
				}
			}
			catch (Exception e)
			{
				// Any exception escaping the branches gives a null result.
				res = -1;
				conn = null;
			}

			// Any non-positive outcome with a link object still held disconnects and uninitializes
			// it, ignoring exceptions, so the caller never receives a half-open link.
			if (res <= 0)
			{
				if (conn != null)
				{
					try
					{
						await conn.Disconnect();
						await conn.UnInitialize();
					}
					catch (Exception e)
					{
					}
					conn = null;
				}
			}

			return conn;
		}

		/// <summary>
		/// Shows the progress bar, waits 2 seconds, runs the firmware update for the device id on a
		/// new thread through RunSyncNewThreadAsync, hides the bar and returns the update's result.
		/// </summary>
		public async Task<int> UpdateDeviceFirmware(DTQHWProtocol.DTQHWDeviceInfo di, DTHWConnectionType connectionType = DTHWConnectionType.USB_FTDI, int usbDeviceID = 0, int comPort = 0)
		{
			await SetProgressBar1(true, true);
			await DSAsyncHelper.SleepAsync(2000);
			int rrr = await DSAsyncHelper.RunSyncNewThreadAsync<int>(async () =>
			{
				return await DTQHWProtocol.UpdateDeviceFirmware(di.dID, connectionType, usbDeviceID, comPort);
			}
			);
			await SetProgressBar1(true, false);
			return rrr;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> ConfigCollectOptOtherFrame(DTDOCollectOptBase collectOpt, DTDOCollectOptBase collectOptHW2, DTFrCoTestType collectOptFrame)
		{
			// Narrows the dialog's flags by primary device type and sets that device's default
			// test. Some devices keep tests that a capable secondary device can run. SD card
			// transfer is then hidden for non-SD devices and, without a secondary, tests are
			// hidden for missing channels. The collected flags are pushed into the frame at the
			// end, and the method always returns 1.
			if (collectOpt.DeviceType == DTHWType.HW7)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
				collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("TEST_ECG", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);
				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);

				collectOptFrame.SetSetting("TEST_VitalSign", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				// HW7 and HW8 default to PWV.
				collectOpt.test = DTTestType.PWV;
			}
			else if (collectOpt.DeviceType == DTHWType.HW8)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_ECG", false);
				collectOptFrame.SetSetting("TEST_VitalSign", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);
				collectOpt.test = DTTestType.PWV;
			}
			else if (collectOpt.DeviceType == DTHWType.ServerDB)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);

				collectOptFrame.SetSetting("TEST_HRVStressTest", false);
				collectOptFrame.SetSetting("TEST_VitalityTest", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
				collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ECG", false);

				// Database-server devices run only real-time vital sign sessions.
				collectOpt.test = DTTestType.VitalSign;
				collectOpt.DataTransferType = DTTypes.DATA_TRANSFER_REAL_TIME;

				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
			}
			else if (collectOpt.DeviceType == DTHWType.HW3)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_VitalSign", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ECG", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);
				// HW3 defaults to the HRV stress test.
				collectOpt.test = DTTestType.HRVStressTest;
			}
			else if (collectOpt.DeviceType == DTHWType.HW4 || collectOpt.DeviceType == DTHWType.HW4T || collectOpt.DeviceType == DTHWType.HW10T)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				// The HW4 family keeps the HRV tests only when the secondary can run them.
				// Example: HW4T with an HW6C secondary keeps HRVStressTest, but ECG stays hidden
				// unless the secondary is an HW10A.
				if (collectOptHW2 == null || (collectOptHW2.DeviceType != DTHWType.HW6C && collectOptHW2.DeviceType != DTHWType.HW6D
							  && collectOptHW2.DeviceType != DTHWType.HW6T && collectOptHW2.DeviceType != DTHWType.HW10A && collectOptHW2.DeviceType != DTHWType.HW10C))
				{
					collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
					collectOptFrame.SetSetting("TEST_PWV", false);
					collectOptFrame.SetSetting("TEST_ANS", false);
					collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
					collectOptFrame.SetSetting("TEST_HRVStressTest", false);
					collectOptFrame.SetSetting("TEST_VitalityTest", false);
					collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
					collectOptFrame.SetSetting("TEST_VitalSign", false);
					collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
					collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				}
				if (collectOptHW2 == null || collectOptHW2.DeviceType != DTHWType.HW9N)
				{
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				}
				if (collectOptHW2 == null || collectOptHW2.DeviceType != DTHWType.HW10A)
				{
					collectOptFrame.SetSetting("TEST_ECG", false);
				}
				collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", true);
				// The HW4 family always defaults to bioimpedance, whatever the secondary device
				// is.
				collectOpt.test = DTTestType.BioImpedance;
			}
			else if (collectOpt.DeviceType == DTHWType.ServerQSocket)
			{
				// A socket server without a device serial is treated as multi-device monitoring
				// and forced to real-time vital sign without ECG. With a serial it runs as a
				// single device in VitalSign by default.
				if (collectOpt.ConnectionType == DTHWConnectionType.QSocketServer && (((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") == "")
				{
					collectOptFrame.SetSetting("TEST_ECG", false);
					collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
					if (collectOpt.chEEG <= 0)
						collectOptFrame.SetSetting("TEST_EEG", false);
					if (collectOpt.chSleep <= 0)
						collectOptFrame.SetSetting("TEST_SLEEP", false);

					collectOptFrame.SetSetting("TEST_HRVStressTest", false);
					collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
					collectOptFrame.SetSetting("TEST_PWV", false);
					collectOptFrame.SetSetting("TEST_ANS", false);
					collectOptFrame.SetSetting("TEST_VitalityTest", false);
					collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
					collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
					collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
					collectOptFrame.SetSetting("TEST_ArterialVascular", false);
					collectOptFrame.SetSetting("TEST_DOPPLER", false);
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
					collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
					collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
					collectOpt.test = DTTestType.VitalSign;
					collectOpt.DataTransferType = DTTypes.DATA_TRANSFER_REAL_TIME;

					collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
					((DTDOCollectOptServerQSocket)collectOpt).IsMultiDeviceMode = DTTypes.YES;
				}
				else
				{
					collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
					if (collectOpt.chEEG <= 0)
						collectOptFrame.SetSetting("TEST_EEG", false);
					if (collectOpt.chSleep <= 0)
						collectOptFrame.SetSetting("TEST_SLEEP", false);

					collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
					collectOptFrame.SetSetting("TEST_PWV", false);
					collectOptFrame.SetSetting("TEST_ANS", false);
					collectOptFrame.SetSetting("TEST_VitalityTest", false);
					collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
					collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
					collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
					collectOptFrame.SetSetting("TEST_ArterialVascular", false);
					collectOptFrame.SetSetting("TEST_DOPPLER", false);
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
					collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
					collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
					((DTDOCollectOptServerQSocket)collectOpt).IsMultiDeviceMode = DTTypes.NO;
					collectOpt.test = DTTestType.VitalSign;
				}

				collectOptFrame.SetSetting("OPT_ShowChannels", false);
			}
			else if (collectOpt.DeviceType == DTHWType.HW9A || collectOpt.DeviceType == DTHWType.HW9E)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
			}
			else if (collectOpt.DeviceType == DTHWType.HW9S2 || collectOpt.DeviceType == DTHWType.HW9S3)
			{
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
			}
			else if (collectOpt.DeviceType == DTHWType.HW9N)
			{
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				// Outside certification and service modes, HW9N also hides sleep, vital sign, ECG
				// and the stress test.
				if(DTUtilsStatic.IsCertificationMode() <= 0 && DTUtilsStatic.IsServiceMode() <= 0){
					collectOptFrame.SetSetting("TEST_SLEEP", false);
					collectOptFrame.SetSetting("TEST_VitalSign", false);
					collectOptFrame.SetSetting("TEST_ECG", false);
					collectOptFrame.SetSetting("TEST_HRVStressTest", false);
				}

				collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_VitalityTest", false);
				collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", true);
				// NeuroReaction becomes the HW9N default only when its permission returns exactly
				// 1; otherwise EEG is the default.
				if (CheckPermission(DTPermissions.TEST_NeuroReaction, 0) == 1)
				{
					collectOpt.test = DTTestType.NeuroReaction;
				}
				else
				{
					collectOpt.test = DTTestType.EEG;
				}

			}
			else if (collectOpt.DeviceType == DTHWType.HW6E)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				if (collectOptHW2 == null || (collectOptHW2.DeviceType != DTHWType.HW4 && collectOptHW2.DeviceType != DTHWType.HW4T))
				{
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
				}
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				// A Device_HW6E permission value of exactly 2 hides the HRV-based tests and ANS on
				// HW6E.
				if (CheckPermission("Device_HW6E", 0) == 2)
				{
					collectOptFrame.SetSetting("TEST_ANS", false);
					collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
					collectOptFrame.SetSetting("TEST_HRVStressTest", false);
					collectOptFrame.SetSetting("TEST_VitalityTest", false);
					collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
					collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
					collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
					collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
				}
				// ANS is the default only when USAMedical is set and the ANS permission returns
				// exactly 1; otherwise the stress test is the default.
				if (GetAppSettingInt("USAMedical") > 0 && CheckPermission(DTPermissions.TEST_ANS, 0) == 1)
				{
					collectOpt.test = DTTestType.ANS;
				}
				else
				{
					collectOpt.test = DTTestType.HRVStressTest;
				}
			}
			else if (collectOpt.DeviceType == DTHWType.HW6C || collectOpt.DeviceType == DTHWType.HW6D || collectOpt.DeviceType == DTHWType.HW6T)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				// Bioimpedance and NeuroReaction stay offered on HW6C, HW6D and HW6T only when the
				// secondary is an HW4/HW4T or an HW9N respectively.
				if (collectOptHW2 == null || (collectOptHW2.DeviceType != DTHWType.HW4 && collectOptHW2.DeviceType != DTHWType.HW4T))
				{
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
				}
				if (collectOptHW2 == null || (collectOptHW2.DeviceType != DTHWType.HW9N))
				{
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				}
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);

				if (GetAppSettingInt("USAMedical") > 0 && CheckPermission(DTPermissions.TEST_ANS, 0) == 1)
				{
					collectOpt.test = DTTestType.ANS;
				}
				else
				{
					collectOpt.test = DTTestType.HRVStressTest;
				}
			}
			else if (collectOpt.DeviceType == DTHWType.HW10A || collectOpt.DeviceType == DTHWType.HW10C)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				// HW10A and HW10C keep bioimpedance with an HW4, HW4T or HW10T secondary, and
				// NeuroReaction with an HW9N secondary.
				if (collectOptHW2 == null || (
					collectOptHW2.DeviceType != DTHWType.HW4 &&
					collectOptHW2.DeviceType != DTHWType.HW4T &&
					collectOptHW2.DeviceType != DTHWType.HW10T))
				{
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
				}
				if (collectOptHW2 == null || collectOptHW2.DeviceType != DTHWType.HW9N)
				{
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				}
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);

				if (GetAppSettingInt("USAMedical") > 0 && CheckPermission(DTPermissions.TEST_ANS, 0) == 1)
				{
					collectOpt.test = DTTestType.ANS;
				}
				else
				{
					collectOpt.test = DTTestType.HRVStressTest;
				}
			}
			else if (collectOpt.DeviceType == DTHWType.HW5 || collectOpt.DeviceType == DTHWType.HW6A)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("TEST_ECG", false);

				if (GetAppSettingInt("USAMedical") > 0 && CheckPermission(DTPermissions.TEST_ANS, 0) == 1)
				{
					collectOpt.test = DTTestType.ANS;
				}
				else
				{
					collectOpt.test = DTTestType.HRVStressTest;
				}
			}
			else if (collectOpt.DeviceType == DTHWType.MegaECG)
			{
				// MegaECG, Zephyr and BluetoothLEBelt default to the HRV stress test; Zephyr and
				// the belt also hide ECG, ANS and vital sign.
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
				collectOpt.test = DTTestType.HRVStressTest;
			}
			else if (collectOpt.DeviceType == DTHWType.Zephyr)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ECG", false);
				collectOptFrame.SetSetting("TEST_VitalSign", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);
				collectOpt.test = DTTestType.HRVStressTest;
			}
			else if (collectOpt.DeviceType == DTHWType.BluetoothLEBelt)
			{
				collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				collectOptFrame.SetSetting("TEST_PWV", false);
				collectOptFrame.SetSetting("TEST_ANS", false);
				collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
				collectOptFrame.SetSetting("TEST_HRVCustomTest", false);
				collectOptFrame.SetSetting("TEST_ECG", false);
				collectOptFrame.SetSetting("TEST_VitalSign", false);
				collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				collectOptFrame.SetSetting("TEST_DOPPLER", false);
				collectOptFrame.SetSetting("TEST_BioImpedance", false);
				collectOptFrame.SetSetting("TEST_RemoteSessionTest", false);
				collectOptFrame.SetSetting("TEST_EEG", false);
				collectOptFrame.SetSetting("TEST_SLEEP", false);
				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
				collectOptFrame.SetSetting("OPT_ShowChannels", false);
				collectOpt.test = DTTestType.HRVStressTest;
			}

			// SD card transfer is offered only when the primary device reports an SD card.
			if (collectOpt.IsSDCard != DTTypes.YES)
			{
				collectOptFrame.SetSetting("OPT_SDCardTransfer", false);
			}


			// With a secondary option set present, these channel checks are skipped, so tests that
			// the secondary device could supply stay visible.
			if (collectOptHW2 == null)
			{
				if (collectOpt.chECG <= 0)
				{
					collectOptFrame.SetSetting("TEST_ECG", false);
					collectOptFrame.SetSetting("TEST_ANS", false);
				}

				if (collectOpt.chEEG <= 0)
				{
					collectOptFrame.SetSetting("TEST_EEG", false);
					collectOptFrame.SetSetting("TEST_NeuroFeedbacks", false);
				}

				if (collectOpt.chDoppler <= 0)
				{
					collectOptFrame.SetSetting("TEST_DOPPLER", false);
				}

				if (collectOpt.chPPG <= 0)
				{
					collectOptFrame.SetSetting("TEST_PWV", false);
					collectOptFrame.SetSetting("TEST_ArterialVascular", false);
				}

				if (collectOpt.chBioImpedance <= 0)
				{
					collectOptFrame.SetSetting("TEST_BioImpedance", false);
				}

				if (collectOpt.chEEG <= 0)
				{
					collectOptFrame.SetSetting("TEST_NeuroReaction", false);
				}

				// The HRV family needs at least one of the RR, ECG or PPG channels; it is hidden
				// only when all three counts are zero or below.
				if (collectOpt.chRR <= 0 && collectOpt.chECG <= 0 && collectOpt.chPPG <= 0)
				{
					collectOptFrame.SetSetting("TEST_HRVHealthRisk", false);
					collectOptFrame.SetSetting("TEST_HRVStressTest", false);
					collectOptFrame.SetSetting("TEST_VitalityTest", false);
					collectOptFrame.SetSetting("TEST_TrainingAssessment", false);
					collectOptFrame.SetSetting("TEST_ExerciseReserve", false);
					collectOptFrame.SetSetting("TEST_HRVBiofeedback", false);
					collectOptFrame.SetSetting("TEST_PhysicalActivity", false);
				}
			}

			collectOptFrame.SetSettings(collectOptFrame.Settings);


			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DTCollectBase2> GetCollectOnlineObj(DTDOCollectOptBase collectOpt, DTHWConnect conn, DTHWConnect connB)
		{
			// Maps the device type to a collector class. An unlisted device type returns null,
			// which DoCollectRealTimeInit treats as a failure. HW6C uses DTCollectHW5 only when
			// the USB connection check returns a positive value; otherwise it uses DTCollectQHW
			// like the other HW6 types.
			DTCollectBase2 collect = null;
			if (collectOpt.DeviceType == DTHWType.HW5)
			{
				collect = new DTCollectQHW(DSC, conn, collectOpt);

			}
			else if (collectOpt.DeviceType == DTHWType.HW6A)
			{
				collect = new DTCollectHW5(DSC, conn, collectOpt);

			}
			else if (collectOpt.DeviceType == DTHWType.HW6E ||
					   collectOpt.DeviceType == DTHWType.HW6C
					 || collectOpt.DeviceType == DTHWType.HW6D || collectOpt.DeviceType == DTHWType.HW6T)
			{
				bool isUsbConnection = collectOpt.DeviceType == DTHWType.HW6C;
				if (isUsbConnection) isUsbConnection = await DTHW5Protocol.CheckUSBConnection(conn) > 0;
				if (isUsbConnection)
				{
					collect = new DTCollectHW5(DSC, conn, collectOpt);
				}
				else
				{
					collect = new DTCollectQHW(DSC, conn, collectOpt);

					// Telemonitoring tests with HWRemoteAutoSendSocketServer enabled get a flag in
					// param, creating the param table if it is missing.
					if (DTQHWChannelTools.IsTelemonitoringTest(collectOpt.test) && GetPropBool("REGKEY", "", "HWRemoteAutoSendSocketServer", "N"))
					{
						if (collectOpt.param == null) collectOpt.param = new DSHashtable();
						collectOpt.param["HWRemoteAutoSendSocketServer"] = "1";
					}

					if (collectOpt.DeviceType == DTHWType.HW6T)
					{
						// HW6T gets its second link as the collector's conn2; without that link
						// the BP channel is turned off.
						collect.conn2 = connB;

						if (connB == null)
						{
							// no bp
							collectOpt.chBP = 0;
						}
					}
				}
			}
			else if (collectOpt.DeviceType == DTHWType.HW10A || collectOpt.DeviceType == DTHWType.HW10C)
			{
				collect = new DTCollectQHW(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.HW4 || collectOpt.DeviceType == DTHWType.HW4T || collectOpt.DeviceType == DTHWType.HW10T)
			{
				// The HW4 family uses DTCollectQHW4. The T variants attach the second link,
				// dropping to one bioimpedance channel without it, and the channel count is passed
				// on as a collect option.
				collect = new DTCollectQHW4(DSC, conn, collectOpt);
				if (collectOpt.DeviceType == DTHWType.HW4T || collectOpt.DeviceType == DTHWType.HW10T)
				{
					collect.conn2 = connB;
					if (connB == null)
					{
						collectOpt.chBioImpedance = 1;
					}
				}
				collectOpt.SetCollectOption("chBioImpedance", collectOpt.chBioImpedance.ToString());

				((DTCollectQHW4)collect).SetCalibrationData(await DTCollectQHW4CalibrationData.Load((((DTDOCollectOptHW4)collectOpt).hwSN)));

				// Calibration is loaded by serial number; when none is found the collector is told
				// through the calibration option value "-1". The T variants also load a second
				// calibration by the second serial.
				if (((DTCollectQHW4)collect).CalibrationData == null)
				{
					collectOpt.SetCollectOption("calibration", "-1");
				}

				if (collectOpt.DeviceType == DTHWType.HW4T || collectOpt.DeviceType == DTHWType.HW10T)
				{
					((DTCollectQHW4)collect).SetCalibrationData2(await DTCollectQHW4CalibrationData.Load((((DTDOCollectOptHW4)collectOpt).hwSN2)));
				}

			}
			else if (collectOpt.DeviceType == DTHWType.HW9A || collectOpt.DeviceType == DTHWType.HW9S2
				|| collectOpt.DeviceType == DTHWType.HW9E || collectOpt.DeviceType == DTHWType.HW9S3
				 || collectOpt.DeviceType == DTHWType.HW9N)
			{
				collect = new DTCollectQHW(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.HW7)
			{
				collect = new DTCollectQHW(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.HW3)
			{
				collect = new DTCollectHW3(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.HW8)
			{
				collect = new DTCollectHW5(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.ServerDB)
			{
				// Server collectors take their behaviour from REGKEY properties, with defaults "N"
				// for the flags, 0 for the patient profile type and 900 for the maximum data
				// length.
				collect = new DTCollectMultiDB(DSC, conn, collectOpt);
				((DTCollectMultiDB)collect).PauseIfBackground = (GetPropString("REGKEY", "", "HWRemotePauseIfBackground", "N") ?? "") == "Y";
			}
			else if (collectOpt.DeviceType == DTHWType.ServerQSocket)
			{
				collect = new DTCollectMultiQSocket(DSC, conn, collectOpt);

				((DTCollectMultiQSocket)collect).CheckHeartRate = (GetPropString("REGKEY", "", "HWRemoteAutoSendWebServerHeartRateCheck", "N") ?? "") == "Y";
				((DTCollectMultiQSocket)collect).PatientProfileType = (int)(GetPropInt("REGKEY", "", "HWRemotePatientProfileType", 0));
				((DTCollectMultiQSocket)collect).PauseIfBackground = (GetPropString("REGKEY", "", "HWRemotePauseIfBackground", "N") ?? "") == "Y";
				((DTCollectMultiQSocket)collect).MaxDataLenght = (int)(GetPropInt("REGKEY", "", "HWRemoteMaxDataLenght", 900));

			}
			else if (collectOpt.DeviceType == DTHWType.BluetoothLEBelt)
			{
				collect = new DTCollectHWBluetoothLEBelt(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.MegaECG)
			{
				collect = new DTCollectHWMegaECG(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.Zephyr)
			{
				collect = new DTCollectHWZephyr(DSC, conn, collectOpt);
			}
			else if (collectOpt.DeviceType == DTHWType.GPS)
			{
				collect = new DTCollectGPS(DSC, conn, collectOpt);
			}

			return collect;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DTTransferBase> GetCollectTransfetObj(DTDOCollectOptBase collectOpt, DTHWConnect conn)
		{
			DTTransferBase collect = null;
			// Only SD card devices can transfer, and only HW5 has a transfer class. The servers
			// and every other device type yield null.
			if (collectOpt.IsSDCard != DTTypes.YES)
			{
				return null;
			}
			if (collectOpt.DeviceType == DTHWType.HW5)
			{
				collect = new DTTransferQHW(DSC, conn, collectOpt);

			}
			else if (collectOpt.DeviceType == DTHWType.ServerDB)
			{
				return null;
			}
			else if (collectOpt.DeviceType == DTHWType.ServerQSocket)
			{
				return null;

			}
			return collect;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<Int32> GetCollectOnlineError(DTCollectBase collect)
		{
			// A collector with a positive error sends statistic 11 with the error pair and
			// hardware details. The code is then mapped to text: 101 gives the timeout text, 200
			// the too-short text, and others the generic input message, with SError appended.
			// Example: Error 200 with SError "x" sets "The Data is too short. x" and returns -200.
			if (collect == null) return -1;

			if(collect.Error > 0)
			{
				string s = "";
				string stemp = "collect_test=" + ((Int32)test).ToString() + "&collect_test1=" + test1.ToString() + "&collect_test2=" + test2.ToString();
				if (collect != null)
				{
					stemp += "&error=" + collect.Error.ToString() + "_" + collect.Error1.ToString();
				}
				if (collectOpt != null)
				{
					stemp += "&collect_hw=" + ((Int32)collectOpt.DeviceType).ToString() + "&collect_hw1=" + collectOpt.DeviceType1;
				}

				if (collectOpt != null && collectOpt is DTDOCollectOptQHW)
				{
					stemp += "&collect_hw_sw=" + ((DTDOCollectOptQHW)collectOpt).hwSW;
					stemp += "&collect_hw_hw=" + ((DTDOCollectOptQHW)collectOpt).hwHW;
					stemp += "&collect_hw_sn=" + ((DTDOCollectOptQHW)collectOpt).hwSN;
					s += "&collect_hw_sn=" + DSConvert.UrlEncode(((DTDOCollectOptQHW)collectOpt).hwSN ?? "");
				}
				await DTOnline.G(DSC).SendAppStat(11, s + "&param=" + DSConvert.UrlEncode(stemp));
			}

			if (collect.Error == 101)
			{
				errorString = GetText("Computer is not receiving response from the hardware or connection time out. Check the hardware is plugged in properly.");

				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}

				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error == 200)
			{
				errorString = GetText("The Data is too short.");

				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}

				error = collect.Error;
				error1 = collect.Error1;
				
				return -error;
			}
			else if (collect.Error == 107)
			{
				errorString = GetText("Data Input Error Message");

				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}

				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error >= 1000)
			{
				errorString = GetText("Data Input Error Message");

				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}

				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error > 0)
			{
				errorString = GetText("Data Input Error Message");

				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}

				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.ProcessStatus == 4)
			{
				errorString = GetText("Data Input Error Message");
				error = 101;
				error1 = 1;
				return -error;
			}


			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual int GetCollectTransferError(DTCollectBase collect)
		{

			// Same mapping as the online case but without a statistic or a status check. Codes of
			// 1000 and above use "Communication Error." and other positive codes use "Data Input
			// Error.". A collector without an error returns 1.
			if (collect.Error == 101)
			{
				errorString = GetText("Computer is not receiving response from the hardware or connection time out. Check the hardware is plugged in properly.");
				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}
				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error == 200)
			{
				errorString = GetText("The Data is too short.");
				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}
				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error >= 1000)
			{
				errorString = GetText("Communication Error.");
				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}
				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}
			else if (collect.Error > 0)
			{
				errorString = GetText("Data Input Error.");
				if (collect.SError != null && collect.SError != "")
				{
					errorString += " " + collect.SError;
				}
				error = collect.Error;
				error1 = collect.Error1;
				return -error;
			}

			return 1;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DTDOCollectOptBase> SetCollectTest1Options(DTDOCollectOptBase collectOpt, int type)
		{
			// Only type 1 does anything. The stress test is fixed at 180 seconds. Per-test dialogs
			// appear only when test1 is zero or below, so a preselected sub-test skips them.
			// Cancelling any dialog returns null, and each accepted dialog's options replace
			// collectOpt for the checks that follow.
			if (collectOpt == null) return null;

			if (type == 1)
			{
				if (collectOpt.test == DTTestType.HRVStressTest)
				{
					collectOpt.duration = 180;
				}

				if (collectOpt.test == DTTestType.ECG && collectOpt.test1 <= 0)
				{
					DTFrCoECG frCoECG = new DTFrCoECG();
					await frCoECG.SetOptions(collectOpt);
					if (await ShowDialogModalAsync(frCoECG, GetText("Data Input") + " - " + GetText("Options"), new DSSize(300, 280), false, false) != DSDialogBoxResult.OK)
					{
						return null;
					}
					collectOpt = await frCoECG.GetOptions();
					frCoECG.Dispose();
				}

				if (collectOpt.test == DTTestType.HRVBiofeedback && collectOpt.test1 <= 0)
				{
					DTFrCoHRVBiofeedback frCoRelax = new DTFrCoHRVBiofeedback();
					await frCoRelax.SetOptions(collectOpt);
					if (await ShowDialogModalAsync(frCoRelax, GetText("Data Input") + " - " + GetText("HRV") + " " + GetText("Biofeedback"), new DSSize(300, 280), false, false) != DSDialogBoxResult.OK)
					{
						return null;
					}
					collectOpt = await frCoRelax.GetOptions();
					frCoRelax.Dispose();
				}

				if (collectOpt.test == DTTestType.HRVCustomTest && collectOpt.test1 <= 0)
				{
					DTFrCoTestProcedure frCoTestProcedure = new DTFrCoTestProcedure();
					await frCoTestProcedure.SetOptions(collectOpt);
					if (await ShowDialogModalAsync(frCoTestProcedure, GetText("Data Input") + " - " + GetText("Custom Test"), new DSSize(300, 280), false, false) != DSDialogBoxResult.OK)
					{
						return null;
					}
					collectOpt = await frCoTestProcedure.GetOptions();
					frCoTestProcedure.Dispose();

					// A custom test must come back with a positive sub-test and a test procedure,
					// otherwise null is returned and the session is cancelled.
					if (collectOpt.test1 <= 0 || collectOpt.TestProcedure == null)
					{
						return null;
					}
				}

				if (collectOpt.test == DTTestType.TrainingAssessment && collectOpt.test1 <= 0)
				{
					DTFrCoTrainingAssessment frCoTrainingAssessment = new DTFrCoTrainingAssessment();
					await frCoTrainingAssessment.SetOptions(collectOpt);
					if (await ShowDialogModalAsync(frCoTrainingAssessment, GetText("Training Assessment"), new DSSize(300, 380), false, false) != DSDialogBoxResult.OK)
					{
						return null;
					}
					collectOpt = await frCoTrainingAssessment.GetOptions();
					frCoTrainingAssessment.Dispose();
				}
			}

			return collectOpt;
		}

		//-------------------------------------------------------------------------
		public virtual async Task<DSDialogBoxResult> ShowDialogModalAsync(DSDialogBox view, string title = null, DSSize size = null, bool resizable = false, bool maximized = false)
		{
			// This implementation passes only the UI context to the view; the title, size and
			// window flags are available to overrides.
			return await view.ShowModalAsync(UICo);
		}

		//-------------------------------------------------------------------------
		public virtual async Task SetProgressBar1(bool @global, bool enable, bool disable_ui = true, int i = -1, int total = -1)
		{
			// Forwards to the shared progress bar helper on this manager's UI context.
			await DSUIHelper.SetProgressBar2(UICo, @global, enable, disable_ui, i, total);
		}

		//-------------------------------------------------------------------------
		public DSHashtable Settings
		{
			get
			{
				return settings;
			}
			set
			{
				settings = value;
			}
		}

		//-------------------------------------------------------------------------
		public void SetSetting(string key, bool value)
		{
			// Creates the table on first use and stores true as 1 and false as 0.
			if (settings == null) settings = new DSHashtable();
			if (value == true) settings[key] = 1;
			else settings[key] = 0;
		}

		//-------------------------------------------------------------------------
		public bool IsSetting(string key)
		{
			// An absent table or key counts as enabled, so a test is allowed unless a flag for it
			// was explicitly written. A stored value is converted with DSConvert.ToBool.
			if (settings == null || settings[key] == null)
				return true;

			return DSConvert.ToBool(settings[key]);
		}

		//-------------------------------------------------------------------------
		public DTCollectManager Collect
		{
			// Reads and writes the static shared instance, not this object, so assigning it
			// changes what G returns.
			get { return dtCollect; }
			set { dtCollect = value; }
		}

		//---------------------------------------------------------------------------
		public int SaveMode
		{
			get
			{
				// Exposes the save mode that DoCollectSave hands to GetDTSave.
				return this.saveMode;
			}
			set
			{
				this.saveMode = value;
			}
		}


	}

}
