using ELLEDEX.COMMON;

namespace AltaTec
{
    // This class is for the management of server media type input servers
    public class MMTemplate : AltaTecBase
    {
        /// <summary>
        /// This type never reports sources. Both GetInputs and GetEmulatedInputs return false.
        /// </summary>
        public MMTemplate(MM_CREDENTIALS cred, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        // this class does not support server type inputs
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            return false;
        }

        // this class does not support server type inputs
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            return false;
        }
    }
}
