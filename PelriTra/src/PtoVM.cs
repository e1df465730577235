/*
 * Data contract for one user's balance in one absence type: the type id and name, the accrual id
 * and its text, a time-based flag, and the hours available.
 */
using PelriTra;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class PtoVM
    {
        public PtoVM()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string UserID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int AbsenceTypeID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string AbsenceTypeName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long AccrualID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string AccrualInformation { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool BaseOnTime { get; set; }

        /// <summary>
        /// Hours here are a double, unlike the strings AbsenceRequestListVM must parse.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double HoursAvailable { get; set; }

    }
}
