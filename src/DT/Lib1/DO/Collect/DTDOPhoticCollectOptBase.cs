namespace GALRALIX.DT.Lib1.DO.Collect;

/// <summary>
/// Photic stimulators share these port settings; usbDeviceName is the name used to identify the USB
/// device.
/// </summary>
public class DTDOPhoticCollectOptBase : DTDOCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 9600;
	public string usbDeviceName = "Photic";

	public DTDOPhoticCollectOptBase() 
	{
		DataRefreshLevel = 4;
	}
}
