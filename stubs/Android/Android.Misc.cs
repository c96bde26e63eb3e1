// Stand-in for the smaller parts of Mono.Android the app calls: Android.Util (Log writes a line to
// standard error), Android.Views, Android.Webkit, Android.Widget, Android.Locations (the location
// manager hands on the positions a GPS stand-in reports through ReportLocation, which is not
// Android's), Android.Media (no sound), Android.Net.Uri and the namespaces named only in usings.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}

	public static class Log
	{
		static int Write(string level, string tag, string msg)
		{
			Console.Error.WriteLine(level + "/" + tag + ": " + msg);
			return 1;
		}

		public static int Debug(string tag, string msg) { return Write("D", tag, msg); }

		public static int Info(string tag, string msg) { return Write("I", tag, msg); }
	}
}

namespace Android.Views
{
	public enum WindowFeatures
	{
		ActionBar = 8,
		NoTitle = 1,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
	}

	public class Window : Java.Lang.Object
	{
		readonly HashSet<WindowFeatures> features = new HashSet<WindowFeatures>();

		public bool RequestFeature(WindowFeatures featureId) { return features.Add(featureId); }
	}

	public class View : Java.Lang.Object
	{
		public View(Android.Content.Context context) { Context = context; }

		public Android.Content.Context Context { get; }

		public int MeasuredWidth { get; protected set; }

		public int MeasuredHeight { get; protected set; }

		public virtual void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
			MeasuredHeight = MeasureSpec.GetSize(heightMeasureSpec);
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return (size & 0x3fffffff) | (int)mode; }

			public static int GetSize(int measureSpec) { return measureSpec & 0x3fffffff; }

			public static MeasureSpecMode GetMode(int measureSpec) { return (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000)); }
		}
	}
}

namespace Android.Views.Accessibility
{
	// Named only in usings; a namespace is known to other assemblies only through a type in it.
	static class NamespaceMarker { }
}

namespace Android.Hardware
{
	// Named only in usings; a namespace is known to other assemblies only through a type in it.
	static class NamespaceMarker { }
}

namespace Android.Widget
{
	public class TextView : Android.Views.View
	{
		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2,
		}

		string text = "";
		float textSize = 14;

		public TextView(Android.Content.Context context) : base(context) { }

		public Android.Graphics.Typeface Typeface { get; set; }

		public string Text => text;

		public void SetText(string t, BufferType type) { text = t ?? ""; }

		public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { textSize = size; }

		/// <summary>Lays the text out in lines of the width allowed (average glyph 0.55 em, line 1.17 em).</summary>
		public override void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var paint = new Android.Graphics.Paint { TextSize = textSize };
			float full = paint.MeasureText(text);
			int maxW = MeasureSpec.GetSize(widthMeasureSpec);
			bool bounded = MeasureSpec.GetMode(widthMeasureSpec) != Android.Views.MeasureSpecMode.Unspecified && maxW > 0;
			int lines = bounded ? Math.Max(1, (int)Math.Ceiling(full / maxW)) : 1;
			MeasuredWidth = (int)Math.Ceiling(bounded ? Math.Min(full, maxW) : full);
			MeasuredHeight = (int)Math.Ceiling(lines * paint.FontSpacing);
		}
	}
}

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		public WebView(Android.Content.Context context) : base(context) { }

		/// <summary>Nothing is laid out here, so the content has no height.</summary>
		public int ContentHeight => 0;

		public WebViewClient WebViewClient { get; private set; }

		public void SetWebViewClient(WebViewClient c) { WebViewClient = c; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url) { }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string s) { text = s; }

		public static Uri Parse(string uriString) { return new Uri(uriString); }

		public override string ToString() { return text; }
	}
}

namespace Android.Media
{
	public enum RingtoneType
	{
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant());
		}
	}

	/// <summary>No speaker here: a player goes through its states and plays nothing.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string source;

		/// <summary>Null for a resource id of 0 (no such resource), as on Android.</summary>
		public static MediaPlayer Create(Android.Content.Context context, int resid)
		{
			if (resid == 0) return null;
			return new MediaPlayer { source = "res:" + resid };
		}

		public void SetDataSource(string path)
		{
			if (!File.Exists(path)) throw new Java.IO.IOException("setDataSource failed: " + path);
			source = path;
		}

		public void Prepare()
		{
			if (source == null) throw new InvalidOperationException("prepare called in state 1");
		}

		public void Start() { }

		public void Reset() { source = null; }

		public void Release() { Reset(); }
	}
}

namespace Android.Locations
{
	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2,
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }

		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public float Speed { get; set; }
		public long Time { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Android.OS.Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		internal static readonly LocationManager Instance = new LocationManager();

		readonly List<(string provider, ILocationListener listener)> listeners = new List<(string, ILocationListener)>();

		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			lock (listeners) listeners.Add((provider, listener));
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (listeners) listeners.RemoveAll(x => x.listener == listener);
		}

		/// <summary>Not Android's: a GPS stand-in reports a fix here; each listener of its provider
		/// gets it.</summary>
		public static void ReportLocation(Location location)
		{
			(string provider, ILocationListener listener)[] list;
			lock (Instance.listeners) list = Instance.listeners.ToArray();
			foreach (var l in list)
				if (l.provider == location.Provider) l.listener.OnLocationChanged(location);
		}
	}
}
