namespace LantaTec
{
    /// <summary>Exit codes of the core server; an outside supervisor restarts it on either.</summary>
    public enum MM_CORE_EXIT
    {
        ON_ERROR = 1,
        ON_UPDATE = 2
    }

    /// <summary>Status codes of the web API replies (mmStatus).</summary>
    public enum MM_API_CODE
    {
        MM_SUCCESS = 0
    }

    /// <summary>The func a WebSocket client names: MM_UPDATE_MODEL gets the composition on each change.</summary>
    public enum MM_WS_FUNCTION
    {
        MM_UPDATE_MODEL
    }

    /// <summary>Status of a session message: an invalid request (GET instead of POST, bad JSON).</summary>
    public enum MMSESSION_MSG_STATUS
    {
        MMSESSION_MSG_INVALID = -1
    }
}

// The debug level as the Support view names it (it imports LantaTec.Enums, not ELLEDEX.COMMON).
namespace LantaTec.Enums
{
    public enum MM_DBG_LEVEL { MM_ERROR = ELLEDEX.COMMON.MM_DBG_LEVEL.MM_ERROR }
}

// Namespaces that files import but take no type from.
namespace LantaTec.Code { }
namespace LantaTec.Shared { }
namespace LantaTec.Models { }
namespace MM.Properties { }
namespace MM.GENERIC { }
namespace MM.USBCAM { }
namespace BBGLOBAL { }
namespace ELLEDEX.COMMON.Onvif { }
