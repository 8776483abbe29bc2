namespace BrabeMex.MMWinSettings
{
    public partial class MMHWMonitor
    {
        /// <summary>
        /// Items MMHWMonitor.Get can read from the hardware monitor; it answers none of them yet.
        /// </summary>
        public enum MM_CMD_GET
        {
        }
    }
}
