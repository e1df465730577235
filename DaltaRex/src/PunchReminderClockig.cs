/*
 * Schedules a one-shot punch reminder. ConfigureAlarm sets an alarm that, after the given delay,
 * sends a broadcast to the nested receiver. The receiver posts a notification that reopens
 * LoadingActivity with the reminder extra set.
 */
using Android.Content;
using Android.App;
using Android.OS;
using Android.Widget;

namespace DaltaRex
{
	public class PunchReminderClockig
	{
		Activity _context;
		/// <summary>
		/// The extra the notification sets on LoadingActivity's intent.
		/// </summary>
		protected string reminderExtra = "ReminderPunch";

		public PunchReminderClockig (Activity context)
		{
			_context = context;
		}

		public void ConfigureAlarm(long timeMiliseconds){
			
			var title = "SelmeVik";
			var body = _context.GetString (Resource.String.pun_reminder_body_message);
			
			// The delay is counted on the clock of time since boot, so changing the wall-clock
			// time does not move the alarm; for example, 900000 ms fires fifteen minutes from now.
			long when = SystemClock.ElapsedRealtime() + timeMiliseconds;		
			Intent myIntent = new Intent (_context, typeof (EC_ReminderBroadCast));
			myIntent.PutExtra ("title", title);
			myIntent.PutExtra ("message", body);
			myIntent.PutExtra ("reminder", reminderExtra);
			// Request code 0 with UpdateCurrent reuses one pending intent, so a new call replaces
			// the earlier alarm and its extras.
			PendingIntent pendingIntent = PendingIntent.GetBroadcast (Android.App.Application.Context, 0, myIntent, PendingIntentFlags.UpdateCurrent);
			AlarmManager alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService (Context.AlarmService);
			// An ElapsedRealtime alarm does not wake the device; the broadcast is delivered once
			// the device is awake.
			alarmManager.Set (AlarmType.ElapsedRealtime, when, pendingIntent);
		}

		[BroadcastReceiver]
		private class EC_ReminderBroadCast : BroadcastReceiver
		{
			public override void OnReceive(Context context, Intent intent)
			{
				string message = intent.GetStringExtra("message");
				string title = intent.GetStringExtra("title");

				// Tapping the notification starts LoadingActivity in a fresh task with the
				// reminder's extra set.
				Intent notIntent = new Intent(context, typeof(LoadingActivity));
				notIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
				// The extra's name is the reminderExtra value passed through the alarm intent, and
				// it is stored as true.
				notIntent.PutExtra(intent.GetStringExtra("reminder"), true);
				PendingIntent pendInt = PendingIntent.GetActivity(context, 0, notIntent, PendingIntentFlags.CancelCurrent);

			    var builder = new Notification.Builder(context)
				.SetContentTitle(title)
				.SetContentText(message)
				.SetSmallIcon(Resource.Drawable.notification)
				.SetDefaults(NotificationDefaults.All);

				builder.SetContentIntent(pendInt);

				var newNotification = builder.Build();
				newNotification.Flags |= NotificationFlags.AutoCancel;

				NotificationManager notificationManager = NotificationManager.FromContext(context);
				// Because the id is fixed, each reminder replaces the previous notification
				// instead of stacking.
				notificationManager.Notify(1337, newNotification);

			}
		}
	}
}
