using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// The core's settings as read from its database: the `config` row, the credentials and the
    /// users.
    /// </summary>
    public class MMDatabase
    {
        public RootConfig _config;
        public RootCredentials _credentials;
        public List<MM_USER> _users = new List<MM_USER>();
    }

    /// <summary> The `config` row, one member per column read. </summary>
    public class RootConfig
    {
        public string MM_CFG_APPLIANCE_GUID;
        public string MM_CFG_APPLIANCE_NAME;
        public string MM_CFG_SERIAL_NUMBER;
        public int MM_CFG_STARTUP_FLAG;
        public int MM_CFG_INT_1;
        public int MM_CFG_INT_2;
        public int MM_CFG_INT_3;
        public string MM_CFG_TXT_1;
        public string MM_CFG_TXT_2;
        public int MM_CFG_ENABLE_LOGIN;
        public int MM_CFG_RGB_THEME;
        public int MM_CFG_AR_ENFORCE_OFF;
        public int MM_CFG_TIMEOUT_MS;
        public int MM_CFG_DEBUG;
        public int MM_CFG_LOG_TO_DIR;
        public int MM_CFG_SINGLE_PROCESS;
        public int MM_CFG_ENABLE_OLED;
        public int MM_CFG_OEM_ID;
        public int MM_CFG_TASKBAR;
    }

    /// <summary> The `credentials` table. </summary>
    public class RootCredentials
    {
        public List<MM_CREDENTIALS> MM_CREDENTIALS;
    }
}
