/*
 * User account record: name, contact and ids, admin, cloud, enabled and LDAP flags, role and
 * permissions, and the credential values cryptSha512Hash, digest and hash, all kept as strings.
 */
namespace ELLEDEX.COMMON
{
    public class nxUser
    {
        public string cryptSha512Hash { get; set; }
        public string digest { get; set; }
        public string email { get; set; }
        public string fullName { get; set; }
        public string hash { get; set; }
        public string id { get; set; }
        public bool isAdmin { get; set; }
        public bool isCloud { get; set; }
        public bool isEnabled { get; set; }
        public bool isLdap { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        /// <summary>
        /// Permissions arrive as one string, not as a list or flag enum.
        /// </summary>
        public string permissions { get; set; }
        public string realm { get; set; }
        public string typeId { get; set; }
        public string url { get; set; }
        public string userRoleId { get; set; }
    }

}
