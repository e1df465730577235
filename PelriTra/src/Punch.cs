/*
 * Data contract for a single clock punch from a device: position, altitude and address, the
 * project and job code, a geolocation id, a note, in and transfer flags, the time as a long, and a
 * user picture.
 */
using PelriTra;

namespace PelriTra
{
    [System.Runtime.Serialization.DataContractAttribute]
	public class Punch
	{
		public Punch ()
		{

		}

        [System.Runtime.Serialization.DataMemberAttribute]
		public string DeviceID { get; set; }

        /// <summary>
        /// Coordinates are doubles here but decimals in GeolocationVM, so values moved between them
        /// need converting.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
		public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
		public double Longitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
		public double Altitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int ProjectId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string JobCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
		public string Address { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool ForJobTransfer { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute]
        public int GeolocationID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Note { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsIn { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsJobDonde { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public long TimeMls1970 { get; set; }

        /// <summary>
        /// The picture travels inside the same contract as raw bytes, adding its full size to each
        /// punch sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public byte[] UserPicture { get; set; }
	}
}
