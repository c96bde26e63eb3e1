// Stand-in for Xamarin.Firebase.Messaging and Xamarin.GooglePlayServices.Base. This machine has no
// Google Play services: the availability check says so, and no token or message arrives unless
// the host hands one to the service.
using System.Collections.Generic;

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		public RemoteMessage(string from, IDictionary<string, string> data, Notification notification)
		{
			From = from;
			Data = data ?? new Dictionary<string, string>();
			this.notification = notification;
		}

		public string From { get; }

		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() { return notification; }

		public class Notification : Java.Lang.Object
		{
			public Notification(string body) { Body = body; }

			public string Body { get; }
		}
	}

	public class FirebaseMessagingService : global::Android.App.Service
	{
		public virtual void OnNewToken(string token) { }

		public virtual void OnMessageReceived(RemoteMessage message) { }

		public override global::Android.OS.IBinder OnBind(global::Android.Content.Intent intent) { return null; }
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		/// <summary>
		/// Always reports ServiceMissing, whatever the context, unlike the real
		/// GoogleApiAvailability, which checks the device and returns Success where Google Play
		/// services are installed and up to date.
		/// </summary>
		public int IsGooglePlayServicesAvailable(global::Android.Content.Context context) { return ConnectionResult.ServiceMissing; }

		public bool IsUserResolvableError(int errorCode) { return errorCode == ConnectionResult.ServiceMissing; }

		public string GetErrorString(int errorCode)
		{
			return errorCode == ConnectionResult.Success ? "SUCCESS" : errorCode == ConnectionResult.ServiceMissing ? "SERVICE_MISSING" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
		}
	}
}
