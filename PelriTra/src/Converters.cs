/*
 * Formats numbers and durations as text and converts DateTime values to and from milliseconds
 * since 1970. ToMls1970 and FromMls1970 read and write the clock fields as if they were UTC. A
 * value therefore round-trips to the same clock time, to the millisecond, whatever the device's
 * time zone, and comes back with Kind Unspecified.
 */
using System;

namespace PelriTra{
	
	public static class Converters {
		
		public static String DecimalToString(decimal value) {
			// Always two decimals, rounded, using the current culture's decimal separator: 3.456
			// gives "3.46".
			return value.ToString ("0.00");
		}

		public static String DecimalToString(double value) {
			return value.ToString ("0.00");
		}

		public static String TimeSpanToString(System.TimeSpan value) {
			// hh is only the hours component (0-23) and days are dropped, so 26.5 hours prints
			// "02:30"; totals need TimeSpanToStringHours.
			return value.ToString ("hh\\:mm");
		}

		/// <summary>
		/// Folds days into hours so long totals are not truncated: 26.5 hours gives "26:30";
		/// minutes are zero-padded, so 8h05m prints "8:05".
		/// </summary>
		public static String TimeSpanToStringHours(System.TimeSpan value) {
            int hours = (value.Days * 24) + value.Hours;
            // The sign is tested on all three components because a value under one hour, such as
            // minus 30 minutes, has Hours and Days of zero; that case prints "-0:30".
            return String.Format("{0}{1}:{2:00}", (value.Minutes < 0 || value.Hours < 0 || value.Days < 0) ? "-" : String.Empty, Math.Abs(hours), Math.Abs(value.Minutes));
		}

        /// <summary>
        /// Extension on double: 8.5 gives "8:30" and -1.5 gives "-1:30".
        /// </summary>
        public static String DecimalHoursToString(this double hours)
        {
            return TimeSpanToStringHours(TimeSpan.FromHours(hours));
        }

		public static String TicksTimeSpanToString(long ticks) {
			return TimeSpanToString (new TimeSpan (ticks));
		}

        public static String DateTimeToISO(DateTime date) {
            return date.ToString("yyyy-MM-ddTHH:mm:ss");
        }
        public static Int64 ToMls1970(this DateTime date)
        {

            var dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = ToUtcKeepingDate(date);
            // Kind is already Utc here, so ToUniversalTime leaves the ticks unchanged; dividing by
            // 10,000 ticks per millisecond drops anything finer.
            return (date.ToUniversalTime().Ticks - dt1970.Ticks) / 10000;
        }

        public static DateTime FromMls1970(Int64 mls1970, bool trucatetime)
        {
            DateTime epochStart = new DateTime(1970, 1, 1);
            var date = epochStart.AddMilliseconds(mls1970);
            if (trucatetime)
            {
                return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            }
            return date;
        }

        public static DateTime FromMls1970(this Int64 mls1970)
        {
            return Converters.FromMls1970(mls1970, false);
        }

        public static DateTime ToUtcKeepingDate(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond, DateTimeKind.Utc);
        }

	}
	
}
