/*
 * Receives Firebase messaging callbacks. A new registration token is passed to
 * SettingInfo.UpdatePushID, and each incoming message becomes a NotificationPushObjv2 that is
 * posted as a system notification. For data messages, five known keys are copied into the object,
 * which is also stored as NotificationModel.Instance.LatestPushData before posting.
 * CreateNotification serializes the object to JSON in the "NewPushNotification" extra of an intent
 * for MainActivity, so tapping the notification brings the payload back into the app. On Android 8
 * and later it posts through a channel and adds a group summary; both paths vibrate manually.
 */
using System;
using Android.App;
using Firebase.Messaging;
using Android.Content;
using Android.Util;
using AndroidX.Core.Content;
using Android.Graphics;
using AndroidX.Core.App;
using EvmeZa.General;
using EvmeZa.Droid.Constant;
using Newtonsoft.Json;
using EvmeZa.Object;
using Android.Media;
using Android.OS;
using EvmeZa.Model;

namespace EvmeZa.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            // Each new token is stored as it arrives, so the saved push ID follows the latest
            // registration.
            SettingInfo.UpdatePushID(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message != null)
            {
                NotificationPushObjv2 notiPushObj = new NotificationPushObjv2();
                // A message with no data entries still posts a notification built from an empty
                // object. The title falls back to the default, the text is empty, and
                // LatestPushData is not updated.
                if (!(message.Data.Count > 0))
                {
                    CreateNotification(notiPushObj);
                }
                else
                {
                    try
                    {
                        // A missing key becomes an empty string rather than null, so
                        // CreateNotification sees "" and applies its defaults.
                        notiPushObj.title = (message.Data.ContainsKey("title")) ? message.Data["title"] : "";
                        notiPushObj.body = (message.Data.ContainsKey("body")) ? message.Data["body"] : "";
                        notiPushObj.NotificationId = (message.Data.ContainsKey("NotificationId")) ? message.Data["NotificationId"] : "";
                        notiPushObj.NotificationType = (message.Data.ContainsKey("NotificationType")) ? message.Data["NotificationType"] : "";
                        notiPushObj.EntityTableId = (message.Data.ContainsKey("EntityTableId")) ? message.Data["EntityTableId"] : "";
                        NotificationModel.Instance.LatestPushData = notiPushObj;
                    }
                    catch (System.Exception es)
                    {
                        // If reading the data throws, the object is discarded and
                        // CreateNotification returns without posting anything.
                        notiPushObj = null;
                    }

                    CreateNotification(notiPushObj);
                }
            }

        }


        public void CreateNotification(NotificationPushObjv2 message)
        {
            if (message == null)
            {
                return;
            }

            const string CHANNEL_ID = "my_channel_01";
            // An empty title falls back to a fixed app name; an empty body gives empty text.
            var title = String.IsNullOrEmpty(message.title) ? "WelbeRix Parking" : message.title;
            var content = String.IsNullOrEmpty(message.body) ? "" : message.body;
            // notId is used both as the notification ID and as the PendingIntent request code.
            // With UpdateCurrent, intents sharing a request code would overwrite each other's
            // extras, so distinct codes keep each notification's payload separate.
            var notId = getNotId();

            var intent = new Intent(this, typeof(MainActivity));
            // SingleTop makes a MainActivity already at the top of the stack receive the intent
            // instead of starting a second instance.
            intent.AddFlags(ActivityFlags.SingleTop);
            intent.PutExtra("NewPushNotification", JsonConvert.SerializeObject(message));
            // Immutable is required for PendingIntents when targeting API 31 and later.
            var pendingIntent = PendingIntent.GetActivity(this, notId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            Vibrator v = (Vibrator)GetSystemService(Context.VibratorService);
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // Android 8 安卓8
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Oreo)
            {
                // If the user has turned notifications off for the app, the method returns before
                // vibrating or posting.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !notificationManager.AreNotificationsEnabled())
                    return;

                // Low importance means the channel plays no sound, so the manual vibration below
                // is the only physical alert.
                var channel = new NotificationChannel(CHANNEL_ID, "WelbeRix Parking", NotificationImportance.Low);
                // This is the group summary. It is posted under the fixed ID 0, so each message
                // replaces the one summary instead of adding another.
                var onlyAlert = new Notification.Builder(this, CHANNEL_ID)
                    .SetContentTitle(title)
                    .SetSmallIcon(ResourceHelper.icn_fcm)
                    .SetStyle(new Notification.InboxStyle())
                    .SetContentText(message.body)
                    .SetGroup("Parking")
                    .SetColor(ContextCompat.GetColor(Android.App.Application.Context, ResourceHelper.push_color))
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetGroupSummary(true);

                var notificationBuilder = new Notification.Builder(this, CHANNEL_ID)
                    .SetContentTitle(title)
                    .SetLargeIcon(BitmapFactory.DecodeResource(this.Resources, ResourceHelper.icn_fcm))
                    .SetSmallIcon(ResourceHelper.icn_fcm)
                    .SetStyle(new Notification.BigTextStyle().BigText(content))
                    .SetContentText(content)
                    .SetAutoCancel(true)
                    .SetGroup("Parking")
                    .SetColor(ContextCompat.GetColor(Android.App.Application.Context, ResourceHelper.push_color))
                    .SetContentIntent(pendingIntent);

                if (v.HasVibrator)
                {
                    // Timings are in milliseconds: wait 0, vibrate 500, pause 250, vibrate 500. A
                    // repeat index of -1 plays the pattern once.
                    long[] pattern = { 0, 500, 250, 500 };
                    v.Vibrate(VibrationEffect.CreateWaveform(pattern, -1));
                }

                // The channel must exist before Notify is called. Creating a channel whose ID
                // already exists does not add a second one, so this runs on every message.
                notificationManager.CreateNotificationChannel(channel);
                notificationManager.Notify(notId, notificationBuilder.Build());
                notificationManager.Notify(0, onlyAlert.Build());
            }
            else
            {
                // Before Android 8 only the message notification is posted, with no channel or
                // group.
                Notification.Builder onlyAlert = new Notification.Builder(this);

                var notificationBuilder = new Notification.Builder(this)
                    .SetContentTitle(title)
                    .SetLargeIcon(BitmapFactory.DecodeResource(this.Resources, ResourceHelper.icn_fcm))
                    .SetSmallIcon(ResourceHelper.icn_fcm)
                    .SetContentText(content)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);

                // SetColor is only called from Lollipop (API 21) onward.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    notificationBuilder.SetColor(ContextCompat.GetColor(this, ResourceHelper.push_color));
                    onlyAlert.SetColor(ContextCompat.GetColor(this, ResourceHelper.push_color));
                }

                if (v.HasVibrator)
                {
                    long[] pattern = { 0, 500, 250, 500 };
                    // Same pattern through the older Vibrate(long[], int) overload, because
                    // VibrationEffect needs API 26.
                    v.Vibrate(pattern, -1);
                }
                notificationManager.Notify(notId, notificationBuilder.Build());
            }
        }

        // Mixes the time of day with a random number. At 01:00, TimeOfDay is 36,000,000,000 ticks;
        // divided by 1000 that is 36,000,000, unchanged by the modulo. Adding random.Next(), which
        // lies in [0, int.MaxValue), gives different IDs even for messages arriving in the same
        // instant.
        int getNotId()
        {
            Random random = new Random();
            return (int)(DateTime.Now.TimeOfDay.Ticks / 1000 % int.MaxValue) + random.Next();
        }

    }
}
