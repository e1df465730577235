/*
 * Error categories; None is declared last, so its value is 5, not 0.
 */
namespace PelriTra
{
    public enum ErrorTypes
    {
        SessionExpired,
        NetworkError,
        UnknownError,
        PunchOutOfRange,
        OfflineMode,
        None
    }
}
