/*
 * Timecard approval routes; None (3) makes CanShowOptions return false.
 */
namespace PelriTra
{
    public enum ENTimecardApprovalProcess
    {
        Manager_Employee = 1,
        Manager = 2,
        None = 3
    }
}
