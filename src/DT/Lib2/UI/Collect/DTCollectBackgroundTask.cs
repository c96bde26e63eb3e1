/*
 * Runs a data collection inside an Android foreground service, with the collection broker shared
 * through static fields. Start stores the broker in CUtils and starts the service. OnStartCommand
 * first cancels any collection still marked active, then posts the foreground notification, sets
 * IsActive and starts the broker's collection on the UI thread. StopIfAny cancels the running
 * collection, stops the service and clears CUtils and IsActive. OnDestroy does the same cleanup
 * when the service is ended by the system or by StopService. Because CUtils is static, Start must
 * set it before the service starts, and one broker is tracked for the whole process.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Util;
    using System.Threading;
    using Timer = System.Timers.Timer;
    using Android.Widget;
    using GALRALIX.DT.Lib2.Base;
    using Xamarin.Essentials;
    using Object = Java.Lang.Object;


    [Service]
    [IntentFilter(new[] { "ds.dt.Lib2.UI.collect.DTCollectBackgroundTask" })]
    public class DTCollectBackgroundTask: Service
    {
        const string TAG = "DTCollectBackgroundTask";

        protected DTCollectBackgroundTaskBinder binder;
        // Set to true only after the service has entered the foreground, and reset by OnDestroy
        // and StopIfAny. OnStartCommand, OnDestroy and StopIfAny read it to decide whether a
        // collection must be cancelled.
        public static bool IsActive = false;
        public static string TaskName = "DTCollectBackgroundTask";
        // Hands the broker from the static Start call to the service instance, which Android
        // creates on its own. It must be assigned before StartService so that OnStartCommand finds
        // it.
        public static DTCollectBroker CUtils = null;
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            try
            {
                // A repeated start while the service is active first cancels the running
                // collection and drops the foreground state. Exceptions here are swallowed, so the
                // start sequence below still runs.
                if (IsActive)
                {
                    DSAsyncHelper.RunOnUIThread(async () => { await StopTask(); });
                    base.StopForeground(true);
                    base.StopSelf();
                }
            }
            catch { }
            IsActive = false;

            Log.Debug(TAG, $"OnStartCommand(...)");
            
            StartServiceInForeground();

            IsActive = true;

            // The collection is started on the UI thread with the static broker. Sticky lets
            // Android recreate the service after it is killed; if CUtils is null then, StartTask
            // does nothing.
            DSAsyncHelper.RunOnUIThread(async () => { await StartTask(CUtils); });
            return StartCommandResult.Sticky;
        }
        void StartServiceInForeground()
        {
            var pendingIntent = PendingIntent.GetActivity(this.ApplicationContext, DTFirebaseMessagingService.NOTIFICATION_ID, new Intent(this.ApplicationContext, typeof(DTCollectBackgroundTask)), PendingIntentFlags.UpdateCurrent);
            var notification = new Notification.Builder(this, DTFirebaseMessagingService.NOTIFICATION_CHANNEL_ID)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogAlert)
                .SetTicker(MivoNexContext.Global.GetPropString("TEXTKEY", "", "AppName", "EllaVik") + " - " + MivoNexContext.Global.GetText("Data Input"))
                .SetContentTitle(MivoNexContext.Global.GetPropString("TEXTKEY", "", "AppName", "EllaVik"))
                .SetContentText(MivoNexContext.Global.GetText("Data Input"))
                .Build();
            // OngoingEvent keeps the notification from being dismissed while collection runs;
            // StartForeground below ties it to this service under id 64.
            notification.Flags |= NotificationFlags.OngoingEvent;

            // Enlist this instance of the service as a foreground service
            StartForeground(64, notification);

        }

        public override void OnDestroy()
        {
            try
            {
                // Exceptions from stopping are ignored, so the static state is still reset and
                // base.OnDestroy still runs.
                if (IsActive)
                {
                    DSAsyncHelper.RunOnUIThread(async () => { await StopTask(); });
                }
                base.StopForeground(true);
                base.StopSelf();
            }
            catch { }
            CUtils = null;
            IsActive = false;
            base.OnDestroy();
            Log.Debug(TAG, $"OnDestroy()");
        }

        public override IBinder OnBind(Intent intent)
        {
            Log.Debug("DTCollectBackgroundTask", $"OnBind()");

            // A new binder is made on each bind, and it gives the client a direct reference to
            // this instance.
            binder = new DTCollectBackgroundTaskBinder(this);

            return binder;
        }
        // Returns 1 without any check; no permission is requested here.
        public static async Task<int> RequestBackgroundTaskAccessAsync(IDSUIContext context)
        {
            return 1;
        }
        public static async Task<int> StopIfAny(IDSUIContext context)
        {
            if (DTCollectBackgroundTask.IsActive)
            {
                // The collection is cancelled here, while the broker is still set: it is cleared
                // below, before the service's OnDestroy would cancel it.
                await StopTask();
                try
                {
                    Android.Content.Context mContext = null;
                    // With no Android context the service is not stopped, but CUtils and IsActive
                    // are still cleared below.
                    if (context != null)
                    {
                        mContext = ((Android.Content.Context)(DSUIContextHelper.GetAndroidContext(context)));
                    }
                    if (mContext != null)
                    {
                        mContext.StopService(new Android.Content.Intent(mContext != null ? mContext.ApplicationContext : null, typeof(GALRALIX.DT.Lib2.UI.Collect.DTCollectBackgroundTask)));
                    }
                }
                catch
                {

                }
            }
            CUtils = null;
            IsActive = false;
            return 1;
        }
        public static async Task<int> Start(IDSUIContext context, DTCollectBroker cUtils)
        {
            // A null broker returns -1 and leaves CUtils and the service untouched.
            if (cUtils == null)
            {
                return -1;
            }
            int res = -1;
            CUtils = cUtils;

            Android.Content.Context mContext = context != null ? ((Android.Content.Context)(DSUIContextHelper.GetAndroidContext(context))) : null;

            // If no Android context is found, no service starts, yet CUtils keeps the broker and
            // the method still returns 1.
            if (mContext != null)
            {
                mContext?.StartService(new Android.Content.Intent(mContext?.ApplicationContext, typeof(DTCollectBackgroundTask)));
            }

            res = 1;
            if (res <= 0)
            {
                await DTCollectBackgroundTask.StopIfAny(context);
            }
            return res;
        }
        public static async Task StartTask(DTCollectBroker cUtils = null)
        {
            // A null argument keeps the stored broker, which is how OnStartCommand reuses the one
            // set by Start.
            if (cUtils !=null)
            {
                CUtils = cUtils;
            }
            if (CUtils != null)
            {
                await CUtils.CollectStart(true);
            }
        }

        public static async Task StopTask(bool closeThread = true)
        {
            // Cancels only when a broker is set and it reports a running collection; otherwise it
            // returns at once.
            if (CUtils != null)
            {
                if (CUtils.IsCollectRuning())
                {
                    await CUtils.CollectCancel();
                }
            }
        }
    }
}
