namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOPhoticCollectOptLifeLines : DTDOPhoticCollectOptBase
{
	/// <summary>
	/// Selects the LifeLines photic stimulator over USB FTDI.
	/// </summary>
	public DTDOPhoticCollectOptLifeLines()
	{
		usbDeviceName = "Photic";
		DeviceType = DTHWType.Photic_LifeLines;
		ConnectionType = DTHWConnectionType.USB_FTDI;
		DataTransferType = 0;
	}
}
