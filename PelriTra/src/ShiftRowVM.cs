/*
 * Data contract for one shift row of a timecard: start and end as strings, then regular, overtime,
 * double-time and total hours, each held both as a decimal number and as a tick count, plus a
 * status code and the shift's log entries.
 */
using Selmevik.WebClient;
using PelriTra;
using System.Collections.Generic;


namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class ShiftRowVM
    {
        public ShiftRowVM()
        {
            // Logs starts empty, so a freshly built row can be iterated by
            // TimecardByShisftsVM.HasOutOfShift; DataContractSerializer does not run constructors,
            // so a deserialized row only has the list the data supplies.
            Logs = new List<TimeCardLogVM>();
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string StartDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string EndDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double RegularHoursDecimal { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long RegularHoursTicks { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double OvertimeHoursDecimal { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long OvertimeHoursTicks { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double TotalHoursDecimal { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long DoubleTimeHoursTicks { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double DoubleTimeHoursDecimal { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long TotalHoursTicks { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int Status { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<TimeCardLogVM> Logs { get; set; }
    }
}
