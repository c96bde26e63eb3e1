/*
 * A view base class that binds to up to four collection objects taken from the shared
 * DTCollectBroker, subscribes to their events and re-dispatches them to overridable async hook
 * methods. Incoming events pass through async void wrappers into InvokeEventAdd. There they are
 * dropped, throttled per event code, posted to the UI thread, queued, or dispatched directly, and
 * InvokeEvent then routes each code to its matching hook. A dispatcher timer, running every 5000
 * ms by default, drains the queued events and forces a collect_DataChanged refresh when none has
 * run for more than 10 seconds. DoLoad runs on start and open and assigns the broker's collects
 * through property setters, which move the event subscriptions from the old instance to the new
 * one.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI.BasePanels;
using GALRALIX.DT.Lib2.UI.Options;
using GALRALIX.Lib.Devices;
using GALRALIX.Lib.Devices.Collect;
using GALRALIX.Lib.Devices.Sensors.Physiology;
using GALRALIX.Lib.Utils;
using DSL.BLE;
using Telerik.XamarinForms.ChartEngine.Shared;
using Xamarin.Essentials;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
	/// <summary>
	/// Subclasses override the empty collect*_ hooks to update their UI; everything else here is
	/// plumbing that decides when and on which thread those hooks run.
	/// </summary>
	public class DTFrCwBase : DTViewBase
	{
		/// <summary>
		/// Both constructors end in AfterInitializeComponentBase, so every instance owns a running
		/// timer from construction onward.
		/// </summary>
		public DTFrCwBase(GALRALIX.Lib.Ctrl.IDSContext context) : base(context)
		{
			AfterInitializeComponentBase();
		}

		public DTFrCwBase()
		{
			AfterInitializeComponentBase();
		}

		#region Dispose -------------------------------------------------------

		/// <summary>
		/// Stops the loop timer first so no tick can dispatch into a view that is being torn down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (timerLoop != null)
			{
				if (timerLoop.IsEnabled)
				{
					timerLoop.Stop();
				}

				timerLoop = null;
			}

			// The subscriber lists are cleared before the Collect properties are nulled, so the
			// CollectChanged notifications raised by those setters reach no external listener.
			onCollect = null;
			onCollect1 = null;
			onCollect2 = null;
			onCollect3 = null;

			invokeEvents = null;

			onActiveCDevice = null;

			// Going through the setters rather than the fields detaches this view's handlers from
			// each old collect object.
			Collect = null;
			Collect1 = null;
			Collect2 = null;
			Collect3 = null;

			activeCDevice = null;

			// With EnableEvents false, any wrapper still firing returns -4 from InvokeEventAdd
			// before it queues or posts anything.
			EnableEvents = false;

			base.Dispose(disposing);
		}

		#endregion

		#region Init----------------------------------------------------

		/// <summary>
		/// Creates, wires and starts the loop timer; it is public and calling it again builds a
		/// second timer in place of the first.
		/// </summary>
		public void AfterInitializeComponentBase()
		{
			IsDestroyOnUnload = 0;

			timerLoop = new DSDispatcherTimer();

			timerLoop.Tick += timerLoop_Elapsed1;

			// The 5000 ms default is kept in TimeLoopMs as well, so subclasses can read the
			// current period without touching the private timer.
			timerLoop.Interval = new TimeSpan(0, 0, 0, 0, 5000);
			TimeLoopMs = 5000;

			timerLoop.Start();
		}

		/// <summary>
		/// Changes the loop period. TimeLoopMs is updated even when the interval already matches;
		/// the timer is restarted only on a real change. For example, going from 5000 to 1000 stops
		/// the timer, sets 1000 ms and starts it again, while asking for 5000 again changes
		/// nothing. A changed interval also starts a timer that had been stopped.
		/// </summary>
		public virtual void SetTimeLoop(int interval_ms)
		{
			if (timerLoop != null)
			{
				TimeLoopMs = interval_ms;

				var v = timerLoop.Interval;

				// Compares in milliseconds, so the restart is skipped when the requested value
				// equals the current interval.
				if (((TimeSpan)timerLoop.Interval).TotalMilliseconds != interval_ms)
				{
					if (timerLoop.IsEnabled)
					{
						timerLoop.Stop();
					}

					timerLoop.Interval = new TimeSpan(0, 0, 0, 0, interval_ms);

					timerLoop.Start();
				}
			}
		}

		#endregion

		#region OnEvent------------------------------------------------------

		/// <summary>
		/// Refreshes the collect bindings from the broker before the base start logic runs.
		/// </summary>
		public override async ValueTask OnStart(EventArgs e)
		{
			await DoLoad(1);

			await base.OnStart(e);
		}

		/// <summary>
		/// DoLoad runs again here. The collect setters ignore an unchanged instance, so repeated
		/// loads do not add duplicate handlers.
		/// </summary>
		public override async Task OnOpened(EventArgs e)
		{
			await DoLoad(1);

			try
			{
				// Calls the hooks once by hand so a subclass can sync its display with the
				// collect's current state, without waiting for the next change event.
				await collect_ProcessStatusChanged(this, EventArgs.Empty);
				await collect_StatusChanged(this, EventArgs.Empty);
				await collect_DeviceChanged(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				DTUtilsStatic.SendExceptionError("DTFrCwBase.OnStart()", "", ex);
			}

			await base.OnOpened(e);
		}

		#endregion

		#region DoLoad ------------------------------------------------
		/// <summary>
		/// Does nothing when no broker is current, which leaves the existing bindings in place.
		/// </summary>
		protected virtual async Task DoLoad(int type)
		{
			if (CUtils == null)
			{
				return;
			}

			// Each assignment goes through a property setter, which unsubscribes from the previous
			// instance and subscribes to the new one only when the reference differs.
			Collect = CUtils.Collect;
			Collect1 = CUtils.Collect1;
			Collect2 = CUtils.Collect2;
			Collect3 = CUtils.Collect3;
		}
		#endregion

		#region Start/Stop Show/Hide --------------------------------------------------

		/// <summary>
		/// Marks the view visible, copies Title into TitleFull and pushes one data refresh before
		/// the base show logic runs. A failing refresh is reported and does not block the show.
		/// </summary>
		public override async Task<int> ShowView()
		{
			this.Visible = true;

			this.TitleFull = Title;

			try
			{
				// This direct call leaves collect_DataChanged_Last unchanged, so it does not start
				// the 10-second fallback refresh in the timer.
				await collect_DataChanged(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				DTUtilsStatic.SendExceptionError("DTFrCwBase.ShowView()", "", ex);
			}

			return await base.ShowView();
		}

		public override async Task<int> HideView()
		{
			this.Visible = false;

			return await base.HideView();
		}

		#endregion

		#region EVENTS

		#region Invoke events

		/// <summary>
		/// Event wrappers: async void so they match EventHandler. Non-data events use type 1, which
		/// posts the dispatch to the UI thread without any throttling.
		/// </summary>
		public virtual async void collect_ErrorChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ErrorChanged, sender, e, 1);
		}

		public virtual async void collect_StopChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_StopChanged, sender, e, 1);
		}

		public virtual async void collect_CancelChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_CancelChanged, sender, e, 1);
		}

		public virtual async void collect_ProcessStatusChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ProcessStatusChanged, sender, e, 1);
		}

		/// <summary>
		/// Data wrappers check the enable flags here and use type 3, which throttles per event
		/// code. InvokeEvent checks the same flags again at dispatch, because they can change while
		/// a call is pending.
		/// </summary>
		public virtual async void collect_DataChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DataChanged, sender, e, 3);
		}

		public virtual async void collect_DataShortChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DataShortChanged, sender, e, 3);
		}

		public virtual async void collect_DevicesDataChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent && EnableDevicesDataChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DevicesDataChanged, sender, e, 3);
		}

		public virtual async void collect_EventChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_EventChanged, sender, e, 1);
		}

		public virtual async void collect_DeviceChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DeviceChanged, sender, e, 1);
		}

		public virtual async void collect_StatusChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_StatusChanged, sender, e, 1);
		}

		public virtual async void collect_FinishChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_FinishChanged, sender, e, 1);
		}

		public virtual async void collect_DevicesChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DevicesChanged, sender, e, 1);
		}

		public virtual async void collect_ActiveDeviceChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ActiveDeviceChanged, sender, e, 1);
		}


		/// <summary>
		/// The collect1, collect2 and collect3 wrappers mirror the main ones. Only DataChanged,
		/// FinishChanged, DeviceChanged and StatusChanged are attached to those collects by
		/// OnCollect1Changed and its siblings.
		/// </summary>
		public virtual async void collect1_DataChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DataChanged, sender, e, 3);
		}
		public virtual async void collect1_DataShortChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DataShortChanged, sender, e, 3);
		}
		public virtual async void collect1_EventChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_EventChanged, sender, e, 1);
		}
		public virtual async void collect1_FinishChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_FinishChanged, sender, e, 1);
		}
		public virtual async void collect1_DeviceChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DeviceChanged, sender, e, 1);
		}
		public virtual async void collect1_StatusChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_StatusChanged, sender, e, 1);
		}


		public virtual async void collect2_DataChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DataChanged, sender, e, 3);
		}
		public virtual async void collect2_DataShortChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DataShortChanged, sender, e, 3);
		}
		public virtual async void collect2_EventChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_EventChanged, sender, e, 1);
		}
		public virtual async void collect2_FinishChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_FinishChanged, sender, e, 1);
		}
		public virtual async void collect2_DeviceChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DeviceChanged, sender, e, 1);
		}
		public virtual async void collect2_StatusChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_StatusChanged, sender, e, 1);
		}


		public virtual async void collect3_DataChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DataChanged, sender, e, 3);
		}
		public virtual async void collect3_DataShortChanged1(object sender, EventArgs e)
		{
			if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
				await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DataShortChanged, sender, e, 3);
		}
		public virtual async void collect3_EventChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_EventChanged, sender, e, 1);
		}
		public virtual async void collect3_FinishChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_FinishChanged, sender, e, 1);
		}
		public virtual async void collect3_DeviceChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DeviceChanged, sender, e, 1);
		}
		public virtual async void collect3_StatusChanged1(object sender, EventArgs e)
		{
			await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_StatusChanged, sender, e, 1);
		}

		#endregion

		#region Event functions

		/// <summary>
		/// Empty overridable hooks that InvokeEvent calls. The base does nothing, so an event only
		/// has an effect if a subclass overrides the matching hook.
		/// </summary>
		public virtual async Task collect_ErrorChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_StopChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_CancelChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_ProcessStatusChanged(object sender, EventArgs e)
		{
		}

		public virtual async ValueTask collect_DataChanged(object sender, EventArgs e)
		{
		}

		public virtual async ValueTask collect_DataShortChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_DevicesDataChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_EventChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_DeviceChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_StatusChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_FinishChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_DevicesChanged(object sender, EventArgs e)
		{
		}

		public virtual async Task collect_ActiveDeviceChanged(object sender, EventArgs e)
		{
		}


		public virtual async ValueTask collect1_DataChanged(object sender, EventArgs e)
		{
		}
		public virtual async ValueTask collect1_DataShortChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect1_EventChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect1_FinishChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect1_DeviceChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect1_StatusChanged(object sender, EventArgs e)
		{
		}


		public virtual async ValueTask collect2_DataChanged(object sender, EventArgs e)
		{
		}
		public virtual async ValueTask collect2_DataShortChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect2_EventChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect2_FinishChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect2_DeviceChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect2_StatusChanged(object sender, EventArgs e)
		{
		}

		public virtual async ValueTask collect3_DataChanged(object sender, EventArgs e)
		{
		}
		public virtual async ValueTask collect3_DataShortChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect3_EventChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect3_FinishChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect3_DeviceChanged(object sender, EventArgs e)
		{
		}
		public virtual async Task collect3_StatusChanged(object sender, EventArgs e)
		{
		}

		#endregion

		#endregion

		#region public functions

		/// <summary>
		/// Returns a time value for a device sample. It returns 0 when the collect options or the
		/// device are missing. For RR-type channels, RR-only collection, or a missing signal or
		/// channel, it returns elapsed wall-clock seconds since the device's startTime. Otherwise
		/// it returns the channel's X-axis position for sample index ds.
		/// </summary>
		public double GetTime(DTCDevice cDevice, double ds)
		{
			if (collect?.CollectOptions == null || cDevice == null)
			{
				return 0;
			}

			var signal = cDevice.S;
			var ch = signal?.GetChannel(0);
			if (signal == null || ch == null || collect.CollectOptions.chRROnly ||
				ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
			{
				if (cDevice?.startTime == null)
				{
					return 0;
				}
				else
				{
					return DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - cDevice.startTime.Ticks);
				}
			}
			else
			{
				// Truncated to int. For example, XStart 2, XStep 0.5 and ds 7 give 2 + 3.5 = 5.5,
				// which returns 5.
				return (int)(ch.XStart + ds * ch.XStep);
			}
		}

		/// <summary>
		/// Returns the collect tools instance for this view's DSC context.
		/// </summary>
		public DTCollectTools GetTools()
		{
			return DTCollectTools.G(DSC);
		}

		/// <summary>
		/// Raises OnStopChanged on each bound collect and then waits 1500 ms. In the shown code
		/// only the main collect has a StopChanged subscription on this view, so only that one
		/// comes back through collect_StopChanged.
		/// </summary>
		public async Task bOK_Click(object sender, EventArgs e)
		{
			var v = collect?.processStatus;
			v = collect1?.processStatus;
			v = collect2?.processStatus;
			v = collect3?.processStatus;

			collect?.OnStopChanged(EventArgs.Empty);
			collect1?.OnStopChanged(EventArgs.Empty);
			collect2?.OnStopChanged(EventArgs.Empty);
			collect3?.OnStopChanged(EventArgs.Empty);

			await DSAsyncHelper.SleepAsync(1500);
		}

		/// <summary>
		/// Asks the broker for the status message of the given device and collect and writes it
		/// into lText. A null message text becomes an empty string, and the color is applied only
		/// when one is supplied. The broker's result is returned unchanged.
		/// </summary>
		public virtual DTCollectBroker.DTCollectBroker_GetMessage_Result UpdateCollectTextMessage(int type, int type1,
			int SkinIndex, int curentTime, DTCDevice CDevice, DTCollectBase2 collect,
			Xamarin.Forms.Label lText, Xamarin.Forms.Label lText1)
		{
			// When a broker exists, collect must be non-null because its CollectOptions and Status
			// are read as arguments. When CUtils is null the arguments are not evaluated, and null
			// is returned with nothing changed.
			var message = CUtils?.GetMessage(2, 1, curentTime, CDevice, collect.CollectOptions, collect,
				collect.Status, false, false);

			if (lText != null && message != null)
			{
				if (message.Message != null)
				{
					lText.Text = message.Message;
				}
				else
				{
					lText.Text = "";
				}

				if (message.TextColor != null)
				{
					lText.TextColor = (Xamarin.Forms.Color)message.TextColor;
				}
			}

			return message;
		}

		#endregion

		// loop

		#region Timer event

		public virtual async void timerLoop_Elapsed1(object sender, object e)
		{
			// Tick hands over (object, object); this async void adapter lets the awaitable loop
			// body run from the timer.
			await timerLoop_Elapsed(sender, e);
		}

		public virtual async ValueTask timerLoop_Elapsed(object sender, object e)
		{
			try
			{
				// Queued events take priority. A tick that drains the queue returns without
				// checking for a stale data refresh.
				if (invokeEvents != null && invokeEvents.Count > 0)
				{
					DSProcEventArgs event1 = null;
					DSProcEventArgs event2 = null;
					int i2 = 0;
					for (int i = 0; i < invokeEvents?.Count; i++)
					{
						event1 = (DSProcEventArgs)invokeEvents?[i];
						if (event1 != null)
						{
							var ec = event1.EventCode;
							if (ec > 0)
							{
								// Removes every queued entry with the same code, including the one
								// at i, so a burst of one event collapses to a single dispatch.
								// For example, the queue [A, B, A] dispatches A once and then B
								// once.
								for (int i1 = 0; i1 < invokeEvents?.Count; i1++)
								{
									event2 = (DSProcEventArgs)invokeEvents?[i1];
									if (event2 != null && event2.EventCode == ec)
									{
										try
										{
											invokeEvents?.RemoveAt(i1);
										}
										catch
										{
										}

										i1--;
									}
								}

								// The entry at i was itself removed, so stepping back keeps the
								// index on the next unprocessed entry.
								i--;

								await InvokeEvent(this, (DTFrCollectFrameEventCode)event1.EventCode, event1.Sender, event1.EventArgs);

								// Caps the work per tick: after the 31st dispatch the tick returns
								// and the rest waits for the next tick.
								if (++i2 > 30)
								{
									return;
								}
							}
						}
					}

					return;
				}

				// Fallback refresh: if a data dispatch ran at least once and more than 10 seconds
				// have passed since then, collect_DataChanged is called again. A value of 0 means
				// no dispatch yet and disables this check.
				if (collect_DataChanged_Last > 0 &&
					DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last) > 10)
				{
					// The hook must run on the UI thread. Off that thread it is posted, and the
					// timestamp is updated only once the posted call has finished.
					if (DSAsyncHelper.IsUIThread(this))
					{
						await collect_DataChanged(this, EventArgs.Empty);
						collect_DataChanged_Last = DSDateTime.NowTicks();

						return;
					}

					DSAsyncHelper.RunOnUIThread(async () =>
					{
						await collect_DataChanged(this, EventArgs.Empty);
						collect_DataChanged_Last = DSDateTime.NowTicks();
					}, this);
				}
			}
			catch (Exception ex)
			{
				DTUtilsStatic.SendExceptionError("DTFrCwBase.timer1_Elapsed()", "", ex);
			}
		}

		/// <summary>
		/// Entry point for every event. It returns -4 when events are disabled, -3 when throttled,
		/// 0 when posted or queued, and otherwise the result of InvokeEvent. Type 0 and any type
		/// not handled below dispatch directly on the calling thread. The posted lambdas call back
		/// in with type 0.
		/// </summary>
		public async ValueTask<int> InvokeEventAdd(DTFrCollectFrameEventCode eventCode, object sender,
			EventArgs e, int type)
		{
			if (!EnableEvents)
			{
				return -4;
			}

			var doo = false;

			// Since doo is false, type 3 behaves like type 2 and takes this throttled path.
			if (type == 2 || (!doo && type == 3))
			{
				// Per-code keys in EventStatus: for a code of 7 these are "7_Status" (pending
				// count) and "7_LastStart" (ticks of the last post).
				var ev_key_Status = (int)eventCode + "_Status";
				var ev_key_LastStart = (int)eventCode + "_LastStart";

				// While a post for this code is pending, new ones are dropped. A pending count
				// older than 10 seconds is treated as stuck and reset, so one lost callback cannot
				// block the code for good.
				if (EventStatus?[ev_key_Status] > 0)
				{
					if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - EventStatus[ev_key_LastStart]) > 10)
					{
						EventStatus[ev_key_Status] = 0; // 2021.10.19
					}
					else
					{
						return -3;
					}
				}

				if (EventStatus == null)
				{
					EventStatus = new DSHashtableLong();
				}

				// The count is raised before the post and lowered after the dispatch finishes, so
				// it stays above 0 for exactly the span the dispatch is in flight.
				EventStatus[ev_key_Status] = EventStatus[ev_key_Status] + 1;
				EventStatus[ev_key_LastStart] = DSDateTime.NowTicks();

				// The post does not wait, so callers get 0 before the hook has run.
				DSAsyncHelper.RunOnUIThread(async () =>
				{
					await InvokeEventAdd(eventCode, sender, e, 0);

					if (EventStatus?[ev_key_Status] > 0)
					{
						EventStatus[ev_key_Status] = EventStatus[ev_key_Status] - 1;
					}
				}, this);

				return 0;
			}

			// Posts to the UI thread with no throttling, so every occurrence of these events is
			// dispatched.
			if (type == 1)
			{
				DSAsyncHelper.RunOnUIThread(async () =>
				{
					await InvokeEventAdd(eventCode, sender, e, 0);
				}, this);

				return 0;
			}

			if (type == 3)
			{
				invokeEvents ??= new DSArrayList();

				invokeEvents.Add(new DSProcEventArgs((int)eventCode, sender, e));

				return 0;
			}

			return await InvokeEvent(this, eventCode, sender, e);
		}

		/// <summary>
		/// Routes one event code to its hook and returns 1 on success, -1 when the default branch
		/// had nothing to do, or -2 when a hook threw. The exception is reported, not rethrown.
		/// </summary>
		private async ValueTask<int> InvokeEvent(DTFrCwBase co, DTFrCollectFrameEventCode eventCode,
			object sender, EventArgs e)
		{
			try
			{
				switch ((DTFrCollectFrameEventCode)eventCode)
				{
					case DTFrCollectFrameEventCode.collect_ErrorChanged:
						await co.collect_ErrorChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_StopChanged:
						await co.collect_StopChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_CancelChanged:
						await co.collect_CancelChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_ProcessStatusChanged:
						await co.collect_ProcessStatusChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_DataChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent)
						{
							await co.collect_DataChanged(sender, e);
						}

						// The main data case is the only one that sets the timestamp even when the
						// flags skipped the hook, which starts or postpones the 10-second fallback
						// in the timer.
						co.collect_DataChanged_Last = DSDateTime.NowTicks();
						break;
					case DTFrCollectFrameEventCode.collect1_DataChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent)
						{
							await co.collect1_DataChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect2_DataChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent)
						{
							await co.collect2_DataChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect3_DataChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent)
						{
							await co.collect3_DataChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect_DataShortChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
						{
							await co.collect_DataShortChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect1_DataShortChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
						{
							await co.collect1_DataShortChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect2_DataShortChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
						{
							await co.collect2_DataShortChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect3_DataShortChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
						{
							await co.collect3_DataShortChanged(sender, e);
						}

						break;
					case DTFrCollectFrameEventCode.collect_DevicesDataChanged:
						if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDevicesDataChangedEvent)
						{
							await co.collect_DevicesDataChanged(sender, e);
						}

						break;
					// The DevicesDataChanged codes of the secondary collects are accepted and
					// ignored, and they return 1.
					case DTFrCollectFrameEventCode.collect1_DevicesDataChanged:
					case DTFrCollectFrameEventCode.collect2_DevicesDataChanged:
					case DTFrCollectFrameEventCode.collect3_DevicesDataChanged:
						break;
					case DTFrCollectFrameEventCode.collect_EventChanged:
						await co.collect_EventChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect1_EventChanged:
						await co.collect1_EventChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect2_EventChanged:
						await co.collect2_EventChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect3_EventChanged:
						await co.collect3_EventChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_FinishChanged:
						await co.collect_FinishChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_DeviceChanged:
						await co.collect_DeviceChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_StatusChanged:
						await co.collect_StatusChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_DevicesChanged:
						await co.collect_DevicesChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect_ActiveDeviceChanged:
						await co.collect_ActiveDeviceChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect1_FinishChanged:
						await co.collect1_FinishChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect1_DeviceChanged:
						await co.collect1_DeviceChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect1_StatusChanged:
						await co.collect1_StatusChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect2_FinishChanged:
						await co.collect2_FinishChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect2_DeviceChanged:
						await co.collect2_DeviceChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect2_StatusChanged:
						await co.collect2_StatusChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect3_FinishChanged:
						await co.collect3_FinishChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect3_DeviceChanged:
						await co.collect3_DeviceChanged(sender, e);
						break;
					case DTFrCollectFrameEventCode.collect3_StatusChanged:
						await co.collect3_StatusChanged(sender, e);
						break;
					// Codes with no case fall back to a data refresh if the last one is more than
					// 10 seconds old; otherwise they report -1.
					default:
						if (co.collect_DataChanged_Last > 0 &&
							DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - co.collect_DataChanged_Last) > 10)
						{
							await co.collect_DataChanged(sender, e);
							co.collect_DataChanged_Last = DSDateTime.NowTicks();
						}
						else
						{
							return -1;
						}

						break;
				}
			}
			catch (Exception ex)
			{
				DTUtilsStatic.SendExceptionError("DTFrCwBase.InvokeEvent(" + eventCode.ToString() + ")", "", ex);

				return -2;
			}

			return 1;
		}

		#endregion

		/// <summary>
		/// EnableEvents gates all dispatching. The two DataChanged flags, both true by default,
		/// gate data events both when a collect is bound and again at dispatch.
		/// </summary>
		public bool EnableEvents = true;
		public bool EnableDataChanged = true;
		public bool EnableDataChangedEvent = true;
		/// <summary>
		/// Off by default. These flags are read when a collect is bound, so turning them on later
		/// does not attach the extra handlers until a new collect is assigned.
		/// </summary>
		public bool EnableDataShortChangedEvent;
		public bool EnableDevicesDataChangedEvent;

		public double DataSize = 0;

		#region EventHandler
		private EventHandler onCollect;
		public event EventHandler CollectChanged
		{
			add { onCollect += value; }
			remove { onCollect -= value; }
		}
		/// <summary>
		/// Called by the Collect setter after the field changes. It attaches this view's wrappers
		/// to the new collect and then notifies CollectChanged subscribers, even when the new value
		/// is null.
		/// </summary>
		public virtual void OnCollectChanged(EventArgs e)
		{
			if (collect != null)
			{
				collect.ErrorChanged += collect_ErrorChanged1;
				collect.StopChanged += collect_StopChanged1;
				collect.CancelChanged += collect_CancelChanged1;
				collect.ProcessStatusChanged += collect_ProcessStatusChanged1;

				// The optional data events are attached only if their flags are set at this
				// moment. The setter's unsubscribe list removes all of them regardless.
				if (EnableDataChangedEvent)
				{
					collect.DataChanged += collect_DataChanged1;
				}

				if (EnableDataChangedEvent && EnableDataShortChangedEvent)
				{
					collect.DataShortChanged += collect_DataShortChanged1;
				}

				if (EnableDataChangedEvent && EnableDevicesDataChangedEvent)
				{
					collect.DevicesDataChanged += collect_DevicesDataChanged1;
				}

				collect.EventChanged += collect_EventChanged1;
				collect.FinishChanged += collect_FinishChanged1;
				collect.DeviceChanged += collect_DeviceChanged1;
				collect.StatusChanged += collect_StatusChanged1;

				collect.DevicesChanged += collect_DevicesChanged1;

				collect.ActiveDeviceChanged += collect_ActiveDeviceChanged1;
			}

			onCollect?.Invoke(this, e);
		}

		private EventHandler onCollect1;
		public event EventHandler Collect1Changed
		{
			add { onCollect1 += value; }
			remove { onCollect1 -= value; }
		}
		/// <summary>
		/// Attaches the four handlers used for a secondary collect, then notifies Collect1Changed
		/// subscribers. OnCollect2Changed and OnCollect3Changed follow the same pattern.
		/// </summary>
		public virtual void OnCollect1Changed(EventArgs e)
		{
			if (collect1 != null)
			{
				if (EnableDataChangedEvent)
				{
					collect1.DataChanged += collect1_DataChanged1;
				}
				collect1.FinishChanged += collect1_FinishChanged1;
				collect1.DeviceChanged += collect1_DeviceChanged1;
				collect1.StatusChanged += collect1_StatusChanged1;
			}

			onCollect1?.Invoke(this, e);
		}

		private EventHandler onCollect2;
		public event EventHandler Collect2Changed
		{
			add { onCollect2 += value; }
			remove { onCollect2 -= value; }
		}
		public virtual void OnCollect2Changed(EventArgs e)
		{
			if (collect2 != null)
			{
				if (EnableDataChangedEvent)
				{
					collect2.DataChanged += collect2_DataChanged1;
				}
				collect2.FinishChanged += collect2_FinishChanged1;
				collect2.DeviceChanged += collect2_DeviceChanged1;
				collect2.StatusChanged += collect2_StatusChanged1;
			}

			onCollect2?.Invoke(this, e);
		}

		private EventHandler onCollect3;
		public event EventHandler Collect3Changed
		{
			add { onCollect3 += value; }
			remove { onCollect3 -= value; }
		}
		public virtual void OnCollect3Changed(EventArgs e)
		{
			if (collect3 != null)
			{
				if (EnableDataChangedEvent)
				{
					collect3.DataChanged += collect3_DataChanged1;
				}
				collect3.FinishChanged += collect3_FinishChanged1;
				collect3.DeviceChanged += collect3_DeviceChanged1;
				collect3.StatusChanged += collect3_StatusChanged1;
			}

			onCollect3?.Invoke(this, e);
		}

		private EventHandler onActiveCDevice;
		public event EventHandler ActiveCDeviceChanged
		{
			add { onActiveCDevice += value; }
			remove { onActiveCDevice -= value; }
		}
		/// <summary>
		/// Only notifies subscribers of ActiveCDeviceChanged; it changes no state here.
		/// </summary>
		public virtual void OnActiveCDeviceChanged(EventArgs e)
		{
			var v = activeCDevice;
			onActiveCDevice?.Invoke(this, e);
		}

		#endregion

		#region collect
		/// <summary>
		/// Always reads the broker's current instance, so this and every value derived from it can
		/// change between calls and may be null.
		/// </summary>
		public DTCollectBroker CUtils
		{
			get { return DTCollectBroker.Current; }
		}

		public DTCDevice activeCDevice = null;
		/// <summary>
		/// A device set on this view takes precedence; without one, the broker's active device is
		/// used.
		/// </summary>
		public virtual DTCDevice CDevice
		{
			get
			{
				if (activeCDevice == null && CUtils != null)
				{
					return CUtils.ActiveCDevice;
				}
				return activeCDevice;
			}
		}

		/// <summary>
		/// Raises ActiveCDeviceChanged when the value differs from the current activeCDevice.
		/// </summary>
		public virtual async Task SetActiveCDevice(DTCDevice value)
		{
			if (activeCDevice != null)
			{
				if (value != null)
				{
					var cDevice_old = activeCDevice;
				}
			}

			if (activeCDevice != value)
			{
				OnActiveCDeviceChanged(EventArgs.Empty);
			}
		}

		public DTCollectBase2 collect = null;
		/// <summary>
		/// Main collect. The setter's reference check means reassigning the same instance neither
		/// re-subscribes nor raises CollectChanged.
		/// </summary>
		public virtual DTCollectBase2 Collect
		{
			get { return collect; }
			set
			{
				// Detaches every handler this view may have added, including the optional data
				// ones, before the reference is replaced.
				if (collect != null && collect != value)
				{
					collect.ErrorChanged -= collect_ErrorChanged1;
					collect.StopChanged -= collect_StopChanged1;
					collect.CancelChanged -= collect_CancelChanged1;
					collect.ProcessStatusChanged -= collect_ProcessStatusChanged1;
					collect.DataChanged -= collect_DataChanged1;
					collect.DataShortChanged -= collect_DataShortChanged1;
					collect.DevicesDataChanged -= collect_DevicesDataChanged1;
					collect.EventChanged -= collect_EventChanged1;
					collect.FinishChanged -= collect_FinishChanged1;
					collect.DevicesChanged -= collect_DevicesChanged1;
					collect.ActiveDeviceChanged -= collect_ActiveDeviceChanged1;
					collect.DeviceChanged -= collect_DeviceChanged1;
					collect.StatusChanged -= collect_StatusChanged1;
				}

				if (collect != value)
				{
					collect = value;
					OnCollectChanged(EventArgs.Empty);
				}
			}
		}

		public DTCollectBase2 collect1 = null;
		/// <summary>
		/// Secondary collect, with the same swap-and-resubscribe rules as Collect but limited to
		/// its four handlers. Collect2 and Collect3 below work the same way.
		/// </summary>
		public virtual DTCollectBase2 Collect1
		{
			get { return collect1; }
			set
			{
				if (collect1 != null && collect1 != value)
				{
					collect1.DataChanged -= collect1_DataChanged1;
					collect1.FinishChanged -= collect1_FinishChanged1;
					collect1.DeviceChanged -= collect1_DeviceChanged1;
					collect1.StatusChanged -= collect1_StatusChanged1;
				}

				if (collect1 != value)
				{
					collect1 = value;
					OnCollect1Changed(EventArgs.Empty);
				}
			}
		}

		public DTCollectBase2 collect2 = null;
		public virtual DTCollectBase2 Collect2
		{
			get { return collect2; }
			set
			{
				if (collect2 != null && collect2 != value)
				{
					collect2.DataChanged -= collect2_DataChanged1;
					collect2.FinishChanged -= collect2_FinishChanged1;
					collect2.DeviceChanged -= collect2_DeviceChanged1;
					collect2.StatusChanged -= collect2_StatusChanged1;
				}

				if (collect2 != value)
				{
					collect2 = value;
					OnCollect2Changed(EventArgs.Empty);
				}
			}
		}

		public DTCollectBase2 collect3 = null;
		public virtual DTCollectBase2 Collect3
		{
			get { return collect3; }
			set
			{
				if (collect3 != null && collect3 != value)
				{
					collect3.DataChanged -= collect3_DataChanged1;
					collect3.FinishChanged -= collect3_FinishChanged1;
					collect3.DeviceChanged -= collect3_DeviceChanged1;
					collect3.StatusChanged -= collect3_StatusChanged1;
				}

				if (collect3 != value)
				{
					collect3 = value;
					OnCollect3Changed(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Returns 1 only when a broker exists and reports 1. Any other broker value, or no broker,
		/// gives 0.
		/// </summary>
		public int ToCloseInProcess
		{
			get
			{
				if (CUtils != null)
				{
					if (CUtils.ToCloseInProcess == 1)
					{
						return 1;
					}
				}

				return 0;
			}
		}

		#endregion

		private DSDispatcherTimer timerLoop;

		/// <summary>
		/// Mirrors the timer's current interval in milliseconds.
		/// </summary>
		protected int TimeLoopMs;
		/// <summary>
		/// Queue of pending events that timerLoop_Elapsed drains; it is created lazily, and
		/// duplicate codes are collapsed when it is drained.
		/// </summary>
		protected DSArrayList invokeEvents = null;
		/// <summary>
		/// Per-event-code pending counts and last-post ticks used by InvokeEventAdd's throttle; it
		/// is created on the first throttled event.
		/// </summary>
		protected DSHashtableLong EventStatus = null;

		/// <summary>
		/// Ticks of the last main data dispatch. A value of 0 means none yet, which keeps both
		/// 10-second fallback refreshes inactive.
		/// </summary>
		public long collect_DataChanged_Last = 0;
	}
}
