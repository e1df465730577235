/*
 * GeolocationVM is a named location with an address and decimal coordinates, seen through INomenc
 * as a Code and Description pair; GeolocationContainer wraps a list of them with a log time and a
 * punch restriction flag.
 */
using System.Collections.Generic;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class GeolocationVM : INomenc
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Id { get; set; }

        /// <summary>
        /// Code is derived from Id, so Id 42 reads as "42"; the setter discards writes, and Code is
        /// not a data member.
        /// </summary>
        public string Code
        {
            get
            {
                return Id.ToString();
            }
            set
            {
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Address { get; set; }

        /// <summary>
        /// Description mirrors Name and also ignores writes.
        /// </summary>
        public string Description { 
            get {
                return Name;
            } 
            set {
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public decimal Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public decimal Longitude { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    public class GeolocationContainer
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public long LogTime { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public List<GeolocationVM> GeolocationList { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool HasPunchRestrictions { get; set; }
    }
}
