/*
 * Describes a layout: background image name, size and opacity, cell aspect ratio and spacing,
 * fixed dimensions, ids, lock state, and the nxItem entries placed on it.
 */
using System.Collections.Generic;

namespace ELLEDEX.COMMON
{
    public class nxLayout
    {
        public int backgroundHeight { get; set; }
        public string backgroundImageFilename { get; set; }
        public float backgroundOpacity { get; set; }
        public int backgroundWidth { get; set; }
        public float cellAspectRatio { get; set; }
        public float cellSpacing { get; set; }
        public int fixedHeight { get; set; }
        public int fixedWidth { get; set; }
        public string id { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned or deserialized; check for null
        /// before iterating.
        /// </summary>
        public List<nxItem> items { get; set; }
        public bool locked { get; set; }
        public int logicalId { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        public string typeId { get; set; }
        public string url { get; set; }
    }
}
