/*
 * Plain data holders describing a layout region: its screen bounds, its items and an optional
 * background image.
 */
using ELLEDEX.COMMON;
using System.Drawing;
using System.Windows.Forms;

namespace ZalmeRex
{
    public class Background
    {
        public string backgroundImageFilename { get; set; }
        public int backgroundWidth { get; set; }
        public int backgroundHeight { get; set; }
        public ImageForm backgroundImageForm;
    }

    public class Region
    {
        public string layoutGuid;
        public string regionGuid { get; set; }
        public int itemCount;
        public int vtop { get; set; }
        public int vleft { get; set; }
        public int vbottom { get; set; }
        public int vright { get; set; }
        /// <summary>
        /// Holds one CurrentNX per item in the region. itemCount is a separate field, and nothing
        /// here keeps it equal to the array length.
        /// </summary>
        public CurrentNX[] itemNX;
        public Background background;
        public MM_REGION mmRegion;
    }
}
