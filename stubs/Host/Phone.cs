// The phone the host plays: the app's main thread (the main Looper), its start as Android starts
// an app from its manifest (the Application class, then the launcher activity), the life-cycle
// steps, the alerts and action sheets it raises, and the commands of a person's finger.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Activity = Android.App.Activity;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
	public sealed class Phone
	{
		static Handler main;
		static volatile Exception crash;

		readonly string dataFolder;
		readonly IDictionary<string, string> prefs;
		readonly Assembly app;
		readonly List<object> dialogs = new List<object>();
		Activity activity;

		/// <summary>app: the assembly holding the Application and activities (default: DT).</summary>
		public Phone(string dataFolder, IDictionary<string, string> prefs, Assembly app = null)
		{
			this.dataFolder = dataFolder;
			this.prefs = prefs ?? new Dictionary<string, string>();
			this.app = app ?? Assembly.Load("DT");
		}

		public bool Finished => activity?.IsFinishing == true;

		/// <summary>The app's main thread: prepared once, it runs the main Looper until the app dies.</summary>
		static void StartMainThread()
		{
			if (main != null) return;
			// A process has one main thread: where one already runs the main Looper, the app runs on it.
			if (Looper.MainLooper != null) { main = new Handler(Looper.MainLooper); return; }
			var ready = new ManualResetEventSlim();
			var t = new Thread(() =>
			{
				Looper.PrepareMainLooper();
				main = new Handler(Looper.MainLooper);
				ready.Set();
				try { Looper.Loop(); }
				catch (Exception e) { crash = e; }
			})
			{ IsBackground = true, Name = "main" };
			t.Start();
			ready.Wait();
		}

		static T OnMain<T>(Func<T> f)
		{
			if (crash != null) throw new InvalidOperationException("the app has stopped", crash);
			T result = default;
			ScreenError error = null;
			var done = new ManualResetEventSlim();
			main.Post(() =>
			{
				try { result = f(); }
				catch (ScreenError e) { error = e; }
				finally { done.Set(); }
			});
			while (!done.Wait(100))
				if (crash != null) break;
			if (crash != null) throw new InvalidOperationException("the app has stopped", crash);
			if (error != null) throw error;
			return result;
		}

		static void OnMain(Action a) { OnMain(() => { a(); return 0; }); }

		/// <summary>Starts the app as Android does and returns the first screen.</summary>
		public string Start()
		{
			Directory.CreateDirectory(dataFolder);
			Android.Content.Context.HostDataFolder = dataFolder;
			foreach (var kv in prefs)
				Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(kv.Key, kv.Value);
			StartMainThread();
			OnMain(() =>
			{
				MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => dialogs.Add(a));
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => dialogs.Add(a));

				var appType = FromManifest<Android.App.Application, ApplicationAttribute>(a => true);
				var application = appType == null ? new Android.App.Application()
					: appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) != null
						? (Android.App.Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)
						: (Android.App.Application)Activator.CreateInstance(appType);
				application.OnCreate();

				var launcher = FromManifest<Activity, ActivityAttribute>(a => a.MainLauncher)
					?? throw new InvalidOperationException("no launcher activity in " + app.GetName().Name);
				activity = (Activity)Activator.CreateInstance(launcher);
				activity.PerformCreate(null);
				activity.PerformStart();
				activity.PerformResume();
			});
			return Settle();
		}

		Type FromManifest<TBase, TAttr>(Func<TAttr, bool> pick) where TAttr : Attribute
		{
			return app.GetTypes().FirstOrDefault(t => typeof(TBase).IsAssignableFrom(t) && !t.IsAbstract
				&& t.GetCustomAttribute<TAttr>() is TAttr a && pick(a));
		}

		/// <summary>Runs one command and returns the screen after it.</summary>
		public string Do(string command)
		{
			string verb = command.Split(' ')[0];
			string rest = command.Substring(verb.Length).Trim();
			try
			{
				switch (verb)
				{
					case "tap": OnMain(() => Screen.Read(Top()).Tap(rest)); break;
					case "type": OnMain(() => Screen.Read(Top()).Type(rest)); break;
					case "pick": OnMain(() => Screen.Read(Top()).Pick(rest)); break;
					case "answer": OnMain(() => Answer(rest)); break;
					case "back":
						OnMain(() =>
						{
							if (dialogs.Count > 0) Answer(null);
							else activity.OnBackPressed();
						});
						break;
					case "sleep":
						OnMain(() =>
						{
							activity.PerformPause();
							activity.PerformStop();
						});
						break;
					case "resume":
						OnMain(() =>
						{
							activity.PerformRestart();
							activity.PerformResume();
						});
						break;
					case "wait":
						Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
						break;
					default:
						return "[commands: tap TEXT, type FIELD TEXT, pick FIELD ITEM, answer TEXT, back, sleep, resume, wait SECONDS, quit]";
				}
			}
			catch (ScreenError e)
			{
				return "[" + e.Message + "]\n" + Settle();
			}
			return Settle();
		}

		Page Top() { return Screen.TopPage(Xamarin.Forms.Application.Current); }

		/// <summary>Answers the dialog on top; null cancels it, as the Back key does.</summary>
		void Answer(string text)
		{
			var d = dialogs.LastOrDefault() ?? throw new ScreenError("no alert is open");
			bool Is(string button) { return button != null && (text == null || string.Equals(button, text, StringComparison.OrdinalIgnoreCase)); }
			if (d is AlertArguments a)
			{
				if (text != null && Is(a.Accept)) a.SetResult(true);
				else if (Is(a.Cancel) || text == null) a.SetResult(false);
				else throw new ScreenError("the alert has no button " + text);
			}
			else if (d is ActionSheetArguments s)
			{
				string hit = text == null ? s.Cancel : new[] { s.Cancel, s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).FirstOrDefault(Is);
				if (hit == null && text != null) throw new ScreenError("the action sheet has no button " + text);
				s.SetResult(hit);
			}
			dialogs.Remove(d);
		}

		/// <summary>Lets the app work until its main thread has had nothing to do for a moment (and no
		/// busy sign shows), at most 15 s, then returns the screen.</summary>
		string Settle()
		{
			var clock = Stopwatch.StartNew();
			int quiet = 0;
			while (clock.Elapsed < TimeSpan.FromSeconds(15) && quiet < 8)
			{
				Thread.Sleep(50);
				bool idle = OnMain(() => Looper.MainLooper.Queue.IsIdle && !Screen.IsBusy(Top()));
				quiet = idle ? quiet + 1 : 0;
			}
			return OnMain(() => Screen.Read(Top()).ToString() + string.Concat(dialogs.Select(DialogText)));
		}

		static string DialogText(object d)
		{
			if (d is AlertArguments a)
				return "\n--- alert: " + a.Title + (string.IsNullOrEmpty(a.Message) ? "" : ": " + a.Message)
					+ (a.Accept != null ? " [" + a.Accept + "]" : "") + (a.Cancel != null ? " [" + a.Cancel + "]" : "");
			var s = (ActionSheetArguments)d;
			return "\n--- choose: " + s.Title + string.Concat((s.Buttons ?? Enumerable.Empty<string>()).Select(b => " [" + b + "]"))
				+ (s.Destruction != null ? " [" + s.Destruction + "]" : "") + (s.Cancel != null ? " [" + s.Cancel + "]" : "");
		}
	}

	/// <summary>What the finger asked for isn't on the screen.</summary>
	public sealed class ScreenError : Exception
	{
		public ScreenError(string message) : base(message) { }
	}
}
