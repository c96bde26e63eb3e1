/*
 * Bike option defaults: the refresh level becomes 4 and the bike channel flag chBike is set to 1.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOBikeCollectOptBase : DTDOCollectOptBase
{
	public DTDOBikeCollectOptBase()
	{
		DataRefreshLevel = 4;
		chBike = 1;
	}
}
