/*
 * Shows a date picker dialog opened on today's date and, once the user confirms a day, hands it as
 * a DateTime to the callback given to NewInstance.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;

namespace DaltaRex {
	public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener {
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerFragment frag = new DatePickerFragment();
            frag._dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = DateTime.Now;
            return new DatePickerDialog(Activity, this, currently.Year, currently.Month -1, currently.Day);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The dialog counts months from 0, so one is added here, matching the one subtracted
            // when opening; a picked month of 0 becomes January (1).
            DateTime calen = new DateTime(year, monthOfYear+1, dayOfMonth);
            _dateSelectedHandler(calen);
        }

	}
}
