namespace ELLEDEX.COMMON
{
    /// <summary>
    /// A row of the `credentials` table: an input's server, its login and its settings.
    /// MMDatabaseAccess writes one column per property, so MM_ROW_ID is a field: the row id is
    /// left to SQLite on INSERT.
    /// </summary>
    public class MM_CREDENTIALS
    {
        public int MM_ROW_ID;
        public string MM_CRD_FRIENDLY_NAME { get; set; }
        public string MM_CRD_IPV4_ADDRESS { get; set; }
        public int MM_CRD_PORT_ACCESS { get; set; }
        public string MM_CRD_USER_NAME { get; set; }
        /// <summary> MMCipher text, keyed by MM_CRD_USER_NAME. </summary>
        public string MM_CRD_PASSWORD { get; set; }
        public int MM_CRD_VIDEO_CACHE { get; set; }
        public int MM_CRD_PORT_STREAMING { get; set; }
        /// <summary> MM_CRD_FLAGS bits. </summary>
        public int MM_CRD_FLAGS { get; set; }
        /// <summary> MMConst.MM_CRD_ACCESS_GROUP. </summary>
        public int MM_CRD_ACCESS_GROUP { get; set; }
        public string MM_CRD_GUID { get; set; }
        public int MM_CRD_INT_1 { get; set; }
    }

    /// <summary> A row of the `users` table (web UI login); the password is MMCipher text. </summary>
    public class MM_USER
    {
        public string MM_USR_ACCOUNTNAME { get; set; }
        public string MM_USR_USERNAME { get; set; }
        public string MM_USR_PASSWORD { get; set; }
        public string MM_USR_ROLE { get; set; }
    }
}
