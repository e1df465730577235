/*
 * Data contract for one employee's row in a day status view: id, name, in or last time, out time,
 * status, schedule, department, location, timeclock and job code.
 */
using PelriTra;

namespace PelriTra
{
	[Preserve (AllMembers = true)]
	[System.Runtime.Serialization.DataContractAttribute]
	public class EmployeeDayStatusVM
	{
		public EmployeeDayStatusVM ()
		{

		}

		/// <summary>
		/// CrossDay is the only member that is not a string.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool CrossDay { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string ID { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Times arrive as strings, so any formatting happens before the row is filled.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public string TimeInOrLast { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string TimeOut { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Status { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Schedule { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Department { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Location { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string TimeclockName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string JobCode { get; set; }

	}
}
