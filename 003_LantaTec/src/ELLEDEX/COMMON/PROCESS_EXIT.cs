namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Exit codes MMBBExec acts on. 101 (bad start) is a crash and is restarted after 3 s.
    /// </summary>
    public enum PROCESS_EXIT
    {
        BBEXEC_SUCCESS = 0,
        /// <summary> Closed by its console (0xC000013A), also how a second instance ends: not restarted. </summary>
        BBEXEC_GRACEFUL = unchecked((int)0xC000013A),
        /// <summary> The program asks to be restarted at once (a display or network change). </summary>
        BBEXEC_RESTART = 102,
    }
}
