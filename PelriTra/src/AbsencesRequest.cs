/*
 * Data contract for one absence request: its type id and name, the dates it covers, a note, total
 * hours and status, plus an email subject and template.
 */
using PelriTra;
using System.Collections.Generic;

namespace PelriTra
{
	[System.Runtime.Serialization.DataContractAttribute]
	public class AbsencesRequest
	{
		public AbsencesRequest ()
		{

		}


		[System.Runtime.Serialization.DataMemberAttribute]
		public int ID { get; set; }

		/// <summary>
		/// Each date is a long rather than a DateTime, so it reaches the serializer as a plain
		/// number.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public List<long> Dates { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public int Type { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string TypeName { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Note { get; set; }

		/// <summary>
		/// TotalHours is a double here, while AbsenceRequestListVM keeps its hour figures as
		/// strings.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute]
		public double TotalHours { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Status { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Absence_Requests_Subject { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Absence_Requests_Template { get; set; }
	}
}
