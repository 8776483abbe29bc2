/*
 * Wraps a list of nxStreamBRI entries under the streams property.
 */
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class nxRootBitRateInfo
    {
        public List<nxStreamBRI> streams { get; set; }
    }
}
