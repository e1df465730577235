/*
 * Data contract for a job code, its description, and whether choosing it needs confirmation; it
 * implements INomenc.
 */
using System.Runtime.Serialization;

namespace PelriTra
{
    [DataContract]
    public class JobCodeStruct:INomenc
    {
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public bool ConfirmationRequired { get; set; }
    }
}
