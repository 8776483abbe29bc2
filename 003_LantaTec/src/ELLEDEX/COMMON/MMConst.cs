using System;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Constants of the core, the inputs and the display host. The message numbers
    /// (MM_EVENT_JSON_ID, the pages' MM_STATUS, MM_CODE) are one protocol: the positive ones are
    /// those of MM_EVENT_ID, the negative ones are internal to the appliances.
    /// </summary>
    public static class MMConst
    {
        public const int MM_VALUE_1_SEC = 1000;
        public const int MM_VALUE_2_SEC = 2000;
        public const int MM_VALUE_3_SEC = 3000;

        /// <summary> Exit code of an installer that asks for a reboot. </summary>
        public const int EXIT_3010_REBOOT_RQST = 3010;

        public enum MM_PLATFORM { MM_WINDOWS, MM_LINUX }

        public enum MM_OEM_ID { MM_BLUEBOX, MM_OEM_GENERIC, MM_OEM_AAA }
        public static readonly string[] MM_OEM_ID_TXT = { "BLUEBOX", "GENERIC", "AAA" };

        /// <summary> Bits of config MM_CFG_STARTUP_FLAG. </summary>
        [Flags]
        public enum MM_STARTUP_FLAGS
        {
            MM_NOK = 1,
            MM_BBVNC = 2,
            MM_DEMO = 4,
            MM_MANUALLYADD = 8,
            MM_MULTI = 16,
            MM_BBNOTIFY = 32,
            MM_BBSERVER = 64,
        }

        public enum MM_DEBUG_LEVELS { MM_DEBUG_BASIC = 1, MM_DEBUG_EXTRA = 2 }

        [Flags]
        public enum MM_TASK_FLAGS { MM_TASK_SCHEDULE_EVALUATION = 1, MM_TASK_REBOOT = 2 }

        public enum MM_RECONNECT_TYPE { MM_ERROR_RECON = 1 }

        /// <summary> Bits of a credential's MM_CRD_FLAGS that the inputs read. </summary>
        public enum MM_FLAGS { FL_UDP = 4 }

        public enum MM_PLUGIN { MM_NONE, MM_NX }

        /// <summary>
        /// A credential's MM_CRD_ACCESS_GROUP. The servers (below MM_LOCAL) index AccessGroup;
        /// the appliance's own sources sit at the top of the int range.
        /// </summary>
        public enum MM_CRD_ACCESS_GROUP
        {
            MM_NXWITNESS = 0,
            MM_WAVESTORE = 1,
            MM_MILESTONE = 2,
            MM_DIGIFORT = 3,
            MM_GENETEC = 4,
            MM_ONVIF = 5,
            MM_WISENETWAVE = 6,
            MM_DWSPECTRUM = 7,
            MM_NXPLUGIN = 8,
            MM_AXIS = 9,

            // The appliance's own inputs: int.MaxValue - their MM_INPUT_TYPE, the group the composer
            // (sourceMediaAdd) and sourceUpload give their sources.
            MM_VNCCLIENT = 2147483639,
            MM_APPLICATION = 2147483641,
            MM_LOCAL_CAP = 2147483642,
            MM_LOCAL_FILES = 2147483643,
            MM_WEBPAGE = 2147483645,
            MM_MEDIA_STREAM = 2147483646,
            MM_FILE_BROWSER = 2147483647,
        }

        public enum ACCESS_GROUP_ID
        {
            MM_ONVIF = MM_CRD_ACCESS_GROUP.MM_ONVIF,
            /// <summary> The lowest local group: every group from here up is the appliance's own. </summary>
            MM_LOCAL = MM_CRD_ACCESS_GROUP.MM_VNCCLIENT,
        }

        public class MM_ACCESS_GROUP
        {
            public int AccessPort;
            public int RTSPPort;
            public MM_PLUGIN Plugin;
        }

        /// <summary> Default ports per server group, indexed by MM_CRD_ACCESS_GROUP. </summary>
        public static readonly MM_ACCESS_GROUP[] AccessGroup =
        {
            new MM_ACCESS_GROUP { AccessPort = 7001, RTSPPort = 7001 },                         // MM_NXWITNESS
            new MM_ACCESS_GROUP { AccessPort = 80, RTSPPort = 554 },                            // MM_WAVESTORE
            new MM_ACCESS_GROUP { AccessPort = 580, RTSPPort = 554 },                           // MM_MILESTONE
            new MM_ACCESS_GROUP { AccessPort = 8601, RTSPPort = 554 },                          // MM_DIGIFORT
            new MM_ACCESS_GROUP { AccessPort = 4590, RTSPPort = 654 },                          // MM_GENETEC
            new MM_ACCESS_GROUP { AccessPort = 80, RTSPPort = 554 },                            // MM_ONVIF
            new MM_ACCESS_GROUP { AccessPort = 7001, RTSPPort = 7001 },                         // MM_WISENETWAVE
            new MM_ACCESS_GROUP { AccessPort = 7001, RTSPPort = 7001 },                         // MM_DWSPECTRUM
            new MM_ACCESS_GROUP { AccessPort = 7001, RTSPPort = 7001, Plugin = MM_PLUGIN.MM_NX }, // MM_NXPLUGIN
            new MM_ACCESS_GROUP { AccessPort = 55756, RTSPPort = 554 },                         // MM_AXIS
        };

        public enum MM_EVENT_JSON_CODE { MM_SUCCESS = 0, MM_ERROR = -1 }

        public enum MM_EVENT_JSON_ID
        {
            MM_APPLIANCE_LIST = MM_EVENT_ID.MM_COMPOSITION_LIST,
            MM_APPLIANCE_RENAME = MM_EVENT_ID.MM_APPLIANCE_RENAME,
            MM_APPLIANCE_IDENTIFY = MM_EVENT_ID.MM_APPLIANCE_IDENTIFY,
            MM_LAYOUT_ADD = MM_EVENT_ID.MM_LAYOUT_ADD,
            MM_LAYOUT_DELETE = MM_EVENT_ID.MM_LAYOUT_REM,
            MM_LAYOUT_OPEN = MM_EVENT_ID.MM_LAYOUT_OPEN,
            MM_REGION_UPDATE = MM_EVENT_ID.MM_REGION_UPDATE,
            MM_CLEAR_REGION = MM_EVENT_ID.MM_REGION_CLEAR,
            MM_SOURCE_MEDIA_ADD = MM_EVENT_ID.MM_SOURCE_MEDIA_ADD,
            MM_SOURCE_MEDIA_DELETE = MM_EVENT_ID.MM_SOURCE_MEDIA_REM,
            MM_ITEM_OPEN = MM_EVENT_ID.MM_ITEM_OPEN,
            MM_APPLIANCE_LOADINFO = MM_EVENT_ID.MM_APPLIANCE_LOAD_INFO,
            MM_SERVER_GROUP_ADD = MM_EVENT_ID.MM_INPUT_SERVER_GROUP_ADD,
            MM_SERVER_GROUP_DEL = MM_EVENT_ID.MM_INPUT_SERVER_GROUP_REM,
            MM_VERSION = MM_EVENT_ID.MM_APPLIANCE_VERSION,
            MM_SCHEDULED_TASK_ADD = MM_EVENT_ID.MM_SCHEDULE_ADD,
            MM_SCHEDULED_TASK_DEL = MM_EVENT_ID.MM_SCHEDULE_REM,

            // Internal to the appliances (-1 is the generic error status).
            MM_USER_ADD_VIDEOWALL = -2,
            MM_APPLIANCE_UPDATE = -3,
            MM_PLAYLIST = -4,
            MM_SCRIPT_INSTANCE = -5,
            MM_SHARE_DATA_IN = -6,
            MM_LOGIN = -7,
            MM_LOGOUT = -8,
            MM_SHARE_DATA_OUT = -9,
            MM_DISPLAY_IDENTIFY_EX = -10,
        }

        /// <summary>
        /// Bridge messages of the composer's own jobs (demo loop, uploaded group file), in the
        /// numbering of MM_EVENT_JSON_ID.
        /// </summary>
        public enum MM_STATUS
        {
            MM_SUCCESS = 0,
            MM_COMPOSITION_IS_UPDATED = MM_EVENT_JSON_ID.MM_APPLIANCE_LIST,
            MM_COMPOSITION_IS_PLAYING = MM_EVENT_JSON_ID.MM_REGION_UPDATE,
            MM_COMPOSITION_IS_STOPPING = MM_EVENT_JSON_ID.MM_CLEAR_REGION,
            MM_COMPOSER_INFO = MM_EVENT_JSON_ID.MM_SERVER_GROUP_ADD,
        }

        /// <summary> Languages offered for the culture setting: the name is shown, the value is the LCID. </summary>
        public enum MM_LCID_ID
        {
            en_US = 1033,
            en_GB = 2057,
            de_DE = 1031,
            fr_FR = 1036,
            es_ES = 3082,
            it_IT = 1040,
            nl_NL = 1043,
            pt_BR = 1046,
            ja_JP = 1041,
            zh_CN = 2052,
        }
    }

    /// <summary> The pages' name for each message they send or accept (MMConst.MM_EVENT_JSON_ID). </summary>
    public enum MM_STATUS
    {
        SCHEDULE_GET = MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_OPEN,
        SCHEDULE_UPDATE = MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE,
        SCHEDULE_CLEAR = MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION,
        LAYOUT_ADD = MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_ADD,
        LAYOUT_REMOVE = MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_DELETE,
        SOURCE_ADD = MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_ADD,
        SOURCE_DELETE = MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_DELETE,
        ITEM_OPEN = MMConst.MM_EVENT_JSON_ID.MM_ITEM_OPEN,
        VERSION_GET = MMConst.MM_EVENT_JSON_ID.MM_VERSION,
        METHOD_ADD = MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_ADD,
        METHOD_REMOVE = MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_DEL,
        VIDEOWALL_SAVE = MMConst.MM_EVENT_JSON_ID.MM_USER_ADD_VIDEOWALL,
        APPLIANCE_UPDATE = MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_UPDATE,
        PLAYLIST_HEARTBEAT = MMConst.MM_EVENT_JSON_ID.MM_PLAYLIST,
        INSTANCE_ADD = MMConst.MM_EVENT_JSON_ID.MM_SCRIPT_INSTANCE,
        SHARE_DATA_IN = MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_IN,
        SESSION_OPEN = MMConst.MM_EVENT_JSON_ID.MM_LOGIN,
        SESSION_CLOSE = MMConst.MM_EVENT_JSON_ID.MM_LOGOUT,
    }

    /// <summary> Aliases of MMConst.MM_CRD_ACCESS_GROUP used by the inputs. </summary>
    public enum MM_CRED_GROUPS
    {
        MM_GROUP_APPLIANCE_WEB = MMConst.MM_CRD_ACCESS_GROUP.MM_WEBPAGE,
        MM_GROUP_APPLIANCE_VNC = MMConst.MM_CRD_ACCESS_GROUP.MM_VNCCLIENT,
        MM_GROUP_ONVIF = MMConst.MM_CRD_ACCESS_GROUP.MM_ONVIF,
        MM_GROUP_APPLIANCE_WAVESTORE = MMConst.MM_CRD_ACCESS_GROUP.MM_WAVESTORE,
    }

    public enum AccessGroupType
    {
        NXWITNESS = MMConst.MM_CRD_ACCESS_GROUP.MM_NXWITNESS,
        MILESTONE = MMConst.MM_CRD_ACCESS_GROUP.MM_MILESTONE,
    }

    /// <summary> Bits of a credential's MM_CRD_FLAGS. </summary>
    [Flags]
    public enum MM_CRD_FLAGS
    {
        /// <summary> MAIN and ALL (add_secondary_nvr_streams 1 and 0): either adds the servers' second streams. </summary>
        MM_CRD_FLG_MAIN = 1,
        MM_CRD_FLG_ALL = 2,
        /// <summary> Prefer UDP (RTP over UDP instead of TCP). </summary>
        MM_CRD_FLG_UDP4 = MMConst.MM_FLAGS.FL_UDP,
        /// <summary> A server group added by hand: its sources are entered, not discovered. </summary>
        MM_CRD_FLG_UP4_MNL = 32,
    }

    public enum JsonErrorCode { SERVER_ERROR = -1 }
}
