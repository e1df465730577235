using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace PelriTra
{
	[Preserve (AllMembers = true)]
	public class AbsenceRequestListVM
	{
        public string ID { get; set; }

		public string EmployeeName { get; set; }

        public string AbsenceType { get; set; }

        public string HoursPerDay { get; set; }

        public string Hours_Available { get; set; }

        public string TotalHours { get; set; }

        public string Dates { get; set; }

        public string Requested { get; set; }

        public string Reason { get; set; }

        public int Dates_Count { get; set; }

        private string strName { get; set; }

        public List<long> AbsenceIds { get; set; }

        public bool AllowNegativeValues { get; set; }

        /// <summary>
        /// RealHoursToRequest will be a negative value if the user have no time available, 
        /// or a positive value if the user have time available in his/her account.
        /// </summary>
        public double RealHoursToRequest { 
            get {
                
                double hoursPerDay = Double.Parse(this.HoursPerDay);

                // Derived on each read from the string fields and throws if either is not a
                // number. With 8 available, 4 per day and 3 dates: 8 - 4*3 = -4, which means not
                // enough time.
                return Double.Parse(this.Hours_Available) - (hoursPerDay * this.Dates_Count);
            }
        }

	}
}
