/*
 * Receives Firebase Cloud Messaging callbacks for the Android app. When a new device token
 * arrives, it is stored in the global registration properties. It is sent to the server on a
 * separate thread only when the "Cloud" app setting is positive, and then the notification channel
 * is created. Each received message becomes a system notification titled with the configured app
 * name. Tapping it opens the main activity, with the message's data pairs passed as intent extras.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Gms.Common;
using Android.Media;
using Android.Content;
using Android.OS;
using Android.Util;

using Firebase.Messaging;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.Lib.Utils;
using PCLStorage;
using GALRALIX.DT.Lib;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib4;
using GALRALIX.DT.DTMobileApp.Droid;

namespace GALRALIX.DT
{
    /// <summary>
    /// The explicit Name fixes the Android-side class name, and the MESSAGING_EVENT filter is what
    /// makes the system route Firebase messages to this service.
    /// </summary>
    [Service(Name = "GALRALIX.DT.DTFirebaseMessagingService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DTFirebaseMessagingService : FirebaseMessagingService
    {
        // Used both as the PendingIntent request code and as the notification id. Because it stays
        // 0, each new notification replaces the one posted before it.
        public static int NOTIFICATION_ID = 0;
        // Must be the same id in CreateNotificationChannel and in the builder, or notifications
        // are posted to a channel that was never created.
        public static string NOTIFICATION_CHANNEL_ID = "dt_channel_id";

        #region device token

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            SendRegistrationToServer(token);

            CreateNotificationChannel();
        }

        #endregion device token

        #region notification

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {

            Log.Debug("DTFirebaseMessagingService", "From: " + remoteMessage.From);

            // A data-only message has no notification part, so the body is null and the
            // notification is posted with empty text.
            var messageBody = remoteMessage.GetNotification()?.Body;

            Log.Debug("DTFirebaseMessagingService", "Notification Message Body: " + messageBody);

            SendNotification(messageBody, remoteMessage.Data);
        }


        // This method is used to handle FCM messages.
        void SendNotification(string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(DTMainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // Every data pair becomes a string extra so the activity can read it; a null
            // dictionary simply adds none.
            if (data != null)
            {
                foreach (var key in data.Keys)
                {
                    intent.PutExtra(key, data[key]);
                }
            }

            PendingIntent pendingIntent = PendingIntent.GetActivity(
                this, NOTIFICATION_ID,
                intent,
                PendingIntentFlags.OneShot
            );

            string str_app = MivoNexContext.Global.GetPropString("TEXTKEY", "", "AppName", "EllaVik");

            Android.Net.Uri SoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            var notificationBuilder = new Notification.Builder(this, NOTIFICATION_CHANNEL_ID).
                SetSmallIcon(Resource.Drawable.icon_notification).
                SetContentTitle(str_app).
                SetContentText(messageBody).
                SetAutoCancel(true).
                SetContentIntent(pendingIntent);

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Notify(NOTIFICATION_ID, notificationBuilder.Build());
        }

        void SendRegistrationToServer(string token)
        {
            Android.Util.Log.Debug("DTFirebaseMessagingService", "google app token received");

            string DeviceToken = token;

            // The token is saved before the cloud check, so it is kept even when cloud
            // registration is off; a null token is stored as "".
            MivoNexContext.Global.SetPropString("REGKEY", "", "DEVICE_TOKEN", DeviceToken ?? "", -1);

            if (MivoNexContext.Global.GetAppSettingInt("Cloud") > 0)
            {
                // The registration call runs on a new thread so the messaging callback does not
                // wait on the network.
                GALRALIX.Lib.Utils.DSAsyncHelper.RunSyncNewThread(async () =>
                {
                    await DTMobileTools.G(MivoNexContext.Global).RegisterClientDevice(DeviceToken, 2, 1);
                });
            }
        }

        // Returns true only when Play Services reports Success; every other result code,
        // user-resolvable or not, gives false.
        public static bool IsPlayServicesAvailable(Context context)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    GoogleApiAvailability.Instance.GetErrorString(resultCode);
                return false;
            }
            else
            {
                return true;
            }
        }

        public void CreateNotificationChannel()
        {
            // Notification channels exist only from API level 26, so older versions return without
            // creating one.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            string str_app = MivoNexContext.Global.GetPropString("TEXTKEY", "", "AppName", "EllaVik");

            var NotificationManager = (NotificationManager)GetSystemService(NotificationService);

            var channelNotification = new NotificationChannel(NOTIFICATION_CHANNEL_ID, str_app, NotificationImportance.Default);
            channelNotification.Description = "";
            NotificationManager.CreateNotificationChannel(channelNotification);
        }

        #endregion notification
    }
}
