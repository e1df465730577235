/*
 * Start and end DateTime; ToString prints one long date when both fall on the same day, otherwise
 * a short range.
 */
using System;

namespace PelriTra
{

    public class TimeRange
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public override string ToString()
        {
            // The space after each colon is literal format text, so both dates of a range print
            // with a leading space.
            return ((StartDate.Date == EndDate.Date) ? StartDate.ToString("MMMM dd yyyy") : String.Format("{0: MMM dd yyyy} - {1: MMM dd yyyy}", StartDate, EndDate));
        }
    }
}
