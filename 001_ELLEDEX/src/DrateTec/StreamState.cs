/*
 * Two-state stream status whose explicit values set Online to 0 and Offline to 1.
 */
namespace DrateTec
{
    public enum StreamState
    {
        Online = 0,
        Offline = 1
    }
}
