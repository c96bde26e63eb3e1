using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib1.DO.Sys
{
	/// <summary>
	/// The phone the app runs on, as the measurement upload (AddMeasurement1) describes it:
	/// the device id, and the app's version and version date.
	/// </summary>
	public static class Engine
	{
		public static class PhoneInfo
		{
			public static string ID => Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;

			public static string version => DTUtilsStatic.GetSWVersion();

			public static string version_date => DTUtilsStatic.GetSWVersionDate();
		}
	}
}
