// Stand-in for Android.App of Mono.Android: the Application, Activity and Service life cycles, the
// notification classes and the manifest attributes. Android's framework calls the life-cycle
// methods; here the host program does, through the Perform* methods (not Android's), which run
// the same On* methods in the same order. Notifications have no status bar: the manager keeps the
// last one of each id.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android
{
	/// <summary>The platform's own resources.</summary>
	public static class Resource
	{
		public static class Drawable
		{
			public const int IcDialogAlert = 17301543;
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public string Icon { get; set; }
		public string Label { get; set; }
		public bool LargeHeap { get; set; }
		public string Name { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }

		public string[] Actions { get; }
	}

	public class Application : ContextWrapper
	{
		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}

		static Application current;
		readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

		public Application() { current = this; }

		public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base()
		{
			Handle = javaReference;
			current = this;
		}

		/// <summary>The application's context. An Android process always has its application object:
		/// when none was made yet (code run without the host), a plain one is made.</summary>
		public static Context Context => current ?? new Application();

		public override Context ApplicationContext => this;

		public virtual void OnCreate() { }

		public virtual void OnTerminate() { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (callbacks) callbacks.Add(callback);
		}

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (callbacks) callbacks.Remove(callback);
		}

		internal void Dispatch(Action<IActivityLifecycleCallbacks> a)
		{
			IActivityLifecycleCallbacks[] list;
			lock (callbacks) list = callbacks.ToArray();
			foreach (var c in list) a(c);
		}
	}

	public class Activity : ContextWrapper
	{
		public Activity() { Application = Application.Context as Application; }

		public Application Application { get; }

		public Android.Views.Window Window { get; } = new Android.Views.Window();

		public Intent Intent { get; set; } = new Intent();

		public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;

		public int ThemeResId { get; private set; }

		public bool IsFinishing { get; private set; }

		public virtual void SetTheme(int resid) { ThemeResId = resid; }

		/// <summary>
		/// With no main looper set up, the action runs at once on the calling thread; on Android
		/// the main looper always exists, so an action from another thread is always posted to it.
		/// </summary>
		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper == null || Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		/// <summary>
		/// Only marks the activity as finishing. Android then drives OnPause, OnStop and OnDestroy
		/// itself, but here they run only when the host calls the matching Perform methods.
		/// </summary>
		public virtual void Finish() { IsFinishing = true; }

		public virtual void OnBackPressed() { Finish(); }

		protected virtual void OnCreate(Bundle savedInstanceState) { Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState)); }

		protected virtual void OnStart() { Application?.Dispatch(c => c.OnActivityStarted(this)); }

		protected virtual void OnRestart() { }

		protected virtual void OnResume() { Application?.Dispatch(c => c.OnActivityResumed(this)); }

		protected virtual void OnPause() { Application?.Dispatch(c => c.OnActivityPaused(this)); }

		protected virtual void OnStop() { Application?.Dispatch(c => c.OnActivityStopped(this)); }

		protected virtual void OnDestroy() { Application?.Dispatch(c => c.OnActivityDestroyed(this)); }

		// Not Android's: the host calls these where Android's framework drives the activity.
		public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }

		public void PerformStart() { OnStart(); }

		public void PerformRestart() { OnRestart(); OnStart(); }

		public void PerformResume() { OnResume(); }

		public void PerformPause() { OnPause(); }

		public void PerformStop() { OnStop(); }

		public void PerformDestroy() { OnDestroy(); }
	}

	public class Fragment : Java.Lang.Object
	{
		public Context Context { get; set; }
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0,
		Redelivery = 1,
		Retry = 2,
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnDestroy() { }

		public void StartForeground(int id, Notification notification)
		{
			NotificationManager.Instance.Notify(id, notification);
		}

		/// <summary>
		/// Empty here: the notification posted by StartForeground stays in the manager even when
		/// removeNotification is true, whereas Android removes it.
		/// </summary>
		public void StopForeground(bool removeNotification) { }

		public void StopSelf()
		{
			lock (RunningServices)
			{
				if (!RunningServices.Remove(this)) return;
			}
			OnDestroy();
		}
	}

	[Flags]
	public enum NotificationFlags
	{
		OngoingEvent = 2,
		AutoCancel = 16,
	}

	public enum NotificationImportance
	{
		Low = 2,
		Default = 3,
		High = 4,
	}

	public class Notification : Java.Lang.Object
	{
		public NotificationFlags Flags { get; set; }
		public string ChannelId { get; private set; }
		public int SmallIcon { get; private set; }
		public string Title { get; private set; }
		public string Text { get; private set; }
		public string Ticker { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context, string channelId) { n.ChannelId = channelId; }

			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }

			public Builder SetContentTitle(string title) { n.Title = title; return this; }

			public Builder SetContentText(string text) { n.Text = text; return this; }

			public Builder SetTicker(string text) { n.Ticker = text; return this; }

			public Builder SetAutoCancel(bool autoCancel)
			{
				n.Flags = autoCancel ? n.Flags | NotificationFlags.AutoCancel : n.Flags & ~NotificationFlags.AutoCancel;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }

			public Notification Build() { return n; }
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();

		readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
		readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Channels)
			{
				// A channel whose id is already registered is dropped whole, whereas Android
				// updates the existing channel's name and description.
				if (!Channels.ContainsKey(channel.Id)) Channels[channel.Id] = channel;
			}
		}

		public void Notify(int id, Notification notification)
		{
			lock (Posted) Posted[id] = notification;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		UpdateCurrent = 0x08000000,
	}

	public class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Intent intent, PendingIntentFlags flags)
		{
			Intent = intent;
			Flags = flags;
		}

		public Intent Intent { get; }

		public PendingIntentFlags Flags { get; }

		/// <summary>
		/// The context and requestCode are ignored and each call makes a new object. Android keys
		/// pending intents on the request code and intent, so matching calls share one, and
		/// UpdateCurrent updates its extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(intent, flags);
		}
	}
}
