/*
 * Represents web page media for one credential, whose sources are rows of the shared "media" table
 * selected by this input's ID and type. Emulation takes the same database path. A static
 * credential set lets callers use the fixed web-page group values without building credentials.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ELLEDEX.COMMON;

namespace AltaTec
{
    // This class is for the management of server media type input sources
    public class MMWebPage : AltaTecBase
    {
        public MMWebPage(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_WEBPAGE;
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

            // Rows come from the shared "media" table rather than a per-credential table; an empty
            // result keeps any status from the read and otherwise reports "no media".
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
            return GetInputs(mode);
            }

        /// <summary>
        /// The GUID is the web-page group number as text.
        /// </summary>
        static public MM_CREDENTIALS _credStatic = new MM_CREDENTIALS()
        {
            MM_CRD_FRIENDLY_NAME = "Web",
            MM_CRD_VIDEO_CACHE = 500,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_WEB,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",                                                      // need real values for GUID
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = ((int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_WEB).ToString()
        };
    }
}
