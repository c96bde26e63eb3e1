/*
 * Serial-port options for another blood-pressure device type, on port 1 at 9600 baud by default,
 * built on the blood-pressure base defaults.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBloodPressureCollectOptYahorng : DTDOBloodPressureCollectOptBase
{
	public int commPort = 1;
	public int baudRate = 9600;

	public DTDOBloodPressureCollectOptYahorng() 
	{
		DeviceType = DTHWType.BP_Yahorng;
		ConnectionType = DTHWConnectionType.ComPort;
		DataTransferType = 0;
		baudRate = 9600;
	}
}
