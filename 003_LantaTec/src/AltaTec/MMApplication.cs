using ELLEDEX.COMMON;

namespace AltaTec
{
    // This class is for the management of application type input sources (as MMWebPage, for MM_APPLICATION)
    public class MMApplication : AltaTecBase
    {
        public MMApplication(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            // The input ID comes from the credential GUID, so it matches the key stored with the
            // rows in the shared "media" table.
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_APPLICATION;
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

            // Application sources are kept in the shared "media" table and are told apart by the
            // input type.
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

        // Emulation reads the same database rows as normal mode.
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            return GetInputs(mode);
        }

        /// <summary>
        /// Fixed shared credentials; the GUID is the numeric access group written as text, as the
        /// composer gives application sources (int.MaxValue - MM_APPLICATION).
        /// </summary>
        static public MM_CREDENTIALS _credStatic = new MM_CREDENTIALS()
        {
            MM_CRD_FRIENDLY_NAME = "Application",
            MM_CRD_VIDEO_CACHE = 500,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_APPLICATION,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = ((int)MMConst.MM_CRD_ACCESS_GROUP.MM_APPLICATION).ToString()
        };
    }
}
