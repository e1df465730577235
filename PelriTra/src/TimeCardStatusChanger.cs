/*
 * Data contract for changing timecard status over a span given as milliseconds since 1970, with a
 * status number, notes, an employee target and email subject and body templates.
 */
using System.Runtime.Serialization;
namespace PelriTra
{
    [DataContract]
    public class TimecardStatusChanger
    {
        [DataMember]
        public long startDateMls1970 { get; set; }
        [DataMember]
        public long endDateMls1970 { get; set; }
        [DataMember]
        public int status { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public bool IsEmployee { get; set; }
        [DataMember]
        public string EmployeeID { get; set; }
        [DataMember]
        public string EmailSubjetTemplate { get; set; }
        [DataMember]
        public string EmailBodyTemplate { get; set; }
    }
}
