/*
 * Serializable pair of a request id and a server URL; only members marked DataMember are
 * serialized.
 */
namespace PelriTra
{
    [System.Runtime.Serialization.DataContract]
    public class SsoToken
    {
        [System.Runtime.Serialization.DataMember]
        public string RequestId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ServerUrl { get; set; }
    }
}
