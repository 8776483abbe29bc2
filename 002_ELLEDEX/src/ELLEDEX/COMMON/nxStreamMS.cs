/*
 * One media stream: an integer codec and encoderIndex, a resolution string, a transcoding flag, a
 * transports array and an empty customStreamParams object.
 */
namespace ELLEDEX.COMMON
{
    public class nxStreamMS
    {
        public int codec { get; set; }
        public nxCustomstreamparams customStreamParams { get; set; }
        public int encoderIndex { get; set; }
        public string resolution { get; set; }
        public bool transcodingRequired { get; set; }
        public string[] transports { get; set; }
    }
}
