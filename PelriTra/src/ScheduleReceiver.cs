/*
 * Data contract for one scheduled shift: id, start and end as longs, shift name, absence hours,
 * and location, project and job as strings.
 */
namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class ScheduleReceiver
    {
		public ScheduleReceiver ()
		{
		}	

		[System.Runtime.Serialization.DataMemberAttribute]
		public string Id { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public long StartDateTime { get; set; }
			
		[System.Runtime.Serialization.DataMemberAttribute]
		public long EndDateTime { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public string ShiftName { get; set; }

        /// <summary>
        /// AbsenceHours is a float, as in ShiftPortion, while the hour totals elsewhere in this
        /// program are doubles.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public float AbsenceHours { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Location { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Project { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Job { get; set; }

	}
}
