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
		/// Equality uses EmployeeID only, and both operands are dereferenced, so comparing against
		/// null throws.
		/// </summary>
		public static bool operator == (Employee emp1, Employee emp2)
		{
			return (emp1.EmployeeID == emp2.EmployeeID);
		}

		public static bool operator != (Employee emp1, Employee emp2)
		{
			return (emp1.EmployeeID != emp2.EmployeeID);
		}

		public override bool Equals (object emp)
		{
			// Casts without a type check, so passing an object that is not an Employee throws.
			// GetHashCode is not overridden to match.
			return EmployeeID == ((Employee)emp).EmployeeID;
		}
	}
}
