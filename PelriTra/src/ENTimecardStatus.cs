/*
 * Timecard status codes; ChangeTimecardStatus treats None (-1) as undo and sends Reviewed as
 * ApprovedByEmployee.
 */
namespace PelriTra
{
    public enum ENTimecardStatus
    {
        None = -1,
        Pending  = 0,
        Reviewed  = 1,
        ApprovedByEmployee  = 2,
        DisapprovedByEmployee  = 3,
        ApprovedByManager  = 4,
        DisapprovedByManager  = 5,
        Multiple  = 6
    }
}
