/*
 * One piece of a shift between two times, with flags for a partial start, middle or end, a
 * grouping number, and absence hours.
 */
using System;

namespace PelriTra
{
    public class ShiftPortion
    {
		public ShiftPortion ()
		{
			IsPartialEnd = false;
			IsPartialMiddle = false;
			IsPartialStart = false;
			IsGoupedWithColor = 0;
			// Absence hours start at -1, which keeps them apart from a real zero-hour value.
			AbsenceHours = -1;
		}

        public string Name { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

        public float  AbsenceHours { get; set; }
		public bool IsPartialStart { get; set; }

		public bool IsPartialEnd { get; set; }

		public bool IsPartialMiddle { get; set; }

		public int IsGoupedWithColor { get; set; }
	}
}
