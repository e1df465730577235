/*
 * Holds the logged-in user's data in one static property shared process-wide.
 */
using PelriTra;

namespace PelriTra
{
    public static class Globals
    {   
        public static UserInfo LoggedInUserData { get; set; }
    }
}
