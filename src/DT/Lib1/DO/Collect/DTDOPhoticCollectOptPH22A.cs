namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOPhoticCollectOptPH22A : DTDOPhoticCollectOptBase
{
	/// <summary>
	/// The PH22A is identified as "PH22" over USB FTDI.
	/// </summary>
	public DTDOPhoticCollectOptPH22A() 
	{
		usbDeviceName = "PH22";
		DeviceType = DTHWType.Photic_PH22A;
		ConnectionType = DTHWConnectionType.USB_FTDI;
		DataTransferType = 0;
	}
}
