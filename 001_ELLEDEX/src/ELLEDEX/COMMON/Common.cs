/*
 * Shared enumerations for input source kinds, items to raise, and playback states.
 */
using System.Windows.Forms;
using System.Management;
using Utils;
namespace ELLEDEX.COMMON
{
    public enum MM_INPUT_TYPE
    {
        MM_UNKNOWN, MM_STREAM, MM_WEBPAGE, MM_SERVER, MM_LOCAL, MM_CAPTURE, 
        /// <summary>
        /// MM_GROUP reuses MM_ONVIF's value 7, so MM_VNCCLIENT continues at 8.
        /// </summary>
        MM_APPLICATION, MM_ONVIF, MM_GROUP = MM_ONVIF, MM_VNCCLIENT
    };

    public enum MM_RAISE_ITEM { MM_NONE, MM_REGION, MM_DESKTOP, MM_HIDE };

    public enum STATE { UNKNOWN, STOPPED, PLAYING, PAUSED };
}
