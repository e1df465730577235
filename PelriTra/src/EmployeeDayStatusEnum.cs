/*
 * Employee day statuses; NotAvailable is 0, and the rest count upward.
 */
namespace PelriTra
{
    public enum EmployeeDayStatusEnum
    {
        NotAvailable = 0,
        Working,
        ReportedAbsence,
        OutOfWork,
        Absent,
        WorkingLate,
        OutOfWorkLate
    }
}
