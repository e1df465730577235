/*
 * Data contract of timecard totals. Each category (hours, regular, OT, OT2, LBP, PTO, sick,
 * holiday, vacation, other, OOS) comes as two preformatted strings, one plain and one with a
 * decimal suffix. Salary type, amount, status, period bounds and a deviation number come alongside
 * them. Converters produces matching text forms, such as "26:30" from TimeSpanToStringHours and
 * "26.50" from DecimalToString for 26.5 hours.
 */
using System.Runtime.Serialization;
namespace PelriTra
{
    [DataContract]
    public class TimeCardTotals
    {
        [DataMember]
        public string TotalHours { get; set; }
        /// <summary>
        /// This pair uses the singular suffix "Decimal" while the others use "Decimals"; with no
        /// Name on DataMember the property name is the serialized key, so renaming either changes
        /// the wire format.
        /// </summary>
        [DataMember]
        public string TotalHoursDecimal { get; set; }
        [DataMember]
        public string TotalRegular { get; set; }
        [DataMember]
        public string TotalRegularDecimals { get; set; }
        [DataMember]
        public string TotalOT { get; set; }
        [DataMember]
        public string TotalOTDecimals { get; set; }
        [DataMember]
        public string TotalOT2 { get; set; }
        [DataMember]
        public string TotalOT2Decimals { get; set; }
        [DataMember]
        public string TotalLBP { get; set; }
        [DataMember]
        public string TotalLBPDecimals { get; set; }
        [DataMember]
        public string TotalPTO { get; set; }
        [DataMember]
        public string TotalPTODecimals { get; set; }
        [DataMember]
        public string TotalSick { get; set; }
        [DataMember]
        public string TotalSickDecimals { get; set; }
        [DataMember]
        public string TotalHoliday { get; set; }
        [DataMember]
        public string TotalHolidayDecimals { get; set; }
        [DataMember]
        public string TotalVacation { get; set; }
        [DataMember]
        public string TotalVacationDecimals { get; set; }
        [DataMember]
        public string TotalOther { get; set; }
        [DataMember]
        public string TotalOtherDecimals { get; set; }
        /// <summary>
        /// Only the OOS category carries a presence flag.
        /// </summary>
        [DataMember]
        public bool ExistTotalOOS { get; set; }
        [DataMember]
        public string TotalOOS { get; set; }
        [DataMember]
        public string TotalOOSDecimals { get; set; }
        [DataMember]
        public string SalaryType { get; set; }
        [DataMember]
        public string TotalAmount { get; set; }
        [DataMember]
        public int Status { get; set; }
        /// <summary>
        /// Milliseconds since 1970; Converters.FromMls1970 turns such a value back into a DateTime.
        /// </summary>
        [DataMember]
        public long StartDateMls1970 { get; set; }
        [DataMember]
        public long EndDateMls1970 { get; set; }
        [DataMember]
        public int Desviation { get; set; }
    }
}
