/*
 * Data contract for a timecard over one period: its shift rows, a status code, start and end times
 * as longs, whether the employee may edit, and the approval process code, with enum views of those
 * codes and a scan for irregular logs.
 */
using Selmevik.WebClient;
using PelriTra;
using System.Collections.Generic;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class TimecardByShisftsVM
    {

        public TimecardByShisftsVM()
        {
            Shifts = new List<ShiftRowVM>();
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<ShiftRowVM> Shifts { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int Status { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long StartTimeFrom1970 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long EndTimeFrom1970 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool EmployeeCanEditTimecard { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int TimecardApprovalProcess { get; set; }

        public ENTimecardStatus EnumTimercadStatus
        {
            get
            {
                // Plain casts, so a number with no matching enum member passes through unchanged.
                return (ENTimecardStatus)Status;
            }
        }
        public ENUserEditTimecardPermition EnumUserEditTimecardPermition
        {
            get
            {
                return EmployeeCanEditTimecard ? ENUserEditTimecardPermition.Yes : ENUserEditTimecardPermition.No;
            }
        }

        public ENTimecardApprovalProcess EnumTimecardApprovalProcess
        {
            get {
                return  (ENTimecardApprovalProcess)TimecardApprovalProcess;
            }
        }

        public bool HasOutOfShift 
        {
            get {

                foreach (ShiftRowVM shift in this.Shifts) {                
                    foreach (TimeCardLogVM  log in shift.Logs) {
                        // A log counts if OutOfShift has text, or if it is not an absence and
                        // lacks IdTimeIn or IdTimeOut; a non-absence log with IdTimeIn "12" and an
                        // empty IdTimeOut returns true at once.
                        if(  !string.IsNullOrEmpty(log.OutOfShift) || ( (string.IsNullOrEmpty(log.IdTimeOut)  && ! log.Absence) || (string.IsNullOrEmpty(log.IdTimeIn) && ! log.Absence) ) )
                            return true;
                    }
                }

                return false;
            }
        }

    }
}
