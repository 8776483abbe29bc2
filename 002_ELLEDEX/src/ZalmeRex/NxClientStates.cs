using ELLEDEX.COMMON;

namespace ZalmeRex
{
    /// <summary>
    /// States a screen client reports to the core through the appliance bridge; the values are the
    /// core's event ids.
    /// </summary>
    public enum NxClientStates
    {
        DESKTEST_IDENTIFY = MM_EVENT_ID.MM_APPLIANCE_IDENTIFY,
    }
}
