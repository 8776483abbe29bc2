/*
 * Classifies input sources; members count up from 0, and the last two have explicit values.
 */
namespace ELLEDEX.COMMON
{
    public enum MM_INPUT_TYPE
    {
        MM_UNKNOWN,
        MM_STREAM,
        MM_WEBPAGE,
        MM_SERVER,
        MM_LOCAL,
        MM_CAPTURE,
        MM_APPLICATION,
        MM_ONVIF,
        MM_GROUP = 7,
        MM_VNCCLIENT = 8
    };
}
