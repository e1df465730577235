/*
 * Data contract carrying one approve-or-disapprove decision on absence requests: the reason, plus
 * an email subject and template for each outcome.
 */
using System.Collections.Generic;


namespace PelriTra
{
    [System.Runtime.Serialization.DataContract]
	public class AbsenceStatusVM
	{
        [System.Runtime.Serialization.DataMember]
        public string IDs { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IsApproved { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Reason { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Email_Subject_Approved { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Email_Subject_Disapproved { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Email_Approved_Template { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Email_Disapproved_Template { get; set; }

        /// <summary>
        /// The requests are named twice, as the IDs string and as this list of numeric ids, and
        /// nothing here links the two.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<long> AbsenceIds { get; set; }

	}
}
