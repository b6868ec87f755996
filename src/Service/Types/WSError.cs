/*
 * Defines two int-backed enums: error codes with zero, negative and positive members, and device
 * types.
 */
namespace VellaLix.Service.Types
{
    public enum WSError : int
    {
        E_NOERROR = 0,
        E_INIT = -1,
        E_KEEPALIVE_TIMEOUT = -2,
        E_NO_NEWTWORK = -3,

        E_INVALIDATE_SECURITY_KEY = 1,
        E_LOGIN_FROM_OTHER_DEVICE = 2,
        E_UNKOWN = 99
    }

    /// <summary>
    /// TYPE_BRUCE_WINDOWS, Galvelio and WIN_CLIENT_BRUCE equal BRUCE, so ToString on 0 may return
    /// any of them.
    /// </summary>
    public enum WinDeviceType : int
    {
        BRUCE   = 0,
        MATRIX  = 1,
        PC_CLIENT  = 2,
        APPSDK  = 3,
        UNKNOWN = 4,
        PROJECTOR = 5,
        TYPE_BRUCE_WINDOWS = BRUCE,
        Galvelio = BRUCE,
        WIN_CLIENT_BRUCE = BRUCE
    }

}
