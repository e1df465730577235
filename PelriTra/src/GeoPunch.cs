/*
 * Data contracts for geolocated punches: a filter made of a user and a period number, and per-user
 * results holding a period label and punch positions with optional coordinates, an address and a
 * list of time strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PelriTra
{
    [DataContract]
    public class GeopunchFilter
    {
        [DataMember]
        public String UserID { get; set; }
        [DataMember]
        public int Period { get; set; }
    }

    [DataContract]
    public class GeoPunchVM
    {
        /// <summary>
        /// Has no DataMember, so DataContract serialization neither writes nor reads it.
        /// </summary>
        public String UserID { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String DatePeriod { get; set; }
        [DataMember]
        public List<PunchPositionsVM> PunchPositions { get; set; }
    }

    [DataContract]
    public class PunchPositionsVM
    {
        [DataMember]
        public List<String> DateTime { get; set; }
        [DataMember]
        public Decimal? Latitude { get; set; }
        [DataMember]
        public Decimal? Longitude { get; set; }
        [DataMember]
        public String Address { get; set; }
    }
}
