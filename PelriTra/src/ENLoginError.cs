/*
 * Login failure reasons; none is -1, so unauthorized is 0, counting up.
 */
namespace PelriTra
{
    public enum ENLoginError
    {
        none = -1,
        unauthorized,
        user_not_exist,
        invalid_credentials,
        user_not_confirmed,
        user_is_not_employee,
        user_inactive,
        invalid_permissions,
        invalid_imei
    }
}
