// VmsStandIn (stand-in server, see README): the camera list file it answers from.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace VmsStandIn
{
    public class CameraProfile
    {
        public string name = "Main";
        public string encoding = "H264";     // H264, JPEG or MPEG4
        public int width = 1920;
        public int height = 1080;
        public int fps = 25;
    }

    public class Camera
    {
        public string id;                   // a GUID: the camera id of every server kind
        public int number;                  // Wavestore's 5-digit camera number (0: 10001 + index)
        public string name;
        public string nxName;               // an Nx user-set name (cameraUserAttributesList), optional
        public string mfr = "";
        public string model = "";
        public List<CameraProfile> profiles = new List<CameraProfile>();
    }

    /// <summary>
    /// One JSON file: the login every server kind takes, the server's name (Axis hands it on as the
    /// RTSP host), the RTSP port of the URIs the ONVIF services give, the Nx version and whether the
    /// Nx user has HTTP digest on, and the cameras.
    /// </summary>
    public class CameraList
    {
        public string name = "127.0.0.1";
        public string user = "admin";
        public string password = "admin";
        public int rtspPort = 554;
        public string nxVersion = "5.1.0.37133";
        public bool nxDigest = false;
        public List<Camera> cameras = new List<Camera>();

        public static CameraList Load(string path)
        {
            return JsonConvert.DeserializeObject<CameraList>(File.ReadAllText(path));
        }
    }
}
