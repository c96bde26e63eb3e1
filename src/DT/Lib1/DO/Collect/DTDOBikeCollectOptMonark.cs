/*
 * Serial-port options for one bike device type, on port 1 at 4800 baud by default, built on the
 * bike base defaults.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBikeCollectOptMonark : DTDOBikeCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 4800;

	public DTDOBikeCollectOptMonark() 
	{
		DeviceType = DTHWType.Bike_Monark;
		ConnectionType = DTHWConnectionType.ComPort;
		DataTransferType = 0;
		baudRate = 4800;
	}
}
