/*
 * Serial-port options for one bike device type, on port 1 at 9600 baud by default, built on the
 * bike base defaults.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBikeCollectOptDaum : DTDOBikeCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 9600;

	public DTDOBikeCollectOptDaum() 
	{
		DeviceType = DTHWType.Bike_Daum;
		ConnectionType = DTHWConnectionType.ComPort;
		DataTransferType = 0;
		baudRate = 9600;
	}
}
