// Stand-in for Android.OS of Mono.Android. Looper and Handler do the work: a looper owns a queue of
// timed messages that its own thread runs in order; Handler.Post/PostDelayed put an action on it;
// IsCurrentThread tells whether the caller is the looper's thread. The host program prepares the
// main looper on its main thread and runs Loop() there, as Android's main thread does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public class MessageQueue
	{
		readonly List<(long due, long seq, Action action, Handler owner)> items = new List<(long, long, Action, Handler)>();
		long seq;
		bool quitting;

		internal void Enqueue(Action action, long delayMs, Handler owner)
		{
			lock (items)
			{
				long due = Environment.TickCount64 + Math.Max(0, delayMs);
				var item = (due, seq++, action, owner);
				int i = items.Count;
				while (i > 0 && items[i - 1].due > due) i--;
				items.Insert(i, item);
				Monitor.PulseAll(items);
			}
		}

		internal void Quit()
		{
			lock (items)
			{
				quitting = true;
				Monitor.PulseAll(items);
			}
		}

		/// <summary>True when no message is due now (later ones may wait), as Android reports it.</summary>
		public bool IsIdle
		{
			get
			{
				lock (items) return items.Count == 0 || items[0].due > Environment.TickCount64;
			}
		}

		/// <summary>The next due action, waiting for it; null once the queue quits.</summary>
		internal Action Next()
		{
			lock (items)
			{
				while (true)
				{
					if (quitting) return null;
					long now = Environment.TickCount64;
					if (items.Count > 0 && items[0].due <= now)
					{
						var a = items[0].action;
						items.RemoveAt(0);
						return a;
					}
					int wait = items.Count > 0 ? (int)Math.Min(int.MaxValue, items[0].due - now) : Timeout.Infinite;
					Monitor.Wait(items, wait);
				}
			}
		}
	}

	public sealed class Looper
	{
		[ThreadStatic] static Looper current;
		static Looper main;

		Looper()
		{
			Thread = Thread.CurrentThread;
			Queue = new MessageQueue();
		}

		public static Looper MainLooper => main;

		public Thread Thread { get; }

		public MessageQueue Queue { get; }

		public bool IsCurrentThread => Thread.CurrentThread == Thread;

		public static Looper MyLooper() { return current; }

		public static void Prepare()
		{
			if (current != null) throw new InvalidOperationException("Only one Looper may be created per thread");
			current = new Looper();
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(current));
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			main = current;
		}

		/// <summary>Runs the calling thread's queue until Quit. An exception thrown by a message goes
		/// to AndroidEnvironment's handlers; when none handles it the loop ends with it, as the app dies.</summary>
		public static void Loop()
		{
			var me = current ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
			Action a;
			while ((a = me.Queue.Next()) != null)
			{
				try
				{
					a();
				}
				catch (Exception e) when (Runtime.AndroidEnvironment.RaiseUnhandledException(e))
				{
				}
			}
		}

		public void Quit() { Queue.Quit(); }
	}

	/// <summary>Lets await continue on the looper's thread, as on Android's main thread.</summary>
	class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper looper;

		public LooperSynchronizationContext(Looper l) { looper = l; }

		public override void Post(SendOrPostCallback d, object state)
		{
			looper.Queue.Enqueue(() => d(state), 0, null);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (looper.IsCurrentThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Exception err = null;
				looper.Queue.Enqueue(() => { try { d(state); } catch (Exception e) { err = e; } finally { done.Set(); } }, 0, null);
				done.Wait();
				if (err != null) throw err;
			}
		}

		public override SynchronizationContext CreateCopy() { return this; }
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		public Handler() : this(Looper.MyLooper()) { }

		public Handler(Looper looper)
		{
			this.looper = looper ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.Prepare()");
		}

		public Looper Looper => looper;

		public bool Post(Action action)
		{
			looper.Queue.Enqueue(action, 0, this);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Queue.Enqueue(action, delayMillis, this);
			return true;
		}
	}

	public class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes
	{
		O = 26,
		R = 30,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The platform level the host plays: Android 11.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
		}

		public static string Model => "Host";
	}

	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }

	public sealed class ParcelUuid : Java.Lang.Object
	{
		public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }

		public Java.Util.UUID Uuid { get; }

		public static ParcelUuid FromString(string uuid) { return new ParcelUuid(Java.Util.UUID.FromString(uuid)); }

		public override string ToString() { return Uuid.ToString(); }
	}
}
