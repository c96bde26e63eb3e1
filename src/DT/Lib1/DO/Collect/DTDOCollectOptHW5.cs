/*
 * QHW options for the HW5 device type over a USB connection, with the PPG, ECG and SD-card flags
 * turned on.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOCollectOptHW5 : DTDOCollectOptQHW
{
	public DTDOCollectOptHW5()
	{
		DeviceType = DTHWType.HW5;
		ConnectionType = DTHWConnectionType.USB_FTDI;
		chPPG = 1;
		chECG = 1;
		// The QHW constructor has already run and set IsSDCard to 0, so this line switches it back
		// on.
		IsSDCard = 1;
		IsRealTimeEnable = true;
	}
}
