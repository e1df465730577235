using System;
namespace PelriTra{
    /// <summary>
    /// Describes one pending change in a bulk timecard edit; OperationType holds one of the
    /// constants below.
    /// </summary>
    public class TimecardLogBulkEditVM{
        /// <summary>
        /// Marks an entry carrying only the reference date, not a change to a log.
        /// </summary>
        public const int ReferenceDate = -1;
        public const int Deletion = 0;
        public const int Update = 1;
        public const int NewLog = 2;

        public String LogId { get; set; }
        public Int64 LogDate1970 { get; set; }
        public String UserId { get; set; }
        public int OperationType { get; set; }

        /// <summary>
        /// Identificates the new created log created locally in the
        /// server, automatically generated identities stops 
        /// working when the entity isn't in the server. This number
        /// is usefull to identify the new item
        /// </summary>
        /// <value>The shift identificator.</value>
        public int ShiftIdentificator { get; set;}
    }
}
