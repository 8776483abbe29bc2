/*
 * Wraps a list of nxStreamMS entries under the streams property.
 */
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class nxRootMediaStreams
    {
        public List<nxStreamMS> streams { get; set; }
    }
}
