/*
 * Camera options that only pick the generic camera device type on top of the camera base defaults.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOCameraCollectOpt : DTDOCameraCollectOptBase
{
	public DTDOCameraCollectOpt() 
	{
		DeviceType = DTHWType.Camera_Generic;
	}
}
