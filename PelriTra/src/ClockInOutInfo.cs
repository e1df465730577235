/*
 * Data contract for a user's clock state: the current and last punch times as longs, whether the
 * user is in or transferring, and the job codes and projects on offer, each with a selected one.
 */
using System.Collections.Generic;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class ClockInOutInfo
    {
        public ClockInOutInfo()
        {
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        public long TimeMls1970 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long LastPunchMls1970 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsIn { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<JobCodeStruct> Jobs { get; set; }

        /// <summary>
        /// The selected job code and project are separate members and are not checked against the
        /// Jobs and Projects lists.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public JobCodeStruct SelectedJobCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<ProjectVM> Projects { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public ProjectVM SelectedProject { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsTransfer { get; set; }
    }
}
