/*
 * Request contracts for timesheet queries: a user id with an int deviation; a user and company
 * with a nomenclature kind; an employee id with a deviation and an employee flag.
 */
using System;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class TimeSheetFilter
    {
        public TimeSheetFilter()
        {

        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string userid { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int desviation { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    public class NomencFilter
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string UserId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string CompanyId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public NomencType Type { get; set; }

        /// <summary>
        /// Nested in NomencFilter, so outside code names it NomencFilter.NomencType.
        /// </summary>
        public enum NomencType
        {
            Department = 0,
            Location = 1
        }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    public class TimeSheetTotalFilter
    {
        public TimeSheetTotalFilter()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string EmployeeId { get; set; }

        /// <summary>
        /// Carries the same ideas as TimeSheetFilter's userid and desviation, but the casing
        /// differs, so the serialized member names differ too.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Desviation { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsEmployee { get; set; }
    }
}
