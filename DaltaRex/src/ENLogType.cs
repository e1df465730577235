using PelriTra;

namespace DaltaRex
{
	/// <summary>
	/// Operation of one entry of a timecard bulk edit, sent as TimecardLogBulkEditVM.OperationType.
	/// </summary>
	public enum ENLogType
	{
		Delete = TimecardLogBulkEditVM.Deletion,
		Update = TimecardLogBulkEditVM.Update,
		Add = TimecardLogBulkEditVM.NewLog
	}
}
