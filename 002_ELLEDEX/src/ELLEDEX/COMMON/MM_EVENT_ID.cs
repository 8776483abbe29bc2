/*
 * Names event kinds as an enum whose nineteen members take implicit values from 0 in declaration
 * order, so MM_BLANK_1 is 0 and MM_SCHEDULE_REM is 18.
 */
using Newtonsoft.Json.Converters;

namespace ELLEDEX.COMMON
{
    public enum MM_EVENT_ID
    {
        /// <summary>
        /// Inserting, removing or reordering a member shifts the value of every member after it.
        /// </summary>
        MM_BLANK_1,
        MM_COMPOSITION_LIST,
        MM_APPLIANCE_RENAME,
        MM_BLANK_2,
        MM_APPLIANCE_IDENTIFY,
        MM_LAYOUT_ADD,
        MM_LAYOUT_REM,
        MM_LAYOUT_OPEN,
        MM_REGION_UPDATE,
        MM_REGION_CLEAR,
        MM_SOURCE_MEDIA_ADD,
        MM_SOURCE_MEDIA_REM,
        MM_ITEM_OPEN,
        MM_APPLIANCE_LOAD_INFO,
        MM_INPUT_SERVER_GROUP_ADD,
        MM_INPUT_SERVER_GROUP_REM,
        MM_APPLIANCE_VERSION,
        MM_SCHEDULE_ADD,
        MM_SCHEDULE_REM,
    }

}
