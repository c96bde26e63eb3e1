/*
 * Holds camera capture settings: device names and IDs, an optional URI with credentials, frame
 * rate, size, profile and encoding quality. Every numeric setting starts at -1. The constructor
 * fixes the camera connection type, the transfer type 0 and refresh level 4 for every subclass.
 */
namespace GALRALIX.DT.Lib1.DO.Collect;

public class DTDOCameraCollectOptBase : DTDOCollectOptBase
{
	public string? DeviceName;
	public string? VideoDeviceId;
	public string? AudioDeviceId;
	public string? AudioDeviceName;
	public string? DeviceUri;
	public string? DeviceUri_Username;
	public string? DeviceUri_Password;
	public double FrameRate = -1;
	public int Height = -1;
	public int Width = -1;
	public int KnownVideoProfileID = -1;
	public int VideoEncodingQualityID = -1;
	public int AudioEncodingQualityID = -1;

	public DTDOCameraCollectOptBase() 
	{
		DataRefreshLevel = 4;
		ConnectionType = DTHWConnectionType.Camera;
		DataTransferType = 0;
	}
}
