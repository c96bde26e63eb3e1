/*
 * Loads stored settings and session state into a property grid and, when Save is pressed, writes
 * the edited values back. SetOptions builds the shared properties object, adds rows gated by app
 * settings and permissions, and binds it to pgProperties. SaveOptions reads that same object, so
 * it depends on SetOptions having run. Saving writes each value under REGKEY and mirrors language
 * and units into the session. It then builds a new collection-options object for the chosen
 * hardware type and stores it as the DTDOCollectOpt session attribute, which SetOptions reads on
 * the next load, and finally calls Settings.Save.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Comm;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Mobile.DA.Collect;
using RBClient = GALRALIX.Mobile.Lib2.Net.DSRawBTClient;


namespace GALRALIX.DT.Lib2.UI.Settings
{
	public partial class DTFrSettings : DTViewBase
	{
		/// <summary>
		/// Shared between SetOptions, which replaces it with a fresh instance on every load, and
		/// SaveOptions, which reads it after editing; the initializer keeps it non-null before the
		/// first load.
		/// </summary>
		protected DTPropertyGridData properties = new DTPropertyGridData();
		public DTFrSettings(IDSContext context) : base(context)
		{
			InitializeComponent();
			// Set to true in both constructors, so the condition in OnStart always holds and every
			// start re-wires the button and reloads the grid from storage, dropping edits that
			// were not saved.
			IgnoreIsLoadedOnStart = true;
		}
		
		public DTFrSettings()
		{
			InitializeComponent();
			IgnoreIsLoadedOnStart = true;
		}
		
		public override async ValueTask OnStart(EventArgs e)
		{
			await base.OnStart(e);
			Title = GetText("Settings");
			
			bOK.Text = GetText("Save");
			if (IsViewLoaded < DTViewLoaded.START || IgnoreIsLoadedOnStart)
			{
				// Removing the handler before adding it keeps a single subscription even though
				// this block runs on every start; without it each revisit would make one click run
				// SaveOptions once more.
				bOK.Clicked -= bOK_Clicked;
				bOK.Clicked += bOK_Clicked;
				await SetOptions();
								
				// Set only after SetOptions completes, so the flag reaches START once the grid has
				// been bound.
				IsViewLoaded = DTViewLoaded.START;
			}
		}
			
		/// <summary>
		/// SaveOptions returns 1 on every path, so its result carries nothing and is dropped here.
		/// </summary>
		private async  void bOK_Clicked(object sender, EventArgs e)
		{
			await SaveOptions();
		}
		
		public virtual async Task<int> SetOptions()
		{
			// A new instance on each call, so entries and row specs from an earlier load don't
			// pile up; SaveOptions reads whichever instance this call leaves in the field.
			properties = new DTPropertyGridData();
			// Stored values are strings; "1" is the default when the key is missing, and ToInt is
			// given 0 as its fallback. SaveOptions writes LANGUAGE as the chosen combo key, for
			// example "37", so it parses back to the same entry.
			properties["LANGUAGE"] = ToInt(GetPropString("REGKEY", "", "LANGUAGE", "1"), 0);
			// UNITS is kept as 1 or 0 in storage while its grid row below is typed bool;
			// SaveOptions turns it back into 1 or 0 with DSConvert.ToBool.
			properties["UNITS"] = ToInt(GetPropString("REGKEY", "", "UNITS", "1"), 0);
			
			// With no options object in the session yet, a default is chosen by the same rules
			// SaveOptions uses when HW_TYPE is 0: PRODUCT_TYPE 4 or 10 gives the socket server,
			// MobileApp above 0 the LE belt, anything else HW6D. Keep the two in step.
			DTDOCollectOptBase opt = (DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOpt");
			if (opt == null)
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 10)
				{
					opt = new DTDOCollectOptServerQSocket();
				}
				else if (GetAppSettingInt("MobileApp") > 0)
				{
					opt = new DTDOCollectOptHWBluetoothLEBelt();
				}
				else
				{
					opt = new DTDOCollectOptHW6D();
				}
			}
			properties["HW_TYPE"] = (int)(opt.DeviceType);
			int power = 1;
			// The filter comes from the session object when it is a DTDOCollectOptQHW, because
			// SaveOptions stores it there; for other option types it falls back to the
			// HW_HW_FILTERINGPOWER key with default "1".
			if (opt is DTDOCollectOptQHW)
			{
				power = ((DTDOCollectOptQHW)opt).PowerFilter;
			}
			else
			{
				power = ToInt(GetPropString("REGKEY", "", "HW_HW_FILTERINGPOWER", "1"), 0);
			}
			properties["HW_HW_FILTERINGPOWER"] = power;
			properties["HW_TYPE1"] = opt.DeviceType1;
			
			// Default "N" leaves auto send off when the key was never saved; SaveOptions writes Y
			// or N.
			if (GetPropBool("REGKEY", "", "HWRemoteAutoSendWebServer", "N"))
			{
				properties["HWRemoteAutoSendWebServer"] = true;
			}
			else
			{
				properties["HWRemoteAutoSendWebServer"] = false;
			}
			// Rate defaults to 20 seconds and level to 4; a stored rate of 10000 matches the N/A
			// entry of the combo built below.
			properties["HWRemoteRefreshRate"] = ToInt(GetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHRATE", "20"), 0);
			properties["HWRemoteRefreshLevel"] = ToInt(GetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHLEVEL", "4"), 0);
			
			
			if (GetPropBool("REGKEY", "", "HWRemoteAutoSendSocketServer", "N"))
			{
				properties["HWRemoteAutoSendSocketServer"] = true;
			}
			else
			{
				properties["HWRemoteAutoSendSocketServer"] = false;
			}
			// GPS and pause-if-background are stored by SaveOptions as Y or N, so they are read
			// back as flags.
			properties["HW_HWREMOTE_GPS"] = GetPropBool("REGKEY", "", "HW_HWREMOTE_GPS", "1");
			properties["HWRemotePauseIfBackground"] = GetPropBool("REGKEY", "", "HWRemotePauseIfBackground", "1");
			
			// SaveOptions writes this key as "1" or "0", and the default "0" leaves the smooth
			// trace off.
			if (GetPropBool("REGKEY", "", "CollectUIRefreshDelay", "0"))
			{
				properties["CollectUIRefreshDelay"] = true;
			}else
			{
				properties["CollectUIRefreshDelay"] = false;
			}
			
			
			GetAppContext().GetOnlineDataAccess();
			
			// Combo keys are the language ids stored under LANGUAGE; the names are shown as
			// written here, not passed through GetText.
			DSHashtable hash = new DSHashtable();
					
			hash[1] = "English";
			hash[37] = "Russian";
			hash[3] = "French";
			hash[16] = "Dutch";
			hash[5] = "Español";
			hash[4] = "Deutsch";
			hash[9] = "Bulgarian";
			hash[11] = "Chinese (simplified)";
			hash[12] = "Chinese (traditional)";
			hash[29] = "Japanese";
			hash[39] = "Slovak";
			hash[44] = "Turkish";
			hash[28] = "Italian";
			hash[35] = "Portuguese";
			hash[30] = "Korean";
			
			// The key string binds the row to the properties entry loaded above, and the hash
			// supplies the ComboBox entries.
			properties.Properties.Add(new DTPropertyGridSpec(GetText("Language"), typeof(int), GetText("General"), GetText(""), 20, "LANGUAGE", false, "ComboBox", null, hash, null));
			
			
			
			properties.Properties.Add(new DTPropertyGridSpec(GetText("Units") + " - " + GetText("English / Imperial"), typeof(bool), GetText("General"), GetText(""), true, "UNITS", false, null, null, null, null));
			
			// Hardware choices are keyed by the DTHWType value cast to int, which SaveOptions
			// casts back; a type is listed only when its permission check is above 0, so the list
			// can end up empty.
			hash = new DSHashtable();
			
			if (CheckPermission("Device_HW6E") > 0)
            {
				hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6E] = "HW6E";
            }
			
			if (CheckPermission("Device_HW6C") > 0)
            {
				hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C] = "HW6C";
            }
			
			if (CheckPermission("Device_HW6D") > 0)
            {
				hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D] = "HW6D";
            }
			
			if (CheckPermission("Device_Mega_ECG") > 0)
            {
				hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.MegaECG] = "Mega ECG Bluetooth";
            }
			
			// Server sources are offered only to telemonitoring or sleep clients; any one HW9
			// variant or the socket server permission is enough to list SocketServer.
			if (GetAppSettingInt("TelemonitoringClient") > 0 || GetAppSettingInt("SleepClient") > 0)
            {
				
				if (CheckPermission("Device_HW9A") > 0 || CheckPermission("Device_HW9S2")>0 || CheckPermission("Device_HW9E")>0 || CheckPermission("Device_HW9S3")>0|| CheckPermission("Device_HW9N")>0 || CheckPermission("Device_ServerQSocket")>0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket] = "SocketServer";
				}
				if (CheckPermission("Device_ServerDB")>0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB] = "WebServer";
				}
            }
			
			// Both branches add the same two belts behind Device_Bluetooth_HR. They are offered
			// with the sport heart-rate permission, or without it when TelemonitoringClient is 0
			// or less, so a telemonitoring client lacking that permission sees neither belt.
			if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_Sport_208_HeartRate_Belt) > 0)
			{
				if (CheckPermission("Device_Bluetooth_HR") > 0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.Zephyr] = "Zephyr Belt Bluetooth";
				}
				if (CheckPermission("Device_Bluetooth_HR") > 0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.BluetoothLEBelt] = "Bluetooth smart heart rate";
				}
			}else if (GetAppSettingInt("TelemonitoringClient") <= 0)
			{
				if (CheckPermission("Device_Bluetooth_HR") > 0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.Zephyr] = "Zephyr Belt Bluetooth";
				}
				if (CheckPermission("Device_Bluetooth_HR") > 0)
				{
					hash[(int)GALRALIX.DT.Lib1.DO.Collect.DTHWType.BluetoothLEBelt] = "Bluetooth smart heart rate";
				}
			}
			
			properties.Properties.Add(new DTPropertyGridSpec(GetText("Hardware Type"), typeof(int), GetText("Hardware Device"), GetText(""), 31, "HW_TYPE", false, "ComboBox", null, hash, null));
			
			// Subtype choices 1 to 4; on save the value goes to DeviceType1 of the new options
			// object.
			hash = new DSHashtable();
			
			hash[1] = GetText("Type") + " 1";
			hash[2] = GetText("Type") + " 2";
			hash[3] = GetText("Type") + " 3";
			hash[4] = GetText("Type") + " 4";
			
			properties.Properties.Add(new DTPropertyGridSpec(GetText("Type"), typeof(int), GetText("Hardware Device"), GetText(""), 1, "HW_TYPE1", false, "ComboBox", null, hash, null));
			
			// The row appears for any HW6 or HW9 permission; the value loaded above is an int
			// shown here as a bool.
			if (CheckPermission("Device_HW6E") > 0 || CheckPermission("Device_HW6C") > 0 || CheckPermission("Device_HW6D") > 0 || CheckPermission("Device_HW9A") > 0 || CheckPermission("Device_HW9E") > 0 || CheckPermission("Device_HW9S2")>0|| CheckPermission("Device_HW9S3")>0 || CheckPermission("Device_HW9N") > 0)
			{
				properties.Properties.Add(new DTPropertyGridSpec(GetText("60Hz Filter"), typeof(bool), GetText("Hardware Device"), GetText(""), true, "HW_HW_FILTERINGPOWER", false, null, null, null, null));
			}
			
			// Values are loaded for every key above whether or not its row is added here, and
			// SaveOptions writes any non-null entry. Server rows need Cloud, a telemonitoring or
			// sleep client and a server device permission. Within that, the web server and socket
			// server rows each need their own save permission; the GPS row needs only Cloud.
			if (GetAppSettingInt("Cloud") > 0)
			{
				if (GetAppSettingInt("TelemonitoringClient") > 0 || GetAppSettingInt("SleepClient") > 0)
				{
					if (CheckPermission("Device_ServerQSocket") > 0 || CheckPermission("Device_ServerDB") > 0)
					{
						if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_207_SaveToWebServer) > 0)
						{
							properties.Properties.Add(new DTPropertyGridSpec(GetText("WebServer") + " - " + GetText("Data Auto Send"), typeof(bool), GetText("WebServer"), GetText(""), true, "HWRemoteAutoSendWebServer", false, null, null, null, null));
							properties.Properties.Add(new DTPropertyGridSpec(GetText("ECG smooth trace"), typeof(bool), GetText("WebServer"), GetText(""), false, "CollectUIRefreshDelay", false, null, null, null, null));
							hash = new DSHashtable();
							hash[1] = GetText("Level") + " 1";
							hash[2] = GetText("Level") + " 2";
							hash[3] = GetText("Level") + " 3";
							hash[4] = GetText("Level") + " 4";
							hash[5] = GetText("Level") + " 5";
							
							properties.Properties.Add(new DTPropertyGridSpec(GetText("WebServer") + " - " + GetText("Refresh Level"), typeof(int), GetText("WebServer"), GetText(""), 1, "HWRemoteRefreshLevel", false, "ComboBox", null, hash, null));
							hash = new DSHashtable();
							hash[5] = "5 " + GetText("sec");
							hash[10] = "10 " + GetText("sec");
							hash[15] = "15 " + GetText("sec");
							hash[20] = "20 " + GetText("sec");
							hash[30] = "30 " + GetText("sec");
							hash[60] = "60 " + GetText("sec");
							hash[120] = "120 " + GetText("sec");
							hash[10000] = GetText("N/A");
							
							properties.Properties.Add(new DTPropertyGridSpec(GetText("WebServer") + " - " + GetText("Refresh Rate"), typeof(int), GetText("WebServer"), GetText(""), 20, "HWRemoteRefreshRate", false, "ComboBox", null, hash, null));
							
						}
						
						if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_206_SaveToSocketServer) > 0)
						{
							properties.Properties.Add(new DTPropertyGridSpec(GetText("SocketServer") + " - " + GetText("Data Auto Send"), typeof(bool), GetText("WebServer"), GetText(""), false, "HWRemoteAutoSendSocketServer", false, null, null, null, null));
						}
						
						properties.Properties.Add(new DTPropertyGridSpec(GetAppContext().GetText("Pause") + " " + GetAppContext().GetText("If Background"), typeof(bool), GetText("WebServer"), GetText(""), true, "HWRemotePauseIfBackground", false, null, null, null, null));
					}
				}
				
				properties.Properties.Add(new DTPropertyGridSpec(GetAppContext().GetText("Enable") + " GPS", typeof(bool), GetText("WebServer"), GetText(""), false, "HW_HWREMOTE_GPS", false, null, null, null, null));
				
			}
			
			
			// Bound last, so the grid gets every entry and row spec; SaveOptions relies on this
			// same instance being the grid's items.
			pgProperties.Items = properties;
			
			return 1;
		}
		
		public virtual async Task<int> SaveOptions()
		{
			// Called first, ahead of every read of properties below, to take the grid's items
			// before they are saved.
			pgProperties.GetItems();
			
			// Each setting is written only when its entry is non-null; every stored value goes
			// through SetPropString as a string, and Settings.Save is called once at the end.
			if (properties["LANGUAGE"] != null)
			{
				SetPropString("REGKEY", "", "LANGUAGE", ToInt(properties["LANGUAGE"], 0).ToString(), -1);
				// Mirrored into the session before the texts are reloaded.
				GetAppContext().SetSessionAttribute("LANGUAGE", ToInt(properties["LANGUAGE"], 0).ToString());
				GetAppContext().Properties.GetTexts().ReLoad();
			}
			
			if (properties["UNITS"] != null)
			{
				// The bool row is stored as 1 or 0, the form SetOptions parses with ToInt; a
				// checked box writes "1" to both storage and session.
				if (DSConvert.ToBool(properties["UNITS"]))
				{
					SetPropString("REGKEY", "", "UNITS", 1.ToString(), -1);
					GetAppContext().SetSessionAttribute("UNITS", 1.ToString());
				}
				else
				{
					SetPropString("REGKEY", "", "UNITS", 0.ToString(), -1);
					GetAppContext().SetSessionAttribute("UNITS", 0.ToString());
				}
				
			}
			
			if (properties["HWRemoteAutoSendWebServer"] != null)
			{
				if (DSConvert.ToBool(properties["HWRemoteAutoSendWebServer"]))
				{
					SetPropString("REGKEY", "", "HWRemoteAutoSendWebServer", "Y", -1);
				}
				else
				{
					SetPropString("REGKEY", "", "HWRemoteAutoSendWebServer", "N", -1);
				}
			}
			
			if (properties["HWRemoteAutoSendSocketServer"] != null)
			{
				if (DSConvert.ToBool(properties["HWRemoteAutoSendSocketServer"]))
				{
					SetPropString("REGKEY", "", "HWRemoteAutoSendSocketServer", "Y", -1);
				}
				else
				{
					SetPropString("REGKEY", "", "HWRemoteAutoSendSocketServer", "N", -1);
				}
			}
			
			// Only a bool value is saved; any other type leaves the stored key as it was.
			// SetOptions always loads a bool here.
			if (properties["CollectUIRefreshDelay"] != null)
			{
				if (properties["CollectUIRefreshDelay"] is bool)
				{
					if (DSConvert.ToBool(properties["CollectUIRefreshDelay"]))
					{
						SetPropString("REGKEY", "", "CollectUIRefreshDelay", "1", -1);
					}
					else
					{
						SetPropString("REGKEY", "", "CollectUIRefreshDelay", "0", -1);
					}
				}
			}
			
			
			// Stored as the chosen combo key; picking N/A writes "10000".
			if (properties["HWRemoteRefreshRate"] != null)
			{
				SetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHRATE", ToInt(properties["HWRemoteRefreshRate"], 0).ToString(), -1);
			}
			
			if (properties["HWRemoteRefreshLevel"] != null)
			{
				SetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHLEVEL", ToInt(properties["HWRemoteRefreshLevel"], 0).ToString(), -1);
			}
			
			if (properties["HW_HWREMOTE_GPS"] != null)
			{
				if (DSConvert.ToBool(properties["HW_HWREMOTE_GPS"]))
				{
					SetPropString("REGKEY", "", "HW_HWREMOTE_GPS", "Y", -1);
				}
				else
				{
					SetPropString("REGKEY", "", "HW_HWREMOTE_GPS", "N", -1);
				}
			}
			
			if (properties["HWRemotePauseIfBackground"] != null)
			{
				if (DSConvert.ToBool(properties["HWRemotePauseIfBackground"]))
				{
					SetPropString("REGKEY", "", "HWRemotePauseIfBackground", "Y", -1);
				}
				else
				{
					SetPropString("REGKEY", "", "HWRemotePauseIfBackground", "N", -1);
				}
			}
			
			DTDOCollectOptBase opt = (DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOpt");
			
			// A missing or unparsable HW_TYPE gives 0 through ToInt's fallback and so takes the
			// defaults below.
			DTHWType hwType = (DTHWType)ToInt(properties["HW_TYPE"], 0);
			
		
			// Same defaults SetOptions applies when the session has no options object, so an unset
			// type saves the one that was shown.
			if (hwType <= 0)
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 10)
				{
					hwType = DTHWType.ServerQSocket;
				}
				else if (GetAppSettingInt("MobileApp") > 0)
				{
					hwType = DTHWType.BluetoothLEBelt;
				}
				else
				{
					hwType = DTHWType.HW6D;
				}
			}
			
			// Every branch, including the final else, assigns a new options object, replacing the
			// one read from the session. Most device types get a Bluetooth RF connection; HW9N,
			// Zephyr and the LE belt keep whatever connection type their classes start with.
			if (hwType == DTHWType.HW3)
			{
				opt = new DTDOCollectOptHW3();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
				
			}
			else if (hwType == DTHWType.HW4)
			{
				opt = new DTDOCollectOptHW4();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW6E)
			{
				opt = new DTDOCollectOptHW6E();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW6C)
			{
				opt = new DTDOCollectOptHW6C();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW6D)
			{
				opt = new DTDOCollectOptHW6D();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW7)
			{
				opt = new DTDOCollectOptHW7();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW8)
			{
				opt = new DTDOCollectOptHW8();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW9A)
			{
				opt = new DTDOCollectOptHW9A();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW9S2)
			{
				opt = new DTDOCollectOptHW9S2();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW9E)
			{
				opt = new DTDOCollectOptHW9E();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW9S3)
			{
				opt = new DTDOCollectOptHW9S3();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.HW9N)
			{
				opt = new DTDOCollectOptHW9N();
			}else if (hwType == DTHWType.ServerQSocket)
			{
				opt = new DTDOCollectOptServerQSocket();
				// The socket server starts from a fixed channel set, which the Cloud block below
				// may narrow or extend by permission; every channel is then written under
				// HW_HW9_ch keys whatever the Cloud setting.
				opt.ConnectionType = DTHWConnectionType.QSocketServer;
				((DTDOCollectOptServerQSocket)opt).IsHWClient = false;
				((DTDOCollectOptServerQSocket)opt).chTemperature = 1;
				((DTDOCollectOptServerQSocket)opt).chECGEvents = 1;
				((DTDOCollectOptServerQSocket)opt).chResp = 1;
				((DTDOCollectOptServerQSocket)opt).chHRCalc = 1;
				((DTDOCollectOptServerQSocket)opt).chBP = 19;
				((DTDOCollectOptServerQSocket)opt).chBattery = 1;
				((DTDOCollectOptServerQSocket)opt).chGPS = 1;
				((DTDOCollectOptServerQSocket)opt).chEventsCalc = 1;
				((DTDOCollectOptServerQSocket)opt).chEWS = 1;
				((DTDOCollectOptServerQSocket)opt).chAccelerometer = 0;
				((DTDOCollectOptServerQSocket)opt).chHRV = 0;
				((DTDOCollectOptServerQSocket)opt).chQRS = 0;
				((DTDOCollectOptServerQSocket)opt).chCoSv = 0;
				((DTDOCollectOptServerQSocket)opt).chEEG = 0;
				((DTDOCollectOptServerQSocket)opt).chEMG = 0;
				((DTDOCollectOptServerQSocket)opt).chSleep = 0;
				// With Cloud on, EWS needs OPT_EWS at 2 or more plus its feature permission. BP,
				// respiration, temperature, CoSv, HRV, QRS, GPS and ECG events are cleared when
				// their permission is 0 or less; EEG, EMG and sleep are turned on only when
				// permitted. For example, no blood pressure permission stores chBP as "0" instead
				// of 19.
				if (GetAppContext().GetAppSettingInt("Cloud") > 0)
				{
					if (CheckPermission("OPT_EWS") >= 2 && CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_191_EWS) > 0)
					{
						((DTDOCollectOptServerQSocket)opt).chEWS = 1;
					}else
					{
						((DTDOCollectOptServerQSocket)opt).chEWS = 0;
					}
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_199_Blood_Pressure) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chBP = 0;
					}   
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_200_Respiration) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chResp = 0;
					}   
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_201_Temperature) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chTemperature = 0;
					}   
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_263_CoSv) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chCoSv = 0;
					}
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_202_HRV) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chHRV = 0;
					}
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_203_QRS) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chQRS = 0;
					}
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_204_GPS) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chGPS = 0;
					}
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_205_ECG_Events) <= 0)
					{
						((DTDOCollectOptServerQSocket)opt).chECGEvents = 0;
					}
					
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_231_EEG) > 0)
					{
						((DTDOCollectOptServerQSocket)opt).chEEG = 1;
					}else
					{
						((DTDOCollectOptServerQSocket)opt).chEEG = 0;
					} 
					
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_232_EMG) > 0)
					{
						((DTDOCollectOptServerQSocket)opt).chEMG = 1;
					}else
					{
						((DTDOCollectOptServerQSocket)opt).chEMG = 0;
					} 
					if (CheckPermission(GALRALIX.DT.Lib1.DO.DTUG.NM_T_F_233_Sleep) > 0)
					{
						((DTDOCollectOptServerQSocket)opt).chSleep = 1;
					}else
					{
						((DTDOCollectOptServerQSocket)opt).chSleep = 0;
					} 
				}
				
				// chPPG and chSPO2 are not set above, so the values the new object starts with are
				// stored.
				SetPropString("REGKEY", "", "HW_HW9_chPPG", ((DTDOCollectOptServerQSocket)opt).chPPG.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chSPO2", ((DTDOCollectOptServerQSocket)opt).chSPO2.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chRESP", ((DTDOCollectOptServerQSocket)opt).chResp.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chBP", ((DTDOCollectOptServerQSocket)opt).chBP.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chHRCalc", ((DTDOCollectOptServerQSocket)opt).chHRCalc.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chEWS", ((DTDOCollectOptServerQSocket)opt).chEWS.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chCoSv", ((DTDOCollectOptServerQSocket)opt).chCoSv.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chTEMPERATURE", ((DTDOCollectOptServerQSocket)opt).chTemperature.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chBATTERY", ((DTDOCollectOptServerQSocket)opt).chBattery.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chACCELEROMETER", ((DTDOCollectOptServerQSocket)opt).chAccelerometer.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chGPS", ((DTDOCollectOptServerQSocket)opt).chGPS.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chEventsCalc", ((DTDOCollectOptServerQSocket)opt).chEventsCalc.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chECGEVENTS", ((DTDOCollectOptServerQSocket)opt).chECGEvents.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chHRV", ((DTDOCollectOptServerQSocket)opt).chHRV.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chQRS", ((DTDOCollectOptServerQSocket)opt).chQRS.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chEEG", ((DTDOCollectOptServerQSocket)opt).chEEG.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chEMG", ((DTDOCollectOptServerQSocket)opt).chEMG.ToString(), -1);
				SetPropString("REGKEY", "", "HW_HW9_chSLEEP", ((DTDOCollectOptServerQSocket)opt).chSleep.ToString(), -1);
			}
			else if (hwType == DTHWType.HW10A)
			{
				opt = new DTDOCollectOptHW10();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			}
			else if (hwType == DTHWType.ServerDB)
			{
				opt = new DTDOCollectOptServerDB();
				opt.ConnectionType = DTHWConnectionType.DBServer;
				((DTDOCollectOptServerDB)opt).IsHWClient = false;
			}
			else if (hwType == DTHWType.MegaECG)
			{
				opt = new DTDOCollectOptHWMegaECG();
				opt.ConnectionType = DTHWConnectionType.BluetoothRF;
			} else if (hwType == DTHWType.Zephyr)
			{
				opt = new DTDOCollectOptHWZephyr();
			}
			else if (hwType == DTHWType.BluetoothLEBelt)
			{
				opt = new DTDOCollectOptHWBluetoothLEBelt();
			}
			else if (GetAppSettingInt("TelemonitoringClient") > 0)
			{
				opt = new DTDOCollectOptServerDB();
			}
			else
			{
				opt = new DTDOCollectOptHWBluetoothLEBelt();
			}
			
			// Applied to the new object, since the session one has been replaced.
			if (properties["HW_TYPE1"] != null)
			{
				opt.DeviceType1 = ToInt(properties["HW_TYPE1"], 0);
				
			}
			
			// Only DTDOCollectOptQHW types carry the filter; the checkbox becomes PowerFilter 1 or
			// 0, which SetOptions reads back from the session object. For other types this method
			// writes no stored key for it.
			if (properties["HW_HW_FILTERINGPOWER"] != null && opt is DTDOCollectOptQHW)
			{
				if (DSConvert.ToBool(properties["HW_HW_FILTERINGPOWER"]))
				{
					((DTDOCollectOptQHW)opt).PowerFilter = 1;
				}else
				{
					((DTDOCollectOptQHW)opt).PowerFilter = 0;
				}
			}
			
			GetAppContext().SetSessionAttribute("DTDOCollectOpt", opt);
			
			GetAppContext().Settings.Save();
			
			return 1;
		}
	}
}
