using PelriTra;
using System.Runtime.Serialization;

namespace PelriTra
{
	[Preserve (AllMembers = true)]
	[DataContract]
	public class Employee
	{
        [DataMember]
		public string EmployeeID { get; set; }

        [DataMember]
		public string FullName { get; set; }

		/// <summary>
		/// Equality uses EmployeeID only; null equals only null.
		/// </summary>
		public static bool operator == (Employee emp1, Employee emp2)
		{
			return ReferenceEquals (emp1, emp2) || (!ReferenceEquals (emp1, null) && !ReferenceEquals (emp2, null) && emp1.EmployeeID == emp2.EmployeeID);
		}

		public static bool operator != (Employee emp1, Employee emp2)
		{
			return !(emp1 == emp2);
		}

		public override bool Equals (object emp)
		{
			// GetHashCode is not overridden to match.
			return emp is Employee other && EmployeeID == other.EmployeeID;
		}
	}
}
