namespace ELLEDEX.COMMON
{
    /// <summary>
    /// A user as the Nx server's /rest/v1/users/{name} returns it: whether HTTP digest is on.
    /// </summary>
    public class RootUser
    {
        public bool isHttpDigestEnabled { get; set; }
    }
}
