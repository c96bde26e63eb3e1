/*
 * Serial-port options for one blood-pressure device type, on port 1 at 9600 baud by default, built
 * on the blood-pressure base defaults.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBloodPressureCollectOptANDUA767 : DTDOBloodPressureCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 9600;

	public DTDOBloodPressureCollectOptANDUA767() 
	{
		DeviceType = DTHWType.BP_AND;
		ConnectionType = DTHWConnectionType.ComPort;
		DataTransferType = 0;
		baudRate = 9600;
	}
}
