/*
 * Holds the state shared by AltaTec data sources: credentials, an input record whose altaTecID
 * comes from the credential GUID, an emulation flag and a status message. Derived classes supply
 * input gathering for real and emulated modes through GetInputs and GetEmulatedInputs. GetStatus
 * exposes _status to callers.
 */
namespace AltaTec
{
    public abstract class AltaTecBase
    {
        public ELLEDEX.COMMON.MM_CREDENTIALS _cred;
        public ELLEDEX.COMMON.MM_INPUT       _input;

        public static readonly int      _EMULATE_STREAM_COUNT = 100;
        protected bool                  _bEmulate;

        protected abstract bool GetInputs(AltaTecHelper.MM_MODE mode);
        protected abstract bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode);

        protected readonly string       _s1 = "(S1)";
        protected readonly string       _s2 = "(S2)";
        protected readonly string       _s3 = "(S3)";

        /// <summary>
        /// The default status is an invalid-server-response error, so a caller reading GetStatus
        /// before a derived class replaces it sees a failure.
        /// </summary>
        protected string _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " " +
                                   LantaTec.Properties.strings.MM_SERVER + " " + LantaTec.Properties.strings.MM_RESPONSE;

        /// <summary>
        /// The constructor never calls GetInputs or GetEmulatedInputs.
        /// </summary>
        public          AltaTecBase(ELLEDEX.COMMON.MM_CREDENTIALS cred,
                                    bool bEmulate = false)
        {
            _input = new ELLEDEX.COMMON.MM_INPUT();

            _bEmulate = bEmulate;

            // In emulated mode the credentials are never stored and altaTecID stays at its
            // default, so emulated code must not rely on either.
            if (!bEmulate)
            {
                _cred = cred;
                _input.altaTecID = cred.MM_CRD_GUID;
            }
        }

        public string   GetStatus() { return _status; }
    }
}
