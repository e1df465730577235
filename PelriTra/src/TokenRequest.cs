/*
 * Serializable request carrying one hash code string under DataContract.
 */
using System;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContract]
    public class TokenRequest
    {
        [System.Runtime.Serialization.DataMember]
        public string HashCode { get; set; }
    }
}
