/*
 * Data contract pairing one Punch with several user ids and a date held as a long.
 */
using PelriTra;

namespace PelriTra
{
	[System.Runtime.Serialization.DataContractAttribute]
	public class AddTime  {

		public AddTime ()
		{

		}

		[System.Runtime.Serialization.DataMemberAttribute]
		public string[] UserIDs { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public long Mls1970Date { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public Punch PunchDetails { get; set; }

	}
}
