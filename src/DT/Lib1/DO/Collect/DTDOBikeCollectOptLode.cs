/*
 * Serial-port options for a bike device type and a treadmill variant of it. The variant keeps
 * everything except the device type and the baud rate.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBikeCollectOptLode : DTDOBikeCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 9600;
	
	public DTDOBikeCollectOptLode() 
	{
		DeviceType = DTHWType.Bike_LodeBike;
		ConnectionType = DTHWConnectionType.ComPort;
		DataTransferType = 0;
		baudRate = 9600;
	}
}

public class DTDOBikeCollectOptLodeTreadmill : DTDOBikeCollectOptLode
{
	public DTDOBikeCollectOptLodeTreadmill()
	{
		DeviceType = DTHWType.Bike_LodeTreadmill;
		// This runs after the parent constructor, so the 9600 set there is replaced with 19200.
		baudRate = 19200;
	}
}
