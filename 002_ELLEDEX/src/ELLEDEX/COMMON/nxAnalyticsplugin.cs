namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Record of the server's full info that is received but not read.
    /// </summary>
    public class nxAnalyticsplugin
    {
    }
}
