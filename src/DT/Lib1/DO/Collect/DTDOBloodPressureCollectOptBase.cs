/*
 * Blood-pressure option defaults: the refresh level becomes 4 and the channel flags chBP and
 * chBPType are set to 1.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBloodPressureCollectOptBase : DTDOCollectOptBase
{
	public DTDOBloodPressureCollectOptBase() 
	{
		DataRefreshLevel = 4;
		chBP = 1;
		chBPType = 1;
	}
}
