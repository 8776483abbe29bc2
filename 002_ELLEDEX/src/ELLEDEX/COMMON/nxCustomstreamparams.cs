/*
 * Declares no members, so an instance holds no data; nxStreamMS refers to it.
 */
namespace ELLEDEX.COMMON
{
    public class nxCustomstreamparams
    {
    }
}
