using System.Linq;
using ELLEDEX.COMMON;

namespace ZalmeRex
{
    public class CurrentNX
    {
        public string id { get; set; }          // The unique ID for this Nx service
        public string resourceId { get; set; }  // name or guid of item
        public int top { get; set; }            // location of item in region
        public int left { get; set; }           // location of item in region
        public int bottom { get; set; }         // location of item in region
        public int right { get; set; }          // location of item in region
        public string dewarpItemParms { get; set; }  // contains dewarping parms from server
        /// <summary>
        /// Parsed form of the item's dewarping, used by NXDewarp.ParseItemBlock.
        /// </summary>
        public nxItemDewarp dewarpingParams { get; set; }

        public string startTime { get; set; }	// start position, assume zero from start
        public float speed { get; set; }        // length (in milliseconds) of item: start, speed, start + speed = end
        public bool playing { get; set; }           // start or pause playing 
        public MM_RAISE_ITEM raised { get; set; }   // raised, ie. dedicated server, desktop capture, region capture
        // spare vars
        public float zoomTop { get; set; }
        public float zoomLeft { get; set; }
        public float zoomBottom { get; set; }
        public float zoomRight { get; set; }
    }
}
