using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Collect;

/// <summary>
/// Shared acquisition settings; ch* fields are channel enables and types, as listed beside each
/// one.
/// </summary>
public class DTDOCollectOptBase
{
	public DTHWType DeviceType;
	public int DeviceType1 = 1;
	public string? ModuleAvailability;
	public int DataTransferType;
	public DTHWConnectionType ConnectionType;
	public DTHWConnectionType ConnectionType2 = DTHWConnectionType.NA;
	public int IsMultiDeviceMode;
	public int IsWireless;
	public bool IsHWClient = true;
	public int IsSDCard;
	public bool IsRealTimeEnable = true;
	public int DataRefreshLevel = 2;
	public bool chRROnly;
	public int chRR;
	public int chECG;			 //0	 no ECG;  1	ECG_1_ch,  2	 ECG_2_ch,   3	ECG_3_ch,	4	ECG_10_ch  
	public int chDoppler;		 //0	 no Doppler;  1	 Doppler
	public int chSPO2;			 //0	 no SPO2;  1	SPO2 with Analogue OUT,   2	SPO2 no Analogue OUT
	public int chPPG;			 //0	 no PPG;  1	 PPG	
	public int chPPGType;		 //1	Finger Clip,   2	Channel 1,   3	Channel 2
	public int chBP;			 //0	 no Blood Pressure;  1	 Blood Pressure(BP)
	public int chBPType;		 //1	HEM907,	2	 AND UA767PC,  3	Yahorng 
	public int chBike;			 //0	 no Bike;  1	 Bike(ergometers)
	public int chResp;			 //0	 no Respiration;  1	 Respiration effort (thorax);  2	Spirometrics
	public int chRespType;		 //1	Chest Expansion,   2	Rib Cage,   5	Spirometric
	public int chTemperature;	 //0	 no Temperature;  1	 Temperature	
	public int chEEG;			 //0	no EEG,  1	EEG
	public int chEEGType;		 //1 Neurodidas package, 2 Stimulus DAC package for Neurodidas, 3 Custom Cable configuration
	public int chEMG;			 //0 no EMG,  1 EMG
	public int chSleep;			 //0 no Sleep,  1 Sleep  not used now
	public int chAccelerometer;	 //0 no Accelerometer,  1 Accelerometer
	public int chGPS;			 //0 no GPS,  1 GPS
	public int chBattery;		 //0 no Battery,  1 Battery
	public int chUserEvents;
	public int chVentilation;	 //0 no Ventilation capnography  1 CO2 ventilation
	public int chBioImpedance;	 //0 no Bio-Impedance  1  Bio-Impedance
	public int chPVR;
	public int chCoSv;
	public DSHashtable? param {get; set;}

	public DTTestType test = DTTestType.HRVStressTest;
	public int test1 = 1;
	public int test2 = 1;
	public int saveType = 1;
	public double duration = -1;

	public int status;	//DTTestStatus
	public int questionnaire;
	public int bp_manual;
	public IDTTestProcedure? TestProcedure {get; set;}

	public object? o {get; set;}
	public object? o1 {get; set;}

	/// <summary>
	/// Stores the value under its own key and also in the "&amp;"/"=" string under
	/// "collectoptions", so both stay in step.
	/// </summary>
	public void SetCollectOption(string k, string v)
	{
		if(param == null)
		{
			param = new DSHashtable();
		}
		param[k] = v;
		// A missing or unparsable "collectoptions" value starts a new table.
		var ht = DSHashtable.FromString(param["collectoptions"]?.ToString() ?? "", "&", "=");
		if(ht == null)
		{
			ht = new DSHashtable();
		}
		ht[k] = v;
		// Rewriting the whole string replaces any earlier value for the same key.
		param["collectoptions"] = DSEnumerableExtension.ToString(ht, "&", "=", false);
	}
	/// <summary>
	/// Reads only the top-level key, not the "collectoptions" string; a null param is passed
	/// through to GetString.
	/// </summary>
	public string GetCollectOption(string k)
	{
		return DSConvert.GetString(param?[k]);
	}
	/// <summary>
	/// Sets one key in an "&amp;"/"=" option string and returns the new string; a null input is
	/// treated as empty.
	/// </summary>
	public static string SetStrOption(string options, string k, string v)
	{
		DSHashtable? ht = DSHashtable.FromString(options ?? "", "&", "=");
		if(ht == null)
		{
			ht = new DSHashtable();
		}
		ht[k] = v;
		return DSEnumerableExtension.ToString(ht, "&", "=", false);
	}
}
