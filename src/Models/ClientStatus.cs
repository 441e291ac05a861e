/*
 * Named client states with fixed integer codes, ranging from -1 to 9.
 */
namespace Pridabex.LIMS.Models
{
    public enum ClientStatus
    {
        Unregisted = -1,
        Online = 1,
        Unlock = 2,
        SetUnlock = 3,
        CloseWindows = 4,
        Closing = 5,
        Closed = 9
    }
}
