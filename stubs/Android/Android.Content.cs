// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android.
// Context is the app's view of its phone: FilesDir is a real folder under the data folder that the
// host chooses (HostDataFolder), GetSystemService hands out the Bluetooth, location and notification
// stand-ins, Resources.GetIdentifier looks the name up in the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x04000000,
		NewTask = 0x10000000,
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string className) { ClassName = className; }

		public string ClassName { get; }
	}

	public class Intent : Java.Lang.Object
	{
		public Intent() { }

		public Intent(string action) { Action = action; }

		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; set; }

		public Type Component { get; }

		public ActivityFlags Flags { get; private set; }

		public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			Extras[name] = value;
			return this;
		}
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string BluetoothService = "bluetooth";
		public const string LocationService = "location";
		public const string NotificationService = "notification";

		/// <summary>Not Android's: the folder the host gives the app as its data folder.</summary>
		public static string HostDataFolder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "data");

		public virtual Context ApplicationContext => Android.App.Application.Context ?? this;

		public virtual string PackageName => "ds.dt.ellavik";

		public virtual Java.IO.File DataDir => Folder(HostDataFolder);

		public virtual Java.IO.File FilesDir => Folder(Path.Combine(HostDataFolder, "files"));

		public virtual Java.IO.File CacheDir => Folder(Path.Combine(HostDataFolder, "cache"));

		public virtual Res.AssetManager Assets { get; } = new Res.AssetManager();

		public virtual Res.Resources Resources { get; } = new Res.Resources();

		public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();

		static Java.IO.File Folder(string path)
		{
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case BluetoothService: return new Android.Bluetooth.BluetoothManager();
				case LocationService: return Android.Locations.LocationManager.Instance;
				case NotificationService: return Android.App.NotificationManager.Instance;
			}
			return null;
		}

		/// <summary>Services run in the app's process: the host keeps them in this list.</summary>
		internal static List<Android.App.Service> RunningServices { get; } = new List<Android.App.Service>();

		public virtual ComponentName StartService(Intent service)
		{
			if (service?.Component == null) return null;
			lock (RunningServices)
			{
				var s = RunningServices.FirstOrDefault(x => x.GetType() == service.Component);
				if (s == null)
				{
					s = (Android.App.Service)Activator.CreateInstance(service.Component);
					RunningServices.Add(s);
					s.OnCreate();
				}
				s.OnStartCommand(service, Android.App.StartCommandFlags.None, RunningServices.Count);
			}
			return new ComponentName(service.Component.FullName);
		}

		/// <summary>Only the system's request to turn Bluetooth on starts anything here: the person at
		/// the host allows it.</summary>
		public virtual void StartActivity(Intent intent)
		{
			if (intent?.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable)
				Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled = true;
		}

		public virtual bool StopService(Intent name)
		{
			Android.App.Service s;
			lock (RunningServices)
			{
				s = RunningServices.FirstOrDefault(x => x.GetType() == name?.Component);
				if (s == null) return false;
				RunningServices.Remove(s);
			}
			s.OnDestroy();
			return true;
		}
	}

	public class ContextWrapper : Context { }
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>The stand-in phone has Bluetooth (classic and LE) and GPS.</summary>
		public bool HasSystemFeature(string name)
		{
			return name == "android.hardware.bluetooth" || name == "android.hardware.bluetooth_le"
				|| name == "android.hardware.location" || name == "android.hardware.location.gps";
		}
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's packaged assets; none are read here.</summary>
	public class AssetManager : Java.Lang.Object { }

	public class Resources : Java.Lang.Object
	{
		/// <summary>The id of resource "name" of kind defType (or "type/name"), taken from the app's
		/// Resource class; 0 when there is none or no kind is given, as on Android.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int colon = name.IndexOf(':');
			if (colon >= 0) name = name.Substring(colon + 1);
			int slash = name.IndexOf('/');
			if (slash >= 0)
			{
				defType = name.Substring(0, slash);
				name = name.Substring(slash + 1);
			}
			if (defType == null) return 0;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var res in types.Where(t => t.Name == "Resource" && t.Namespace != "Android"))
				{
					foreach (var kind in res.GetNestedTypes())
					{
						if (!string.Equals(kind.Name, defType, StringComparison.OrdinalIgnoreCase)) continue;
						var f = kind.GetField(name, BindingFlags.Public | BindingFlags.Static);
						if (f != null && f.FieldType == typeof(int)) return (int)f.GetValue(null);
					}
				}
			}
			return 0;
		}
	}
}
