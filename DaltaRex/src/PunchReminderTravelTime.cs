using Android.App;

namespace DaltaRex
{
	/// <summary>
	/// The travel-time screen's punch reminder: its notification opens the app with
	/// "ReminderPunchTravelTime" set.
	/// </summary>
	public class PunchReminderTravelTime : PunchReminderClockig
	{
		public PunchReminderTravelTime (Activity context) : base (context)
		{
			reminderExtra = "ReminderPunchTravelTime";
		}
	}
}
