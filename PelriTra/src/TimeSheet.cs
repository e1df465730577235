/*
 * Data contracts for a timesheet: a period with its bounds in milliseconds since 1970, and day
 * entries with hours, minutes, job, location, department and absence details. Status and approval
 * settings come with it. Status and TimecardApprovalProcess travel as integers and are exposed as
 * enums through read-only properties that have no DataMember. NomencVM is a plain code and
 * description pair implementing INomenc.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace PelriTra
{
    [DataContract]
    public class TimeSheetVM
    {

        [DataMember]
        public String DatePeriod { get; set; }

        [DataMember]
        public int Desviation { get; set; }

        [DataMember]
        public Int64 StartPeriodMls1970 { get; set; }

        [DataMember]
        public Int64 EndPeriodMls1970 { get; set; }

        [DataMember]
        public List<TimeSheetEntryVM> Entries { get; set; }

        /// <summary>
        /// Same shape as the list Utilities.ConvertDateRangesToDates returns: one millisecond value
        /// per selected day.
        /// </summary>
        [DataMember]
        public List<Int64> Mls1970Selected { get; set; }

        /// <summary>
        /// Get and Set the Project for the entire 
        /// </summary>
        /// <value>The project.</value>
        [DataMember]
        public int ProjectId { get; set; }

        /// <summary>
        /// Get and Set the Job for the entire 
        /// </summary>
        /// <value>The job.</value>
        [DataMember]
        public string Job { get; set; }

        [DataMember]
        public bool IsTimeSheet { get; set; }

        /// <summary>
        /// Both lists start empty after construction with new, so callers can add to them without a
        /// null check.
        /// </summary>
        public TimeSheetVM() : base()
        {
            this.Entries = new System.Collections.Generic.List<TimeSheetEntryVM>();
            this.Mls1970Selected = new List<Int64>();
        }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public bool ManagerCanEditTimeSheet { get; set; }

        [DataMember]
        public int TimecardApprovalProcess { get; set; }

        /// <summary>
        /// A plain cast with no range check: a number the enum does not define yields an unnamed
        /// enum value rather than an error.
        /// </summary>
        public ENTimecardStatus EnumTimercadStatus
        {
            get
            {
                return (ENTimecardStatus)Status;
            }
        }

        public ENTimecardApprovalProcess EnumTimecardApprovalProcess
        {
            get
            {
                return (ENTimecardApprovalProcess)TimecardApprovalProcess;
            }
        }
    }

    [DataContract]
    public class TimeSheetEntryVM
    {

        /// <summary>
        /// Returns GetHashCode, which this class does not override, so it follows object identity
        /// for the object's lifetime; it is not serialized and cannot match an entry across a round
        /// trip.
        /// </summary>
        public int Identificator
        {
            get
            {
                return GetHashCode();
            }
        }

        [DataMember]
        public Int64 Mls1970 { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Hours 0 - 23
        /// </summary>
        /// <value>The hrs.</value>
        [DataMember]
        public int Hrs { get; set; }


        /// <summary>
        /// Mins 0 - 59
        /// </summary>
        /// <value>The mins.</value>
        [DataMember]
        public int Mins { get; set; }

        [DataMember]
        public double Quantity { get; set; }

        [DataMember]
        public int ProjectId { get; set; }

        [DataMember]
        public string Job { get; set; }

        [DataMember]
        public string JobName { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string Department { get; set; }

        [DataMember]
        public string DepartmentName { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public bool IsAbsence { get; set; }
        [DataMember]
        public int AbsenceType { get; set; }
        [DataMember]
        public string AbsenceDescription { get; set; }

        public string GetHours(){
            // Pads minutes to two digits but not hours: Hrs 8 and Mins 5 give "8:05", Hrs 12 and
            // Mins 30 give "12:30".
            string mins = (Mins == 0) ? "00" : (Mins < 10) ? "0" + Mins : Mins.ToString();
            return String.Format("{0}:{1}", Hrs, mins);
        }

        [DataMember]
        public List<Int64> Mls1970Selected { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public Object LocationName { get; set; }
    }

    [DataContract]
    public class NomencVM : INomenc
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
