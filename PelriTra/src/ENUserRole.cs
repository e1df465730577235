/*
 * User roles; Employee (0) and Admin (1) select different timesheet button rules.
 */
namespace PelriTra
{
    public enum ENUserRole
    {
         Employee, 
         Admin
    }
}
