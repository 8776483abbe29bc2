/*
 * Wraps a list of nxGetCameraEx under a property named Property1.
 */
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class nxRootGetCameraEx
    {
        public List<nxGetCameraEx> Property1 { get; set; }
    }

}
