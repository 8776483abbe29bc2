/*
 * Pairs a serverGuid with its archivedCameras string array; nxParams holds an array.
 */
namespace ELLEDEX.COMMON
{
    public class nxCamerahistory
    {
        public string[] archivedCameras { get; set; }
        public string serverGuid { get; set; }
    }


}
