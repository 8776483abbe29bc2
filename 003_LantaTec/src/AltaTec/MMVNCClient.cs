using ELLEDEX.COMMON;

namespace AltaTec
{
    // This class is for the management of server media type input sources
    public class MMVNCClient : AltaTecBase
    {
        public MMVNCClient(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            // The input ID is set from the credential GUID before the rows are read, because the
            // "media" query filters on it.
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_VNCCLIENT;
            GetInputs(mode);
        }

        // This function gets the input sources
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.MM_NONE)
            {
                _status = "";
                return true;
            }

            // Remote desktop sources share the "media" table with web page sources and are told
            // apart by the input type.
            _status = AltaTecHelper.GetDataBaseSource("media", _input.altaTecID, _input.mmType, _input.mmSourceList);

            if (_input.mmSourceList.Count > 0)
            {
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(_status))
                    _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_NO + " " + LantaTec.Properties.strings.MM_MEDIA;

                return false;
            }
        }

        // Create some sources for emulated sources
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            // Emulation makes no fake sources here. It reads the stored rows the same way as
            // normal mode.
            return GetInputs(mode);
        }

        /// <summary>
        /// The GUID is the numeric value of the access group, so it stays the same from run to run
        /// and can be used as the input ID.
        /// </summary>
        static public MM_CREDENTIALS _credStatic = new MM_CREDENTIALS()
        {       // Since these are server media FLAGS LABEL and the CREDENTIALS are fixed so we must be able to access them outside without creating credentials each time
            MM_CRD_FRIENDLY_NAME = "VNC",
            MM_CRD_VIDEO_CACHE = 500,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_VNC,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",                                                      // need real values for GUID
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = ((int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_VNC).ToString()
        };
    }
}
