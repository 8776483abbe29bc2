using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// The command side of MMTCPServer: it answers each text command read from a client and keeps
    /// the clients that asked for callbacks (the server sends them the other lines of a reply).
    /// </summary>
    public abstract class MMTCPServerHandler
    {
        public List<RegisteredClient> _registeredClient = new List<RegisteredClient>();

        /// <summary>
        /// Returns null for no reply; else line 0 goes back to the caller and the others to the
        /// registered clients.
        /// </summary>
        public abstract List<string> HandleTCPCommand(string inCmd);
    }
}
