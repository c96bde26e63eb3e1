// Stand-ins for the Xamarin plugins the app calls: Plugin.CurrentActivity, Plugin.Permissions,
// Xam.Plugin.Geolocator (positions come from the location manager's GPS provider), Xam.Plugins.Settings
// (the app's preferences, kept in a file under the host's data folder so they last from one start
// to the next), Xam.Plugin.DeviceInfo and Xam.Plugin.Version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		global::Android.App.Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		sealed class Impl : ICurrentActivity
		{
			public global::Android.App.Activity Activity { get; set; }
		}

		public static ICurrentActivity Current { get; } = new Impl();
	}
}

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Unknown,
		Location,
	}

	public enum PermissionStatus
	{
		Denied,
		Granted,
		Unknown,
	}
}

namespace Plugin.Permissions
{
	using Plugin.Permissions.Abstractions;

	/// <summary>A permission is Unknown until asked for; the person at the host allows what the app
	/// asks (Deny lists what they refuse).</summary>
	public class PermissionsImplementation
	{
		readonly Dictionary<Permission, PermissionStatus> status = new Dictionary<Permission, PermissionStatus>();

		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public HashSet<Permission> Deny { get; } = new HashSet<Permission>();

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
		{
			lock (status) return Task.FromResult(status.TryGetValue(permission, out var s) ? s : PermissionStatus.Unknown);
		}

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var result = new Dictionary<Permission, PermissionStatus>();
			lock (status)
			{
				foreach (var p in permissions)
					result[p] = status[p] = Deny.Contains(p) ? PermissionStatus.Denied : PermissionStatus.Granted;
			}
			return Task.FromResult(result);
		}
	}
}

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface IGeolocator
	{
		double DesiredAccuracy { get; set; }

		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
	}
}

namespace Plugin.Geolocator
{
	using global::Android.Locations;
	using Plugin.Geolocator.Abstractions;

	public static class CrossGeolocator
	{
		public static IGeolocator Current { get; } = new GeolocatorImplementation();
	}

	/// <summary>Waits for the next fix of the GPS provider; a timeout cancels the task.</summary>
	class GeolocatorImplementation : IGeolocator
	{
		public double DesiredAccuracy { get; set; } = 100;

		sealed class Listener : Java.Lang.Object, ILocationListener
		{
			public readonly TaskCompletionSource<Position> Fix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

			public void OnLocationChanged(Location l)
			{
				Fix.TrySetResult(new Position { Latitude = l.Latitude, Longitude = l.Longitude });
			}

			public void OnProviderDisabled(string provider) { }

			public void OnProviderEnabled(string provider) { }

			public void OnStatusChanged(string provider, Availability status, global::Android.OS.Bundle extras) { }
		}

		/// <summary>
		/// DesiredAccuracy and includeHeading play no part in this stub, whereas the plugin uses
		/// them; only the GPS provider is asked.
		/// </summary>
		public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			var manager = (LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService);
			var listener = new Listener();
			manager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, listener);
			try
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token ?? CancellationToken.None))
				{
					if (timeout.HasValue) cts.CancelAfter(timeout.Value);
					using (cts.Token.Register(() => listener.Fix.TrySetCanceled()))
						return await listener.Fix.Task.ConfigureAwait(false);
				}
			}
			finally
			{
				manager.RemoveUpdates(listener);
			}
		}
	}
}

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue, string fileName = null);

		bool AddOrUpdateValue(string key, string value, string fileName = null);
	}
}

namespace Plugin.Settings
{
	using Plugin.Settings.Abstractions;

	public static class CrossSettings
	{
		public static ISettings Current { get; } = new SettingsImplementation();
	}

	/// <summary>The preferences, one JSON object per preferences file, under
	/// {host data folder}/shared_prefs; every change is written at once.</summary>
	public class SettingsImplementation : ISettings
	{
		readonly object sync = new object();

		static string FilePath(string fileName)
		{
			return Path.Combine(global::Android.Content.Context.HostDataFolder, "shared_prefs", (fileName ?? "settings") + ".json");
		}

		static Dictionary<string, string> Load(string path)
		{
			if (!File.Exists(path)) return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
		}

		static void Save(string path, Dictionary<string, string> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
			File.Move(tmp, path, true);
		}

		public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
		{
			lock (sync) return Load(FilePath(fileName)).TryGetValue(key, out var v) ? v : defaultValue;
		}

		public bool AddOrUpdateValue(string key, string value, string fileName = null)
		{
			lock (sync)
			{
				string path = FilePath(fileName);
				var values = Load(path);
				if (values.TryGetValue(key, out var old) && old == value) return false;
				values[key] = value;
				Save(path, values);
				return true;
			}
		}
	}
}

namespace Plugin.DeviceInfo
{
	public interface IDeviceInfo
	{
		string Id { get; }
		string Model { get; }
		string Version { get; }
	}

	public static class CrossDeviceInfo
	{
		public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
	}

	/// <summary>The host's phone: its id is made once and kept with the preferences.</summary>
	class DeviceInfoImplementation : IDeviceInfo
	{
		/// <summary>
		/// The plugin reads the system's Android ID; this stub returns its own random 16-hex-digit
		/// value instead.
		/// </summary>
		public string Id
		{
			get
			{
				var s = Plugin.Settings.CrossSettings.Current;
				string id = s.GetValueOrDefault("android_id", null, "device");
				if (id == null)
				{
					id = Guid.NewGuid().ToString("N").Substring(0, 16);
					s.AddOrUpdateValue("android_id", id, "device");
				}
				return id;
			}
		}

		public string Model => global::Android.OS.Build.Model;

		/// <summary>
		/// The plugin gives the release version string here; this stub gives the API level number,
		/// such as 29 for Android 10.
		/// </summary>
		public string Version => ((int)global::Android.OS.Build.VERSION.SdkInt).ToString();
	}
}

namespace Version.Plugin
{
	public interface IVersion
	{
		string Version { get; }
	}

	public static class CrossVersion
	{
		public static IVersion Current { get; } = new VersionImplementation();
	}

	/// <summary>The app's version name: the version of the assembly that holds the Android
	/// application class.</summary>
	class VersionImplementation : IVersion
	{
		/// <summary>
		/// The plugin reads the version name from the package manifest; here it comes from the
		/// assembly version, and a missing build number becomes 0, so 1.2 gives "1.2.0".
		/// </summary>
		public string Version
		{
			get
			{
				var app = global::Android.App.Application.Context;
				var v = app?.GetType().Assembly.GetName().Version;
				return v == null ? null : v.Major + "." + v.Minor + "." + Math.Max(0, v.Build);
			}
		}
	}
}
