namespace DaltaRex
{
	/// <summary>
	/// Status of a timecard log (TimeCardLogVM.Status) that gets an icon. Values start at 1, so
	/// an ordinary log, status 0, shows none.
	/// </summary>
	public enum ClockinStatusEnum
	{
		PendingApproveEdit = 1,
		Rejected,
		Dispute,
		DisputeNoClockout,
		Generada,
		Generado,
		PendingApproveCreate
	}
}
