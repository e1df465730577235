/*
 * Two-way permission flag; No is 0, so it is the default.
 */
namespace PelriTra
{
    public enum ENUserEditTimecardPermition
    {
        No,
        Yes
    }
}
