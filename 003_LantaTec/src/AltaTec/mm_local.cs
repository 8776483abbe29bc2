/*
 * Defines three source groups that need no server discovery: local capture, local files and media
 * streams. Each class exposes a static default credential set with its own access group and fixed
 * GUID string, stamps _input with ID, label and input type in its constructor, and then calls
 * GetInputs directly, so the emulation flag never changes the constructor path. GetEmulatedInputs
 * in every class just forwards to GetInputs. Only the media stream class fills sources, from a
 * database lookup.
 */
using System;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace AltaTec
{
    public class MMLocalCapture : AltaTecBase
    {
        /// <summary>
        /// Default credentials for the capture group; address, access port, user name and password
        /// are empty.
        /// </summary>
        public static MM_CREDENTIALS _credStatic = new MM_CREDENTIALS
        {
            MM_CRD_FRIENDLY_NAME = "Capture",
            MM_CRD_VIDEO_CACHE = 500,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_LOCAL_CAP,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = "2147483642"
        };

        /// <summary>
        /// The ID comes from the cred argument, while the label reads _cred as the base constructor
        /// left it.
        /// </summary>
        public MMLocalCapture(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_CAPTURE;

            GetInputs(mode);
        }

        /// <summary>
        /// Adds no sources and always returns true; NEW mode still leaves an unknown-error status,
        /// any other mode clears _status.
        /// </summary>
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.NEW)
            {
                _status = strings.MM_ERROR + ": " + strings.MM_UNKNOWN;
                return true;
            }
            _status = "";
            return true;
        }

        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            return GetInputs(mode);
        }
    }
    public class MMLocalFiles : AltaTecBase
    {

        public static MM_CREDENTIALS _credStatic = new MM_CREDENTIALS
        {
            MM_CRD_FRIENDLY_NAME = "Local",
            MM_CRD_VIDEO_CACHE = 500,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_LOCAL_FILES,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = "2147483643"
        };

        public MMLocalFiles(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_LOCAL;

            GetInputs(mode);
        }

        /// <summary>
        /// Same as the capture group: no sources, always true, and an unknown-error status only in
        /// NEW mode.
        /// </summary>
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.NEW)
            {
                _status = strings.MM_ERROR + ": " + strings.MM_UNKNOWN;
                return true;
            }
            _status = "";
            return true;
        }

        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            return GetInputs(mode);
        }
    }
    public class MMMediaStream : AltaTecBase
    {
        /// <summary>
        /// Stream defaults use a cache value of 1000, twice that of the two other groups.
        /// </summary>
        public static MM_CREDENTIALS _credStatic = new MM_CREDENTIALS
        {
            MM_CRD_FRIENDLY_NAME = "Stream",
            MM_CRD_VIDEO_CACHE = 1000,
            MM_CRD_PORT_STREAMING = 554,
            MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_MEDIA_STREAM,
            MM_CRD_FLAGS = 0,
            MM_CRD_IPV4_ADDRESS = "",
            MM_CRD_PORT_ACCESS = 0,
            MM_CRD_USER_NAME = "",
            MM_CRD_PASSWORD = "",
            MM_CRD_GUID = "2147483646"
        };

        public MMMediaStream(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.altaTecID = cred.MM_CRD_GUID;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
            _input.mmType = MM_INPUT_TYPE.MM_STREAM;

            GetInputs(mode);
        }

        /// <summary>
        /// NEW mode returns true at once; otherwise the database lookup keyed by "media", the group
        /// ID and the input type supplies the status text.
        /// </summary>
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.NEW)
            {
                _status = "";
                return true;
            }

            _status = AltaTecHelper.GetDataBaseSource("media", _input.altaTecID, _input.mmType, _input.mmSourceList);

            // Any entry in mmSourceList after the lookup counts as success, even when the lookup
            // returned an error status.
            if (_input.mmSourceList.Count > 0)
                return true;

            // An empty list with no status from the lookup gets a generic no-media error, so a
            // false return always carries a message.
            if (String.IsNullOrEmpty(_status))
            {
                _status = strings.MM_ERROR + ": " + strings.MM_NO + " " + strings.MM_MEDIA;
            }

            return false;
        }

        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            return GetInputs(mode);
        }
    }
}
