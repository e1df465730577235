/*
 * Two orientations; Portrait is 0, so it is the default.
 */
namespace PelriTra
{
    public enum ScreenOrientation
    {
        Portrait,
        Ladscape
    }
}
