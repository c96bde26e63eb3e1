/*
 * Holds the acquisition settings for a multi-channel hardware family: filter levels, up to four
 * sample streams (each with a data type, frequency and channel count), serial, USB, Bluetooth,
 * Wi-Fi and IR connection details, and strings describing the connected hardware. The constructor
 * sets the device defaults and may turn on the power filter from an app setting. Subclasses such
 * as the HW5 options then override some of these values. CopyFrom overwrites this instance from
 * another one, field by field, and returns this same instance.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOCollectOptQHW : DTDOCollectOptBase
{
	public int SubDeviceType = 1;
	/// <summary>
	/// The default is 0. The constructor raises it to 1 when the PowerFilter60Hz app setting is
	/// above 0.
	/// </summary>
	public int PowerFilter = 0;
	//Formerly binary packages:
	public int ECG_HPF = 2;
	public int ECG_LPF = 2;
	public int PPG_HPF = 2;
	public int PPG_LPF = 1;
	public int EEG_HPF = 5;
	public int EEG_LPF = 2;
	public int EMG_HPF = 5;
	public int EMG_LPF = 8;
	//Sleep Sound (HW5 with single channel NDD8 with PHOTIC)
	public int soundLevel = 128; //0..200
	//Channel 0: all others
	public DSDataType DataType = DSDataType.UInt16;
	public double frequency = 200;
	public int channels;
	//Channel 1
	public DSDataType DataType1 = DSDataType.UInt16;
	public double frequency1 = 1; //hack for correct packet length calculation in IDTQHWDevice.Connect
	public int channels1 = -1;
	//Channel 2
	public DSDataType DataType2 = DSDataType.UInt16;
	public double frequency2 = 1; //hack for correct packet length calculation in IDTQHWDevice.Connect
	public int channels2 = -1;
	//Channel 3
	public DSDataType DataType3 = DSDataType.UInt16;
	public double frequency3 = 1; //hack for correct packet length calculation in IDTQHWDevice.Connect
	public int channels3 = -1;
	//ECG...
	public int ecg_type = 0;	//0 ECG_10/ECG_10_acs/ECG_10_ctg/ECG_10_hr/ECG_10_rr/ECG_12, 1 ECG 10/5 4+2 Telemetry, 2 Fonar ECG,	 3 Fonar ECG no Defib
	//ComPort
	public int baudRate = 115200;
	public int commPort = 1;
	public int commPortDtrRts;
	public int commPortHandshake;
	public int commPort2;
	public int commPort3;
	public int commPort4;
	public int commPort5;
	public int commPort6;
	//USBFTDI
	public int usbPort = 0;
	public int usbBaudRate = 115200;
	public string usbDevName = "Lorbelor QHW";
	//BluetoothDevice
	public string bluetoothDevName = "DANTEST";
	//WIFI
	public string? wifi_ip_address;
	public int wifi_ip_port = 2226;
	//IR
	public string irDevName = "Lorbelor QHW";
	public bool irDA = true;
	//Connected HW attributes
	public string hwSN = "";
	public string hwSN2 = "";
	public string hwSW = "";
	public string hwHW = "";
	public string hwFamily = "";
	public string hwProtocolVersion = "";

	/// <summary>
	/// This runs after the base class field initializers and before any subclass constructor. As a
	/// result, a subclass sees HW6D, USB and IsSDCard 0 and can override them.
	/// </summary>
	public DTDOCollectOptQHW()
	{
		DeviceType = DTHWType.HW6D;
		ConnectionType = DTHWConnectionType.USB_FTDI;
		IsSDCard = 0;
		IsRealTimeEnable = true;
		// The setting is read on every construction. A value of 1 gives PowerFilter 1, while 0 or
		// a negative value leaves it at 0.
		if(MivoNexContext.Global.GetAppSettingInt("PowerFilter60Hz") > 0)
		{
			PowerFilter = 1;
		}
	}
	/// <summary>
	/// Copies the base collection fields and all QHW fields from the source into this instance and
	/// returns this instance, so calls can be chained. ModuleAvailability is the only field of the
	/// base class that is not assigned, so it keeps this instance's own value.
	/// </summary>
	public DTDOCollectOptQHW CopyFrom(DTDOCollectOptQHW from)
	{
		var p = this;
		// With a null source, nothing is copied and this instance comes back unchanged.
		if(from == null)
		{
			return p;
		}
		// The device type is copied too. An HW5 instance filled from a plain QHW instance
		// therefore ends up as HW6D and no longer keeps its own constructor's type.
		p.DeviceType = from.DeviceType;
		p.DeviceType1 = from.DeviceType1;
		p.DataTransferType = from.DataTransferType;
		p.ConnectionType = from.ConnectionType;
		p.ConnectionType2 = from.ConnectionType2;
		p.IsMultiDeviceMode = from.IsMultiDeviceMode;
		p.IsWireless = from.IsWireless;
		p.IsHWClient = from.IsHWClient;
		p.IsSDCard = from.IsSDCard;
		p.IsRealTimeEnable = from.IsRealTimeEnable;
		p.DataRefreshLevel = from.DataRefreshLevel;
		p.chRROnly = from.chRROnly;
		p.chRR = from.chRR;
		p.chECG = from.chECG;
		p.chDoppler = from.chDoppler;
		p.chSPO2 = from.chSPO2;
		p.chPPG = from.chPPG;
		p.chPPGType = from.chPPGType;
		p.chBP = from.chBP;
		p.chBPType = from.chBPType;
		p.chBike = from.chBike;
		p.chResp = from.chResp;
		p.chRespType = from.chRespType;
		p.chTemperature = from.chTemperature;
		p.chEEG = from.chEEG;
		p.chEEGType = from.chEEGType;
		p.chEMG = from.chEMG;
		p.chSleep = from.chSleep;
		p.chAccelerometer = from.chAccelerometer;
		p.chGPS = from.chGPS;
		p.chBattery = from.chBattery;
		p.chUserEvents = from.chUserEvents;
		p.chVentilation = from.chVentilation;
		p.chBioImpedance = from.chBioImpedance;
		p.chPVR = from.chPVR;
		p.chCoSv = from.chCoSv;
		p.test = from.test;
		p.test1 = from.test1;
		p.test2 = from.test2;
		p.status = from.status;
		p.questionnaire = from.questionnaire;
		p.bp_manual = from.bp_manual;
		p.param = from.param;
		// TestProcedure, o and o1 hold object references, so both instances then point to the same
		// objects rather than to copies.
		p.TestProcedure = from.TestProcedure;
		p.o = from.o;
		p.o1 = from.o1;
		p.saveType = from.saveType;
		p.duration = from.duration;
		p.SubDeviceType = from.SubDeviceType;
		// This replaces the value the constructor took from the app setting, so the source's
		// filter choice wins.
		p.PowerFilter = from.PowerFilter;
		p.ECG_HPF = from.ECG_HPF;
		p.ECG_LPF = from.ECG_LPF;
		p.PPG_HPF = from.PPG_HPF;
		p.PPG_LPF = from.PPG_LPF;
		p.EEG_HPF = from.EEG_HPF;
		p.EEG_LPF = from.EEG_LPF;
		p.EMG_HPF = from.EMG_HPF;
		p.EMG_LPF = from.EMG_LPF;
		p.soundLevel = from.soundLevel;
		p.DataType = from.DataType;
		p.frequency = from.frequency;
		p.channels = from.channels;
		p.DataType1 = from.DataType1;
		p.frequency1 = from.frequency1;
		p.channels1 = from.channels1;
		p.DataType2 = from.DataType2;
		p.frequency2 = from.frequency2;
		p.channels2 = from.channels2;
		p.DataType3 = from.DataType3;
		p.frequency3 = from.frequency3;
		p.channels3 = from.channels3;
		p.ecg_type = from.ecg_type;
		p.baudRate = from.baudRate;
		p.commPortDtrRts = from.commPortDtrRts;
		p.commPortHandshake = from.commPortHandshake;
		p.commPort = from.commPort;
		p.commPort2 = from.commPort2;
		p.commPort3 = from.commPort3;
		p.commPort4 = from.commPort4;
		p.commPort5 = from.commPort5;
		p.commPort6 = from.commPort6;
		p.usbPort = from.usbPort;
		p.usbBaudRate = from.usbBaudRate;
		p.usbDevName = from.usbDevName;
		p.bluetoothDevName = from.bluetoothDevName;
		p.wifi_ip_address = from.wifi_ip_address;
		p.wifi_ip_port = from.wifi_ip_port;
		p.irDevName = from.irDevName;
		p.irDA = from.irDA;
		p.hwSN = from.hwSN;
		p.hwSN2 = from.hwSN2;
		p.hwSW = from.hwSW;
		p.hwHW = from.hwHW;
		p.hwFamily = from.hwFamily;
		p.hwProtocolVersion = from.hwProtocolVersion;
		// The return value is always this instance and never a new object.
		return p;
	}
}
